/*
 * Walks the recovery dialog from the login page. The worker is identified by domain, user name and
 * first name, chooses e-mail and enters the unlock code the server writes to its log. The worker
 * then sets a new password and logs in with it. A wrong first name or a wrong code keeps the
 * dialog on its current step with a message.
 */
using System.Text.RegularExpressions;
using IxnoTo.EltaNix.Security.ViewModels;

namespace IxnoTo.EltaNix.Tests
{
    public class PasswordRecoveryTests : AppTest
    {
        private RecoverPasswordViewModel RequestCode()
        {
            Run("tap cmdResetPassword_Clicked");
            Run("set DomainName ascend");
            Run("set UserName jsmith");
            Run("set FirstName Jane");
            Run("tap SubmitCommand");
            Run("set IsEMailSelected true");
            Run("tap SubmitCommand");
            return ViewModel<RecoverPasswordViewModel>();
        }

        /// <summary>
        /// Reads the six-digit unlock code from the server's log line; an empty string comes back
        /// when no code was logged.
        /// </summary>
        private string SentCode() => Regex.Match(ServerLog.ToString(), @"unlock code for jsmith sent by e-mail to \S+: (\d{6})").Groups[1].Value;

        [Fact]
        public void WorkerRecoversThePasswordWithTheSentCodeAndLogsIn()
        {
            var recover = RequestCode();
            Assert.StartsWith("An unlock code has been sent to", recover.Message);
            Run($"set UnlockCode {SentCode()}");
            Run("tap SubmitCommand");
            Assert.Equal("Enter a new password.", recover.Message);
            Run("set Password1 Recovered2024!");
            Run("set Password2 Recovered2024!");
            Run("tap SubmitCommand");
            Assert.Equal("The password has been updated", recover.Message);
            Run("tap SubmitCommand");

            Assert.Equal("//LoginPage", Route);
            Login(password: "Recovered2024!");
            Assert.Equal("//DeviceConfigurationPage", Route);
        }

        [Fact]
        public void UnknownCredentialsAndAWrongCodeKeepTheStep()
        {
            Run("tap cmdResetPassword_Clicked");
            Run("set DomainName ascend");
            Run("set UserName jsmith");
            // The first name Joan does not match the records, so the request step stays and
            // reports an invalid name.
            Run("set FirstName Joan");
            Run("tap SubmitCommand");
            var recover = ViewModel<RecoverPasswordViewModel>();
            Assert.Equal("The domain name or user name is not valid", recover.Message);
            Assert.True(recover.IsRequestMode);

            RequestCode();
            // Picks a six-digit code that is certain to differ from the one sent.
            var wrong = SentCode() == "000000" ? "111111" : "000000";
            Run($"set UnlockCode {wrong}");
            Run("tap SubmitCommand");
            Assert.Equal("The unlock code is not valid or has expired", recover.Message);
            Assert.True(recover.IsUnlockCodeMode);
        }
    }
}
