/*
 * Declares the contract for sending, scheduling, receiving and cancelling local notifications,
 * with a default method that cancels a visit's still-pending notifications.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.ViewModels;

namespace IxnoTo.EltaNix.Services
{
    public interface ILocalNotificationManagerService
    {
        event EventHandler NotificationReceived;
        Task RequestPermission(BaseViewModel viewModel);
        void SendNotification(string title, string message);
        void ScheduleNotification(string title, string message, DateTime notifyTime);
        void ScheduleNotificationForVisit(string title, string message, DateTime notifyTime, Guid visitId);
        void ReceiveNotification(string title, string message);
        void CancelPendingNotification(NotificationRecord notification);
        /// <summary>
        /// Records with a DisplayedTime have already been shown, so they are skipped. ToList
        /// materializes the query first, and ForEach then passes each remaining record to
        /// CancelPendingNotification.
        /// </summary>
        public void CancelPendingNotificationsForVisitId(Guid visitId) =>
            NotificationRecordFactory.GetForVisitId(visitId)
                .Where(n => !n.DisplayedTime.HasValue)
                .ToList()
                .ForEach(CancelPendingNotification);
    }
}
