// Stand-in for Potens, Edison's own database engine, which is not had here.
// A table is one JSON file named after its row type (FORETAG.json, REKAR.json), holding a list of rows.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace PotensDatabase
{
    public class SnapshotTable<T> : IEnumerable<T>, System.IDisposable
    {
        private readonly List<T> _rader;

        public SnapshotTable(string folder)
        {
            _rader = JsonConvert.DeserializeObject<List<T>>(File.ReadAllText(Path.Combine(folder, typeof(T).Name + ".json")));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _rader.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public void Dispose()
        {
        }
    }
}

namespace PotensInterface
{
    public enum ARS_STATUS_ENUM
    {
        VERIFIKATIONER_OK = 1
    }

    public class FORETAG
    {
        public string Kortnamn { get; set; }
    }

    public class REKAR
    {
        public int Start_man { get; set; }
        public int? Foreg_ar { get; set; }
        public ARS_STATUS_ENUM Status { get; set; }
    }
}
