/*
 * Creates a uniquely named zip in the temp folder. The constructor does all the work and leaves
 * the zip's path in Filename, and the archive is closed before the constructor returns. _packa
 * puts company-folder files at the zip root and a year's files under year/name, so 2401/VER.EXD
 * stays apart from a file with the same name in another year.
 */
using System;
using System.IO;
using System.IO.Compression;
using Edison.Helpers.IOHelpersNs;
using log4net;

namespace Paketeraren
{
    public class ZippedCompany
    {
        public string Filename { get; private set; }

        // Packar företagsmappens filer och årens filer, utom de som SSO redan har med samma kontrollsumma.
        public ZippedCompany(ILog log, string companyPath, string firstYear, string secondYear,
            FilförändringInfos firstYearInfos, FilförändringInfos secondYearInfos)
        {
            Filename = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
            log.Info("Skapar " + Filename);
            using (ZipArchive zip = ZipFile.Open(Filename, ZipArchiveMode.Create))
            {
                _packa(log, zip, companyPath, null, null);
                _packa(log, zip, companyPath, firstYear, firstYearInfos);
                if (secondYear != null)
                {
                    _packa(log, zip, companyPath, secondYear, secondYearInfos);
                }
            }
        }

        private static void _packa(ILog log, ZipArchive zip, string companyPath, string year, FilförändringInfos infos)
        {
            // GetFiles is not recursive. The root pass therefore skips the year folders' contents,
            // and each year pass takes only that folder's own files.
            foreach (string fil in Directory.GetFiles(year == null ? companyPath : Path.Combine(companyPath, year)))
            {
                string namn = Path.GetFileName(fil);
                string kontrollsumma;
                // A file is skipped only when its name is known and its checksum is equal. With
                // null infos, as in the root pass, every file is packed.
                if (infos != null && infos.TryGetValue(namn, out kontrollsumma))
                {
                    using (var innehall = File.OpenRead(fil))
                    {
                        if (kontrollsumma == FilförändringInfos.Kontrollsumma(innehall))
                        {
                            continue;
                        }
                    }
                }
                string entry = year == null ? namn : year + "/" + namn;
                log.Info("Packar " + entry);
                zip.CreateEntryFromFile(fil, entry);
            }
        }
    }
}
