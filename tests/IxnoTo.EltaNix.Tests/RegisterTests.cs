/*
 * Registers a new worker through the phases of the register page and then logs in with the new
 * account. The phases run from access code and name, through user name and password, contact
 * details and terms of use, to completion. A failed step leaves the phase where it was: a wrong
 * access code, a user name that is taken, or passwords that differ.
 */
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Security.ViewModels;

namespace IxnoTo.EltaNix.Tests
{
    public class RegisterTests : AppTest
    {
        /// <summary>
        /// Fills the first phase with domain, access code and the name Ann Lee, then submits it.
        /// </summary>
        private void EnterCredentials(string accessCode)
        {
            Run("set Registration.DomainName ascend");
            Run($"set Registration.AccessCode {accessCode}");
            Run("set Registration.FirstName Ann");
            Run("set Registration.LastName Lee");
            Run("tap RegisterCommand");
        }

        [Fact]
        public void NewWorkerRegistersAndThenLogsIn()
        {
            Run("tap cmdRegister_Clicked");
            EnterCredentials("WELCOME3");
            var register = ViewModel<RegisterViewModel>();
            Assert.Equal(RegistrationPhase.UserNameAndPassword, register.Phase);

            Run("set Registration.UserName annlee");
            Run("set Registration.Password1 Welcome2024!");
            Run("set Registration.Password2 Welcome2024!");
            Run("tap UserNameAndPasswordCommand");
            Assert.Equal(RegistrationPhase.Contact, register.Phase);
            Run("set Registration.PhoneNumber 6145550123");
            Run("set Registration.EMailAddress ann.lee@home.example");
            Run("tap UpdateContactCommand");
            Assert.Equal(RegistrationPhase.TermsOfUse, register.Phase);
            Run("tap AcceptTermsOfUseCommand");
            Assert.Equal(RegistrationPhase.Completion, register.Phase);
            Run("tap CompletionCommand");

            Assert.Equal("//LoginPage", Route);
            Login("annlee", "Welcome2024!");
            Assert.Equal("//DeviceConfigurationPage", Route);
            // The new login is bound to worker 503 on the device.
            Assert.Equal(503, UserFactory.GetForDomainAndUser(Database, Domain, "annlee").WorkerUID);
        }

        [Fact]
        public void WrongAccessCodeTakenUserNameAndDifferentPasswordsKeepThePhase()
        {
            Run("tap cmdRegister_Clicked");
            var register = ViewModel<RegisterViewModel>();
            EnterCredentials("WRONG1");
            Assert.Equal(RegistrationPhase.Credentials, register.Phase);
            Assert.Equal("Invalid Access Code or the name doesn't match the account records", register.Message);

            // The same page accepts the valid code on a second try.
            EnterCredentials("WELCOME3");
            // jsmith already has an account, so this user name is refused in the next step.
            Run("set Registration.UserName jsmith");
            Run("set Registration.Password1 Welcome2024!");
            Run("set Registration.Password2 Welcome2024!");
            Run("tap UserNameAndPasswordCommand");
            Assert.Equal(RegistrationPhase.UserNameAndPassword, register.Phase);
            Assert.Equal("A user account already exists with this user name", register.Message);

            Run("set Registration.UserName annlee");
            Run("set Registration.Password2 Welcome2025!");
            // With the passwords no longer equal the command cannot be tapped, and the runner
            // reports it as disabled or hidden.
            Assert.Contains("disabled or hidden", Run("tap UserNameAndPasswordCommand"));
            Assert.Equal(RegistrationPhase.UserNameAndPassword, register.Phase);
        }
    }
}
