/*
 * Keeps a local installation in step with a remote JSON manifest. Check downloads and validates
 * the manifest and stores it in Manifest, and Install, LauncherUpgrade and Play depend on that
 * stored value. Install assembles the build in a staging folder under versions, reusing files from
 * the previous build or a hash-named download cache, then moves it into place and switches
 * current.json to it. Relative paths go through SafePath, and request addresses through
 * ValidateUri, before use. Progress receives status updates, and each long operation's
 * CancellationToken aborts in-flight requests.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Cache;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Json;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;

public sealed class UpdateEngine {
    /// <summary>
    /// Compared with the manifest's MinimumLauncher and sent in the User-Agent header.
    /// </summary>
    public const int LauncherVersion = 1;
    public readonly string Root;
    public readonly Uri ManifestUri;
    /// <summary>
    /// Defaults to an empty delegate so it can be invoked without a null check. It is called
    /// synchronously on whatever thread runs the engine method.
    /// </summary>
    public Action<UpdateProgress> Progress = delegate { };
    /// <summary>
    /// Cleared at the start of Check and set only once all of Check's validation passes.
    /// </summary>
    public UpdateManifest Manifest;
    /// <summary>
    /// When true, ValidateUri also accepts plain http to a loopback host and requests bypass the
    /// proxy. Play also keeps player data under Root and adds windowed arguments.
    /// </summary>
    private readonly bool localTest;
    /// <summary>
    /// The first argument is the new link name and the second the existing file. Install tries this
    /// first so a staged file shares storage with its source, and copies when it returns false.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
    private static extern bool CreateHardLink(string target, string existing, IntPtr security);

    public UpdateEngine(string root, Uri manifest, bool test) {
        // localTest is assigned before ValidateUri runs because that check reads it. The root must
        // not be, or sit under, a reparse point.
        Root = Path.GetFullPath(root); ManifestUri = manifest; localTest = test;
        ValidateUri(manifest);
        Directory.CreateDirectory(Root);
        RejectReparse(Root);
    }
    /// <summary>
    /// Accepts exactly 64 lowercase hex characters, the form Sha produces, so hashes compare with
    /// plain string equality.
    /// </summary>
    private static bool HashValid(string s){ return s!=null && Regex.IsMatch(s,"^[a-f0-9]{64}$"); }
    public static T ReadJson<T>(Stream s){ return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(s); }
    /// <summary>
    /// Flush(true) puts the data on disk before returning, so Install can swap the file into
    /// current.json right after.
    /// </summary>
    public static void WriteJson<T>(string file,T value){ using(var s=new FileStream(file,FileMode.Create,FileAccess.Write,FileShare.None)){ new DataContractJsonSerializer(typeof(T)).WriteObject(s,value); s.Flush(true);} }
    public static string Sha(string file){ using(var s=File.OpenRead(file))using(var sha=SHA256.Create())return BitConverter.ToString(sha.ComputeHash(s)).Replace("-","").ToLowerInvariant(); }
    /// <summary>
    /// Walks from the path up through every ancestor and throws if any existing directory has the
    /// reparse-point attribute (symbolic link or junction). Components that do not exist yet are
    /// skipped.
    /// </summary>
    public static void RejectReparse(string file){ var d=new DirectoryInfo(file); while(d!=null){ if(d.Exists && (d.Attributes & FileAttributes.ReparsePoint)!=0) throw new IOException("Dossier de liaison non autorisé : "+file); d=d.Parent; } }
    /// <summary>
    /// Maps a slash-separated relative path under root. For example, "a/../x" fails on the ".."
    /// part, "a\b" on the backslash, and "logs/con.txt" on the reserved-name pattern, while
    /// "a/b.exe" becomes root\a\b.exe.
    /// </summary>
    public static string SafePath(string root,string relative){ if(string.IsNullOrWhiteSpace(relative)||relative.Contains("\\")||relative.Contains(":")||relative.StartsWith("/")||relative.IndexOfAny(new char[]{'\r','\n','\0'})>=0) throw new IOException("Chemin de mise à jour invalide.");
        foreach(var part in relative.Split('/')) if(part.Length==0||part=="."||part==".."||part.EndsWith(" ")||part.EndsWith(".")||part.IndexOfAny(Path.GetInvalidFileNameChars())>=0||Regex.IsMatch(part,"^(CON|PRN|AUX|NUL|COM[1-9]|LPT[1-9])($|\\.)",RegexOptions.IgnoreCase)) throw new IOException("Nom de fichier non autorisé.");
        // A separator is appended before the prefix test so a sibling such as root2 cannot pass as
        // inside root. Case is ignored, as on the Windows file system.
        var full=Path.GetFullPath(Path.Combine(root,relative.Replace('/',Path.DirectorySeparatorChar))); if(!full.StartsWith(Path.GetFullPath(root)+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase)) throw new IOException("Chemin hors installation.");
        RejectReparse(full); return full;
    }
    /// <summary>
    /// Requires an absolute https address with no user info or fragment. Plain http is allowed only
    /// in local test mode, and only to a loopback host.
    /// </summary>
    private void ValidateUri(Uri uri){ if(!uri.IsAbsoluteUri||uri.UserInfo.Length!=0||uri.Fragment.Length!=0||(uri.Scheme!="https"&&!(localTest&&uri.Scheme=="http"&&uri.IsLoopback))) throw new IOException("Une adresse HTTPS est requise.");}
    /// <summary>
    /// Resolves the entry's Url against the manifest address and pins it to the same scheme and
    /// authority, with the path exactly /launcher/files/&lt;hash&gt; and no query.
    /// </summary>
    private Uri FileUri(UpdateFile f){ var u=new Uri(ManifestUri,f.Url); ValidateUri(u); if(u.Scheme!=ManifestUri.Scheme||u.Authority!=ManifestUri.Authority||u.AbsolutePath!="/launcher/files/"+f.Hash||u.Query.Length!=0) throw new IOException("Source de téléchargement invalide.");return u;}
    /// <summary>
    /// Redirects are off, so a 3xx reply comes back as-is and fails the status checks instead of
    /// leading to an address ValidateUri never saw. Decompression is off so byte counts match
    /// manifest sizes.
    /// </summary>
    private HttpWebRequest Request(Uri u){ ValidateUri(u); var r=(HttpWebRequest)WebRequest.Create(u); r.AllowAutoRedirect=false; r.Timeout=20000; r.ReadWriteTimeout=30000; r.UserAgent="Bravobex-Launcher/"+LauncherVersion; r.AutomaticDecompression=DecompressionMethods.None; if(localTest)r.Proxy=null; return r; }
    public UpdateManifest Check(CancellationToken cancel){ Manifest=null; Progress(new UpdateProgress("Recherche des mises à jour…",0,0,false));
        // Local caching is disabled and the request asks servers not to cache either, so a stale
        // manifest is not reused.
        var r=Request(ManifestUri); r.CachePolicy=new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore); r.Headers[HttpRequestHeader.CacheControl]="no-cache, no-store";
        UpdateManifest manifest;
        // Registering Abort on the token lets cancellation interrupt a blocking GetResponse or
        // Read.
        using(cancel.Register(r.Abort))using(var res=(HttpWebResponse)r.GetResponse())using(var stream=res.GetResponseStream())using(var mem=new MemoryStream()){ if(res.StatusCode!=HttpStatusCode.OK)throw new IOException("Manifeste de mise à jour indisponible.");
            // The body is read in 16 KiB chunks and rejected once it passes 8 MiB (8,388,608
            // bytes). The limit applies before any JSON parsing.
            var b=new byte[16384]; int n; while((n=stream.Read(b,0,b.Length))>0){cancel.ThrowIfCancellationRequested();mem.Write(b,0,n);if(mem.Length>8*1024*1024)throw new IOException("Manifeste trop volumineux.");} mem.Position=0; manifest=ReadJson<UpdateManifest>(mem);}
        // The manifest needs schema 1, a valid build hash, 1 to 100,000 files, and a non-empty
        // GUID server id. The API address must be absolute https with no user info, query or
        // fragment.
        if(manifest==null||manifest.Schema!=1||!HashValid(manifest.Build)||manifest.Files==null||manifest.Files.Length==0||manifest.Files.Length>100000||!Guid.TryParse(manifest.Server,out var server)||server==Guid.Empty||!Uri.TryCreate(manifest.Api,UriKind.Absolute,out var api)||api.Scheme!="https"||api.UserInfo.Length!=0||api.Query.Length!=0||api.Fragment.Length!=0)throw new IOException("Manifeste incompatible ou incomplet.");
        var paths=new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        // Each entry needs a safe path that is unique ignoring case, a valid hash, a size from 0
        // to 1 TiB (2^40 bytes), and an address FileUri accepts. One bad entry rejects the whole
        // manifest.
        foreach(var f in manifest.Files){ SafePath(Root,f.Path); if(!paths.Add(f.Path)||!HashValid(f.Hash)||f.Bytes<0||f.Bytes>1099511627776L) throw new IOException("Liste de fichiers invalide.");FileUri(f);}        
        if(!paths.Contains("Jeu/Bravobex.exe") || !paths.Contains("Jeu/Bravobex/Binaries/Win64/Bravobex.exe")) throw new IOException("Exécutable du jeu absent.");
        Manifest=manifest; return manifest; }
    /// <summary>
    /// Returns null when current.json is missing or unreadable, or holds an invalid build id.
    /// </summary>
    public string CurrentBuild(){ try{using(var s=File.OpenRead(Path.Combine(Root,"current.json"))){var c=ReadJson<InstalledVersion>(s);return HashValid(c.Build)?c.Build:null;}}catch{return null;} }
    public string VersionDir(string build){ if(!HashValid(build))throw new IOException("Version invalide."); return SafePath(Root,"versions/"+build); }
    /// <summary>
    /// Folder falls back to the build id and may carry the -&lt;32 hex&gt; suffix Install adds when
    /// it cannot reuse an existing folder. Any other name or any read error gives null. Build is
    /// already hex-only here, so embedding it adds no regex syntax.
    /// </summary>
    private string CurrentDirectory(){ try{ using(var s=File.OpenRead(Path.Combine(Root,"current.json"))){ var c=ReadJson<InstalledVersion>(s); if(!HashValid(c.Build))return null; var folder=c.Folder??c.Build; if(!Regex.IsMatch(folder,"^"+c.Build+"(-[a-f0-9]{32})?$"))return null; return SafePath(Root,"versions/"+folder);}}catch{return null;} }
    public string GamePath(){ var d=CurrentDirectory(); return d==null?null:SafePath(d,"Jeu/Bravobex.exe"); }
    /// <summary>
    /// Length is compared before hashing, so a wrong-sized file is rejected without being read.
    /// </summary>
    private bool ValidFile(string p,UpdateFile f){ return File.Exists(p) && new FileInfo(p).Length==f.Bytes && Sha(p)==f.Hash; }
    /// <summary>
    /// Throws if another process with the game's name prefix runs an executable under
    /// Root\versions. Processes whose module cannot be read are skipped: access is denied or the
    /// process has exited. Each Process is disposed.
    /// </summary>
    public void EnsureNoGame(){ foreach(var p in Process.GetProcesses()){ try{ if(p.ProcessName.StartsWith("Bravobex",StringComparison.OrdinalIgnoreCase)&&p.Id!=Process.GetCurrentProcess().Id){ var f=p.MainModule.FileName; if(f.StartsWith(Path.Combine(Root,"versions")+Path.DirectorySeparatorChar,StringComparison.OrdinalIgnoreCase)) throw new IOException("Fermez le jeu avant de mettre à jour."); } }catch(System.ComponentModel.Win32Exception){}catch(InvalidOperationException){} finally{ p.Dispose(); } }}
    /// <summary>
    /// Fetches into cache/&lt;hash&gt;.part and renames it to &lt;hash&gt;.blob once size and hash
    /// match. A valid blob is returned at once and an invalid one is deleted. A part longer than
    /// the expected size is discarded and restarted from zero.
    /// </summary>
    private string Download(UpdateFile f,CancellationToken cancel){ var cache=SafePath(Root,"cache"); Directory.CreateDirectory(cache); var final=SafePath(cache,f.Hash+".blob"); var part=SafePath(cache,f.Hash+".part"); if(ValidFile(final,f))return final; if(File.Exists(final))File.Delete(final); long start = File.Exists(part)?new FileInfo(part).Length:0; if(start>f.Bytes){File.Delete(part);start=0;}
        // Resuming sends a Range from the part length plus an If-Range with the quoted hash.
        // Example: a 1000-byte file with 400 bytes on disk requests from 400. A 206 reply must
        // then carry Content-Range "bytes 400-999/1000" and Content-Length 600.
        if(start<f.Bytes){ var req=Request(FileUri(f)); if(start>0){ req.AddRange(start); req.Headers[HttpRequestHeader.IfRange]="\""+f.Hash+"\""; }
            // A 200 reply resets start to 0, so the part file is recreated instead of appended.
            using(cancel.Register(req.Abort))using(var res=(HttpWebResponse)req.GetResponse()){ if(res.StatusCode==HttpStatusCode.OK)start=0; else if(res.StatusCode!=HttpStatusCode.PartialContent || res.Headers[HttpResponseHeader.ContentRange]!="bytes "+start+"-"+(f.Bytes-1)+"/"+f.Bytes) throw new IOException("Réponse de reprise invalide."); if(res.ContentLength!=f.Bytes-start)throw new IOException("Taille du téléchargement incorrecte.");
                // done counts from start, so progress and the oversize check cover the whole file,
                // not just this response.
                using(var input=res.GetResponseStream())using(var output=new FileStream(part,start==0?FileMode.Create:FileMode.Append,FileAccess.Write,FileShare.None)){ var b=new byte[262144];int n;long done=start; while((n=input.Read(b,0,b.Length))>0){cancel.ThrowIfCancellationRequested();done+=n;if(done>f.Bytes)throw new IOException("Téléchargement trop volumineux.");output.Write(b,0,n);Progress(new UpdateProgress("Téléchargement · "+Path.GetFileName(f.Path),done,f.Bytes,true));} output.Flush(true);}
            }
        } else if(f.Bytes==0 && !File.Exists(part)) File.WriteAllBytes(part,new byte[0]);
        // A short part is kept so the next run can resume. A full-length part with the wrong hash
        // is deleted.
        cancel.ThrowIfCancellationRequested(); if(File.Exists(part)&&new FileInfo(part).Length<f.Bytes)throw new IOException("Téléchargement interrompu. Relancez pour reprendre."); if(!ValidFile(part,f)){ if(File.Exists(part))File.Delete(part); throw new IOException("Fichier endommagé. Réessayez le téléchargement.");} File.Move(part,final); return final; }
    /// <summary>
    /// Returns the path of a new launcher, or null when none is needed. With no usable launcher
    /// entry, or when the running assembly already has the listed hash, it only throws if
    /// MinimumLauncher exceeds LauncherVersion.
    /// </summary>
    public string LauncherUpgrade(CancellationToken cancel){ var meta=Manifest.LauncherFile; if(meta==null||!HashValid(meta.Hash)||meta.Bytes<=0){ if(Manifest.MinimumLauncher>LauncherVersion)throw new IOException("Mettez à jour le launcher depuis jeu-officiel.example."); return null;} FileUri(meta);
        if(Sha(System.Reflection.Assembly.GetExecutingAssembly().Location)==meta.Hash){ if(Manifest.MinimumLauncher>LauncherVersion)throw new IOException("Version du launcher incompatible."); return null; }
        // The copy into bin is skipped when a valid file with that hash is already there.
        var d=Download(meta,cancel); var target=SafePath(Root,"bin/"+meta.Hash+".exe"); Directory.CreateDirectory(Path.GetDirectoryName(target)); if(!ValidFile(target,meta))File.Copy(d,target,true); return target; }
    /// <summary>
    /// Check must have run first. Building in versions/&lt;build&gt;.staging means an interrupted
    /// run leaves current.json on the previous folder, and a rerun keeps files already valid in
    /// staging. total sums the manifest sizes for progress.
    /// </summary>
    public void Install(CancellationToken cancel){ if(Manifest==null)throw new IOException("Vérifiez les mises à jour avant l’installation."); EnsureNoGame(); var previous=CurrentDirectory(); var staging=SafePath(Root,"versions/"+Manifest.Build+".staging"); var final=VersionDir(Manifest.Build); Directory.CreateDirectory(staging); var total=0L;foreach(var f in Manifest.Files)total+=f.Bytes; long done=0;
        // Fast path: nothing is copied when current.json already names this build and every file
        // in its folder verifies. TrueForAll stops at the first mismatch, leaving done partial,
        // which is why it is reset below.
        if(CurrentBuild()==Manifest.Build&&previous!=null&&Array.TrueForAll(Manifest.Files,f=>{cancel.ThrowIfCancellationRequested();Progress(new UpdateProgress("Vérification · "+Path.GetFileName(f.Path),done,total,false));done+=f.Bytes;return ValidFile(SafePath(previous,f.Path),f);})){
            Progress(new UpdateProgress("Le jeu est à jour.",total,total,false));return;
        }
        done=0;
        // Each file comes, in order, from a valid copy already in staging, the previous installed
        // folder, or Download. An invalid target is deleted first because both CreateHardLink and
        // File.Copy without overwrite fail on an existing file.
        foreach(var file in Manifest.Files){ cancel.ThrowIfCancellationRequested(); Progress(new UpdateProgress("Vérification · "+Path.GetFileName(file.Path),done,total,false)); var target=SafePath(staging,file.Path); string source=null; Directory.CreateDirectory(Path.GetDirectoryName(target)); if(ValidFile(target,file))done+=file.Bytes; else { if(previous!=null){ var old=SafePath(previous,file.Path); if(ValidFile(old,file))source=old; } if(source==null)source=Download(file,cancel); if(File.Exists(target))File.Delete(target); if(!CreateHardLink(target,source,IntPtr.Zero))File.Copy(source,target,false); done+=file.Bytes;} }
        // The game check is repeated because the game could have started during the copy phase.
        // The saved manifest copy lets Cleanup keep this build's cache blobs later.
        cancel.ThrowIfCancellationRequested(); EnsureNoGame(); WriteJson(SafePath(staging,"launcher-manifest.json"),Manifest);
        // An existing folder for this build that fully verifies is reused and staging discarded.
        // Otherwise staging moves to versions/<build>-<32 hex GUID>, a name CurrentDirectory
        // accepts, instead of overwriting the existing folder.
        if(Directory.Exists(final)){ if(Array.TrueForAll(Manifest.Files,f=>ValidFile(SafePath(final,f.Path),f)))Directory.Delete(staging,true); else { final=SafePath(Root,"versions/"+Manifest.Build+"-"+Guid.NewGuid().ToString("N")); Directory.Move(staging,final);} } else Directory.Move(staging,final);
        // The new pointer is written to current.next.json and then swapped in with File.Replace,
        // or moved when no current file exists. Cleanup runs only after the switch.
        var current=new InstalledVersion{Build=Manifest.Build,Folder=Path.GetFileName(final)}; var currentFile=SafePath(Root,"current.json"); var next=SafePath(Root,"current.next.json"); WriteJson(next,current); if(File.Exists(currentFile))File.Replace(next,currentFile,null);else File.Move(next,currentFile); Progress(new UpdateProgress("Le jeu est à jour.",total,total,false)); Cleanup(final,previous); }
    /// <summary>
    /// Protects the new and previous folders. It keeps each cache file whose hash is in the new
    /// manifest, the launcher entry, or the saved manifests of those two folders. IO and access
    /// errors end cleanup silently after the install has already completed.
    /// </summary>
    private void Cleanup(string current,string previous){ try{ var protectedDirs=new HashSet<string>(StringComparer.OrdinalIgnoreCase){current}; if(previous!=null)protectedDirs.Add(previous); var keep=new HashSet<string>( Array.ConvertAll(Manifest.Files,f=>f.Hash)); if(Manifest.LauncherFile!=null)keep.Add(Manifest.LauncherFile.Hash);
            foreach(var dir in protectedDirs){ var mf=SafePath(dir,"launcher-manifest.json"); if(File.Exists(mf)) using(var s=File.OpenRead(mf))foreach(var f in ReadJson<UpdateManifest>(s).Files)keep.Add(f.Hash);} 
            // Only folders named like a build, a build with a GUID suffix, or a staging folder are
            // deleted. protectedDirs holds full paths, matching what GetDirectories returns for
            // the full versions path.
            foreach(var dir in Directory.GetDirectories(SafePath(Root,"versions"))){var name=Path.GetFileName(dir); if(!protectedDirs.Contains(dir)&&Regex.IsMatch(name,"^[a-f0-9]{64}(-[a-f0-9]{32}|\\.staging)?$")){RejectReparse(dir); Directory.Delete(dir,true);}}
            // Both .blob and .part names reduce to their hash here, so an unneeded partial
            // download is removed too.
            foreach(var file in Directory.GetFiles(SafePath(Root,"cache"))){var name=Path.GetFileNameWithoutExtension(file); if(HashValid(name)&&!keep.Contains(name))File.Delete(file);} }catch(IOException){}catch(UnauthorizedAccessException){} }
    /// <summary>
    /// Runs the runtime installer shipped beside the game only when the 64-bit registry view does
    /// not report the runtime installed at a version at least the installer's file version.
    /// Example: registry "v14.30.1" against installer 14.32.31326 gives 14.30.1 &lt; 14.32.31326,
    /// so it installs. A missing installer skips everything.
    /// </summary>
    private void Prerequisites(string game){ var redist=SafePath(Path.GetDirectoryName(game),"Engine/Extras/Redist/en-us/vc_redist.x64.exe"); if(!File.Exists(redist))return; bool installed=false; using(var hklm=Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine,Microsoft.Win32.RegistryView.Registry64))using(var key=hklm.OpenSubKey(@"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64")){ if(key!=null){ var actual=Convert.ToString(key.GetValue("Version","")).TrimStart('v'); var expected=Regex.Match(FileVersionInfo.GetVersionInfo(redist).FileVersion??"","[0-9]+\\.[0-9]+\\.[0-9]+(?:\\.[0-9]+)?").Value; Version a,e; installed=Convert.ToInt32(key.GetValue("Installed",0))==1 && Version.TryParse(actual,out a) && Version.TryParse(expected,out e) && a>=e;}}
        // runas requests elevation. Exit codes 0, 1638 and 3010 pass the first check, and 3010
        // then raises its own restart message.
        if(installed)return; Progress(new UpdateProgress("Installation des composants Windows…",0,0,false)); using(var p=Process.Start(new ProcessStartInfo(redist,"/install /passive /norestart"){UseShellExecute=true,Verb="runas"})){p.WaitForExit(); if(p.ExitCode!=0&&p.ExitCode!=1638&&p.ExitCode!=3010)throw new IOException("L’installation des composants Windows n’a pas abouti."); if(p.ExitCode==3010)throw new IOException("Redémarrez Windows pour terminer l’installation des composants du jeu.");}}
    /// <summary>
    /// The installed build must equal the manifest build, so a game whose Install has not completed
    /// cannot be started.
    /// </summary>
    public Process Play(){ if(Manifest==null||CurrentBuild()!=Manifest.Build)throw new IOException("La mise à jour doit être terminée avant de jouer."); EnsureNoGame(); var path=GamePath(); if(path==null||!File.Exists(path))throw new IOException("Le jeu n’est pas installé."); Prerequisites(path); var id=Guid.Parse(Manifest.Server); var config=new ClientConfig{ApiBaseUrl=Manifest.Api,ServerId=id.ToString("D")};
        var userDir=localTest?SafePath(Root,"player-data"):Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Bravobex","Client"); Directory.CreateDirectory(userDir);
        // With LocalDiscovery set, the address comes from Launcher.DetermineApi. Otherwise the
        // manifest API is passed unchanged.
        var api = Manifest.LocalDiscovery ? Launcher.DetermineApi(config) : config.ApiBaseUrl;
        // The user folder is quoted because its path can contain spaces. Test mode adds a windowed
        // 1280x720 size.
        return Process.Start(new ProcessStartInfo(path){WorkingDirectory=Path.GetDirectoryName(path),UseShellExecute=false,Arguments="-d3d11 -nosplash -ApiBaseUrl="+api+" -ServerId="+id.ToString("D")+" -UserDir=\""+userDir+"\""+(localTest?" -windowed -ResX=1280 -ResY=720":"")}); }
}
