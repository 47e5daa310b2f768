/*
 * Starts the game client. Main reads serveur.json from the launcher's own folder and checks that
 * its API address is a bare https URL and its server id a GUID. It then starts Jeu\Bravobex.exe
 * with the API address, the server id and a per-user folder as arguments. DetermineApi uses a
 * loopback service instead of the configured address when that service reports the same server id
 * and passes a health check. Any exception in Main is shown in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Windows.Forms;

[DataContract] public sealed class ClientConfig {
    [DataMember(Name = "apiBaseUrl")] public string ApiBaseUrl;
    [DataMember(Name = "serverId")] public string ServerId;
}

internal static class Launcher {
    /// <summary>
    /// The local address is returned only if the local config loaded, both ids parse to equal GUIDs
    /// and the health check passes. localHealthy runs last, so it is only called when the ids
    /// match. Any exception from either delegate, such as a timeout, falls back to the configured
    /// URL.
    /// </summary>
    internal static string SelectApi(ClientConfig config,
        Func<ClientConfig> localConfig, Func<bool> localHealthy) {
        try {
            ClientConfig local = localConfig();
            Guid expected, saved;
            if (local != null &&
                Guid.TryParse(config.ServerId, out expected) &&
                Guid.TryParse(local.ServerId, out saved) && expected == saved &&
                localHealthy()) {
                return "http://127.0.0.1:17800";
            }
        } catch {}
        return config.ApiBaseUrl.TrimEnd('/');
    }

    static string ReadLocal(string url) {
        var req = (HttpWebRequest)WebRequest.Create(url);
        // With no proxy and no redirects, the request goes straight to the given URL. The 700 ms
        // limits cap how long an absent local service can delay startup.
        req.Proxy = null;
        req.AllowAutoRedirect = false;
        req.Timeout = 700;
        req.ReadWriteTimeout = 700;
        using (var response = req.GetResponse())
        using (var reader = new StreamReader(response.GetResponseStream()))
            return reader.ReadToEnd();
    }

    internal static string DetermineApi(ClientConfig config) {
        // The first delegate parses connexion.json served on port 17880. The second looks for the
        // service marker as a raw substring of the health response on port 17800.
        return SelectApi(config, delegate {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(
                ReadLocal("http://127.0.0.1:17880/connexion.json"))))
                return (ClientConfig)new DataContractJsonSerializer(
                    typeof(ClientConfig)).ReadObject(stream);
        }, delegate {
            return ReadLocal("http://127.0.0.1:17800/health")
                .Contains("\"service\":\"bravobex-data\"");
        });
    }

    [STAThread] static void Main() {
        try {
            string root = AppDomain.CurrentDomain.BaseDirectory;
            ClientConfig config;
            using (var stream = File.OpenRead(Path.Combine(root, "serveur.json")))
                config = (ClientConfig)new DataContractJsonSerializer(
                    typeof(ClientConfig)).ReadObject(stream);
            Uri api;
            Guid server;
            // Values are pasted unquoted into the game's command line, so whitespace and double
            // quotes are rejected here.
            if (config == null || !Uri.TryCreate(config.ApiBaseUrl,
                    UriKind.Absolute, out api) || api.Scheme != "https" ||
                    api.UserInfo.Length != 0 || api.Query.Length != 0 ||
                    api.Fragment.Length != 0 ||
                    config.ApiBaseUrl.IndexOfAny(new[] { ' ', '\t', '"' }) >= 0 ||
                    !Guid.TryParse(config.ServerId, out server))
                throw new Exception(
                    "La configuration du serveur est invalide. Téléchargez de nouveau le client depuis le site de Bravobex.");
            string game = Path.Combine(root, "Jeu"),
                exe = Path.Combine(game, "Bravobex.exe");
            if (!File.Exists(exe))
                throw new Exception(
                    "Le jeu est introuvable. Décompressez entièrement le fichier ZIP avant de lancer Bravobex.");
            string user = Path.Combine(Environment.GetFolderPath(
                    Environment.SpecialFolder.LocalApplicationData),
                    "Bravobex", "Client");
            // CreateDirectory also succeeds when the folder already exists.
            Directory.CreateDirectory(user);
            var start = new ProcessStartInfo(exe);
            start.WorkingDirectory = game;
            start.UseShellExecute = false;
            // Only UserDir is quoted, because the local application data path may contain spaces.
            // Format "D" gives the server id in hyphenated form whatever form the file used.
            start.Arguments = "-d3d11 -nosplash -ApiBaseUrl=" + DetermineApi(config)
                + " -ServerId=" + server.ToString("D")
                + " -UserDir=\"" + user + "\"";
            Process.Start(start);
        } catch (Exception ex) {
            MessageBox.Show(ex.Message, "Bravobex", MessageBoxButtons.OK,
                MessageBoxIcon.Asterisk);
        }
    }
}

/// <summary>
/// JSON contract for one manifest file entry. DataMember names give the JSON keys.
/// </summary>
[DataContract] public sealed class UpdateFile {
    [DataMember(Name="path")]  public string Path;
    [DataMember(Name="sha256")] public string Hash;
    [DataMember(Name="bytes")] public long Bytes;
    [DataMember(Name="url")]   public string Url;
}
[DataContract] public sealed class UpdateManifest {
    [DataMember(Name="schemaVersion")]      public int Schema;
    [DataMember(Name="buildId")]            public string Build;
    [DataMember(Name="clientBuildId")]      public string ClientBuild;
    [DataMember(Name="apiBaseUrl")]         public string Api;
    [DataMember(Name="serverId")]           public string Server;
    [DataMember(Name="localApiDiscovery")]  public bool LocalDiscovery;
    [DataMember(Name="minLauncherVersion")] public int MinimumLauncher;
    [DataMember(Name="launcher")]           public UpdateFile LauncherFile;
    [DataMember(Name="files")]              public UpdateFile[] Files;
}
[DataContract] public sealed class InstalledVersion {
    [DataMember(Name="buildId")] public string Build;
    [DataMember(Name="folder")]  public string Folder;
}
/// <summary>
/// Progress snapshot: Done out of Total, with Download marking a download step.
/// </summary>
public sealed class UpdateProgress {
    public string Text; public long Done, Total; public bool Download;
    public UpdateProgress(string text, long done, long total, bool download) {
        Text = text; Done = done; Total = total; Download = download;
    }
}
