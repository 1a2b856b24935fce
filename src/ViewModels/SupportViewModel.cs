/*
 * Holds an enterprise's support contact details for a support screen. The constructor loads the
 * MobileSupport record for the current user's enterprise once. A thrown error or a missing user
 * replaces it with an empty MobileSupport. The Has flags report which contact fields are
 * non-blank, so a view can hide empty ones.
 */
using System;

using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Services;

namespace IxnoTo.EltaNix.ViewModels
{
    public class SupportViewModel : BaseViewModel
    {

        private MobileSupport _Enterprise;
        public MobileSupport Enterprise
        {
            get
            {
                return _Enterprise;
            }
        }

        public SupportViewModel() : base()
        {
 
            // Both the service and its current user must exist before the enterprise id can be
            // read.
            if(AuthenticationService != null && AuthenticationService.CurrentUser != null)
            { 
                var enterpriseUID = AuthenticationService.CurrentUser.EnterpriseUID;

                try
                {
                    _Enterprise = MobileSupportFactory.GetForEnterprise(Database, enterpriseUID);
                }
                catch(Exception ex)
                {
                    // A load failure leaves an empty record, so the Has flags read false instead
                    // of failing.
                    _Enterprise = new MobileSupport();
                    ExceptionHandler.TrackError(ex);
                }
            }
            else
            {
                _Enterprise = new MobileSupport();
                // Logged as an event rather than an error, since no exception occurred.
                ExceptionHandler.TrackEvent("Authentication Service is null or Current User Is Null"); 
            }

        }
         
        /// <summary>
        /// Each Has flag is true only when the matching field has non-whitespace text.
        /// </summary>
        public bool HasWebSite
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Enterprise.SupportWebSite); 
            }
        }

        public bool HasPhone
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Enterprise.SupportPhoneNumber);
            }
        }

        public bool HasEMail
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Enterprise.SupportEMail);
            }
        }


        public bool HasMessage
        {
            get
            {
                return !string.IsNullOrWhiteSpace(Enterprise.SupportMessage);
            }
        }
    }
}
