// The agency server stand-in's data: loaded at start from seed.json (dates relative to today), kept in memory,
// and every answer computed from it and from what the app sends.
using System.Globalization;
using System.Security.Cryptography;
using Newtonsoft.Json.Linq;

namespace AgencyServer
{
    public class Store
    {
        private readonly object _Lock = new object();
        private readonly TextWriter _Log;
        private int _NextUID = 900000;

        public Store(string seedPath, TextWriter log)
        {
            _Log = log ?? TextWriter.Null;
            var seed = JObject.Parse(File.ReadAllText(seedPath));
            Resolve(seed);
            Enterprise = (JObject)seed["Enterprise"];
            Support = (JObject)seed["MobileSupport"];
            Support["Id"] = EnterpriseUID;
            foreach (var name in new[] { "Workers", "Clients", "ClientAddresses", "ClientPhones", "CarePlans", "CarePlanTasks", "Admissions", "CaseAssignments",
                "Employment", "WorkWeeks", "ScoringMethods", "Schedule", "SchedulingPreferences", "Visits" })
            {
                Tables[name] = ((JArray)seed[name] ?? new JArray()).Cast<JObject>().ToList();
            }
            foreach (var visit in Tables["Visits"])
            {
                visit["StartTimeUTC"] = Date(visit["VisitStart"]).Value.ToUniversalTime().Ticks;
                visit["EndTimeUTC"] = Date(visit["VisitEnd"]).Value.ToUniversalTime().Ticks;
                Visits[(Guid)visit["Id"]] = visit;
            }
        }

        public JObject Enterprise { get; }
        public JObject Support { get; }
        public int EnterpriseUID => (int)Enterprise["EnterpriseUID"];
        public Dictionary<string, List<JObject>> Tables { get; } = new Dictionary<string, List<JObject>>();
        public Dictionary<Guid, JObject> Visits { get; } = new Dictionary<Guid, JObject>();
        public Dictionary<Guid, JObject> Devices { get; } = new Dictionary<Guid, JObject>();
        public List<JObject> Notifications { get; } = new List<JObject>();
        public List<JObject> PortalTokens { get; } = new List<JObject>();
        private readonly List<JObject> _Resets = new List<JObject>();

        public object Lock => _Lock;

        public int NextUID() => Interlocked.Increment(ref _NextUID);

        public void Log(string line)
        {
            lock (_Log)
            {
                _Log.WriteLine($"[server] {line}");
                _Log.Flush();
            }
        }

        /// <summary>Replaces "@today+N [HH:mm]" and "@now+Nh" with local date-times, so that the seed stays current.</summary>
        private static void Resolve(JToken token)
        {
            foreach (var value in ((JContainer)token).DescendantsAndSelf().OfType<JValue>().Where(v => v.Type == JTokenType.String && ((string)v).StartsWith("@")).ToList())
            {
                var text = ((string)value).Substring(1);
                DateTime date;
                if (text.StartsWith("now"))
                {
                    var now = DateTime.Now;
                    date = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0).AddHours(double.Parse(text.Substring(3).TrimEnd('h'), CultureInfo.InvariantCulture));
                }
                else
                {
                    var parts = text.Substring(5).Split(' ');
                    date = DateTime.Today.AddDays(int.Parse(parts[0], CultureInfo.InvariantCulture));
                    if (parts.Length > 1)
                    {
                        date = date.Add(TimeSpan.Parse(parts[1], CultureInfo.InvariantCulture));
                    }
                }
                value.Value = date.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
            }
        }

        public static DateTime? Date(JToken token) => token == null || token.Type == JTokenType.Null ? null : (DateTime?)token.ToObject<DateTime>();

        public IEnumerable<JObject> Table(string name) => Tables[name];

        public JObject Worker(string domain, string userName) =>
            string.Equals(domain?.Trim(), (string)Enterprise["DomainNames"], StringComparison.OrdinalIgnoreCase)
                ? Table("Workers").FirstOrDefault(w => string.Equals((string)w["UserName"], userName?.Trim(), StringComparison.OrdinalIgnoreCase))
                : null;

        public JObject WorkerByUID(int userUID) => Table("Workers").FirstOrDefault(w => (int)w["UserUID"] == userUID);

        public JObject Client(int clientUID) => Table("Clients").FirstOrDefault(c => (int)c["ClientUID"] == clientUID);

        public string ClientName(int clientUID)
        {
            var client = Client(clientUID);
            return client == null ? "" : $"{client["FirstName"]} {client["LastName"]}";
        }

