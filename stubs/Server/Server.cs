// Stand-ins, on 127.0.0.1, for two servers that can't be had here:
// - the update server: serves the game build in one folder, its manifest computed from the files at
//   /launcher/manifest.json and each file at /launcher/files/<sha256>, with Range and If-Range;
// - the local data service: /connexion.json on port 17880 and /health on port 17800.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

public sealed class UpdateServer
{
    private readonly string folder, api, server, launcher;
    private readonly bool local;
    private readonly Dictionary<string, string> files = new Dictionary<string, string>();

    public UpdateServer(int port, string folder, string api, string server, bool local, string launcher)
    {
        this.folder = Path.GetFullPath(folder); this.api = api; this.server = server; this.local = local; this.launcher = launcher;
        Listen(Answer, "http://127.0.0.1:" + port + "/");
    }

    /// <summary>
    /// Answers one request at a time; a failed answer is logged and the next request is served.
    /// </summary>
    public static void Listen(Action<HttpListenerContext> answer, params string[] prefixes)
    {
        var listener = new HttpListener();
        foreach (var prefix in prefixes) listener.Prefixes.Add(prefix);
        listener.Start();
        AsyncCallback accept = null;
        accept = r => { var c = listener.EndGetContext(r); try { answer(c); } catch (Exception e) { Console.Error.WriteLine(e.Message); } try { c.Response.Close(); } catch { } listener.BeginGetContext(accept, null); };
        listener.BeginGetContext(accept, null);
    }

    private void Answer(HttpListenerContext c)
    {
        var path = c.Request.Url.AbsolutePath; var res = c.Response; var hash = path.Substring(path.LastIndexOf('/') + 1); string file;
        if (path == "/launcher/manifest.json") Send(res, Json(Manifest()));
        else if (path == "/launcher/files/" + hash && files.TryGetValue(hash, out file))
        {
            // Only "bytes=N-" is resumed, and only while If-Range, if sent, still names this file.
            var bytes = File.ReadAllBytes(file); long from = 0; var range = c.Request.Headers["Range"]; var ifRange = c.Request.Headers["If-Range"];
            if (range == null || !range.StartsWith("bytes=") || !range.EndsWith("-") || !long.TryParse(range.Substring(6, range.Length - 7), out from) || from >= bytes.Length || (ifRange != null && ifRange != "\"" + hash + "\"")) from = 0;
            else { res.StatusCode = 206; res.AddHeader("Content-Range", "bytes " + from + "-" + (bytes.Length - 1) + "/" + bytes.Length); }
            Send(res, bytes.Skip((int)from).ToArray());
        }
        else res.StatusCode = 404;
    }

    /// <summary>
    /// The build id is the SHA-256 of every file's path and hash, so it changes with any file.
    /// </summary>
    private UpdateManifest Manifest()
    {
        var list = Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal).Select(f => Entry(f, f.Substring(folder.Length + 1).Replace(Path.DirectorySeparatorChar, '/'))).ToArray();
        string build;
        using (var sha = SHA256.Create()) build = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(string.Join("\n", list.Select(f => f.Path + " " + f.Hash))))).Replace("-", "").ToLowerInvariant();
        return new UpdateManifest { Schema = 1, Build = build, Api = api, Server = server, LocalDiscovery = local, Files = list, LauncherFile = launcher == null ? null : Entry(launcher, Path.GetFileName(launcher)) };
    }

    private UpdateFile Entry(string file, string path)
    {
        var hash = UpdateEngine.Sha(file); files[hash] = file;
        return new UpdateFile { Path = path, Hash = hash, Bytes = new FileInfo(file).Length, Url = "files/" + hash };
    }

    private static byte[] Json<T>(T value) { using (var s = new MemoryStream()) { new DataContractJsonSerializer(typeof(T)).WriteObject(s, value); return s.ToArray(); } }

    private static void Send(HttpListenerResponse res, byte[] body) { res.ContentLength64 = body.Length; res.OutputStream.Write(body, 0, body.Length); }

    public static void Main(string[] args)
    {
        if (args.Length == 3 && args[0] == "data")
        {
            var config = Json(new ClientConfig { ApiBaseUrl = args[1], ServerId = args[2] });
            Listen(c => { var key = c.Request.Url.Port + c.Request.Url.AbsolutePath; if (key == "17880/connexion.json") Send(c.Response, config); else if (key == "17800/health") Send(c.Response, Encoding.UTF8.GetBytes("{\"service\":\"bravobex-data\"}")); else c.Response.StatusCode = 404; }, "http://127.0.0.1:17880/", "http://127.0.0.1:17800/");
            Console.WriteLine("Service de données local : http://127.0.0.1:17880/connexion.json et http://127.0.0.1:17800/health");
        }
        else if ((args.Length == 6 || args.Length == 7) && args[0] == "update")
        {
            new UpdateServer(int.Parse(args[1]), args[2], args[3], args[4], bool.Parse(args[5]), args.Length == 7 ? Path.GetFullPath(args[6]) : null);
            Console.WriteLine("Serveur de mise à jour : http://127.0.0.1:" + args[1] + "/launcher/manifest.json");
        }
        else { Console.Error.WriteLine("Usage : Server.exe update PORT DOSSIER APIBASEURL SERVERID LOCALAPIDISCOVERY [LAUNCHER] | data APIBASEURL SERVERID"); Environment.Exit(2); }
        Thread.Sleep(Timeout.Infinite);
    }
}
