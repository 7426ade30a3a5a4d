/*
 * Checks GetPreviousYear on the test company. 2401 gives 2301, whose status is VERIFIKATIONER_OK.
 * 2301 gives null because its previous year 2201 is absent, and 2501 gives null because 2401 lacks
 * that status.
 */
using Edison.CommonTypes;
using log4net;
using SSOnlineCS;
using Xunit;

namespace SSOnline.Tests
{
    public class UploadInfoCreatorTests
    {
        [Fact]
        public void GetPreviousYearGerBaraEttAvslutatForegaendeAr()
        {
            string foretag = Testhjalp.Databas() + "TEST\\";
            ILog log = LogManager.GetLogger(typeof(UploadInfoCreatorTests));

            Assert.Equal(2301, UploadInfoCreator.GetPreviousYear(log, foretag, new Manad(2401)).ToInt());
            Assert.Null(UploadInfoCreator.GetPreviousYear(log, foretag, new Manad(2301)));
            Assert.Null(UploadInfoCreator.GetPreviousYear(log, foretag, new Manad(2501)));
        }
    }
}
