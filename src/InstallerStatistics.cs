/*
 * Builds one JSON record per installer operation and posts it to Settings.Default.StatisticsUrl,
 * returning the task so the caller chooses whether to await failures. Each public Send method
 * fixes the operation name and adds either a previous version or a status. The client id comes
 * from settings when one is stored, otherwise it is new per instance, and only SaveClientId writes
 * it back.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using InstallerUI.Properties;
using Newtonsoft.Json;

namespace InstallerUI
{
    /// <summary>
    /// Reports each finished operation to the statistics server as one JSON record. The client id
    /// is kept between runs once SaveClientId stores it.
    /// </summary>
    public class InstallerStatistics
    {
        /// <summary>
        /// One HttpClient is shared by every instance.
        /// </summary>
        private static readonly HttpClient Client = new();
        private readonly Version _productVersion;
        private readonly Guid _clientId;

        public InstallerStatistics(Version productVersion)
        {
            _productVersion = productVersion;
            // Guid.Empty means no id is stored, so each instance then draws its own random id.
            _clientId = Settings.Default.ClientId != Guid.Empty ? Settings.Default.ClientId : Guid.NewGuid();
        }

        public Task SendInstall()
        {
            return Send("Install");
        }

        public Task SendUninstall()
        {
            return Send("Uninstall");
        }

        public Task SendUpgrade(Version previous)
        {
            // Version.ToString keeps only the components that were set: new Version(1, 9) gives
            // 1.9. A null previous throws before anything is sent.
            return Send("Upgrade", previousVersion: previous.ToString());
        }

        public Task SendUpdate(Version previous)
        {
            return Send("Update", previousVersion: previous.ToString());
        }

        public Task SendFail(int status)
        {
            return Send("Fail", status: status);
        }

        public void SaveClientId()
        {
            Settings.Default.ClientId = _clientId;
            // Saving persists the id, so later instances in later runs reuse it.
            Settings.Default.Save();
        }

        /// <summary>
        /// Fields without a value are left out of the record. A refused request or an error status
        /// throws.
        /// </summary>
        private async Task Send(string operation, string previousVersion = null, int? status = null)
        {
            // With NullValueHandling.Ignore, an Install record carries only ClientId,
            // ProductVersion and Operation.
            string record = JsonConvert.SerializeObject(
                new
                {
                    ClientId = _clientId,
                    ProductVersion = _productVersion.ToString(),
                    Operation = operation,
                    PreviousVersion = previousVersion,
                    Status = status,
                },
                new JsonSerializerSettings {NullValueHandling = NullValueHandling.Ignore});

            StringContent content = new(record, Encoding.UTF8, "application/json");
            using (HttpResponseMessage response = await Client.PostAsync(Settings.Default.StatisticsUrl, content))
            {
                response.EnsureSuccessStatusCode();
            }
        }
    }
}
