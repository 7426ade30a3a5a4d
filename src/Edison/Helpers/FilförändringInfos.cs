using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Edison.Helpers.IOHelpersNs
{
    // Det SSO vet om ett års arkiverade filer: kontrollsumman av varje fils innehåll, per filnamn.
    public class FilförändringInfos : Dictionary<string, string>
    {
        /// <summary>
        /// Gives uppercase hex MD5 without dashes, 32 characters. Reads from the stream's current
        /// position to its end and leaves the stream open.
        /// </summary>
        public static string Kontrollsumma(Stream innehall)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(innehall)).Replace("-", "");
            }
        }
    }
}
