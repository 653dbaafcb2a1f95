using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Dorrovia.Tests
{
    public class Jobs
    {
        internal static string Temp(){var d=Path.Combine(Path.GetTempPath(),"dorrovia-test-"+Guid.NewGuid().ToString("N"));Directory.CreateDirectory(d);return d;}
        static int Run(params string[] args)
        {
            var exe=Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Dorrovia.DownloadTool.exe");
            using(var p=Process.Start(new ProcessStartInfo("mono",Shared.Quote(exe)+" "+string.Join(" ",args.Select(Shared.Quote))){UseShellExecute=false})){p.WaitForExit(120000);return p.ExitCode;}
        }
        static T Find<T>(Control c) where T:Control{return c as T??c.Controls.Cast<Control>().Select(Find<T>).FirstOrDefault(x=>x!=null);}

        [Fact] public void SelfTestPassesAndChecksTheCatalog()
        {
            var d=Temp(); Assert.Equal(0,Run("--self-test",d));
            Assert.Contains("\"passed\":true",File.ReadAllText(Path.Combine(d,"self-test.json")));
        }

        [Fact] public void PreviewShowsTheWindowsControls()
        {
            var f=Path.Combine(Temp(),"window.png"); Assert.Equal(0,Run("--preview",f));
            using(var b=new Bitmap(f))
            {
                Assert.Equal(new Size(1140,900),b.Size);
                bool white=false,button=false; for(int x=0;x<b.Width;x+=3)for(int y=0;y<b.Height;y+=3){var c=b.GetPixel(x,y).ToArgb(); white|=c==Color.White.ToArgb(); button|=c==Shared.Forest.ToArgb();}
                Assert.True(white&&button);
            }
        }

        [Fact] public void PresetsCheckTheirToolsAndCustomLeavesChecks()
        {
            using(var w=new DownloadWindow())
            {
                var preset=Find<ComboBox>(w); var list=Find<ListView>(w);
                Func<string[]> ids=()=>list.CheckedItems.Cast<ListViewItem>().Select(i=>((Tool)i.Tag).id).ToArray();
                Func<Func<Tool,bool>,string[]> want=f=>Downloader.Catalog.Where(f).Select(t=>t.id).ToArray();
                Assert.Equal(want(t=>t.core),ids());
                preset.SelectedIndex=1; Assert.Equal(want(t=>t.category=="execution"),ids());
                preset.SelectedIndex=2; Assert.Equal(want(t=>t.category=="files"),ids());
                preset.SelectedIndex=3; Assert.Equal(Downloader.Catalog.Length,ids().Length);
                list.Items[0].Checked=false; var before=ids(); preset.SelectedIndex=4; Assert.Equal(before,ids());
            }
        }
    }

    public class Rules
    {
        [Fact] public void ValidateAllowsOnlyThePublishersOverHttps()
        {
            Downloader.Validate(new Uri("https://download.sysinternals.com/files/Autoruns.zip"));
            Downloader.Validate(new Uri("https://DOWNLOAD.ERICZIMMERMANSTOOLS.COM/net9/PECmd.zip"));
            foreach(var u in new[]{"http://download.sysinternals.com/files/Autoruns.zip","https://download.sysinternals.com.evil.example/a.zip","https://example.com/a.zip","https://download.sysinternals.com:8443/a.zip","https://user:pw@download.sysinternals.com/a.zip"})
                Assert.Throws<IOException>(()=>Downloader.Validate(new Uri(u)));
        }

        [Fact] public void UnderKeepsPathsInsideTheRoot()
        {
            var root=Path.Combine(Path.GetTempPath(),"root");
            Assert.Equal(Path.Combine(root,"a","b.txt"),Shared.Under(root,"a/b.txt"));
            foreach(var r in new[]{"../outside.txt","../rootevil/x.txt","a/../../x.txt","/etc/passwd","c:x","",null})
                Assert.Throws<IOException>(()=>Shared.Under(root,r));
        }

        [Fact] public void ExtractRejectsAnEntryLeavingTheFolder()
        {
            var d=Jobs.Temp(); var zip=Path.Combine(d,"bad.zip");
            using(var a=ZipFile.Open(zip,ZipArchiveMode.Create)) using(var w=new StreamWriter(a.CreateEntry("../escaped.txt").Open())) w.Write("x");
            Assert.Throws<IOException>(()=>Shared.Extract(zip,Path.Combine(d,"out"),CancellationToken.None));
            Assert.False(File.Exists(Path.Combine(d,"escaped.txt")));
        }
    }
}
