/*
 * Carries a numeric token record identifier together with a pair of GUID tokens.
 */
using System;

#nullable disable

namespace IxnoTo.EltaNix.Models.Account
{
    public class MobilePortalToken
    {
        public long MobilePortalTokenUID { get; set; }
        public Guid Token1 { get; set; }
        public Guid Token2 { get; set; }

    }
}
