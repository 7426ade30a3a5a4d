// Does Edison's part: the host that loads SSOnlineCS, sets the callbacks and calls one job.
using System;
using System.Linq;
using log4net.Config;
using SSOnlineCS;

namespace SSOnlineExample
{
    public static class Program
    {
        private const string Usage = "Usage: mono SSOnlineExample.exe [--fake] COMMAND\n" +
            "  check URL LICENSNR\n" +
            "  connect URL LICENSNR EMAIL\n" +
            "  upload URL LICENSNR DATABASEFOLDER KORTNAMN FIRSTYEARSTART SECONDYEARSTART (0: no second year)";

        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            // The --fake flag counts only as the first argument, and it is dropped so that a[0] is
            // the command for either connector.
            bool fake = args.FirstOrDefault() == "--fake";
            string[] a = fake ? args.Skip(1).ToArray() : args;
            // Both connectors are used only through ISsoConnector, so the command dispatch below
            // is the same for each.
            ISsoConnector connector = fake ? (ISsoConnector)new FakeSsoConnector() : new SsoConnector();
            // The callbacks are set before any command runs, so the text and progress reported
            // during the job are printed.
            connector.SetCallback(text => Console.WriteLine("Text: " + text), p => Console.WriteLine("Progress: " + p));

            SsoConnectorResult result;
            short firstYearStart, secondYearStart;
            string command = a.FirstOrDefault();
            // Each command is matched on its argument count, with the command itself counted. A
            // year that does not parse as short, such as 70000, falls through to the usage text.
            if (command == "check" && a.Length == 3)
            {
                result = connector.CheckLicense(a[1], a[2]);
            }
            else if (command == "connect" && a.Length == 4)
            {
                result = connector.Connect(a[1], a[2], a[3]);
            }
            else if (command == "upload" && a.Length == 7 && short.TryParse(a[5], out firstYearStart) && short.TryParse(a[6], out secondYearStart))
            {
                result = connector.Upload(a[1], a[2], a[3], a[4], firstYearStart, secondYearStart);
            }
            else
            {
                Console.WriteLine(Usage);
                // Exit codes are 2 for bad usage, 1 for an exception result after printing the
                // connector's error message, and 0 for every other result value.
                return 2;
            }

            Console.WriteLine(result);
            if (result == SsoConnectorResult.exception)
            {
                Console.WriteLine(connector.GetErrorMessage());
                return 1;
            }
            return 0;
        }
    }
}
