/*
 * Tests FakeSsoConnector. Check and connect report through the callbacks. Upload writes a zip into
 * the temp folder, and its entries are compared against the company that Testhjalp.Databas builds.
 * An unknown short name makes upload end in exception with an error message.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SSOnlineCS;
using Xunit;

namespace SSOnline.Tests
{
    public class FakeSsoConnectorTests
    {
        private const string Url = "http://localhost/api/";

        [Fact]
        public void CheckLicenseOchConnectSimulerasMedCallbacks()
        {
            var texter = new List<string>();
            var progress = new List<ushort>();
            ISsoConnector connector = new FakeSsoConnector();
            connector.SetCallback(texter.Add, progress.Add);

            Assert.Equal(SsoConnectorResult.licensenArAnslutenTillSso, connector.CheckLicense(Url, "1234"));
            Assert.Equal(SsoConnectorResult.licensenArAnslutenTillSso, connector.Connect(Url, "1234", "admin@foretag.se"));
            // The two calls give two texts and ten progress reports in all, and the test does not
            // fix how they are split between the calls.
            Assert.Equal(2, texter.Count);
            Assert.Equal(10, progress.Count);
        }

        [Fact]
        public void UploadPaketerarInfofilenOchAren()
        {
            string db = Testhjalp.Databas();
            ISsoConnector connector = new FakeSsoConnector();

            // Year 2301 exists in the test company but is not expected. With second year 0, the
            // 2501 folder is left out as well.
            Assert.Equal(new[] { "2401/KONTER.EXD", "2401/VER.EXD", "2501/KONTER.EXD", "REKAR.json", "info.json" },
                _packadeFiler(() => Assert.Equal(SsoConnectorResult.licensenUppdaddad, connector.Upload(Url, "1234", db, "TEST", 2401, 2501))));
            Assert.Equal(new[] { "2401/KONTER.EXD", "2401/VER.EXD", "REKAR.json", "info.json" },
                _packadeFiler(() => Assert.Equal(SsoConnectorResult.licensenUppdaddad, connector.Upload(Url, "1234", db, "TEST", 2401, 0))));
        }

        [Fact]
        public void UploadAvOkantForetagGerException()
        {
            ISsoConnector connector = new FakeSsoConnector();

            Assert.Equal(SsoConnectorResult.exception, connector.Upload(Url, "1234", Testhjalp.Databas(), "OKAND", 2401, 2501));
            Assert.NotEmpty(connector.GetErrorMessage());
        }

        private static string[] _packadeFiler(System.Action upload)
        {
            // The new zip is found as the single .zip in the temp folder that was not there
            // before. Single fails if the upload leaves none or several.
            string[] fore = Directory.GetFiles(Path.GetTempPath(), "*.zip");
            upload();
            return Testhjalp.FilerIZip(Directory.GetFiles(Path.GetTempPath(), "*.zip").Except(fore).Single());
        }
    }
}
