/*
 * Plain data object carrying a domain name, UserUID, device UUID, user name and application name,
 * with no behavior.
 */
using System;

namespace IxnoTo.EltaNix.Services
{
    public class GeneratePortalTokenModel
    {
        public string DomainName { get; set; }

        public int UserUID { get; set; }

        public Guid DeviceUUID { get; set; }

        public string UserName { get; set; }

        public string Application { get; set; }
    }
}
