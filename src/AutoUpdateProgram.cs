/*
 * Starts a Windows Forms launcher that drives an update engine from a manifest URL and an install
 * folder, both overridable by arguments. It can first wait for another process to exit, then holds
 * a per-user mutex so one launcher runs at a time. Startup exceptions end in a message box.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

static class AutoUpdateProgram
{
    [STAThread]
    public static void Main(string[] args)
    {
        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        // The "--root=" override is honored only when "--test" appears anywhere in the arguments,
        // whatever its position.
        var test = Array.IndexOf(args, "--test")>=0;
        var manifest = "https://bravobex.fr/launcher/manifest.json";
        var baseDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Bravobex", "Installation");
        foreach (var arg in args)
        {
            if (arg.StartsWith("--manifest=")) manifest = arg.Substring(11);
            if (test && arg.StartsWith("--root=")) baseDir = arg.Substring(7);
        }
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        try
        {
            // Waits at most 15 seconds per listed process id; an id with no running process throws
            // ArgumentException, which is ignored.
            foreach (var arg in args) if (arg.StartsWith("--wait-for=") && int.TryParse(arg.Substring(11), out int pidToWait)) { try { using (var p=Process.GetProcessById(pidToWait)) p.WaitForExit(15000); } catch (ArgumentException) {} }
            using (var single=new System.Threading.Mutex(false,"Local\\BravobexLauncher-"+Environment.UserName)) {
                // WaitOne(0) tests the mutex without blocking; if another instance holds it, the
                // user is told and this one returns.
                if(!single.WaitOne(0)){System.Windows.Forms.MessageBox.Show("Le launcher Bravobex est déjà ouvert.","Bravobex");return;}
                // The capture timer re-checks every 2 seconds and saves the PNG only once the
                // window is no longer Working.
                try { var engine=new UpdateEngine(baseDir,new Uri(manifest),test); var window=new LauncherWindow(engine,new Uri(manifest),test); if(test) foreach(var arg in args) if(arg.StartsWith("--capture=")) { var file=arg.Substring(10); var timer=new System.Windows.Forms.Timer(){Interval=2000}; timer.Tick+=(s,e)=>{ if(window.Working)return; timer.Stop(); using(var bmp=new System.Drawing.Bitmap(window.Width,window.Height)) { window.DrawToBitmap(bmp,new System.Drawing.Rectangle(0,0,window.Width,window.Height)); bmp.Save(file,System.Drawing.Imaging.ImageFormat.Png);} timer.Dispose(); }; timer.Start(); } System.Windows.Forms.Application.Run(window);} finally { single.ReleaseMutex(); }
            }
        }
        catch (Exception ex) { System.Windows.Forms.MessageBox.Show(ex.Message, "Bravobex", System.Windows.Forms.MessageBoxButtons.OK,System.Windows.Forms.MessageBoxIcon.Asterisk); }
    }
}
