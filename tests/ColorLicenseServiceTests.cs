/*
 * Tests the licence service against a RefusingLicenseServer that the fixture starts on a free
 * local port. The tests check that the service reports no trial exports left, and that a refused
 * activation or export surfaces the server's message.
 */
using LicenseServer;

using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

using Xunit;

namespace WeltaVik.ColorReplace
{
    public sealed class LicenseServerFixture
    {
        public LicenseServerFixture()
        {
            // Port 0 lets the system pick a free port, which is read and released so the server
            // can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The task is discarded, so the server keeps answering in the background while the
            // class's tests run.
            _ = new RefusingLicenseServer(port).RunAsync();
            // Set before ColorLicenseService is first used, since it reads the setting once.
            Environment.SetEnvironmentVariable("COLORTOOL_LICENSE_URL", $"http://localhost:{port}");
        }
    }

    public class ColorLicenseServiceTests : IClassFixture<LicenseServerFixture>
    {
        private readonly ColorLicenseService license;

        /// <summary>
        /// Taking the fixture makes xUnit create it first, so the URL is set before this service is
        /// made.
        /// </summary>
        public ColorLicenseServiceTests(LicenseServerFixture server) => license = new ColorLicenseService();

        [Fact]
        public async Task StatusShowsNoTrialExportsLeft()
        {
            await license.RefreshAsync();
            Assert.False(license.Activated);
            Assert.Equal(0, license.Remaining);
            Assert.Equal("TRIAL • 0 OF 3 EXPORTS LEFT", license.Status);
        }

        [Fact]
        public async Task ActivationIsRefusedWithTheServersMessage()
        {
            string key = license.LicenseKey;
            // If activation is refused, the service must keep the key it had, whatever text was
            // given.
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => license.ActivateAsync(" some-key "));
            Assert.Equal(RefusingLicenseServer.ActivateRefusal, error.Message);
            Assert.False(license.Activated);
            Assert.Equal(key, license.LicenseKey);
        }

        [Fact]
        public async Task ExportIsRefusedWithTheServersMessage()
        {
            var error = await Assert.ThrowsAsync<InvalidOperationException>(license.AuthorizeExportAsync);
            Assert.Equal(RefusingLicenseServer.ExportRefusal, error.Message);
        }
    }
}
