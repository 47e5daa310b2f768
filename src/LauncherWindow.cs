using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Runs Check, LauncherUpgrade and Install on a background thread and shows their progress. Working
/// stays true until the run ends or fails; closing the window cancels the run, so a download's .part
/// stays for the next run to resume.
/// </summary>
internal sealed class LauncherWindow : Form
{
    public volatile bool Working;
    private readonly UpdateEngine engine;
    private readonly Uri manifest;
    private readonly bool test;
    private readonly Label status = new Label { Bounds = new Rectangle(26, 22, 368, 44), BackColor = Color.FromArgb(255, 248, 229), ForeColor = Color.FromArgb(62, 65, 48), TextAlign = ContentAlignment.MiddleLeft };
    private readonly InkProgress progress = new InkProgress { Bounds = new Rectangle(26, 70, 368, 22), BackColor = Color.FromArgb(255, 248, 229) };
    private readonly InkButton play = new InkButton { Bounds = new Rectangle(150, 104, 120, 40), Text = "Jouer", Enabled = false, BackColor = Color.FromArgb(132, 158, 98), ForeColor = Color.FromArgb(255, 248, 229) };
    private CancellationTokenSource cancel;
    private bool ready;

    public LauncherWindow(UpdateEngine engine, Uri manifest, bool test)
    {
        this.engine = engine; this.manifest = manifest; this.test = test;
        Text = "Bravobex"; FormBorderStyle = FormBorderStyle.FixedSingle; MaximizeBox = false; StartPosition = FormStartPosition.CenterScreen; ClientSize = new Size(420, 170); BackColor = Color.FromArgb(223, 218, 195);
        var panel = new InkPanel { Dock = DockStyle.Fill, BackColor = BackColor };
        panel.Controls.AddRange(new Control[] { status, progress, play });
        Controls.Add(panel);
        engine.Progress = p => Ui(() => Report(p));
        // Until a run has succeeded, the button starts the run again.
        play.Click += delegate { if (!ready) { Run(); return; } try { using (engine.Play()) Close(); } catch (Exception ex) { status.Text = ex.Message; } };
    }

    /// <summary>
    /// Mono's DrawToBitmap paints the form alone, so in test mode the form also paints its controls
    /// under them, for the --capture screenshot.
    /// </summary>
    protected override void OnPaint(PaintEventArgs e) { base.OnPaint(e); if (test) PaintControls(this, e.Graphics, Point.Empty); }

    private static void PaintControls(Control parent, Graphics g, Point at)
    {
        foreach (Control c in parent.Controls)
        {
            var p = new Point(at.X + c.Left, at.Y + c.Top);
            using (var bmp = new Bitmap(c.Width, c.Height)) { c.DrawToBitmap(bmp, new Rectangle(Point.Empty, c.Size)); g.DrawImage(bmp, p); }
            PaintControls(c, g, p);
        }
    }

    protected override void OnShown(EventArgs e) { base.OnShown(e); Run(); }

    protected override void OnFormClosing(FormClosingEventArgs e) { if (Working) cancel.Cancel(); base.OnFormClosing(e); }

    /// <summary>
    /// A window already closed drops the update.
    /// </summary>
    private void Ui(Action action) { try { BeginInvoke(action); } catch (InvalidOperationException) { } }

    private void Report(UpdateProgress p)
    {
        status.Text = p.Download ? string.Format("{0} ({1:0.0} / {2:0.0} Mo)", p.Text, p.Done / 1048576.0, p.Total / 1048576.0) : p.Text;
        progress.Style = p.Total == 0 ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
        if (p.Total != 0) progress.Value = (int)(p.Done * 100 / p.Total);
    }

    /// <summary>
    /// A new launcher is started with this process's id to wait for, and this window closes.
    /// </summary>
    private void Run()
    {
        Working = true; ready = false; play.Enabled = false; play.Text = "Jouer"; cancel = new CancellationTokenSource(); var token = cancel.Token;
        new Thread(() => {
            try
            {
                engine.Check(token);
                var upgrade = engine.LauncherUpgrade(token);
                if (upgrade != null) { Process.Start(new ProcessStartInfo(upgrade, "--wait-for=" + Process.GetCurrentProcess().Id + " --manifest=" + manifest.AbsoluteUri + (test ? " --test --root=\"" + engine.Root + "\"" : "")) { UseShellExecute = false }).Dispose(); Ui(Close); return; }
                engine.Install(token);
                Ui(() => { ready = true; play.Enabled = true; Working = false; });
            }
            catch (Exception ex) { Ui(() => { status.Text = ex.Message; progress.Style = ProgressBarStyle.Continuous; play.Text = "Réessayer"; play.Enabled = true; Working = false; }); }
        }) { IsBackground = true }.Start();
    }
}
