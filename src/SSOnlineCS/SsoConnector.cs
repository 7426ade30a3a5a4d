/*
 * Drives the real exchange with the online service for a license: checking it, connecting it to an
 * administrator email, and uploading a packaged company database. Each public operation creates
 * its own API client, reports text and progress through the optional callbacks, and blocks on the
 * asynchronous calls. Failures inside each operation are logged, their message chain is stored in
 * _errorMessage and the exception result is returned. Upload runs local preparation, a concurrent
 * fetch of earlier file-change info, packaging and finally the file post, in that order.
 */
using System;
using System.Collections.Generic;
using Edison.CommonTypes;
using Edison.Helpers.IOHelpersNs;
using PotensDatabase;
using PotensInterface;
using IOLibs;
using log4net;
using Paketeraren;
using SsoAPIClient;
using System.Reflection;
using System.Text;

namespace SSOnlineCS
{
    public class SsoConnector : ISsoConnector
    {
        private Action<string> _textCallback;
        private Action<ushort> _progressCallback;

        /// <summary>
        /// Starts empty so GetErrorMessage returns "" rather than null before any failure; it is
        /// overwritten on each failure and never cleared on success, so it can still hold text from
        /// an earlier call.
        /// </summary>
        private string _errorMessage = "";

        public void SetCallback(Action<string> textCallback, Action<ushort> progressCallback = null)
        {
            this._textCallback = textCallback;
            this._progressCallback = progressCallback;
        }

        public string GetErrorMessage()
        {
            return this._errorMessage;
        }

        /// <summary>
        /// Maps the client's 0–100 send percentage onto the upper half of the progress range with
        /// integer division: 40 becomes 50 + 20 = 70 and 100 becomes 100, so HTTP progress starts
        /// at 50, just above Upload's last fixed step of 40.
        /// </summary>
        public void HttpProgress(int procent)
        {
            _skickaProgressCallback(50 + procent / 2);
        }

        /// <summary>
        /// The checks run in a fixed order and stop at the first failing one: missing license, then
        /// lapsed support agreement, then not connected, so a license that is both lapsed and
        /// unconnected reports as not valid.
        /// </summary>
        public SsoConnectorResult CheckLicense(string baseUrl, string licensnr)
        {
            ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try
            {

                _skickaTextCallback("Kontrollerar licens.");
                _skickaProgressCallback(10);


                // utför anrop för att kolla licensen
                _log.Info("Initierar API för SSO.");
                SsoApi ssoapi = new SsoAPIClient.SsoApi(_log, baseUrl, HttpProgress);
                _log.Info("Anrop till " + ssoapi.HostUrl + "license");
                // Blocking on .Result wraps any failure in an AggregateException, which the first
                // catch unwraps.
                var res = ssoapi.GetLicenseInfo(licensnr).Result;
                // The client returns null for a 404 response, which is taken here to mean the
                // license is absent from the register.
                if (res == null)
                {
                    _log.Error("Licensen " + licensnr + " saknas i Edisons licensregister.");
                    return SsoConnectorResult.licensenSaknasINapp;
                }
                if (!res.ServiceavtaletÄrGiltigtJustNu)
                {
                    _log.Error("Licensen " + licensnr + " saknar gällande supportavtal.");
                    return SsoConnectorResult.licensenArInteGallande;
                }
                _log.Info("Licensen " + licensnr + " har gällande supportavtal.");

                if (!res.AnslutenTillSso)
                {
                    _log.Error("Licensen " + licensnr + " är inte ansluten till SSO.");
                    return SsoConnectorResult.licensenArInteAnslutenTillSso;
                }
                _log.Info("Licensen " + licensnr + " är ansluten till SSO.");

                return SsoConnectorResult.licensenArAnslutenTillSso;

            }
            catch (AggregateException e)
            {
                _log.Error("AggregateException:", e);
                // Only the first inner exception is reported; any others appear only in the logged
                // aggregate.
                var exception = e.InnerExceptions[0];
                this._errorMessage = this._combineExceptionTexts(exception);
                return SsoConnectorResult.exception;
            }
            catch (Exception e)
            {
                _log.Error("Exception:", e);
                this._errorMessage = this._combineExceptionTexts(e);
                return SsoConnectorResult.exception;
            }
        }

