/*
 * Checks what login and sync do to the local Database. Login pulls the worker's data from the fake
 * server Store, an expired token blocks sync, and sync removes old visits and schedule items. The
 * last two tests log in and alter data. They then pick an assignment type and continue through
 * device configuration before tapping SyncCommand.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;

namespace IxnoTo.EltaNix.Tests
{
    public class SyncTests : AppTest
    {
        [Fact]
        public void LoginFillsTheDatabaseWithTheWorkersData()
        {
            Login();

            var clients = ClientFactory.GetCaseAssignments(Database, 501, 100).Select(c => c.ClientUID).ToList();
            Assert.Contains(1001, clients);
            Assert.Contains(1002, clients);
            // Client 1003 must not arrive at login. The expired-token test later assigns it on the
            // server so that it can detect whether a sync went through.
            Assert.DoesNotContain(1003, clients);
            var plans = AdmissionFactory.GetForClientUID(Database, 1002, false, 100).SelectMany(a => AdmissionCarePlanFactory.GetForAdmission(Database, a.Id)).Select(p => p.Description).ToList();
            Assert.Contains("Independent Living Goals", plans);
            var schedule = ScheduleItemFactory.GetWorkerSchedule(Database, 501, 100, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30));
            Assert.Contains(schedule, s => s.ScheduleItemUID == 7001 && s.ClientUID == 1001);
            Assert.DoesNotContain(schedule, s => s.ScheduleItemUID == 7005);
            Assert.True(UserFactory.GetForDomainAndUser(Database, Domain, UserName).LastSyncTimeUTC > 0);
            Assert.NotNull(MobileSupportFactory.GetForDomainName(Database, Domain));
        }

        [Fact]
        public void AnExpiredTokenKeepsTheAppFromTheServer()
        {
            Login();
            // The token's validity window ended a minute ago. It replaces the stored token, so the
            // next sync runs with it.
            var expired = new System.IdentityModel.Tokens.Jwt.JwtSecurityTokenHandler().WriteToken(
                new System.IdentityModel.Tokens.Jwt.JwtSecurityToken(notBefore: DateTime.UtcNow.AddHours(-11), expires: DateTime.UtcNow.AddMinutes(-1)));
            var user = UserFactory.GetForDomainAndUser(Database, Domain, UserName);
            user.Token = expired;
            Database.Connection.Update(user);
            var lastSync = user.LastSyncTimeUTC;
            // This new server-side assignment for client 1003 acts as a marker: it would reach the
            // device only if the sync succeeded.
            Store.Tables["CaseAssignments"].Add(new Newtonsoft.Json.Linq.JObject { ["SyncID"] = Guid.NewGuid(), ["CaseAssignmentUID"] = 1, ["WorkerUID"] = 501, ["ClientUID"] = 1003, ["EnterpriseUID"] = 100 });

            Run("set SelectedAssignmentType AssignmentTypes[0]");
            Run("tap ContinueCommand");
            Run("tap SyncCommand");

            // An unchanged LastSyncTimeUTC, together with the missing assignment, shows the sync
            // did not complete.
            Assert.Equal(lastSync, UserFactory.GetForDomainAndUser(Database, Domain, UserName).LastSyncTimeUTC);
            Assert.DoesNotContain(ClientFactory.GetCaseAssignments(Database, 501, 100), c => c.ClientUID == 1003);
        }

        [Fact]
        public void SyncPurgesVisitsAndScheduleItemsOlderThanAMonth()
        {
            Login();
            // Records dated 40 days back are inserted straight into the local Database. A schedule
            // item from 3 days back serves as a control that must survive.
            var old = new IxnoTo.EltaNix.Models.Visits.Visit { Id = Guid.NewGuid(), WorkerUID = 501, EnterpriseUID = 100, VisitStart = DateTime.Today.AddDays(-40) };
            Database.Connection.Insert(old);
            var past = new ScheduleItem { SyncID = Guid.NewGuid(), WorkerUID = 501, EnterpriseUID = 100, StartDate = DateTime.Today.AddDays(-40), ScheduleStatus = ScheduleItem.ScheduleStatuses.Scheduled };
            Database.Connection.Insert(past);
            var recent = new ScheduleItem { SyncID = Guid.NewGuid(), WorkerUID = 501, EnterpriseUID = 100, StartDate = DateTime.Today.AddDays(-3), ScheduleStatus = ScheduleItem.ScheduleStatuses.Scheduled };
            Database.Connection.Insert(recent);

            Run("set SelectedAssignmentType AssignmentTypes[0]");
            Run("tap ContinueCommand");
            Run("tap SyncCommand");

            Assert.Null(IxnoTo.EltaNix.Models.Visits.VisitFactory.GetVisitForTransactionID(Database, old.Id));
            Assert.Null(ScheduleItemFactory.GetForScheduleItemID(Database, past.SyncID));
            Assert.NotNull(ScheduleItemFactory.GetForScheduleItemID(Database, recent.SyncID));
            // The seeded schedule item 7001 must also survive the purge.
            Assert.NotNull(ScheduleItemFactory.GetForScheduleItemID(Database, SyncID(7001)));
        }
    }
}
