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
            Assert.DoesNotContain(1003, clients);
            var plans = AdmissionFactory.GetForClientUID(Database, 1002, false, 100).SelectMany(a => AdmissionCarePlanFactory.GetForAdmission(Database, a.Id)).Select(p => p.Description).ToList();
            Assert.Contains("Independent Living Goals", plans);
            var schedule = ScheduleItemFactory.GetWorkerSchedule(Database, 501, 100, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(30));
            Assert.Contains(schedule, s => s.ScheduleItemUID == 7001 && s.ClientUID == 1001);
            Assert.DoesNotContain(schedule, s => s.ScheduleItemUID == 7005);
            Assert.True(UserFactory.GetForDomainAndUser(Database, Domain, UserName).LastSyncTimeUTC > 0);
            Assert.NotNull(MobileSupportFactory.GetForDomainName(Database, Domain));
        }
    }
}
