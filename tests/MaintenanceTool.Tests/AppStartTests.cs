using System.Threading.Tasks;
using Synovia.MaintenanceTool.Views;
using Xunit;

namespace Synovia.MaintenanceTool.Tests
{
    public class AppStartTests
    {
        [Fact]
        public async Task MainActivityShowsLoginPage()
        {
            using var phone = new PhoneApp();

            Assert.True(await phone.WaitFor(() => phone.CurrentPage is LoginPage));
        }
    }
}
