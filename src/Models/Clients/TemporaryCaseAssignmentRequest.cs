/*
 * Carries the worker, client and device identifiers for a temporary case assignment request.
 */
using System;
using System.Net.Http;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class TemporaryCaseAssignmentRequest
    {
        public TemporaryCaseAssignmentRequest()
        {
        }

        public int WorkerUID { get; set; }
        public int ClientUID { get; set; }
        public Guid DeviceUUID { get; set; }

        
    }
}