        /// <summary>
        /// Reports connected whenever the POST returns a success status; no response body is read.
        /// </summary>
        public SsoConnectorResult Connect(string baseUrl, string licensnr, string email)
        {
            ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            try
            {
                _skickaTextCallback("Ansluter licensen till Siffersurfaren Online.");
                _skickaProgressCallback(10);

                // utför anrop som ansluter maitt system till sso system.
                _log.Info("Initierar API för SSO.");
                SsoApi ssoapi = new SsoAPIClient.SsoApi(_log, baseUrl, HttpProgress);

                _log.Info("Användaren har angett '" + email + "' som administratör.");

                _log.Info("Anrop till " + ssoapi.HostUrl + "connect");
                // GetAwaiter().GetResult() rethrows the original exception instead of an
                // AggregateException, so failures here normally land in the general catch.
                ssoapi.Connect(licensnr, email).GetAwaiter().GetResult();
                _log.Info("Connect genomförd.");

                return SsoConnectorResult.licensenArAnslutenTillSso;
            }
            catch (AggregateException e)
            {
                _log.Error("AggregateException:", e);
                var exception = e.InnerExceptions[0];
                this._errorMessage = this._combineExceptionTexts(exception);
                return SsoConnectorResult.exception;
            }
            catch (Exception e)
            {
                _log.Error("Exception:", e);
                this._errorMessage = this._combineExceptionTexts(e);
                return SsoConnectorResult.exception;
            }
        }

        public SsoConnectorResult Upload(string baseUrl, string licensnr, string sDatabasePathAnsi, string kortnamnAnsi, Int16 sFirstYearStart, Int16 sSecondYearStart)
        {
            ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
            // Plain concatenation, so the database path must end with a separator; "C:\Data\" and
            // "ABC" give "C:\Data\ABC\".
            string sCompanyPathAnsi = sDatabasePathAnsi + kortnamnAnsi + "\\";

            try
            {
                Manad firstYearStart = new Manad(sFirstYearStart);
                Manad secondYearStart = null;
                // Zero marks a single-year upload; secondYearStart then stays null for every later
                // step.
                if (sSecondYearStart != 0)
                {
                    secondYearStart = new Manad(sSecondYearStart);
                }

                _skickaTextCallback("Genererar uppladdningsinformation.");
                _skickaProgressCallback(10);

                _log.Info("Genererar uppladdningsinformation.");
                UploadInfoCreator.SkapaUploadInfo(_log, licensnr, sDatabasePathAnsi, sCompanyPathAnsi, kortnamnAnsi, firstYearStart, secondYearStart);

                _skickaTextCallback("Hämtar info om arkivfiler.");
                _skickaProgressCallback(20);

                _log.Info("Hämtar info om tidigare uppladdade arkivfiler från SSO.");

                _log.Info("Initierar API för SSO.");
                // The named argument routes send progress through HttpProgress, so progress for
                // the posted file lands in the 50–100 range.
                SsoApi _client = new SsoAPIClient.SsoApi(_log, baseUrl, progressCallback: HttpProgress);
                
                // The earlier file-change info is fetched before packaging because both results
                // are passed to ZippedCompany; either can be null when the service has none or the
                // request fails.
                var (firstYearInfos, secondYearInfos) = _försökHämtaFilförändringInfosFörEttEllerTvåÅrAsync(
                    licensnr,
                     _log,
                     kortnamnAnsi,
                     firstYearStart,
                     secondYearStart,
                     _client
                     ).GetAwaiter().GetResult();

                _log.Info("Hämtningen avslutad.");



                _skickaTextCallback("Paketerar databasen.");
                _skickaProgressCallback(30);

                _log.Info("Paketerar databasen.");

                // Förbered inför zippning
                var previousYear = UploadInfoCreator.GetPreviousYear(_log, sCompanyPathAnsi, firstYearStart);
                // The previous year's row texts and postings are copied into the first-year folder
                // before the archive is built, so the copies already exist when ZippedCompany
                // runs; with no usable previous year nothing is copied.
                if (previousYear != null)
                {
                    _copyPreviousYearKonter(_log, sCompanyPathAnsi, previousYear.ToString(), firstYearStart.ToString());
                }

                ZippedCompany zc = new Paketeraren.ZippedCompany(_log, 
                    sCompanyPathAnsi, 
                    firstYearStart.ToString(),
                    secondYearStart?.ToString(), 
                    firstYearInfos,
                    secondYearInfos);

                _skickaTextCallback("Skickar data till Siffersurfaren Online.");
                _skickaProgressCallback(40);

                _log.Info("Skickar data till SSO.");
                _log.Info("Startar uppladdning.");
                // Posts the archive built above to the relative "upload" path; a non-success
                // status throws and ends in the exception result.
                _client.PostFile("upload", zc.Filename).GetAwaiter().GetResult();
                _log.Info("Uppladdning avslutad.");
                return SsoConnectorResult.licensenUppdaddad;
            }
            catch (AggregateException e)
            {
                _log.Error("AggregateException:", e);
                var exception = e.InnerExceptions[0];
                this._errorMessage = this._combineExceptionTexts(exception);
                return SsoConnectorResult.exception;
            }
            catch (Exception e)
            {
                _log.Error("Exception:", e);
                this._errorMessage = this._combineExceptionTexts(e);
                return SsoConnectorResult.exception;
            }
        }