        public static string Name(JObject worker) => $"{worker["FirstName"]} {worker["LastName"]}";

        #region Sync

        /// <summary>The clients whose data the worker gets: case assignments, employments, the schedule, and the members of their groups.</summary>
        public HashSet<int> ClientsOf(int workerUID)
        {
            var clients = new HashSet<int>(Table("CaseAssignments").Where(c => (int)c["WorkerUID"] == workerUID).Select(c => (int)c["ClientUID"]));
            clients.UnionWith(Table("Employment").Where(e => (int)e["WorkerUID"] == workerUID).Select(e => (int)e["ClientUID"]));
            clients.UnionWith(Table("Schedule").Where(s => (int)s["WorkerUID"] == workerUID).Select(s => (int)s["ClientUID"]));
            var members = Table("Admissions").Where(a => (a["GroupClientUIDs"] as JArray)?.Any(g => clients.Contains((int)g)) == true).Select(a => (int)a["ClientUID"]);
            clients.UnionWith(members.ToList());
            return clients;
        }

        /// <summary>Keeps the uploaded visits (upsert by Id) and moves their schedule items along.</summary>
        public void ReceiveVisits(JArray visits, JArray notifications)
        {
            foreach (JObject visit in visits ?? new JArray())
            {
                var id = (Guid)visit["Id"];
                var state = (int)visit["EVVState"];
                if (state == 8)
                {
                    visit["VisitStatus"] = 1;
                }
                Visits[id] = visit;
                Log($"visit {id} received: state {state}, client {visit["ClientUID"]}, tasks {(visit["TaskCodes"] as JArray)?.Count ?? 0}, " +
                    $"client signature {(visit["ClientSignature"]?.Type == JTokenType.String ? "yes" : "no")}, worker signature {(visit["WorkerSignature"]?.Type == JTokenType.String ? "yes" : "no")}");
                var item = Table("Schedule").FirstOrDefault(s => (long)s["ScheduleItemUID"] == (long?)visit["ScheduleItemUID"] && (long)s["ScheduleItemUID"] != 0);
                if (item != null)
                {
                    item["ScheduleStatus"] = state == -2 ? 1 : state >= 6 ? 4 : 3;
                }
            }
            foreach (JObject notification in notifications ?? new JArray())
            {
                Notifications.RemoveAll(n => (int)n["ID"] == (int)notification["ID"] && (string)n["VisitId"] == (string)notification["VisitId"]);
                Notifications.Add(notification);
            }
        }

        /// <summary>What SyncData answers: the worker's complete current data.</summary>
        public JObject SyncResponse(JObject worker, JObject request)
        {
            var workerUID = (int)worker["WorkerUID"];
            var clients = ClientsOf(workerUID);
            var admissions = Table("Admissions").Where(a => clients.Contains((int)a["ClientUID"])).ToList();
            var yesterday = DateTime.Today.AddDays(-1);
            var visits = Visits.Values.Where(v => (int)v["WorkerUID"] == workerUID && Date(v["VisitStart"]) >= DateTime.Today.AddDays(-31)).Select(v =>
            {
                var copy = (JObject)v.DeepClone();
                copy.Remove("TaskCodes");
                copy.Remove("GroupClients");
                copy["SyncVersion"] = copy["CurrentVersion"];
                return copy;
            }).ToList();
            return new JObject
            {
                ["Status"] = 1,
                ["EnableBiometricAuth"] = (bool?)worker["EnableBiometricAuth"] ?? false,
                ["Clients"] = new JArray(Table("Clients").Where(c => clients.Contains((int)c["ClientUID"]))),
                ["Admissions"] = new JArray(admissions),
                ["ClientAddresses"] = new JArray(Table("ClientAddresses").Where(a => clients.Contains((int)a["EntityUID"]))),
                ["ClientPhones"] = new JArray(Table("ClientPhones").Where(p => clients.Contains((int)p["EntityUID"]))),
                ["CaseAssignments"] = new JArray(Table("CaseAssignments").Where(c => (int)c["WorkerUID"] == workerUID)),
                ["Employment"] = new JArray(Table("Employment").Where(e => (int)e["WorkerUID"] == workerUID)),
                ["CarePlans"] = new JArray(Table("CarePlans")),
                ["CarePlanTasks"] = new JArray(Table("CarePlanTasks")),
                ["Schedule"] = new JArray(Table("Schedule").Where(s => (int)s["WorkerUID"] == workerUID && Date(s["StartDate"]) >= yesterday && Date(s["StartDate"]) < DateTime.Today.AddDays(30))),
                ["WorkWeekConfiguration"] = new JArray(Table("WorkWeeks").Where(w => (int)w["WorkerUID"] == workerUID)),
                ["AuthorizationUtilization"] = new JArray(admissions.SelectMany(Utilization)),
                ["Visits"] = new JArray(visits),
                ["VisitDetails"] = new JArray(visits.Where(v => (int)v["VisitStatus"] == 1 && Date(v["VisitEnd"]) != null).Select(Detail)),
                ["CarePlanInterventionScoringMethods"] = new JArray(Table("ScoringMethods"))
            };
        }

