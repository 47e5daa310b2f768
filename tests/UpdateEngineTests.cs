/*
 * Exercises UpdateEngine against builds served by Stand, in the order the engine needs. Check
 * fetches and validates the manifest into Manifest, Install downloads and switches to that build,
 * and Play starts the game only after an install. The tests cover refused manifests, keeping one
 * previous build, the no-rewrite path for an installed build, resumed and corrupt partial
 * downloads, launcher self-upgrade and the game's command line.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

public class UpdateEngineTests
{
    [Fact]
    public void Check_accepts_the_served_manifest_and_refuses_broken_ones()
    {
        var build = Stand.Build();
        var manifest = Stand.Engine(build).Check(CancellationToken.None);
        Assert.Matches("^[a-f0-9]{64}$", manifest.Build);
        Assert.Equal(4, manifest.Files.Length);
        // An engine pointed at another API base gets a manifest it must refuse with this message.
        Assert.Equal("Manifeste incompatible ou incomplet.", Assert.Throws<IOException>(() => Stand.Engine(build, "http://bravobex.fr/api/").Check(CancellationToken.None)).Message);
        File.Delete(Path.Combine(build, "Jeu/Bravobex.exe"));
        var engine = Stand.Engine(build);
        Assert.Equal("Exécutable du jeu absent.", Assert.Throws<IOException>(() => engine.Check(CancellationToken.None)).Message);
        // A failed Check leaves Manifest null rather than keeping a partial result.
        Assert.Null(engine.Manifest);
    }

    [Fact]
    public void Install_switches_to_the_new_build_and_cleans_up_older_ones()
    {
        var build = Stand.Build(); var engine = Stand.Engine(build); var builds = new string[3];
        for (var i = 0; i < 3; i++)
        {
            // Changing one file changes the build id, so each pass installs a new build.
            File.WriteAllText(Path.Combine(build, "Jeu/version.txt"), "build " + i);
            builds[i] = engine.Check(CancellationToken.None).Build; engine.Install(CancellationToken.None);
            Assert.Equal(builds[i], engine.CurrentBuild());
            Assert.True(File.Exists(engine.GamePath()));
            Assert.Equal("build " + i, File.ReadAllText(Path.Combine(engine.VersionDir(builds[i]), "Jeu/version.txt")));
        }
        // The build before the current one is kept, the older one is deleted.
        Assert.False(Directory.Exists(engine.VersionDir(builds[0])));
        Assert.True(Directory.Exists(engine.VersionDir(builds[1])));
    }

    [Fact]
    public void Second_install_takes_the_verified_fast_path()
    {
        var engine = Stand.Engine(Stand.Build()); engine.Check(CancellationToken.None); engine.Install(CancellationToken.None);
        // Backdating current.json lets the test tell whether the second install rewrote it.
        var current = Path.Combine(engine.Root, "current.json"); var old = new DateTime(2001, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        File.SetLastWriteTimeUtc(current, old);
        engine.Check(CancellationToken.None); engine.Install(CancellationToken.None);
        // The unchanged time shows that reinstalling the current build skipped the switch.
        Assert.Equal(old, File.GetLastWriteTimeUtc(current));
        // A damaged file is installed again.
        File.WriteAllText(engine.GamePath(), "damaged");
        engine.Install(CancellationToken.None);
        // The hashes match only if Install rechecked the installed files and replaced the damaged
        // one.
        Assert.Equal(UpdateEngine.Sha(Stand.Game), UpdateEngine.Sha(engine.GamePath()));
    }

    [Fact]
    public void Download_resumes_a_short_part_and_deletes_a_corrupt_one()
    {
        var build = Stand.Build(); var data = File.ReadAllBytes(Path.Combine(build, "Jeu/data.pak")); var hash = UpdateEngine.Sha(Path.Combine(build, "Jeu/data.pak"));
        // The partial download sits in cache under the file's hash with a .part suffix, where the
        // engine looks to resume.
        var engine = Stand.Engine(build); var part = Path.Combine(engine.Root, "cache", hash + ".part"); Directory.CreateDirectory(Path.GetDirectoryName(part));
        // Only a resumed download keeps the wrong first bytes.
        File.WriteAllBytes(part, data.Take(4000).Select(b => (byte)~b).ToArray());
        engine.Check(CancellationToken.None);
        Assert.Equal("Fichier endommagé. Réessayez le téléchargement.", Assert.Throws<IOException>(() => engine.Install(CancellationToken.None)).Message);
        // Resuming after the 4000 inverted bytes gives a hash mismatch, so the engine reports it
        // and deletes the part file.
        Assert.False(File.Exists(part));
        File.WriteAllBytes(part, data.Take(4000).ToArray());
        // A correct 4000-byte prefix is resumed and completed to the full file.
        engine.Install(CancellationToken.None);
        Assert.Equal(data, File.ReadAllBytes(Path.Combine(engine.VersionDir(engine.Manifest.Build), "Jeu/data.pak")));
    }

    [Fact]
    public void LauncherUpgrade_fetches_only_a_launcher_other_than_the_running_one()
    {
        var build = Stand.Build(); var running = typeof(UpdateEngine).Assembly.Location;
        var engine = Stand.Engine(build, launcher: running); engine.Check(CancellationToken.None);
        // A manifest launcher equal to the running assembly needs no download, so null comes back.
        Assert.Null(engine.LauncherUpgrade(CancellationToken.None));
        engine = Stand.Engine(build, launcher: Stand.Game); engine.Check(CancellationToken.None);
        var hash = UpdateEngine.Sha(Stand.Game);
        // Any other launcher is fetched into bin under its hash with an .exe suffix.
        Assert.Equal(Path.Combine(engine.Root, "bin", hash + ".exe"), engine.LauncherUpgrade(CancellationToken.None));
        Assert.Equal(hash, UpdateEngine.Sha(Path.Combine(engine.Root, "bin", hash + ".exe")));
    }

    [Fact]
    public void Play_starts_the_installed_game_with_its_arguments()
    {
        var engine = Stand.Engine(Stand.Build()); engine.Check(CancellationToken.None);
        Assert.Equal("La mise à jour doit être terminée avant de jouer.", Assert.Throws<IOException>(() => engine.Play()).Message);
        engine.Install(CancellationToken.None);
        using (var game = engine.Play()) Assert.True(game.WaitForExit(30000));
        var user = Path.Combine(engine.Root, "player-data");
        // Besides the launcher's five arguments, the engine adds windowed mode at 1280 by 720 and
        // puts user data under Root/player-data.
        Assert.Equal(new[] { "-d3d11", "-nosplash", "-ApiBaseUrl=" + Stand.Api, "-ServerId=" + Stand.Server, "-UserDir=" + user, "-windowed", "-ResX=1280", "-ResY=720" }, File.ReadAllLines(Path.Combine(user, "arguments.txt")));
    }
}
