/*
 * Drives the client screens through the phone's command runner after a care-giver login. The
 * client list and detail pages show the synced clients, and the address and phone number open the
 * map and the dialer. A client found by search joins the worker's own list through a temporary
 * case assignment.
 */
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.ViewModels.Clients;

namespace IxnoTo.EltaNix.Tests
{
    public class ClientTests : AppTest
    {
        [Fact]
        public void ClientDetailShowsTheSyncedClientAndOpensMapAndDialer()
        {
            LoginToHome();
            Run("go ClientListPage");
            var list = ViewModel<ClientListViewModel>();
            // The list holds the three synced clients in this order, so index 0 below is the
            // client with last name Brown.
            Assert.Equal(new[] { "Brown", "Green", "Group" }, list.Clients.Select(c => c.LastName));

            Run("tap OnItemSelected 0");
            Assert.Equal("//ClientListPage/ClientDetailPage", Route);
            var detail = ViewModel<ClientViewModel>();
            Assert.Equal("Alice", detail.Client.FirstName);
            Assert.Equal("100 Main St", detail.Addresses.Single().Street1);
            Assert.Equal("Personal Care", detail.CarePlans.Single().Description);
            Assert.Equal(20, detail.AuthorizationUtilization.Single().QtyAllowed);

            // Selecting the only address launches a map query whose address words are joined by
            // plus signs, as the first Contains below checks.
            Run("tap CollectionView_SelectionChanged 0");
            Run($"tap DialPhoneCommand {detail.Phones.Single().PhoneNumber}");
            Assert.Contains("[launch] geo:0,0?q=100+Main+St+Columbus+OH+43215", Phone.Lines);
            Assert.Contains("[dial] 6145501001", Phone.Lines);
        }

        [Fact]
        public void SearchedClientJoinsTheClientListAfterATemporaryAssignment()
        {
            LoginToHome();
            Run("go ClientSearchPage");
            var search = ViewModel<ClientSearchViewModel>();
            // A two-letter search finds nothing, while the full first name in lower case finds
            // Carol's single admission.
            Run("set Name Ca");
            Run("tap LoadItemsCommand");
            Assert.Equal(0, search.RecordCount);
            Run("set Name carol");
            Run("tap LoadItemsCommand");
            Assert.Equal(2003, search.Clients.Single().AdmissionUID);

            Run("tap StartVisitCommand 2003");
            Assert.Equal("//ClientSearchPage/AdmissionCarePlanSearchPage", Route);
            var admission = ViewModel<AdmissionCarePlanSearchViewModel>();
            Assert.Equal("Carol White", admission.Admission.FullName);
            Assert.StartsWith("300 Elm St", admission.Address1);
            Assert.Equal("Personal Care", admission.CarePlans.Single().Description);

            Run("tap AddCaseAssignmentCommand");
            Assert.Equal("//ClientSearchPage", Route);
            // Worker 501 of enterprise 100 is the logged-in user, so client 1003 now shows up
            // among that worker's case assignments.
            Assert.Contains(ClientFactory.GetCaseAssignments(Database, 501, 100), c => c.ClientUID == 1003);
            Run("go ClientListPage");
            Assert.Contains(ViewModel<ClientListViewModel>().Clients, c => c.LastName == "White");
        }
    }
}