        /// <summary>The paid part of a completed visit.</summary>
        private static JObject Detail(JObject visit)
        {
            var start = Date(visit["ModifiedStartTime"]) ?? Date(visit["VisitStart"]).Value;
            var end = Date(visit["ModifiedEndTime"]) ?? Date(visit["VisitEnd"]).Value;
            return new JObject
            {
                ["Id"] = visit["Id"],
                ["ServiceTransactionDetailUID"] = Math.Abs(((Guid)visit["Id"]).GetHashCode()),
                ["TransactionID"] = visit["Id"],
                ["StartTime"] = start,
                ["EndTime"] = end,
                ["Quantity"] = Math.Round((decimal)(end - start).TotalHours, 2),
                ["Status"] = 1,
                ["ServiceAbbreviation"] = visit["ServiceDescription"],
                ["IsPayable"] = true
            };
        }

        /// <summary>How much of each authorization the admission has used in the period that holds today.</summary>
        private IEnumerable<JObject> Utilization(JObject admission)
        {
            foreach (JObject auth in admission["Authorizations"] as JArray ?? new JArray())
            {
                var period = (int)auth["TimePeriod"];
                var start = period == 0 ? DateTime.Today : period == 1 ? DateTime.Today.AddDays(-(int)DateTime.Today.DayOfWeek) : new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                var end = period == 0 ? start.AddDays(1) : period == 1 ? start.AddDays(7) : start.AddMonths(1);
                var used = Visits.Values.Where(v => (int)v["AdmissionUID"] == (int)admission["AdmissionUID"] && (int)v["VisitStatus"] == 1)
                    .Select(Detail).Where(d => Date(d["StartTime"]) >= start && Date(d["StartTime"]) < end).Sum(d => (decimal)d["Quantity"]);
                var allowed = (decimal)auth["Quantity"];
                yield return new JObject
                {
                    ["ClientUID"] = admission["ClientUID"],
                    ["AdmissionUID"] = admission["AdmissionUID"],
                    ["ServiceUID"] = auth["ServiceUID"],
                    ["TimePeriodDescription"] = period == 0 ? "DY" : period == 1 ? "WK" : "MO",
                    ["UnitOfMeasureDescription"] = "HR",
                    ["ActualUnits"] = used,
                    ["BalanceUnits"] = allowed - used,
                    ["QtyAllowed"] = allowed,
                    ["DtlBegDate"] = auth["StartDate"],
                    ["DtlEndDate"] = auth["EndDate"],
                    ["StartDate"] = start,
                    ["EndDate"] = end,
                    ["BillingUnitsPerServiceUnit"] = 1,
                    ["ServiceAbbreviation"] = auth["ServiceID"],
                    ["ServiceDescription"] = auth["ServiceID"],
                    ["EnterpriseUID"] = EnterpriseUID
                };
            }
        }

        #endregion

        #region Password recovery

        public JObject StartReset(JObject worker, int method)
        {
            var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6");
            var reset = new JObject { ["PasswordResetUID"] = NextUID(), ["PasswordResetID"] = Guid.NewGuid(), ["UserUID"] = worker["UserUID"], ["Code"] = code, ["Expires"] = DateTime.UtcNow.AddMinutes(15), ["Verified"] = false };
            _Resets.Add(reset);
            Log($"unlock code for {worker["UserName"]} sent by {(method == 1 ? "text to " + worker["PhoneNumber"] : "e-mail to " + worker["EMail"])}: {code}");
            return reset;
        }

        public JObject Reset(JObject request) => _Resets.FirstOrDefault(r => (int)r["PasswordResetUID"] == (int?)request["PasswordResetUID"] && (Guid)r["PasswordResetID"] == (Guid?)request["PasswordResetID"] && (DateTime)r["Expires"] > DateTime.UtcNow);

        #endregion
    }
}
