/*
 * Declares the contract shared by the real and fake connectors: each operation reports its outcome
 * as an SsoConnectorResult, and after the exception result the caller fetches the text through
 * GetErrorMessage. Callbacks receive text and progress only from calls made after SetCallback.
 */
using System;
using PotensInterface;
using log4net;

namespace SSOnlineCS
{
    public enum SsoConnectorResult
    {
        licensenSaknasINapp,
        licensenArInteGallande,
        licensenArInteAnslutenTillSso,
        licensenArAnslutenTillSso,
        licensenUppdaddad,
        exception
    }

    public interface ISsoConnector
    {
        void SetCallback(Action<string> textCallback, Action<ushort> progressCallback = null) ;

        string GetErrorMessage();

        SsoConnectorResult CheckLicense(string baseUrl, string licensnr);

        SsoConnectorResult Connect(string baseUrl, string licensnr, string email);

        SsoConnectorResult Upload(string baseUrl, string licensnr, string sDatabasePathAnsi, string kortnamnAnsi,
            Int16 sFirstYearStart, Int16 sSecondYearStart);
    }
}