        /// <summary>
        /// Text reports are dropped when no callback was set.
        /// </summary>
        private void _skickaTextCallback(String text)
        {
            if (_textCallback != null)
                _textCallback(text);
        }

        /// <summary>
        /// Narrows the int to the callback's ushort with an unchecked cast.
        /// </summary>
        private void _skickaProgressCallback(int p)
        {
            if (_progressCallback != null)
            {
                _progressCallback((ushort)p);
            }
        }

        /// <summary>
        /// Copies RADTEXT.EXD and KONTER.EXD from the previous year's folder into the first year's
        /// folder as RADTEXTPY.EXD and KONTERPY.EXD, overwriting earlier copies. A missing
        /// directory on either side only logs and skips that file; any other error, such as a
        /// missing file in an existing folder, propagates and fails the whole upload.
        /// </summary>
        private void _copyPreviousYearKonter(ILog log, string sCompanyPath, string previousYear, string firstYear)
        {
            try
            {
                System.IO.File.Copy(System.IO.Path.Combine(sCompanyPath, previousYear, "RADTEXT.EXD"), System.IO.Path.Combine(sCompanyPath, firstYear, "RADTEXTPY.EXD"), true);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                log.Info("Föregående års radtexter hittas inte.");
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                System.IO.File.Copy(System.IO.Path.Combine(sCompanyPath, previousYear, "KONTER.EXD"), System.IO.Path.Combine(sCompanyPath, firstYear, "KONTERPY.EXD"), true);
            }
            catch (System.IO.DirectoryNotFoundException)
            {
                log.Info("Föregående års konteringar hittas inte.");
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Follows the InnerException chain recursively and joins every message with newlines: an
        /// exception "A" wrapping "B" wrapping "C" yields "A\nB\nC".
        /// </summary>
        private string _combineExceptionTexts(Exception e)
        {
            if (e.InnerException == null)
            {
                return e.Message;
            }
            return e.Message + "\n" + _combineExceptionTexts(e.InnerException);
        }

        /// <summary>
        /// Starts one request per year before awaiting, so with two years both run concurrently;
        /// the second slot is null when there is no second year. TryGetFilforandringInfos already
        /// turns failures into null, so the WhenAll normally completes and the .Result reads do not
        /// block.
        /// </summary>
        private static async System.Threading.Tasks.Task<(FilförändringInfos firstYearInfos, FilförändringInfos secondYearInfos)> _försökHämtaFilförändringInfosFörEttEllerTvåÅrAsync(
            string licensnr,
            ILog _log,
            string kortnamn,
            Manad firstYearStart,
            Manad secondYearStart,
            SsoApi ssoapi)
        {
            _log.Info("Startar hämtningen av FilförändringInfos för ett eller två år.");


            System.Threading.Tasks.Task<FilförändringInfos> task1 = null;
            System.Threading.Tasks.Task<FilförändringInfos> task2 = null;

            List<System.Threading.Tasks.Task> tasks = new List<System.Threading.Tasks.Task>();
            task1 = ssoapi.TryGetFilforandringInfos(licensnr, kortnamn, firstYearStart);
            tasks.Add(task1);

            if (secondYearStart != null)
            {
                task2 = ssoapi.TryGetFilforandringInfos(licensnr, kortnamn, secondYearStart);
                tasks.Add(task2);
            }

            await System.Threading.Tasks.Task.WhenAll(tasks);

            return (task1.Result, task2?.Result);
        }
    }
}
