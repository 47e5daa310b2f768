using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

/// <summary>
/// Game builds served by the update server stand-in, for engines in test mode on new roots.
/// </summary>
static class Stand
{
    public const string Api = "https://bravobex.fr/api/", Server = "a6f36db1-9527-4b47-a512-1b86de6dbf46";
    public static readonly string Bin = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".."));
    public static readonly string Game = Path.Combine(Bin, "Game", "Bravobex.exe");

    public static string Dir() { var dir = Path.Combine(Path.GetTempPath(), "bravobex-tests", Guid.NewGuid().ToString("N")); Directory.CreateDirectory(dir); return dir; }

    /// <summary>
    /// A copy of one folder of bin/ in a new temporary folder.
    /// </summary>
    public static string Copy(string name)
    {
        var from = Path.Combine(Bin, name); var to = Dir();
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        { var copy = to + file.Substring(from.Length); Directory.CreateDirectory(Path.GetDirectoryName(copy)); File.Copy(file, copy); }
        return to;
    }

    /// <summary>
    /// The sample game build, with a data file.
    /// </summary>
    public static string Build()
    {
        var build = Copy("sample");
        File.WriteAllBytes(Path.Combine(build, "Jeu/data.pak"), Enumerable.Range(0, 10000).Select(i => (byte)(i * 7)).ToArray());
        return build;
    }

    public static UpdateEngine Engine(string build, string api = Api, string launcher = null)
    {
        var free = new TcpListener(IPAddress.Loopback, 0); free.Start(); var port = ((IPEndPoint)free.LocalEndpoint).Port; free.Stop();
        new UpdateServer(port, build, api, Server, false, launcher);
        return new UpdateEngine(Dir(), new Uri("http://127.0.0.1:" + port + "/launcher/manifest.json"), true);
    }
}
