/*
 * Reads and writes the online service's settings as named values under one key in the current
 * user's registry, fetching a fresh read or write key from the base class on every access. The
 * reads for the token, consumer key and consumer secret turn any failure into null, while storing
 * the token lets exceptions reach the caller. The service address is the one value with a default:
 * when it cannot be read, the default is written back and returned, so later reads find it stored.
 */
using System;
using IOLibs;
using Microsoft.Win32;

namespace SSOnline
{
    public class InvalidSyntaxException : Exception
    {
    }

    public class AuthorizeException : Exception
    {
    }

    public class UnavailableException : Exception
    {
    }

    internal class SSOnlineRepository : RegistryManipulator
    {
        private const string RegLocation = "Software/Renviria/Edison/SSOnline";

        private const string WebServiceUrl = "WebServiceUrl";
        private const string AccessToken = "AccessToken";
        private const string ConsumerKey = "ConsumerKey";
        private const string ConsumerSecret = "ConsumerSecret";

        /// <summary>
        /// Each get calls GetRegistryKey again, so every read or write of a value opens its own key
        /// rather than reusing one.
        /// </summary>
        private RegistryKey SSOnlineRegistryKeyRead
        {
            get { return GetRegistryKey(Registry.CurrentUser, RegLocation, RegistryAction.Read); }
        }

        private RegistryKey SSOnlineRegistryKeyWrite
        {
            get { return GetRegistryKey(Registry.CurrentUser, RegLocation, RegistryAction.Write); }
        }

        /// <summary>
        /// A failed read and a missing value are handled alike: both leave v null and fall through
        /// to the built-in default.
        /// </summary>
        public string ReadWebServiceUrl()
        {
            string v = null;
            try
            {
                v = SSOnlineRegistryKeyRead.GetValue(WebServiceUrl) as string;
            }
            catch (Exception)
            {
                // ignored
            }
            if (v == null)
            {
                const string url = "https://ss.vendor.example";
                // The default is stored before returning; if that write fails, the error is
                // swallowed and the default is still returned, so the next call tries to store it
                // again.
                WriteWebServiceUrl(url);
                return url;
            }
            return v;
        }

        private void WriteWebServiceUrl(string url)
        {
            try
            {
                SSOnlineRegistryKeyWrite.SetValue(WebServiceUrl, url);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        public string ReadAccessToken()
        {
            try
            {
                return SSOnlineRegistryKeyRead.GetValue(AccessToken) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// No try/catch guards this write, unlike the reads, so a registry failure propagates to
        /// the caller.
        /// </summary>
        public void WriteAccessToken(string accessToken)
        {
            SSOnlineRegistryKeyWrite.SetValue(AccessToken, accessToken);
        }

        public string ReadConsumerKey()
        {
            try
            {
                return SSOnlineRegistryKeyRead.GetValue(ConsumerKey) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string ReadConsumerSecret()
        {
            try
            {
                return SSOnlineRegistryKeyRead.GetValue(ConsumerSecret) as string;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
