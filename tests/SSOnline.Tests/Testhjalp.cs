using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Xunit;

// SsoConnector blockerar på SsoApi:s await med ConfigureAwait(true): testerna får inte vänta på varandra.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SSOnline.Tests
{
    internal static class Testhjalp
    {
        // Företaget (TEST om inget kortnamn ges) med åren 2301 (VERIFIKATIONER_OK, dess föregående år 2201 saknas), 2401 och 2501.
        // Koden sätter ihop företagsmappen som databasmapp + kortnamn + "\\": under Mono på Linux slutar dess namn på ett bakstreck.
        public static string Databas(string kortnamn = "TEST")
        {
            // The trailing "/" lets callers append kortnamn directly.
            string db = NyMapp() + "/";
            string foretag = db + kortnamn + "\\";
            Directory.CreateDirectory(foretag);
            // FORETAG.json sits at the database root, while REKAR.json sits in the company folder.
            File.WriteAllText(Path.Combine(db, "FORETAG.json"), "[{\"Kortnamn\":\"" + kortnamn + "\"}]");
            // Only 2301 has a Status. The others get the enum default 0, which is not
            // VERIFIKATIONER_OK.
            File.WriteAllText(Path.Combine(foretag, "REKAR.json"), "[{\"Start_man\":2301,\"Foreg_ar\":2201,\"Status\":\"VERIFIKATIONER_OK\"}," +
                "{\"Start_man\":2401,\"Foreg_ar\":2301},{\"Start_man\":2501,\"Foreg_ar\":2401}]");
            foreach (string fil in new[] { "2301/RADTEXT.EXD", "2301/KONTER.EXD", "2401/KONTER.EXD", "2401/VER.EXD", "2501/KONTER.EXD" })
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(foretag, fil)));
                // Each file holds its own relative path, so every file has a different checksum.
                File.WriteAllText(Path.Combine(foretag, fil), fil);
            }
            return db;
        }

        public static string NyMapp()
        {
            // The folder is not created here.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        }

        // En bas-URL på en ledig port där ingen lyssnar.
        public static string FriUrl()
        {
            // Port 0 lets the OS pick a free port. It is released before use, so another process
            // could take it in between.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return "http://127.0.0.1:" + port + "/api/";
        }

        public static string[] Sorterade(IEnumerable<string> filer)
        {
            // Ordinal gives a culture-independent order: "2401/..." before "REKAR.json" before
            // "info.json".
            return filer.OrderBy(f => f, StringComparer.Ordinal).ToArray();
        }

        public static string[] FilerIZip(string zip)
        {
            using (ZipArchive z = ZipFile.OpenRead(zip))
            {
                return Sorterade(z.Entries.Select(e => e.FullName));
            }
        }
    }
}
