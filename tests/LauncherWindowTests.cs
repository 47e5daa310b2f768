/*
 * Drives LauncherWindow through a refused run and a retry. With the game executable removed, the
 * first run must end by showing the error. After the file is restored, a click on the play button
 * must install the build and re-enable the button.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class LauncherWindowTests
{
    [Fact]
    public void Run_shows_a_refused_build_and_retries_until_installed()
    {
        var build = Stand.Build(); File.Delete(Path.Combine(build, "Jeu/Bravobex.exe")); var engine = Stand.Engine(build);
        using (var window = new LauncherWindow(engine, engine.ManifestUri, true))
        {
            var panel = window.Controls[0]; var status = panel.Controls.OfType<Label>().Single(); var play = panel.Controls.OfType<InkButton>().Single();
            window.Show(); Wait(play);
            Assert.Equal("Exécutable du jeu absent.", status.Text);
            File.Copy(Stand.Game, Path.Combine(build, "Jeu/Bravobex.exe"));
            play.PerformClick(); Wait(play);
            Assert.Equal("Le jeu est à jour.", status.Text);
            Assert.Equal(100, panel.Controls.OfType<InkProgress>().Single().Value);
            Assert.Equal(engine.Manifest.Build, engine.CurrentBuild());
            Assert.True(play.Enabled);
        }
    }

    /// <summary>
    /// The button is enabled again when a run has ended, well or not.
    /// </summary>
    private static void Wait(Button play)
    {
        // Pumps window messages so the run can update the controls; after about 3000 × 10 ms it
        // gives up quietly and the asserts that follow report the failure.
        for (var i = 0; i < 3000 && !play.Enabled; i++) { Application.DoEvents(); Thread.Sleep(10); }
    }
}
