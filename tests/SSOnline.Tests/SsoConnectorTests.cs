using System.Collections.Generic;
using System.IO;
using SSOnlineCS;
using Stubs;
using Xunit;

namespace SSOnline.Tests
{
    public class SsoConnectorTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own port, lists and
        /// connector.
        /// </summary>
        private readonly string _url = Testhjalp.FriUrl();
        private readonly List<string> _texter = new List<string>();
        private readonly List<ushort> _progress = new List<ushort>();
        private readonly ISsoConnector _connector = new SsoConnector();

        public SsoConnectorTests()
        {
            _connector.SetCallback(_texter.Add, _progress.Add);
        }

        [Fact]
        public void ConnectAnslutarLicensenMedAdministratorensEpost()
        {
            using (var sso = new SsoService(_url, Testhjalp.NyMapp()))
            {
                Assert.Equal(SsoConnectorResult.licensenArAnslutenTillSso, _connector.Connect(_url, "1234", "admin@foretag.se"));
                Assert.Equal("admin@foretag.se", sso.Anslutna["1234"]);
            }
        }

        [Fact]
        public void CheckLicenseGerAldrigEnGallandeLicens()
        {
            using (new SsoService(_url, Testhjalp.NyMapp()))
            {
                Assert.Equal(SsoConnectorResult.licensenSaknasINapp, _connector.CheckLicense(_url, "1234"));
                _connector.Connect(_url, "1234", "admin@foretag.se");
                Assert.Equal(SsoConnectorResult.licensenArInteGallande, _connector.CheckLicense(_url, "1234"));
            }
        }

        [Fact]
        public void CheckLicenseUtanTjanstGerException()
        {
            // No SsoService is started here, so nothing listens on the port and the request fails.
            Assert.Equal(SsoConnectorResult.exception, _connector.CheckLicense(_url, "1234"));
            Assert.NotEmpty(_connector.GetErrorMessage());
        }

        [Fact]
        public void UploadSkickarForegaendeArsKonterOchSedanBaraAndradeFiler()
        {
            const string kortnamn = "Åkeri"; // åäö ska nå SSO oförändrade, annars hittas inga tidigare filförändringinfos
            string db = Testhjalp.Databas(kortnamn);
            using (var sso = new SsoService(_url, Testhjalp.NyMapp()))
            {
                Assert.Equal(SsoConnectorResult.licensenUppdaddad, _connector.Upload(_url, "1234", db, kortnamn, 2401, 2501));
                Assert.Equal(new[] { "2401/KONTER.EXD", "2401/KONTERPY.EXD", "2401/RADTEXTPY.EXD", "2401/VER.EXD", "2501/KONTER.EXD", "REKAR.json", "info.json" },
                    Testhjalp.Sorterade(sso.Uppladdningar[0]));

                File.WriteAllText(Path.Combine(db + kortnamn + "\\", "2401", "VER.EXD"), "ändrad");
                Assert.Equal(SsoConnectorResult.licensenUppdaddad, _connector.Upload(_url, "1234", db, kortnamn, 2401, 2501));
                Assert.Equal(new[] { "2401/VER.EXD", "REKAR.json", "info.json" }, Testhjalp.Sorterade(sso.Uppladdningar[1]));
            }
            Assert.Contains("Skickar data till Siffersurfaren Online.", _texter);
            Assert.Contains((ushort)100, _progress);
        }

        [Fact]
        public void UploadUtanAndraArSkickarBaraForstaAret()
        {
            using (var sso = new SsoService(_url, Testhjalp.NyMapp()))
            {
                Assert.Equal(SsoConnectorResult.licensenUppdaddad, _connector.Upload(_url, "1234", Testhjalp.Databas(), "TEST", 2401, 0));
                Assert.Equal(new[] { "2401/KONTER.EXD", "2401/KONTERPY.EXD", "2401/RADTEXTPY.EXD", "2401/VER.EXD", "REKAR.json", "info.json" },
                    Testhjalp.Sorterade(sso.Uppladdningar[0]));
            }
        }
    }
}
