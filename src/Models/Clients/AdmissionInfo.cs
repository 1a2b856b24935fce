/*
 * Wraps one Client and one Admission as a read-only view that combines the admission identifiers
 * with the client's name and room fields. Nothing is copied: every property reads through to the
 * wrapped objects, so later changes to them show here, and both must be non-null before any
 * property is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxnoTo.EltaNix.Common.Extensions;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class AdmissionInfo
    {
        private Client _Client;
        private Admission _Admission;

        public AdmissionInfo(Client c, Admission a)
        {
            var client = c;
            var admission = a;

            this._Client = client;
            this._Admission = admission;
        }

        public Guid AdmissionID
        {
            get
            {
                return this._Admission.Id;
            }
        }

        public int AdmissionUID
        {
            get
            {
                return this._Admission.AdmissionUID;
            }
        }

        public int ClientUID
        {
            get
            {
                return this._Client.ClientUID;
            }
        }

        public string FirstName
        {
            get
            {
                return this._Client.FirstName;
            }
        }

        public string MiddleName
        {
            get
            {
                return this._Client.MiddleName;
            }
        }

        public string LastName
        {
            get
            {
                return this._Client.LastName;
            }
        }

        public string RoomNumber
        {
            get
            {
                return this._Client.RoomNumber;
            }
        }

        public string FullName
        {
            get
            {
                // Filters the three name parts with NotNullOrEmpty and joins the survivors with a
                // single space through ToSeparatedString, so a missing middle name leaves no
                // double space.
                return new List<string>()
                {
                    this._Client.FirstName,
                    this._Client.MiddleName,
                    this._Client.LastName
                }
                .Where(x => x.NotNullOrEmpty())
                .ToSeparatedString(" ");
            }
        }
    }
}
