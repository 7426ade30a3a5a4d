/*
 * Stands in for the real connector behind the same interface: the license check and connect only
 * replay a fixed progress sequence with short pauses and report the license as connected, with no
 * network calls. Upload still runs the local steps, building the upload info and packaging the
 * company database, then reports success; on an exception it stores the message for
 * GetErrorMessage. Callbacks set through SetCallback are optional, and unset ones are skipped.
 */
using System;
using Edison.CommonTypes;
using PotensDatabase;
using PotensInterface;
using log4net;
using System.Reflection;

namespace SSOnlineCS
{
    public class FakeSsoConnector : ISsoConnector
    {
        private Action<string> _textCallback;
        private Action<ushort> _progressCallback;

        private string _errorMessage;

        /// <summary>
        /// Progress is optional; passing null makes ProgressCallback drop every progress report.
        /// </summary>
        public void SetCallback(Action<string> textCallback, Action<ushort> progressCallback = null)
        {
            _textCallback = textCallback;
            _progressCallback = progressCallback;
        }

        private void TextCallback(string text)
        {
            if (_textCallback != null)
                _textCallback(text);
        }

        private void ProgressCallback(ushort p)
        {
            if (_progressCallback != null)
            {
                _progressCallback(p);
            }
        }

        public string GetErrorMessage()
        {
            return _errorMessage;
        }

        /// <summary>
        /// Handed to the API client as its progress sink, but empty, so HTTP progress never reaches
        /// the caller's progress callback.
        /// </summary>
        public void HttpProgress(int procent)
        {
        }

        /// <summary>
        /// Steps through 10, 20, 40, 60 and 80 with 200 ms pauses, about one second in total, never
        /// reports 100, and ignores both arguments.
        /// </summary>
        public SsoConnectorResult CheckLicense(string baseUrl, string licensnr)
        {
            TextCallback("Kontrollerar licens.");
            ProgressCallback(10);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(20);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(40);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(60);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(80);
            System.Threading.Thread.Sleep(200);

            return SsoConnectorResult.licensenArAnslutenTillSso;
        }

        public SsoConnectorResult Connect(string baseUrl, string licensnr, string email)
        {
            TextCallback("Kontrollerar licens.");
            ProgressCallback(10);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(20);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(40);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(60);
            System.Threading.Thread.Sleep(200);
            ProgressCallback(80);
            System.Threading.Thread.Sleep(200);

            return SsoConnectorResult.licensenArAnslutenTillSso;
        }

        public SsoConnectorResult Upload(string baseUrl, string licensnr, string sDatabasePath, string kortnamn, Int16 sFirstYearStart, Int16 sSecondYearStart)
        {
            TextCallback("Laddar upp bokföringsdata till Siffersurfaren Online.");
            ProgressCallback(10);
            
            ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

            // Plain concatenation, so the database path must already end in a separator:
            // "C:\Data\" with short name "ABC" gives "C:\Data\ABC\".
            string sCompanyPath = sDatabasePath + kortnamn + "\\";

            try
            {
                log.Info("Initierar API för SSO.");
                SsoAPIClient.SsoApi _client = new SsoAPIClient.SsoApi(log, baseUrl, HttpProgress);

                log.Info("Genererar uppladdningsinformation.");
                var firstYearStart = new Manad(sFirstYearStart);
                // A second-year start of 0 means there is no second year, so null is passed on and
                // the archive gets no second-year name.
                Manad secondYearStart = sSecondYearStart != 0 ? new Manad(sSecondYearStart) : null;
                UploadInfoCreator.SkapaUploadInfo(log, licensnr, sDatabasePath, sCompanyPath, kortnamn, firstYearStart, secondYearStart);

                log.Info("Paketerar databasen.");
                // Both file-change info arguments are null here, whereas the real connector
                // fetches them from the service first.
                Paketeraren.ZippedCompany zc = new Paketeraren.ZippedCompany(log, sCompanyPath, firstYearStart.ToString(),
                    secondYearStart?.ToString(), null, null);
                log.Info("Skickar data till Siffersurfaren Online.");
                // Success is reported as soon as packaging returns without an exception.
                return SsoConnectorResult.licensenUppdaddad;

            }
            catch (Exception e)
            {
                log.Error("Exception:", e);
                // Only the top-level message is kept; inner exception texts are not joined as the
                // real connector does.
                _errorMessage = e.Message;
                return SsoConnectorResult.exception;
            }
        }

    }
}
