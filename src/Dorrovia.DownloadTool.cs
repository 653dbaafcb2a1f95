/*
 * A Windows Forms window lets the user check tools from Downloader.Catalog, pick a toolkit folder
 * and download the checked tools on a background task, while a static entry point either shows
 * that window or runs a command-line mode. The preset combo box rewrites the list's check marks
 * from each tool's core flag or category. The list's selected item feeds the detail label and the
 * publisher-page button. Downloading is handed to Downloader with the window's Log, Percent and
 * cancellation token, and the folder it returns is kept in LastFolder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace Dorrovia
{
    public sealed class DownloadWindow : BaseWindow
    {
        readonly ListView list; readonly TextBox output;
        readonly Label detail;
        readonly Button start;
        readonly ComboBox preset;

        public DownloadWindow() : base("Dorrovia Forensic Download Tool", "Official publishers · selected tools · local download inventory")
        {
            var row=Row(); output=Field(row,"Toolkit folder",Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),"Dorrovia Toolkits"),610); Browse(row,output);
            row=Row(); row.Controls.Add(Shared.Label("Selection",10)); preset=new ComboBox{DropDownStyle=ComboBoxStyle.DropDownList,Width=240};
            preset.Items.AddRange(new object[]{"Core screenshare tools","Execution artefacts","Files & user activity","All listed tools","Custom selection"});
            row.Controls.Add(preset); var web=Shared.Button("Open publisher page ↗"); row.Controls.Add(web);
            // The handler reads list only when clicked, after the constructor has assigned it on
            // the next line; with no selected row it does nothing.
            web.Click += delegate{ if(list.SelectedItems.Count>0) System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(((Tool)list.SelectedItems[0].Tag).page){UseShellExecute=true}); };
            list=new ListView{Dock=DockStyle.Fill,Height=350,View=View.Details,CheckBoxes=true,FullRowSelect=true,MultiSelect=false,HideSelection=false,BackColor=Color.White};
            list.Columns.Add("Tool",190);list.Columns.Add("Use",405);list.Columns.Add("Publisher",140);list.Columns.Add("Runtime",185);
            foreach(var t in Downloader.Catalog){var it=new ListViewItem(new[]{t.name,t.purpose,t.publisher,t.runtime}); it.Tag=t; it.Checked=t.core; list.Items.Add(it);}
            RootLayout.Controls.Add(list);
            detail=Shared.Label("Choose tools above. Downloaded programs are never started automatically.",10); detail.AutoSize=false;detail.Height=55;detail.Dock=DockStyle.Top;RootLayout.Controls.Add(detail);
            list.SelectedIndexChanged+=delegate{ if(list.SelectedItems.Count>0){var t=(Tool)list.SelectedItems[0].Tag; detail.Text=t.name+": "+t.purpose+Environment.NewLine+t.url;}};
            // Index 0 checks core tools, 1 checks category "execution", 2 checks "files", 3 checks
            // every tool. Index 4, "Custom selection", returns early so manual checks are kept.
            preset.SelectedIndexChanged+=delegate{ if(preset.SelectedIndex==4)return; foreach(ListViewItem it in list.Items){var t=(Tool)it.Tag; it.Checked=preset.SelectedIndex==0?t.core:preset.SelectedIndex==1?t.category=="execution":preset.SelectedIndex==2?t.category=="files":true;}};
            // Set after the handler is attached, so it fires and applies the core preset.
            preset.SelectedIndex=0;
            RootLayout.Controls.Add(Shared.Label("Archives are downloaded from Microsoft or Eric Zimmerman. Their licences and runtime requirements apply. Windows trust checks are recorded; review any unverified files.",9));
            AddFooter(); start=Shared.Button("Download selected tools",true); Actions.Controls.Add(start); start.Click+=async delegate{await Start();}; FinishLayout(list);
        }

        async Task Start()
        {
            // Ids are read on the UI thread before any background work; an empty selection stops
            // here with a prompt.
            var ids=list.CheckedItems.Cast<ListViewItem>().Select(x=>((Tool)x.Tag).id).ToArray();
            if(ids.Length==0){MessageBox.Show(this,"Choose at least one tool.");return;}
            // Inputs stay disabled for the whole run so the selection and folder cannot change
            // mid-download; the finally block re-enables them even after an error.
            BeginWork();start.Enabled=false;list.Enabled=false;output.Enabled=false;preset.Enabled=false;
            // The folder text is copied here because the lambda passed to Task.Run must not touch
            // controls.
            var d=new Downloader(Log,Percent,Cancellation.Token);string target=output.Text;
            // Download returns a Task, which Task.Run unwraps. On failure LastFolder falls back to
            // the downloader's Root.
            try{LastFolder=await Task.Run(()=>d.Download(target,ids));}catch(Exception ex){LastFolder=d.Root;Log("Download error: "+ex.Message);MessageBox.Show(this,ex.Message,"Toolkit could not finish");}
            finally{EndWork();start.Enabled=true;list.Enabled=true;output.Enabled=true;preset.Enabled=true;}
        }
    }

    static class DownloadProgram
    {
        [STAThread] static int Main(string[] args)
        {
            // With any argument, failures go to Shared.Error under "download"; with none, a
            // message box is shown; both paths return exit code 1.
            try
            {
                // Restricts ServicePointManager connections to TLS 1.2 before any mode runs.
                System.Net.ServicePointManager.SecurityProtocol=System.Net.SecurityProtocolType.Tls12; Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
                // Every catalog URL is passed to Validate, so an exception from any of them
                // reaches the catch and exits with 1.
                if(args.Length==2&&args[0]=="--self-test"){Shared.SelfTest(args[1]);foreach(var t in Downloader.Catalog)Downloader.Validate(new Uri(t.url));return 0;}
                if(args.Length==2&&args[0]=="--preview"){new DownloadWindow().Preview(Path.GetFullPath(args[1]));return 0;}
                // For example "--download C:\kits a,b" downloads ids "a" and "b" with no-op log
                // and progress callbacks and blocks until done.
                if(args.Length==3&&args[0]=="--download"){new Downloader(delegate{},delegate{},CancellationToken.None).Download(args[1],args[2].Split(',')).GetAwaiter().GetResult();return 0;}
                Application.Run(new DownloadWindow()); return 0;
            }catch(Exception e){if(args.Length>0)Shared.Error("download",e);else MessageBox.Show(e.Message,"Dorrovia download error");return 1;}
        }
    }
}
