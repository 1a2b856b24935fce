/*
 * Base for visit-selection screens that checks, before a visit starts, whether the chosen care
 * plan has run out of hours. The decision is reported through the overridable
 * CheckOverAuthCallback. CheckOverAuth looks up the plan's status in _AuthorizationStatuses and
 * tests four cases in order: worked over allowed hours, over authorized hours, close to the
 * reminder threshold, or none. Depending on MobileSupport settings it blocks with an OK message,
 * asks for one or two confirmations, only warns, or goes straight ahead. Each branch either calls
 * the callback directly or hands it to ShowMessage as the reply handler, with true meaning proceed
 * and false meaning stop.
 */
using IxnoTo.EltaNix.Common;
using System.Collections.Generic;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    using System.Threading.Tasks;

    using IxnoTo.EltaNix.Common.Utilities;
    using IxnoTo.EltaNix.Models;
    using IxnoTo.EltaNix.Models.Clients;
    using IxnoTo.EltaNix.Security.ViewModels;

    public class VisitSelectionBaseViewModel : BaseViewModel
    {
        /// <summary>
        /// Subclasses override this to start or abandon the visit: retval true means proceed, false
        /// means stop. The base version does nothing.
        /// </summary>
        protected virtual void CheckOverAuthCallback(bool retval, ICarePlan carePlan)
        {
        }

        /// <summary>
        /// Returns true on every path, so the result does not carry the proceed or stop decision;
        /// only the callback does.
        /// </summary>
        protected async Task<bool> CheckOverAuth(ICarePlan carePlan, MobileSupport support)
        {
            string message = null;
            // A warning count of 0 turns off every check, and the visit proceeds without a lookup.
            if (support.OverAuthWarningCount != 0)
            {
                // Statuses are matched on AdmissionCarePlanUID, and a plan with no entry proceeds.
                var status = _AuthorizationStatuses.Find(x => x.CarePlan.AdmissionCarePlanUID == carePlan.AdmissionCarePlanUID);
                if (status != null)
                {
                    // Worked hours are tested before authorized hours, so when both are exceeded
                    // only the worked-hours message appears.
                    if (status.IsOverWorkedHours())
                    {
                        message = string.Format("You have already worked over the allowed hours for the {0}.  You are not allowed to work further until {1}.", status.AllowedWorkTimePeriod(), status.RemainingWorkNextTimePeriod());
                        // Hard stop: the only button is OK, and its reply always reports false.
                        if (support.PreventClockInOverAllowedHours)
                        {
                            ShowMessage(message, "Start Visit", "OK", null, retval => CheckOverAuthCallback(false, carePlan));
                        }
                        else
                        {
                            var setting = support.OverAuthWarningCount;
                            // Settings -1, 1 and 2 prompt the user. Any other non-zero value, for
                            // example 3, skips the prompt and proceeds.
                            if (setting == -1 || setting == 1 || setting == 2)
                            {
                                ShowMessage(message, "Start Visit", "Start Visit", "Cancel", async retval =>
                                {
                                    if (retval)
                                    {
                                        // Only setting 2 with a non-blank policy message adds a
                                        // second confirmation. Setting 2 with a blank message
                                        // proceeds after the first confirmation.
                                        if (support.OverAuthWarningCount == 2 && !string.IsNullOrWhiteSpace(support.OverAuthPolicyMessage))
                                        {
                                            message = support.OverAuthPolicyMessage;
                                            ShowMessage(message, "Start Visit", "Ignore Warning and Start Visit", "Cancel", async retval2 =>
                                            {
                                                if (retval2)
                                                {
                                                    CheckOverAuthCallback(true, carePlan);
                                                }
                                                else
                                                {
                                                    CheckOverAuthCallback(false, carePlan);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            CheckOverAuthCallback(true, carePlan);
                                        }
                                    }
                                    else
                                    {
                                        CheckOverAuthCallback(false, carePlan);
                                    }
                                });
                            }
                            else
                            {
                                CheckOverAuthCallback(true, carePlan);
                            }
                        }
                    }
                    else if (status.IsOverAuthHours())
                    {
                        // Same prompt flow as the worked-hours case, but the hard stop is
                        // controlled by PreventClockInOverAuthorizedHours.
                        message = string.Format("All the authorized hours for the {0} have been delivered for this plan of care.  You should not clock in on this plan of care until {1}.", status.OverAuthTimePeriod(), status.OverAuthNextTimePeriod());
                        if (support.PreventClockInOverAuthorizedHours)
                        {
                            ShowMessage(message, "Start Visit", "OK", null, retval => CheckOverAuthCallback(false, carePlan));
                        }
                        else
                        {
                            var setting = support.OverAuthWarningCount;
                            if (setting == -1 || setting == 1 || setting == 2)
                            {
                                ShowMessage(message, "Start Visit", "Start Visit", "Cancel", async retval =>
                                {
                                    if (retval)
                                    {
                                        if (support.OverAuthWarningCount == 2 && !string.IsNullOrWhiteSpace(support.OverAuthPolicyMessage))
                                        {
                                            message = support.OverAuthPolicyMessage;
                                            ShowMessage(message, "Start Visit", "Ignore Warning and Start Visit", "Cancel", async retval2 =>
                                            {
                                                if (retval2)
                                                {
                                                    CheckOverAuthCallback(true, carePlan);
                                                }
                                                else
                                                {
                                                    CheckOverAuthCallback(false, carePlan);
                                                }
                                            });
                                        }
                                        else
                                        {
                                            CheckOverAuthCallback(true, carePlan);
                                        }
                                    }
                                    else
                                    {
                                        CheckOverAuthCallback(false, carePlan);
                                    }
                                });
                            }
                            else
                            {
                                CheckOverAuthCallback(true, carePlan);
                            }
                        }
                    }
                    else if (status.IsRemainingHoursCloseToEnd(support.RemainingHoursReminder))
                    {
                        // {0} appears twice. For example, with 2 hours remaining, both the
                        // allotment and the clock-out limit read 2 hour(s).
                        message = string.Format("You have {0} hour(s) remaining in your {1} allotment.  Please remember to stop working and clock out within {0} hour(s)", status.RemainingWorkHours(support.RemainingHoursReminder), status.RemainingWorkTimePeriod());
                        ShowMessage(message, "Start Visit", "OK", null, b => CheckOverAuthCallback(true, carePlan));
                    }
                    else
                    {
                        CheckOverAuthCallback(true, carePlan);
                    }
                }
                else
                {
                    CheckOverAuthCallback(true, carePlan);
                }
            }
            else
            {
                CheckOverAuthCallback(true, carePlan);
            }
            return true;
        }

        /// <summary>
        /// Not filled in this class and starts empty. While it stays empty, every check with a
        /// non-zero warning count finds no status and proceeds.
        /// </summary>
        protected List<AuthorizationCheckStatus> _AuthorizationStatuses = new List<AuthorizationCheckStatus>();

        public VisitSelectionBaseViewModel()
        {
        }

        public string HeaderText => "Select Client";

        public int ActualWidth => 0;
    }
}
