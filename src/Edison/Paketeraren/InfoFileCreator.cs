/*
 * Writes info.json into the company folder with the licence number, the company's short name and
 * the start months of the uploaded years.
 */
using System.IO;
using log4net;
using Newtonsoft.Json;
using PotensInterface;

namespace Paketeraren
{
    public static class InfoFileCreator
    {
        public const string Filnamn = "info.json";

        // Talar om för SSO vems data en uppladdning håller.
        public static void CreateZipInfoFile(ILog log, string companyPath, string licensnr, FORETAG foretag, REKAR firstYear, REKAR secondYear)
        {
            string filnamn = Path.Combine(companyPath, Filnamn);
            log.Info("Skriver " + filnamn);
            // With no second year, secondYear is null, and SecondYear is serialized as JSON null
            // rather than left out.
            File.WriteAllText(filnamn, JsonConvert.SerializeObject(new
            {
                Licensnr = licensnr,
                Kortnamn = foretag.Kortnamn,
                FirstYear = firstYear.Start_man,
                SecondYear = secondYear?.Start_man
            }));
        }
    }
}
