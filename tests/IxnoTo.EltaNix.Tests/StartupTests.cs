using IxnoTo.EltaNix.Security.ViewModels;

namespace IxnoTo.EltaNix.Tests
{
    public class StartupTests : AppTest
    {
        [Fact]
        public void AppOpensOnTheLoginPage()
        {
            Assert.Equal("//LoginPage", Route);
            Assert.IsType<LoginViewModel>(Host.Phone.ViewModel);
            Assert.Contains("PageTitle = Login Production", Run("show"));
        }

    }
}
