/*
 * Reads company and fiscal-year rows from the database snapshots to prepare an upload: one method
 * writes the info file that goes with the archive, the other finds the previous fiscal year whose
 * files may be copied in.
 */
using Edison.CommonTypes;
using Edison.Helpers.IOHelpersNs;
using PotensDatabase;
using PotensInterface;
using log4net;
using Paketeraren;
using System.Linq;

namespace SSOnlineCS
{
    public class UploadInfoCreator
    {
        /// <summary>
        /// Looks up the company by short name in the database-level table and the year rows by
        /// start month in the company's own table, then hands them to CreateZipInfoFile; secondYear
        /// is null for a single-year upload.
        /// </summary>
        public static void SkapaUploadInfo(ILog log, string licensnr, string sDatabasePath,
            string sCompanyPath, string kortnamn, Manad firstYearStart, Manad secondYearStart)
        {
            FORETAG foretag;
            using (var t = new SnapshotTable<FORETAG>(sDatabasePath))
            {
                foretag = t.First(x => x.Kortnamn == kortnamn);
            }
            REKAR firstYear;
            REKAR secondYear;
            using (var t = new SnapshotTable<REKAR>(sCompanyPath))
            {
                firstYear = t.First(x => x.Start_man == firstYearStart.ToInt());

                if (secondYearStart != null)
                {
                    secondYear = t.First(x => x.Start_man == secondYearStart.ToInt());
                }
                else
                {
                    secondYear = null;
                }
            }
            InfoFileCreator.CreateZipInfoFile(log, sCompanyPath, licensnr, foretag, firstYear, secondYear);
        }

        /// <summary>
        /// Returns the previous year only when the first year names one (neither null nor 0), a row
        /// with that start month exists, and its status is VERIFIKATIONER_OK; every other case
        /// yields null.
        /// </summary>
        public static Manad GetPreviousYear(ILog log, string sCompanyPath, Manad firstYearStart)
        {
            using (var rekars = new SnapshotTable<REKAR>(sCompanyPath))
            {
                REKAR firstYear = rekars.First(x => x.Start_man == firstYearStart.ToInt());

                if (firstYear.Foreg_ar != null && firstYear.Foreg_ar != 0)
                {
                    REKAR previousYear = rekars.FirstOrDefault(x => x.Start_man == firstYear.Foreg_ar);
                    if (previousYear == null || previousYear.Status != ARS_STATUS_ENUM.VERIFIKATIONER_OK)
                    {
                        return null;
                    }


                    // Foreg_ar is nullable, hence the cast; it is compared with Start_man above,
                    // so it holds a start month in the same form.
                    return new Manad((int)firstYear.Foreg_ar);
                }
                return null;
            }
        }
    }
}
