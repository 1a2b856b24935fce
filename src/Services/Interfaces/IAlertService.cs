/*
 * Declares ways to show alerts to the user: errors from text or an exception, messages with an
 * optional duration or button and callback, and a two-button dialog.
 */
using System;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// Exposes functionality for showing simple alerts to the User
    /// </summary>
    public interface IAlertService
    {
        Task ShowError(string message, string title, string buttonText, Action afterHideCallback);
        Task ShowError(Exception error, string title, string buttonText, Action afterHideCallback);
        Task ShowMessage(string message, string title);
        Task ShowMessage(string message, string title, int alertDuration);
        Task ShowMessage(string message, string title, string buttonText, Action afterHideCallback);
        /// <summary>
        /// Only this overload returns Task&lt;bool&gt;, and its callback also takes a bool; what
        /// each value means is left to the implementer.
        /// </summary>
        Task<bool> ShowMessage(string message, string title, string buttonConfirmText, string buttonCancelText, Action<bool> afterHideCallback);
        Task ShowMessageBox(string message, string title);
    }
}
