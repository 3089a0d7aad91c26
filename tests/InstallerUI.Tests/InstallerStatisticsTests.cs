/*
 * Runs InstallerStatistics against the loopback StatisticsServer stub and checks the JSON bodies
 * it receives. Each test gets its own server and resets the shared settings, pointing
 * StatisticsUrl at the stub and clearing the stored client id so ids from earlier runs or tests
 * don't carry over.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using InstallerUI.Properties;
using InstallerUI.Stubs;
using Newtonsoft.Json.Linq;
using Xunit;

namespace InstallerUI.Tests
{
    public class InstallerStatisticsTests : IDisposable
    {
        private static readonly Version ProductVersion = new(2, 1, 0, 7);
        private readonly StatisticsServer _server = new();

        public InstallerStatisticsTests()
        {
            Settings.Default["StatisticsUrl"] = StatisticsServer.Address;
            // An empty id makes each new InstallerStatistics draw a fresh one until SaveClientId
            // stores it.
            Settings.Default.ClientId = Guid.Empty;
        }

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public async Task SendUpgradePostsClientProductOperationAndPreviousVersion()
        {
            await new InstallerStatistics(ProductVersion).SendUpgrade(new Version(1, 9));

            // Assert.Single checks that exactly one request arrived and returns its body.
            JObject record = JObject.Parse(Assert.Single(_server.Bodies));
            Assert.NotEqual(Guid.Empty, (Guid)record["ClientId"]);
            Assert.Equal("2.1.0.7", (string)record["ProductVersion"]);
            Assert.Equal("Upgrade", (string)record["Operation"]);
            // A two-part Version stays two-part in the record, 1.9 and not 1.9.0.0.
            Assert.Equal("1.9", (string)record["PreviousVersion"]);
        }

        [Fact]
        public async Task SendFailPostsTheStatus()
        {
            await new InstallerStatistics(ProductVersion).SendFail(-2147023293);

            JObject record = JObject.Parse(Assert.Single(_server.Bodies));
            Assert.Equal("Fail", (string)record["Operation"]);
            Assert.Equal(-2147023293, (int)record["Status"]);
        }

        [Fact]
        public async Task ClientIdIsReusedOnlyAfterSaveClientId()
        {
            InstallerStatistics first = new(ProductVersion);
            await first.SendInstall();
            await new InstallerStatistics(ProductVersion).SendInstall();
            first.SaveClientId();
            await new InstallerStatistics(ProductVersion).SendInstall();

            // Every send is awaited before the next, so the bodies are in send order.
            Guid[] ids = Array.ConvertAll(_server.Bodies, body => (Guid)JObject.Parse(body)["ClientId"]);
            // The second instance was created before SaveClientId, so it drew its own id; the
            // third read the saved one.
            Assert.NotEqual(ids[0], ids[1]);
            Assert.Equal(ids[0], ids[2]);
        }

        [Fact]
        public async Task SendThrowsWhenNothingListens()
        {
            // With the listener closed nothing answers on the address, so the failed post surfaces
            // from the awaited task.
            _server.Dispose();

            await Assert.ThrowsAsync<HttpRequestException>(() => new InstallerStatistics(ProductVersion).SendInstall());
        }
    }
}
