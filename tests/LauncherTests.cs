/*
 * Checks how the launcher chooses its API and how the shipped launcher starts the game. SelectApi
 * gets the stored config, a reader for the local service's config and a health probe, and keeps
 * the local address only when both agree. The second test runs the copied launcher as its own
 * process with a redirected data folder and reads back the arguments the game wrote.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

public class LauncherTests
{
    [Fact]
    public void SelectApi_takes_the_local_service_only_for_the_same_healthy_server()
    {
        var config = new ClientConfig { ApiBaseUrl = Stand.Api, ServerId = Stand.Server };
        Func<string, Func<ClientConfig>> local = id => () => new ClientConfig { ApiBaseUrl = "https://ailleurs.example/", ServerId = id };
        // Upper case and braces still match, so server ids are compared as GUIDs, not as text.
        Assert.Equal("http://127.0.0.1:17800", Launcher.SelectApi(config, local(Stand.Server.ToUpperInvariant()), () => true));
        Assert.Equal("http://127.0.0.1:17800", Launcher.SelectApi(config, local("{" + Stand.Server + "}"), () => true));
        Assert.Equal("https://bravobex.fr/api", Launcher.SelectApi(config, local(Guid.NewGuid().ToString()), () => true));
        Assert.Equal("https://bravobex.fr/api", Launcher.SelectApi(config, local(Stand.Server), () => false));
        // A failing read of the local config falls back to the stored API instead of throwing.
        Assert.Equal("https://bravobex.fr/api", Launcher.SelectApi(config, () => { throw new WebException(); }, () => true));
    }

    [Fact]
    public void Client_launcher_starts_the_game_beside_it()
    {
        var folder = Stand.Copy("Launcher"); var data = Path.Combine(Stand.Dir(), "mes données");
        ClientConfig config;
        using (var s = File.OpenRead(Path.Combine(folder, "serveur.json"))) config = UpdateEngine.ReadJson<ClientConfig>(s);
        var start = new ProcessStartInfo(Path.Combine(folder, "Launcher.exe")) { UseShellExecute = false };
        // The data folder name holds a space and accented letters, so the UserDir argument must
        // survive them intact.
        start.EnvironmentVariables["XDG_DATA_HOME"] = data;
        using (var launcher = Process.Start(start)) Assert.True(launcher.WaitForExit(30000));
        var user = Path.Combine(data, "Bravobex", "Client"); var arguments = Path.Combine(user, "arguments.txt");
        // The launcher may exit before the game has written its file, so this polls for up to 300
        // × 100 ms.
        for (var i = 0; i < 300 && !File.Exists(arguments); i++) Thread.Sleep(100);
        Assert.Equal(new[] { "-d3d11", "-nosplash", "-ApiBaseUrl=" + config.ApiBaseUrl.TrimEnd('/'), "-ServerId=" + Guid.Parse(config.ServerId).ToString("D"), "-UserDir=" + user }, File.ReadAllLines(arguments));
    }
}
