/*
 * Tracks whether this machine may export, using a remote licensing server and one locally saved
 * license key. The constructor derives a device identifier and loads any saved key; RefreshAsync
 * then sets Activated and Remaining from the server. ActivateAsync registers a key for this device
 * and saves it to disk. AuthorizeExportAsync runs a refresh before each export and, without an
 * activation, asks the server to allow a trial export, throwing when it is refused.
 */
using Microsoft.Win32;

using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace WeltaVik.ColorReplace
{
    internal sealed class ColorLicenseService
    {
        /// <summary>
        /// The environment variable, when set, replaces the default server address.
        /// </summary>
        private static readonly string BaseUrl = Environment.GetEnvironmentVariable("COLORTOOL_LICENSE_URL") ?? "https://license-server.example";
        private const string ServerProductId = "colortool";
        private static readonly HttpClient Http = new HttpClient { Timeout = TimeSpan.FromSeconds(15) };
        private static readonly string StateFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WeltaVik", "ColorTool", "license.txt");
        public string DeviceId { get; }
        public bool Activated { get; private set; }
        public string LicenseKey { get; private set; } = "";
        public int Remaining { get; private set; } = 3;
        public string Status => Activated ? "ACTIVATED • UNLIMITED EXPORTS" : $"TRIAL • {Remaining} OF 3 EXPORTS LEFT";

        public ColorLicenseService()
        {
            DeviceId = BuildDeviceId();
            if (File.Exists(StateFile)) LicenseKey = File.ReadAllText(StateFile).Trim();
        }

        /// <summary>
        /// Prefers the registry MachineGuid and falls back to the machine name when reading fails
        /// or returns blank. The value gets a fixed prefix before SHA-256 hashing. The 64-character
        /// hex digest is cut to its first 32 characters, so an id is "COLOR-" plus 32 hex digits.
        /// </summary>
        private static string BuildDeviceId()
        {
            string root = "";
            try { root = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Cryptography", "MachineGuid", null)?.ToString() ?? ""; }
            catch { }
            if (string.IsNullOrWhiteSpace(root)) root = Environment.MachineName;
            byte[] hash = SHA256.HashData(Encoding.UTF8.GetBytes("dtf-color-v1:" + root));
            return "COLOR-" + Convert.ToHexString(hash)[..32];
        }

        /// <summary>
        /// Every response body must be JSON: parsing happens before the status check, so a non-JSON
        /// body throws. A rejected status becomes an exception carrying the server's "message",
        /// except for trial export, where the caller reads "allowed" and "message" itself. The
        /// caller owns and disposes the returned document.
        /// </summary>
        private async Task<JsonDocument> Post(string endpoint, object payload)
        {
            using HttpResponseMessage response = await Http.PostAsJsonAsync(BaseUrl + endpoint, payload);
            var document = JsonDocument.Parse(await response.Content.ReadAsStringAsync());
            if (!response.IsSuccessStatusCode && endpoint != "/trial/export")
            {
                string message = Text(document.RootElement, "message", "Licensing server rejected the request.");
                document.Dispose();
                throw new InvalidOperationException(message);
            }
            return document;
        }

        private static bool Flag(JsonElement e, string name) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.True;
        private static string Text(JsonElement e, string name, string fallback) => e.TryGetProperty(name, out var v) && v.ValueKind == JsonValueKind.String ? v.GetString() ?? fallback : fallback;
        private static int Number(JsonElement e, string name, int fallback) => e.TryGetProperty(name, out var v) && v.TryGetInt32(out int n) ? n : fallback;

        public async Task RefreshAsync()
        {
            // Cleared first so a stored key that no longer validates falls back to trial status.
            Activated = false;
            if (!string.IsNullOrWhiteSpace(LicenseKey))
            {
                using var v = await Post("/validate", new { product_id = ServerProductId, license_key = LicenseKey, device_id = DeviceId });
                Activated = Flag(v.RootElement, "valid");
            }
            if (!Activated)
            {
                using var t = await Post("/trial/status", new { productId = ServerProductId, deviceId = DeviceId });
                // A missing or non-integer count reads as zero exports left.
                Remaining = Number(t.RootElement, "exportsRemaining", 0);
            }
        }

        public async Task ActivateAsync(string key)
        {
            // The key is trimmed and upper-cased, and that same form is both sent and saved.
            key = key.Trim().ToUpperInvariant();
            using var d = await Post("/activate", new { product_id = ServerProductId, license_key = key, device_id = DeviceId, device_name = Environment.MachineName });
            if (!Flag(d.RootElement, "ok")) throw new InvalidOperationException(Text(d.RootElement, "message", "Activation failed."));
            LicenseKey = key; Activated = true;
            // Creates the per-user folder on first activation so the write cannot fail for a
            // missing directory.
            Directory.CreateDirectory(Path.GetDirectoryName(StateFile)!);
            File.WriteAllText(StateFile, key);
        }

        public async Task AuthorizeExportAsync()
        {
            // Refreshing first means an activation that has lapsed on the server no longer grants
            // unlimited exports.
            await RefreshAsync();
            if (Activated) return;
            using var d = await Post("/trial/export", new { productId = ServerProductId, deviceId = DeviceId });
            if (!Flag(d.RootElement, "allowed")) throw new InvalidOperationException(Text(d.RootElement, "message", "Trial finished. Activate Color Tool to continue exporting."));
            // Only a permitted export updates the remaining count, taken from the server's reply.
            Remaining = Number(d.RootElement, "exportsRemaining", 0);
        }
    }
}
