// Stand-in for the Siffersurfaren Online (SSO) web service, which is not had here.
// It answers SsoApi's requests on HttpListener at the base URL given first on the command line
// and keeps the uploaded zips in the folder given second. It stands in for Edison's licence register
// too, and always refuses: a licence never connected here is unknown, a connected one has no valid
// service agreement.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using Edison.CommonTypes;
using Edison.Helpers.IOHelpersNs;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Paketeraren;

namespace Stubs
{
    public class SsoService : IDisposable
    {
        // Anslutna licenser med administratörens e-post, och filerna i varje mottagen zip.
        public readonly Dictionary<string, string> Anslutna = new Dictionary<string, string>();
        public readonly List<string[]> Uppladdningar = new List<string[]>();

        // FilförändringInfos per licensnr/kortnamn/år.
        private readonly Dictionary<string, FilförändringInfos> _infos = new Dictionary<string, FilförändringInfos>();
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _basePath;
        private readonly string _folder;

        public SsoService(string baseUrl, string folder)
        {
            _basePath = new Uri(baseUrl).AbsolutePath;
            _folder = folder;
            Directory.CreateDirectory(folder);
            _listener.Prefixes.Add(baseUrl);
            _listener.Start();
            new Thread(_lyssna) { IsBackground = true }.Start();
        }

        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.WriteLine("Usage: mono SsoService.exe BASEURL FOLDER   (BASEURL such as http://127.0.0.1:5000/api/)");
                return;
            }
            using (new SsoService(args[0], args[1]))
            {
                Console.WriteLine("SSO stand-in listening at " + args[0] + ", keeping uploads in " + args[1]);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void _lyssna()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try
                {
                    ctx = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                _svara(ctx);
            }
        }

        private void _svara(HttpListenerContext ctx)
        {
            HttpListenerRequest req = ctx.Request;
            string[] delar = req.Url.AbsolutePath.Substring(_basePath.Length).Split('/').Select(WebUtility.UrlDecode).ToArray();
            string anrop = req.HttpMethod + " " + delar[0];
            string rad = req.HttpMethod + " " + req.Url.PathAndQuery;
            int status = 200;
            object svar = null;
            try
            {
                if (anrop == "GET license" && delar.Length == 2)
                {
                    if (Anslutna.ContainsKey(delar[1]))
                    {
                        svar = new { ServiceavtaletÄrGiltigtJustNu = false, AnslutenTillSso = true };
                    }
                }
                else if (anrop == "POST connect" && delar.Length == 2)
                {
                    Anslutna[delar[1]] = req.QueryString["email"];
                }
                else if (anrop == "GET arkiverade-filers-filforandringinfos" && delar.Length == 4)
                {
                    FilförändringInfos infos;
                    _infos.TryGetValue(string.Join("/", delar.Skip(1)), out infos);
                    svar = infos;
                }
                else if (anrop == "POST upload")
                {
                    rad += _taEmot(req.InputStream);
                }
                else
                {
                    status = 404;
                }
                if (svar == null && req.HttpMethod == "GET")
                {
                    status = 404;
                }
            }
            catch (Exception e)
            {
                status = 400;
                rad += " " + e.Message;
            }
            Console.WriteLine(rad + " -> " + status);
            ctx.Response.StatusCode = status;
            if (svar != null)
            {
                byte[] json = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(svar));
                ctx.Response.ContentType = "application/json; charset=utf-8";
                ctx.Response.OutputStream.Write(json, 0, json.Length);
            }
            ctx.Response.Close();
        }

        // Sparar zipen, läser infofilen och noterar kontrollsumman för varje årsfil i den.
        private string _taEmot(Stream body)
        {
            string fil = Path.Combine(_folder, Guid.NewGuid() + ".zip");
            using (FileStream f = File.Create(fil))
            {
                body.CopyTo(f);
            }
            using (ZipArchive zip = ZipFile.OpenRead(fil))
            {
                JObject info;
                using (var r = new StreamReader(zip.GetEntry(InfoFileCreator.Filnamn).Open()))
                {
                    info = JObject.Parse(r.ReadToEnd());
                }
                foreach (JToken year in new[] { info["FirstYear"], info["SecondYear"] }.Where(y => y.Type != JTokenType.Null))
                {
                    string mapp = new Manad((int)year).ToString();
                    string nyckel = info["Licensnr"] + "/" + info["Kortnamn"] + "/" + mapp;
                    if (!_infos.ContainsKey(nyckel))
                    {
                        _infos[nyckel] = new FilförändringInfos();
                    }
                    foreach (ZipArchiveEntry e in zip.Entries.Where(e => e.FullName.StartsWith(mapp + "/")))
                    {
                        using (Stream s = e.Open())
                        {
                            _infos[nyckel][e.Name] = FilförändringInfos.Kontrollsumma(s);
                        }
                    }
                }
                string[] filer = zip.Entries.Select(e => e.FullName).ToArray();
                Uppladdningar.Add(filer);
                return " " + fil + ": " + string.Join(", ", filer);
            }
        }
    }
}
