// The agency server stand-in's endpoints: MobileAuth/* (login, registration, password recovery, ping) without a
// token, and MobileConfiguration/* with the bearer JWT issued at login. Bodies are Newtonsoft JSON as the app
// sends them (PascalCase, enums as numbers).
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace AgencyServer
{
    public static class ServerApp
    {
        public const string DefaultUrl = "http://localhost:5080";

        public static WebApplication Create(string url = DefaultUrl, TextWriter log = null, string seedPath = null)
        {
            var builder = WebApplication.CreateSlimBuilder();
            builder.WebHost.UseUrls(url);
            builder.Logging.ClearProviders();
            var app = builder.Build();
            var store = new Store(seedPath ?? Path.Combine(AppContext.BaseDirectory, "seed.json"), log);
            var key = new SymmetricSecurityKey(RandomNumberGenerator.GetBytes(32));
            Map(app, store, key);
            return app;
        }

        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebApplication, Store> Stores = new();

        /// <summary>The data of a running server (tests look at what it kept).</summary>
        public static Store StoreOf(WebApplication app) => Stores.TryGetValue(app, out var store) ? store : null;

        private static IResult Json(object value) => Results.Content(JsonConvert.SerializeObject(value), "application/json");

        private static async Task<JObject> Body(HttpRequest request)
        {
            using var reader = new StreamReader(request.Body);
            var text = await reader.ReadToEndAsync();
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static void Map(WebApplication app, Store store, SymmetricSecurityKey key)
        {
            Stores.Add(app, store);

            // Anonymous endpoints
            void Auth(string name, Func<JObject, JObject> handler) => app.MapPost("/MobileAuth/" + name, async (HttpRequest request) =>
            {
                var body = await Body(request);
                lock (store.Lock)
                {
                    return Json(handler(body));
                }
            });

            // Endpoints that need the worker's token
            void Config(string name, Func<JObject, JObject, object> handler) => app.MapPost("/MobileConfiguration/" + name, async (HttpRequest request) =>
            {
                var worker = Caller(request, store, key);
                if (worker == null)
                {
                    return Results.Unauthorized();
                }
                var body = await Body(request);
                lock (store.Lock)
                {
                    return Json(handler(worker, body));
                }
            });

            app.MapGet("/MobileAuth/Ping", () => Json(new { Time = DateTime.UtcNow }));

            Auth("Authenticate", c => Login(store, key, c));

            Auth("RegisterValidateAccessCodeAndRegistrationID", r =>
            {
                var worker = store.Table("Workers").FirstOrDefault(w => string.Equals((string)w["AccessCode"], ((string)r["AccessCode"])?.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals((string)r["DomainName"], (string)store.Enterprise["DomainNames"], StringComparison.OrdinalIgnoreCase)
                    && string.Equals((string)w["FirstName"], ((string)r["FirstName"])?.Trim(), StringComparison.OrdinalIgnoreCase)
                    && string.Equals((string)w["LastName"], ((string)r["LastName"])?.Trim(), StringComparison.OrdinalIgnoreCase));
                if (worker == null)
                {
                    return new JObject { ["Status"] = -1 };
                }
                if ((bool?)worker["Registered"] ?? true)
                {
                    return new JObject { ["Status"] = -4 };
                }
                return new JObject
                {
                    ["Status"] = 1,
                    ["FullName"] = Store.Name(worker),
                    ["EnterpriseUID"] = store.EnterpriseUID,
                    ["WorkerUID"] = worker["WorkerUID"],
                    ["UserUID"] = worker["UserUID"],
                    ["Enterprise"] = store.Enterprise
                };
            });

            JObject Registering(JObject r) => store.Table("Workers").FirstOrDefault(w => (int)w["UserUID"] == (int?)r["UserUID"] && (int)w["WorkerUID"] == (int?)r["WorkerUID"] && !((bool?)w["Registered"] ?? true));

            Auth("RegisterValidateUserNameAndPassword", r =>
            {
                var worker = Registering(r);
                var userName = ((string)r["UserName"])?.Trim();
                if (worker == null)
                {
                    return new JObject { ["Status"] = -1 };
                }
                if (string.IsNullOrWhiteSpace(userName) || userName.Length <= 4)
                {
                    return new JObject { ["Status"] = -2 };
                }
                if (store.Table("Workers").Any(w => w != worker && string.Equals((string)w["UserName"], userName, StringComparison.OrdinalIgnoreCase)))
                {
                    return new JObject { ["Status"] = -3 };
                }
                if (string.IsNullOrEmpty((string)r["Password1"]) || (string)r["Password1"] != (string)r["Password2"])
                {
                    return new JObject { ["Status"] = 0, ["Message"] = "The passwords do not match." };
                }
                worker["UserName"] = userName;
                worker["Password"] = r["Password1"];
                return new JObject { ["Status"] = 2 };
            });

            Auth("RegisterUpdateContact", r =>
            {
                var worker = Registering(r);
                if (worker == null)
                {
                    return new JObject { ["Status"] = -1 };
                }
                worker["PhoneNumber"] = r["PhoneNumber"];
                worker["EMail"] = r["EMailAddress"];
                return new JObject { ["Status"] = 3 };
            });

            Auth("RegisterUpdateTermsOfUse", r =>
            {
                var worker = Registering(r);
                if (worker == null || ((short?)r["TermsOfUseVersion"] ?? 0) < 1 || worker["UserName"]?.Type != JTokenType.String)
                {
                    return new JObject { ["Status"] = -1 };
                }
                worker["Registered"] = true;
                worker["AccessCode"] = null;
                store.Log($"registration of {worker["UserName"]} completed");
                return new JObject { ["Status"] = 4 };
            });

            Auth("RegisterCompletion", r => new JObject { ["Status"] = store.WorkerByUID((int?)r["UserUID"] ?? 0)?["Registered"]?.Value<bool>() == true ? 4 : -1 });

            Auth("UnlockRequest", u =>
            {
                var worker = store.Worker((string)u["DomainName"], (string)u["UserName"]);
                if (worker == null || !string.Equals((string)worker["FirstName"], ((string)u["FirstName"])?.Trim(), StringComparison.OrdinalIgnoreCase))
                {
                    return new JObject { ["Status"] = 0 };
                }
                return new JObject { ["Status"] = 2, ["EMailAddress"] = worker["EMail"], ["PhoneNumber"] = worker["PhoneNumber"] };
            });

            Auth("UnlockRequestSubmit", u =>
            {
                var worker = store.Worker((string)u["DomainName"], (string)u["UserName"]);
                if (worker == null)
                {
                    return new JObject { ["Status"] = 0 };
                }
                var reset = store.StartReset(worker, (int?)u["Method"] ?? 0);
                return new JObject { ["Status"] = 3, ["PasswordResetUID"] = reset["PasswordResetUID"], ["PasswordResetID"] = reset["PasswordResetID"] };
            });

            Auth("UnlockRequestSubmitCode", u =>
            {
                var reset = store.Reset(u);
                if (reset == null || (string)reset["Code"] != ((string)u["UnlockCode"])?.Trim())
                {
                    return new JObject { ["Status"] = 1 };
                }
                reset["Verified"] = true;
                return new JObject { ["Status"] = 4, ["PasswordResetUID"] = reset["PasswordResetUID"], ["PasswordResetID"] = reset["PasswordResetID"] };
            });

            Auth("PasswordResetUpdatePassword", u =>
            {
                var reset = store.Reset(u);
                if (reset == null || !(bool)reset["Verified"] || string.IsNullOrEmpty((string)u["Password1"]) || (string)u["Password1"] != (string)u["Password2"])
                {
                    return new JObject { ["Status"] = 6 };
                }
                var worker = store.WorkerByUID((int)reset["UserUID"]);
                worker["Password"] = u["Password1"];
                worker["Locked"] = false;
                reset["Expires"] = DateTime.UtcNow;
                store.Log($"password of {worker["UserName"]} changed");
                return new JObject { ["Status"] = 5 };
            });

            Config("SyncData", (worker, request) =>
            {
                var deviceUUID = (Guid?)request["DeviceUUID"] ?? Guid.Empty;
                store.Devices[deviceUUID] = new JObject
                {
                    ["DeviceUUID"] = deviceUUID,
                    ["PhoneNumber"] = request["DevicePhoneNumber"],
                    ["Description"] = request["DeviceDescription"],
                    ["AssignmentType"] = request["DeviceAssignmentType"],
                    ["UserUID"] = worker["UserUID"]
                };
                store.ReceiveVisits(request["Visits"] as JArray, request["NotificationHistory"] as JArray);
                return store.SyncResponse(worker, request);
            });

            Config("SearchClients", (worker, search) =>
            {
                var name = ((string)search["Name"] ?? "").Trim();
                return new JArray(
                    from client in store.Table("Clients")
                    where name.Length > 0 && ($"{client["FirstName"]} {client["LastName"]}").Contains(name, StringComparison.OrdinalIgnoreCase)
                    from admission in store.Table("Admissions")
                    where (int)admission["ClientUID"] == (int)client["ClientUID"] && (Store.Date(admission["DischargeDate"]) ?? DateTime.MaxValue) >= DateTime.Today
                    select new JObject
                    {
                        ["ClientUID"] = client["ClientUID"],
                        ["AdmissionUID"] = admission["AdmissionUID"],
                        ["FirstName"] = client["FirstName"],
                        ["LastName"] = client["LastName"],
                        ["MiddleName"] = client["MiddleName"],
                        ["BirthDate"] = client["BirthDate"],
                        ["City"] = client["City"],
                        ["State"] = client["State"]
                    });
            });

            Config("Client", (worker, search) =>
            {
                var clientUID = (int)search["ClientUID"];
                var admission = store.Table("Admissions").FirstOrDefault(a => (int)a["AdmissionUID"] == (int)search["AdmissionUID"] && (int)a["ClientUID"] == clientUID);
                return new JObject
                {
                    ["Status"] = admission == null ? 2 : 1,
                    ["Clients"] = new JArray(store.Table("Clients").Where(c => (int)c["ClientUID"] == clientUID)),
                    ["ClientAddresses"] = new JArray(store.Table("ClientAddresses").Where(a => (int)a["EntityUID"] == clientUID)),
                    ["AdmissionCarePlans"] = admission?["CarePlans"] ?? new JArray()
                };
            });

            Config("SearchCarePlans", (worker, search) =>
                store.Table("Admissions").FirstOrDefault(a => (int)a["AdmissionUID"] == (int)search["AdmissionUID"])?["CarePlans"] ?? new JArray());

            Config("SearchAvailableShifts", (worker, search) =>
            {
                var open = store.Table("Schedule").Where(s => (int)s["WorkerUID"] == 0 && (int)s["ScheduleStatus"] == 0 && Store.Date(s["StartDate"]) >= DateTime.Now).ToList();
                var clients = open.Select(s => (int)s["ClientUID"]).ToHashSet();
                return new JObject
                {
                    ["ScheduleItems"] = new JArray(open),
                    ["SchedulingPreferences"] = new JArray(store.Table("SchedulingPreferences").Where(p => clients.Contains((int)p["ClientUID"])))
                };
            });

            Config("AssignShift", (worker, request) =>
            {
                var item = store.Table("Schedule").FirstOrDefault(s => (Guid)s["SyncID"] == (Guid)request["ID"] && (long)s["ScheduleItemUID"] == (long)request["ScheduleItemUID"]);
                if (item == null || (int)item["WorkerUID"] != 0)
                {
                    return new { IsSuccess = false };
                }
                item["WorkerUID"] = worker["WorkerUID"];
                item["WorkerName"] = Store.Name(worker);
                item["ScheduleStatus"] = 1;
                store.Log($"shift {item["ScheduleItemUID"]} assigned to {worker["UserName"]}");
                return new { IsSuccess = true };
            });

            Config("AddTemporaryCaseAssignment", (worker, request) =>
            {
                var clientUID = (int)request["ClientUID"];
                if (store.Client(clientUID) == null || (int)request["WorkerUID"] != (int)worker["WorkerUID"])
                {
                    return new { IsSuccess = false };
                }
                if (!store.Table("CaseAssignments").Any(c => (int)c["WorkerUID"] == (int)worker["WorkerUID"] && (int)c["ClientUID"] == clientUID))
                {
                    store.Tables["CaseAssignments"].Add(new JObject
                    {
                        ["SyncID"] = Guid.NewGuid(),
                        ["CaseAssignmentUID"] = store.NextUID(),
                        ["WorkerUID"] = worker["WorkerUID"],
                        ["ClientUID"] = clientUID,
                        ["EnterpriseUID"] = store.EnterpriseUID
                    });
                    store.Log($"temporary case assignment of client {clientUID} to {worker["UserName"]}");
                }
                return new { IsSuccess = true };
            });

            Config("GenerateMobilePortalToken", (worker, request) =>
            {
                if ((int?)request["UserUID"] != (int)worker["UserUID"])
                {
                    return new JObject { ["MobilePortalTokenUID"] = 0 };
                }
                var token = new JObject { ["MobilePortalTokenUID"] = store.NextUID(), ["Token1"] = Guid.NewGuid(), ["Token2"] = Guid.NewGuid(), ["UserUID"] = worker["UserUID"] };
                store.PortalTokens.Add(token);
                return token;
            });

            app.MapGet("/MobileConfiguration/GetGroupClientRescheduleOptions/{scheduleItemUID}", (HttpRequest request, long scheduleItemUID) =>
            {
                if (Caller(request, store, key) == null)
                {
                    return Results.Unauthorized();
                }
                lock (store.Lock)
                {
                    var original = store.Table("Schedule").FirstOrDefault(s => (long)s["ScheduleItemUID"] == scheduleItemUID);
                    return Json(new JArray(store.Table("Schedule").Where(s => original != null && s != original
                        && (int)s["ClientUID"] == (int)original["ClientUID"] && (int)s["ScheduleStatus"] == 1 && Store.Date(s["StartDate"]) > DateTime.Now)));
                }
            });

            Config("RescheduleGroupClient", (worker, request) =>
            {
                var from = store.Table("Schedule").FirstOrDefault(s => (long)s["ScheduleItemUID"] == (long)request["OriginalScheduleItemUID"]);
                var to = store.Table("Schedule").FirstOrDefault(s => (long)s["ScheduleItemUID"] == (long)request["NewScheduleItemUID"]);
                var member = (from?["ScheduleGroupAdmissions"] as JArray)?.FirstOrDefault(g => (int)g["AdmissionUID"] == (int)request["AdmissionUID"]);
                if (to == null || member == null)
                {
                    return false;
                }
                member.Remove();
                member["ScheduleItemEntityUID"] = to["ScheduleItemUID"];
                ((JArray)(to["ScheduleGroupAdmissions"] ??= new JArray())).Add(member);
                store.Log($"group client admission {request["AdmissionUID"]} moved from {request["OriginalScheduleItemUID"]} to {request["NewScheduleItemUID"]}");
                return true;
            });
        }

        /// <summary>Checks the login: user, password (or the device's biometric login), account state.</summary>
        private static JObject Login(Store store, SymmetricSecurityKey key, JObject credentials)
        {
            if (string.IsNullOrWhiteSpace((string)credentials["UserName"]))
            {
                return new JObject { ["Status"] = -3 };
            }
            var worker = store.Worker((string)credentials["DomainName"], (string)credentials["UserName"]);
            if (worker == null || !((bool?)worker["Registered"] ?? true))
            {
                return new JObject { ["Status"] = -1 };
            }
            if ((bool?)worker["Locked"] ?? false)
            {
                return new JObject { ["Status"] = -4 };
            }
            var biometric = (bool?)credentials["IsBiometric"] ?? false;
            if (biometric)
            {
                if ((int?)credentials["UserUID"] != (int)worker["UserUID"] || (Guid?)credentials["SyncID"] != (Guid)worker["SyncID"])
                {
                    return new JObject { ["Status"] = -1 };
                }
            }
            else if ((string)credentials["Password"] != (string)worker["Password"])
            {
                return new JObject { ["Status"] = -2 };
            }
            var expires = DateTime.UtcNow.AddHours(10);
            var token = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                claims: new[]
                {
                    new Claim("UserUID", (string)worker["UserUID"]),
                    new Claim("WorkerUID", (string)worker["WorkerUID"]),
                    new Claim("EnterpriseUID", store.EnterpriseUID.ToString()),
                    new Claim("SyncID", (string)worker["SyncID"]),
                    new Claim("DomainName", (string)store.Enterprise["DomainNames"])
                },
                expires: expires,
                signingCredentials: new SigningCredentials(key, SecurityAlgorithms.HmacSha256)));
            var deviceTime = new DateTime((long?)credentials["DeviceTime"] ?? DateTime.UtcNow.Ticks, DateTimeKind.Utc);
            store.Log($"{worker["UserName"]} logged in{(biometric ? " by biometrics" : "")}");
            return new JObject
            {
                ["Status"] = biometric ? 2 : 1,
                ["DeviceTimeDiscrepency"] = Math.Abs((deviceTime - DateTime.UtcNow).TotalMinutes) > 10,
                ["User"] = new JObject
                {
                    ["Id"] = 1,
                    ["UserUID"] = worker["UserUID"],
                    ["EnterpriseUID"] = store.EnterpriseUID,
                    ["UserName"] = worker["UserName"],
                    ["EMail"] = worker["EMail"],
                    ["FirstName"] = worker["FirstName"],
                    ["LastName"] = worker["LastName"],
                    ["LoginTime"] = DateTime.Now,
                    ["Roles"] = worker["Roles"],
                    ["Disciplines"] = worker["Disciplines"],
                    ["EnterpriseName"] = store.Enterprise["Description"],
                    ["DomainName"] = store.Enterprise["DomainNames"],
                    ["WorkerUID"] = worker["WorkerUID"],
                    ["Token"] = token,
                    ["SyncID"] = worker["SyncID"],
                    ["ExpirationTime"] = expires.ToLocalTime()
                },
                ["Enterprise"] = store.Enterprise,
                ["Support"] = store.Support
            };
        }

        /// <summary>The worker named by a valid bearer token, or null.</summary>
        private static JObject Caller(HttpRequest request, Store store, SymmetricSecurityKey key)
        {
            var header = (string)request.Headers.Authorization;
            if (header == null || !header.StartsWith("Bearer "))
            {
                return null;
            }
            try
            {
                var principal = new JwtSecurityTokenHandler().ValidateToken(header.Substring(7), new TokenValidationParameters
                {
                    IssuerSigningKey = key,
                    ValidateIssuer = false,
                    ValidateAudience = false,
                    ClockSkew = TimeSpan.Zero
                }, out _);
                lock (store.Lock)
                {
                    return store.WorkerByUID(int.Parse(principal.FindFirst("UserUID").Value));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
