/*
 * Tests for the download tool. Some tests start the built executable under mono as a separate
 * process, with XDG_DATA_HOME pointed at a temporary folder. Others drive Downloader and
 * DownloadWindow in-process. Before a download runs, the tests lay fake publisher archives under
 * PUBLISHER_FILES with Served. A tool whose archive is never written there comes back as a 404.
 * The Rules class checks URL validation, path containment and ZIP extraction directly.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

namespace Dorrovia.Tests
{
    public class Jobs
    {
        /// <summary>
        /// Each call makes a new folder named with a dash-free GUID, so tests never share output
        /// folders.
        /// </summary>
        internal static string Temp(){var d=Path.Combine(Path.GetTempPath(),"dorrovia-test-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(d);return d;}
        /// <summary>
        /// Created once per test process and passed to every Run as XDG_DATA_HOME, which is where
        /// the tool's log file is later read from.
        /// </summary>
        static readonly string Data=Temp();
        /// <summary>
        /// Quotes the exe path and each argument, then waits up to 120000 ms (two minutes). If the
        /// process is still running after that, reading ExitCode throws and the test fails.
        /// </summary>
        static int Run(params string[] args)
        {
            var exe=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Dorrovia.DownloadTool.exe");
            var start=new ProcessStartInfo("mono",Shared.Quote(exe)+" "+string.Join(" ",args.Select(Shared.Quote))){UseShellExecute=false}; start.EnvironmentVariables["XDG_DATA_HOME"]=Data;
            using(var p=Process.Start(start)){p.WaitForExit(120000);return p.ExitCode;}
        }
        internal static string Served(string id){var u=new Uri(Downloader.Catalog.Single(t=>t.id==id).url);var f=Path.Combine(Environment.GetEnvironmentVariable("PUBLISHER_FILES"),u.Host,u.AbsolutePath.TrimStart('/'));Directory.CreateDirectory(Path.GetDirectoryName(f));return f;}
        /// <summary>
        /// Lowercase hex with the dashes stripped, the same form as the manifest's sha256 values
        /// and the SHA256SUMS lines.
        /// </summary>
        static string Sha(byte[] b){using(var s=SHA256.Create())return BitConverter.ToString(s.ComputeHash(b)).Replace("-","").ToLowerInvariant();}
        internal static DownloadRecord[] Records(string root){return Shared.Json.Deserialize<Manifest>(File.ReadAllText(Path.Combine(root,"download-manifest.json"))).records;}
        public class Manifest{public DownloadRecord[] records;}
        /// <summary>
        /// Depth-first: returns the control itself if it is a T, otherwise the first match among
        /// its children in order, or null.
        /// </summary>
        static T Find<T>(Control c) where T:Control{return c as T??c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x=>x!=null);}

        [Fact] public void SelfTestPassesAndChecksTheCatalog()
        {
            var d=Temp(); Assert.Equal(0,Run("--self-test",d));
            // A plain substring match, so it only passes if the JSON has no space after the colon.
            Assert.Contains("\"passed\":true",File.ReadAllText(Path.Combine(d,"self-test.json")));
        }

        [Fact] public void PreviewShowsTheWindowsControls()
        {
            var f=Path.Combine(Temp(),"window.png"); Assert.Equal(0,Run("--preview",f));
            using(var b=new Bitmap(f))
            {
                Assert.Equal(new Size(1140,900),b.Size);
                // Samples every third pixel in both directions and needs an exact ARGB match for
                // pure white and for Shared.Forest.
                bool white=false,button=false; for(int x=0;x<b.Width;x+=3)for(int y=0;y<b.Height;y+=3){var c=b.GetPixel(x,y).ToArgb(); white|=c==Color.White.ToArgb(); button|=c==Shared.Forest.ToArgb();}
                Assert.True(white&&button);
            }
        }

        [Fact] public void DownloadRecordsFetchedAndMissingTools()
        {
            // The exe bytes begin with the "MZ" executable header; the text file is a plain entry.
            byte[] exe={0x4D,0x5A,1,2,3},text=System.Text.Encoding.ASCII.GetBytes("licence");
            // Only autoruns gets an archive; procmon's is never written, so its fetch fails.
            using(var a=ZipFile.Open(Served("autoruns"),ZipArchiveMode.Create)){using(var s=a.CreateEntry("Autoruns.exe").Open())s.Write(exe,0,exe.Length);using(var s=a.CreateEntry("Eula.txt").Open())s.Write(text,0,text.Length);}
            // Single asserts that the download made exactly one job folder inside d.
            var d=Temp(); Assert.Equal(0,Run("--download",d,"autoruns,procmon")); var root=Directory.GetDirectories(d).Single(); var r=Records(root);
            // Records follow the order the ids were requested.
            Assert.Equal("downloaded-signature-review-needed",r[0].status); Assert.Equal("failed-partial",r[1].status); Assert.Contains("404",r[1].error);
            // Each file entry deserializes as a string-to-object dictionary, keyed here by its
            // relative path.
            var files=r[0].files.Cast<System.Collections.Generic.Dictionary<string,object>>().ToDictionary(f=>(string)f["path"]);
            Assert.Equal(Sha(exe),files["tools/autoruns/Autoruns.exe"]["sha256"]); Assert.Equal("Not verified (WinTrust 0x800B0100)",files["tools/autoruns/Autoruns.exe"]["signature"]);
            // The text file gets a null signature rather than a verification result.
            Assert.Equal(Sha(text),files["tools/autoruns/Eula.txt"]["sha256"]); Assert.Null(files["tools/autoruns/Eula.txt"]["signature"]);
            Assert.Equal(exe,File.ReadAllBytes(Path.Combine(root,"tools","autoruns","Autoruns.exe")));
            // Hash, two spaces, then the forward-slash relative path.
            Assert.Contains(Sha(exe)+"  tools/autoruns/Autoruns.exe",File.ReadAllLines(Path.Combine(root,"SHA256SUMS.txt")));
            // The failed tool is still named in the report.
            var report=File.ReadAllText(Path.Combine(root,"report.html")); Assert.Contains("Autoruns",report); Assert.Contains("Process Monitor",report);
        }

        [Fact] public void DownloadErrorExitsOneAndLogs()
        {
            // An unknown id leaves nothing selected, so the tool exits 1 and writes the message to
            // the log under Data.
            Assert.Equal(1,Run("--download",Temp(),"no-such-tool"));
            Assert.Contains("Choose at least one tool.",File.ReadAllText(Path.Combine(Data,"Dorrovia","Logs","download-error.txt")));
        }

        [Fact] public void PresetsCheckTheirToolsAndCustomLeavesChecks()
        {
            using(var w=new DownloadWindow())
            {
                var preset=Find<ComboBox>(w); var list=Find<ListView>(w);
                Func<string[]> ids=()=>list.CheckedItems.Cast<ListViewItem>().Select(i=>((Tool)i.Tag).id).ToArray();
                Func<Func<Tool,bool>,string[]> want=f=>Downloader.Catalog.Where(f).Select(t=>t.id).ToArray();
                // Comparing arrays also checks that the checked items follow catalog order.
                Assert.Equal(want(t=>t.core),ids());
                preset.SelectedIndex=1; Assert.Equal(want(t=>t.category=="execution"),ids());
                preset.SelectedIndex=2; Assert.Equal(want(t=>t.category=="files"),ids());
                preset.SelectedIndex=3; Assert.Equal(Downloader.Catalog.Length,ids().Length);
                // The manual uncheck must survive switching to index 4.
                list.Items[0].Checked=false; var before=ids(); preset.SelectedIndex=4; Assert.Equal(before,ids());
            }
        }
    }

    public class DownloadErrors
    {
        [Fact] public async Task ArchiveThatIsNotAZipFails()
        {
            File.WriteAllText(Jobs.Served("sigcheck"),"<not a zip>");
            // Both callbacks do nothing here.
            var d=new Downloader(delegate{},delegate{},CancellationToken.None); await d.Download(Jobs.Temp(),new[]{"sigcheck"});
            Assert.Equal("failed-partial",d.Records[0].status); Assert.Equal("Downloaded file is not a ZIP archive.",d.Records[0].error);
        }

        [Fact] public async Task StopLeavesCancelledAndNotStartedRecords()
        {
            // Cancelling on the first "Downloading" message interrupts procexp and keeps procmon
            // from starting.
            var stop=new CancellationTokenSource(); var d=new Downloader(m=>{if(m.StartsWith("Downloading"))stop.Cancel();},delegate{},stop.Token);
            // The manifest is still written and the root returned after cancellation.
            var root=await d.Download(Jobs.Temp(),new[]{"procexp","procmon"}); var r=Jobs.Records(root);
            Assert.Equal(new[]{"cancelled-partial","not-started"},r.Select(x=>x.status).ToArray());
            Assert.Contains("not-started",File.ReadAllText(Path.Combine(root,"report.html")));
        }
    }

    public class Rules
    {
        [Fact] public void ValidateAllowsOnlyThePublishersOverHttps()
        {
            Downloader.Validate(new Uri("https://download.sysinternals.com/files/Autoruns.zip"));
            // An upper-case host is still accepted.
            Downloader.Validate(new Uri("https://DOWNLOAD.ERICZIMMERMANSTOOLS.COM/net9/PECmd.zip"));
            // Rejected cases: plain http, an allowed host used as a prefix of another host, an
            // unrelated host, a non-default port, and user info.
            foreach(var u in new[]{"http://download.sysinternals.com/files/Autoruns.zip","https://download.sysinternals.com.evil.example/a.zip","https://example.com/a.zip","https://download.sysinternals.com:8443/a.zip","https://user:pw@download.sysinternals.com/a.zip"})
                Assert.Throws<IOException>(()=>Downloader.Validate(new Uri(u)));
        }

        [Fact] public void UnderKeepsPathsInsideTheRoot()
        {
            var root=Path.Combine(Path.GetTempPath(),"root");
            Assert.Equal(Path.Combine(root,"a","b.txt"),Shared.Under(root,"a/b.txt"));
            // "rootevil" begins with "root", so passing a bare string-prefix test is not enough.
            // Absolute, drive-relative, empty and null paths are also refused.
            foreach(var r in new[]{"../outside.txt","../rootevil/x.txt","a/../../x.txt","/etc/passwd","c:x","",null})
                Assert.Throws<IOException>(()=>Shared.Under(root,r));
        }

        [Fact] public void ExtractRejectsAnEntryLeavingTheFolder()
        {
            var d=Jobs.Temp(); var zip=Path.Combine(d,"bad.zip");
            using(var a=ZipFile.Open(zip,ZipArchiveMode.Create)) using(var w=new StreamWriter(a.CreateEntry("../escaped.txt").Open())) w.Write("x");
            Assert.Throws<IOException>(()=>Shared.Extract(zip,Path.Combine(d,"out"),CancellationToken.None));
            // The rejected entry must leave no file outside the output folder.
            Assert.False(File.Exists(Path.Combine(d,"escaped.txt")));
        }
    }
}
