/*
 * Shared helpers for a Windows Forms tool: bounded process execution with quoted arguments, ZIP
 * extraction confined to a target folder, SHA-256 hashing, HTML and CSV escaping, and a WinTrust
 * signature check. Run quotes each argument with Quote, streams both outputs to files, and kills
 * the child on timeout, cancellation or excess output. Extract passes each entry name through
 * Under before writing, so Under's boundary check keeps archive contents inside the root.
 * BaseWindow supplies the common window layout, with BeginWork and EndWork bracketing each
 * operation around the Cancellation source, which also blocks closing. SelfTest exercises several
 * of these helpers against fixtures in a given folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;

namespace Dorrovia {
 public static class Shared {
  public const string Version = "1.0.0";
  public static readonly Color Paper = Color.FromArgb(244,246,239);
  public static readonly Color Forest = Color.FromArgb(36,77,58);
  public static readonly Color Muted = Color.FromArgb(94,110,98);
  /// <summary>
  /// Raises the serializer's length cap to 64 MB, so large payloads serialize instead of throwing.
  /// </summary>
  public static readonly JavaScriptSerializer Json = new JavaScriptSerializer { MaxJsonLength = 64 * 1024 * 1024 };

  /// <summary>
  /// Best-effort error log: writes one file per app name and overwrites it each time. Every
  /// failure, including a failure to create the folder, is swallowed so that logging never throws.
  /// </summary>
  public static void Error(string app, Exception error) {
   try { string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),"Dorrovia","Logs"); Directory.CreateDirectory(folder); File.WriteAllText(Path.Combine(folder,app+"-error.txt"),Utc()+Environment.NewLine+error); } catch {}
  }
  public static string Utc() { return DateTime.UtcNow.ToString("o"); }
  /// <summary>
  /// Streams the file through SHA-256 and returns 64 lowercase hex characters with the dashes from
  /// BitConverter removed.
  /// </summary>
  public static string Hash(string file) { using (SHA256 algorithm=SHA256.Create()) using (FileStream stream=File.OpenRead(file)) return BitConverter.ToString(algorithm.ComputeHash(stream)).Replace("-","").ToLowerInvariant(); }
  public static string Html(object text) { return WebUtility.HtmlEncode(Convert.ToString(text)); }
  /// <summary>
  /// Wraps the value in double quotes and doubles any inner quotes, so He said "hi" becomes "He
  /// said ""hi""". A null value converts to an empty string and yields "".
  /// </summary>
  public static string Csv(object text) { return "\"" + Convert.ToString(text).Replace("\"","\"\"") + "\""; }
  public static void WriteJson(string path,object data) { File.WriteAllText(path,Json.Serialize(data),new UTF8Encoding(false)); }
  public static bool Admin() { using (WindowsIdentity id=WindowsIdentity.GetCurrent()) return new WindowsPrincipal(id).IsInRole(WindowsBuiltInRole.Administrator); }
  public static string Resource(string name) { using (Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream(name)) using (StreamReader reader=new StreamReader(stream)) return reader.ReadToEnd(); }
  public static Image Logo() { using (Stream stream=Assembly.GetExecutingAssembly().GetManifestResourceStream("logo.png")) return new Bitmap(Image.FromStream(stream)); }
  /// <summary>
  /// Replaces every character other than a letter, digit, '-' or '_' with '_', trims underscores
  /// from both ends and caps the result at 64 characters. For example, "My Case!" gives "My_Case".
  /// Input that is null, empty or all symbols falls back to "Case".
  /// </summary>
  public static string SafeName(string value) { string safe=new String((value??"").Select(c=>char.IsLetterOrDigit(c)||c=='-'||c=='_'?c:'_').ToArray()).Trim('_'); return safe.Length==0?"Case":safe.Substring(0,Math.Min(64,safe.Length)); }
  /// <summary>
  /// Rejects empty, rooted, colon-bearing or NUL-containing names before combining. It then
  /// resolves '..' with GetFullPath and requires the result to start with the root plus a trailing
  /// separator. The separator stops a sibling such as C:\out2 from matching root C:\out, and "../x"
  /// fails the same test.
  /// </summary>
  public static string Under(string root,string relative) { if(string.IsNullOrWhiteSpace(relative)||Path.IsPathRooted(relative)||relative.IndexOf(':')>=0||relative.IndexOf('\0')>=0) throw new IOException("Invalid relative path."); string full=Path.GetFullPath(Path.Combine(root,relative.Replace('/',Path.DirectorySeparatorChar))); string boundary=Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar)+Path.DirectorySeparatorChar; if(!full.StartsWith(boundary,StringComparison.OrdinalIgnoreCase)) throw new IOException("Path leaves the selected folder."); return full; }

  /// <summary>
  /// Quotes one argument so the standard Windows command-line parser reads it back unchanged.
  /// Backslashes are counted rather than emitted until the next character is known.
  /// </summary>
  public static string Quote(string s) {
   StringBuilder b=new StringBuilder("\""); int backslashes=0;
   // Before a quote, n pending backslashes become 2n+1 so the quote stays literal: x\"y becomes
   // x\\\"y. Before any other character the backslashes are emitted as they are.
   foreach(char c in s) { if(c=='\\') backslashes++; else if(c=='"') { b.Append('\\',backslashes*2+1); b.Append(c); backslashes=0; continue; } else { b.Append('\\',backslashes); backslashes=0; b.Append(c); continue; } }
   // Trailing backslashes are doubled so they do not escape the closing quote: a b\ becomes "a
   // b\\".
   b.Append('\\',backslashes*2); b.Append('"'); return b.ToString();
  }

  /// <summary>
  /// Runs the executable with stdout and stderr captured line by line into UTF-8 files and returns
  /// the exit code. It throws IOException on timeout or when output passes the cap, and
  /// OperationCanceledException on cancellation.
  /// </summary>
  public static int Run(string executable,IEnumerable<string> args,string stdout,string stderr,int seconds,CancellationToken cancel) {
   using(StreamWriter output=new StreamWriter(stdout,false,new UTF8Encoding(false)),error=new StreamWriter(stderr,false,new UTF8Encoding(false)))
   using(Process process=new Process()) {
    process.StartInfo=new ProcessStartInfo(executable,string.Join(" ",args.Select(Quote))){UseShellExecute=false,CreateNoWindow=true,RedirectStandardOutput=true,RedirectStandardError=true};
    // The gate serializes the two output callbacks, which can run on different threads, around the
    // shared size counter and the limited flag.
    object gate=new object(); long size=0; bool limited=false;
    // Size estimates UTF-16 bytes as characters times two. The 33554432 cap is 32 MB, matching the
    // error message.
    process.OutputDataReceived += delegate(object sender,DataReceivedEventArgs e) { if(e.Data!=null) lock(gate) { size+=(long)e.Data.Length*2; if(size<33554432) output.WriteLine(e.Data); else limited=true; } };
    process.ErrorDataReceived += delegate(object sender,DataReceivedEventArgs e) { if(e.Data!=null) lock(gate) { if(size<33554432) { size+=(long)e.Data.Length*2; error.WriteLine(e.Data); } else limited=true; } };
    process.Start(); process.BeginOutputReadLine(); process.BeginErrorReadLine(); Stopwatch clock=Stopwatch.StartNew();
    // Polls every 100 ms so that cancellation, the time limit and the output cap are each noticed
    // within one tick of happening.
    try { while(!process.WaitForExit(100)) { cancel.ThrowIfCancellationRequested(); if(clock.Elapsed.TotalSeconds>seconds||limited) { process.Kill(); process.WaitForExit(); throw new IOException(limited?"Command output exceeded 32 MB; retained output is partial.":"Command timed out; retained output may be partial."); } }
     // The parameterless WaitForExit also waits for the redirected output callbacks to drain, so
     // the files are complete before the writers are disposed.
     process.WaitForExit(); return process.ExitCode; }
    finally { if(!process.HasExited) { process.Kill(); process.WaitForExit(); } }
   }
  }
  /// <summary>
  /// Extracts into root and enforces a cap of 10,000 entries and 2 GiB of total declared size. The
  /// size is checked again while streaming in case the data disagrees with the entry metadata.
  /// </summary>
  public static void Extract(string zip,string root,CancellationToken cancel) {
   Directory.CreateDirectory(root); long total=0; int count=0;
   using(ZipArchive archive=ZipFile.OpenRead(zip)) foreach(ZipArchiveEntry entry in archive.Entries) {
    // The running total adds each entry's declared Length before any bytes are written, so an
    // oversized archive fails early.
    cancel.ThrowIfCancellationRequested(); if(++count>10000||(total+=entry.Length)>2147483648L) throw new IOException("Archive exceeds the extraction limits.");
    // The upper 16 bits of the external attributes carry a file-type field, and 0xA000 there, like
    // the 0x0400 attribute bit, is treated as a link and rejected.
    if(((entry.ExternalAttributes >> 16)&0xF000)==0xA000||(entry.ExternalAttributes&0x0400)!=0) throw new IOException("Archive links are not supported.");
    // Resolving through Under throws for names like ../outside.txt, which aborts the whole
    // extraction.
    string destination=Under(root,entry.FullName);
    // Names ending in a slash are directory entries and only create the folder.
    if(entry.FullName.EndsWith("/")||entry.FullName.EndsWith("\\")) Directory.CreateDirectory(destination);
    else { Directory.CreateDirectory(Path.GetDirectoryName(destination)); using(Stream source=entry.Open()) using(FileStream target=new FileStream(destination,FileMode.CreateNew,FileAccess.Write)) { byte[] buffer=new byte[65536]; long written=0; int read; while((read=source.Read(buffer,0,buffer.Length))>0) { cancel.ThrowIfCancellationRequested(); written+=read; if(written>entry.Length) throw new IOException("Archive entry exceeded its declared size."); target.Write(buffer,0,read); } if(written!=entry.Length) throw new IOException("Archive entry size does not match its metadata."); }
     // Skips timestamps before 1980, the earliest date a ZIP entry header can express.
     if(entry.LastWriteTime.Year>=1980) File.SetLastWriteTimeUtc(destination,entry.LastWriteTime.UtcDateTime); }
   }
  }

  /// <summary>
  /// Builds a flat, auto-sized button. Primary buttons are filled Forest with white text, and the
  /// others are white with Forest text.
  /// </summary>
  public static Button Button(string text,bool primary=false) {
   return new Button { Text=text, AutoSize=true, Height=40, MinimumSize=new Size(100,38), Padding=new Padding(12,7,12,7), FlatStyle=FlatStyle.Flat, BackColor=primary?Forest:Color.White, ForeColor=primary?Color.White:Forest, Cursor=Cursors.Hand, Margin=new Padding(0,5,10,5) };
  }
  /// <summary>
  /// The 1000-pixel MaximumSize width with zero height makes long label text wrap instead of
  /// widening the layout.
  /// </summary>
  public static Label Label(string text,int size=10,bool bold=false) { return new Label { Text=text, AutoSize=true, Font=new Font("Segoe UI",size,bold?FontStyle.Bold:FontStyle.Regular), ForeColor=Forest, Margin=new Padding(0,5,8,5), MaximumSize=new Size(1000,0) }; }
  /// <summary>
  /// Returns the opening of an HTML report with inline styles and the escaped title used both as
  /// the page title and as the heading. The caller appends the body.
  /// </summary>
  public static string ReportHead(string title) { return "<!doctype html><html lang='en'><meta charset='utf-8'><meta name='viewport' content='width=device-width'><title>"+Html(title)+"</title><style>body{font:15px/1.65 system-ui,sans-serif;background:#f4f6ef;color:#263e32;max-width:1120px;margin:40px auto;padding:0 24px}h1{font-size:38px}table{width:100%;border-collapse:collapse;background:white}th,td{text-align:left;padding:12px;border:1px solid #dce3d6;overflow-wrap:anywhere}small{color:#607064}code{overflow-wrap:anywhere}.warn{color:#875b20}a{color:#244d3a}</style><h1>"+Html(title)+"</h1>"; }
  /// <summary>
  /// Writes SHA256SUMS.txt in the sha256sum layout: hash, two spaces, then the path relative to
  /// root with forward slashes. Paths are sorted, and the sums file itself is left out so it does
  /// not hash itself.
  /// </summary>
  public static void WriteSums(string root) { string[] files=Directory.GetFiles(root,"*",SearchOption.AllDirectories).Where(p=>!string.Equals(Path.GetFileName(p),"SHA256SUMS.txt",StringComparison.OrdinalIgnoreCase)).OrderBy(p=>p).ToArray(); File.WriteAllLines(Path.Combine(root,"SHA256SUMS.txt"),files.Select(p=>Hash(p)+"  "+p.Substring(root.Length+1).Replace('\\','/')),new UTF8Encoding(false)); }
  /// <summary>
  /// Throws on the first failed check. Otherwise it writes self-test.json listing what was
  /// exercised.
  /// </summary>
  public static void SelfTest(string folder) {
   Directory.CreateDirectory(folder); string sample=Path.Combine(folder,"fixture.txt"); File.WriteAllText(sample,"Dorrovia fixture",new UTF8Encoding(false));
   if(Hash(sample).Length!=64) throw new Exception("Hash test failed");
   if(Quote("a b\\")!="\"a b\\\\\"") throw new Exception("Argument escaping failed");
   bool rejected=false; try { Under(folder,"../outside.txt"); } catch(IOException) { rejected=true; }
   if(!rejected) throw new Exception("Path validation failed");
   // Builds a valid archive with one nested entry, which must extract without error.
   string zip=Path.Combine(folder,"normal.zip"); using(ZipArchive archive=ZipFile.Open(zip,ZipArchiveMode.Create)){ ZipArchiveEntry entry=archive.CreateEntry("nested/test.txt"); using(StreamWriter writer=new StreamWriter(entry.Open())) writer.Write("sample"); }
   Extract(zip,Path.Combine(folder,"extracted"),CancellationToken.None);
   // An entry named ../outside.txt must make Extract throw IOException through Under.
   string bad=Path.Combine(folder,"bad.zip"); using(ZipArchive archive=ZipFile.Open(bad,ZipArchiveMode.Create)) archive.CreateEntry("../outside.txt");
   rejected=false; try { Extract(bad,Path.Combine(folder,"rejected"),CancellationToken.None); } catch(IOException) { rejected=true; }
   if(!rejected) throw new Exception("Archive escape test failed");
   WriteJson(Path.Combine(folder,"self-test.json"),new {passed=true,version=Version,runCompleted=Utc(),observed=new[]{"SHA-256","Windows argument quoting","path boundary","ZIP extraction","ZIP traversal rejection"}});
  }
 }

 /// <summary>
 /// Base form that lays out its controls in a single-column table in the order they are added.
 /// Subclasses add rows, call AddFooter, then FinishLayout.
 /// </summary>
 public class BaseWindow : Form {
  protected TableLayoutPanel RootLayout;
  protected TextBox LogBox;
  protected ProgressBar Progress;
  protected FlowLayoutPanel Actions;
  /// <summary>
  /// Non-null only while an operation runs, between BeginWork and EndWork. The Stop button and the
  /// close guard both test it.
  /// </summary>
  protected CancellationTokenSource Cancellation;
  protected string LastFolder;
  protected Button Stop,OpenFolder,Report;
  protected BaseWindow(string title,string subtitle) {
   Text=title; BackColor=Shared.Paper; ForeColor=Shared.Forest; Font=new Font("Segoe UI",10); Size=new Size(1140,900); MinimumSize=new Size(850,720); StartPosition=FormStartPosition.CenterScreen; AutoScaleMode=AutoScaleMode.Dpi;
   // The icon is optional: it is set only when the resource exists.
   using(Stream icon=Assembly.GetExecutingAssembly().GetManifestResourceStream("app.ico")) if(icon!=null) Icon=new Icon(icon);
   RootLayout=new TableLayoutPanel { Dock=DockStyle.Fill, ColumnCount=1, Padding=new Padding(28,20,28,20) }; Controls.Add(RootLayout);
   TableLayoutPanel header=new TableLayoutPanel { AutoSize=true, Dock=DockStyle.Top, ColumnCount=2, Margin=new Padding(0,0,0,14) }; header.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute,50)); header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent,100));
   // The logo spans both header rows beside the title and the subtitle.
   header.Controls.Add(new PictureBox { Image=Shared.Logo(), SizeMode=PictureBoxSizeMode.Zoom, Size=new Size(26,48), Margin=new Padding(0,8,12,0) },0,0); header.SetRowSpan(header.Controls[0],2); header.Controls.Add(Shared.Label(title,22,true),1,0); header.Controls.Add(Shared.Label(subtitle,10),1,1); RootLayout.Controls.Add(header);
   FormClosing += delegate(object s,FormClosingEventArgs e) { if(Cancellation!=null) { MessageBox.Show(this,"Stop the current operation and wait for its report before closing.","Operation in progress"); e.Cancel=true; } };
  }
  protected FlowLayoutPanel Row() { FlowLayoutPanel panel=new FlowLayoutPanel { AutoSize=true, Dock=DockStyle.Top, WrapContents=true, Margin=new Padding(0,0,0,6) }; RootLayout.Controls.Add(panel); return panel; }
  protected TextBox Field(FlowLayoutPanel row,string label,string value,int width) { row.Controls.Add(Shared.Label(label)); TextBox box=new TextBox { Text=value, Width=width, Margin=new Padding(0,4,16,4) }; row.Controls.Add(box); return box; }
  /// <summary>
  /// Assigns each control the row matching its add order. The stretch control takes all the
  /// leftover height, LogBox gets 80 pixels, and every other row auto-sizes.
  /// </summary>
  protected void FinishLayout(Control stretch) { RootLayout.RowCount=RootLayout.Controls.Count; RootLayout.ColumnCount=1; RootLayout.RowStyles.Clear(); for(int i=0;i<RootLayout.Controls.Count;i++) { Control control=RootLayout.Controls[i]; RootLayout.SetCellPosition(control,new TableLayoutPanelCellPosition(0,i)); RootLayout.RowStyles.Add(control==stretch?new RowStyle(SizeType.Percent,100):control==LogBox?new RowStyle(SizeType.Absolute,80):new RowStyle()); } }
  protected void AddFooter() {
   Progress=new ProgressBar { Dock=DockStyle.Top,Height=10,Margin=new Padding(0,12,0,10) }; RootLayout.Controls.Add(Progress);
   LogBox=new TextBox { Multiline=true,ReadOnly=true,ScrollBars=ScrollBars.Vertical,Dock=DockStyle.Fill,Height=115,BackColor=Color.White,BorderStyle=BorderStyle.FixedSingle,Font=new Font("Consolas",9) }; RootLayout.Controls.Add(LogBox);
   // Cancelling only signals the token, so the worker stops at its next check. Stop is disabled so
   // it cannot be pressed twice.
   Actions=Row(); Stop=Shared.Button("Stop"); Stop.Enabled=false; Stop.Click+=delegate { if(Cancellation!=null) { Cancellation.Cancel(); Stop.Enabled=false; Log("Stopping after the current read; partial results will be reported."); } };
   OpenFolder=Shared.Button("Open output"); OpenFolder.Enabled=false; OpenFolder.Click+=delegate { Process.Start(new ProcessStartInfo(LastFolder){UseShellExecute=true}); };
   Report=Shared.Button("Open report"); Report.Enabled=false; Report.Click+=delegate { Process.Start(new ProcessStartInfo(Path.Combine(LastFolder,"report.html")){UseShellExecute=true}); };
   Actions.Controls.Add(Stop); Actions.Controls.Add(OpenFolder); Actions.Controls.Add(Report); RootLayout.RowStyles.Add(new RowStyle());
  }
  /// <summary>
  /// Safe to call from worker threads: it re-posts itself to the UI thread with BeginInvoke and
  /// does nothing once the form is disposed.
  /// </summary>
  protected void Log(string text) { if(IsDisposed) return; if(InvokeRequired) { BeginInvoke(new Action<string>(Log),text); return; } LogBox.AppendText(DateTime.Now.ToString("HH:mm:ss")+"  "+text+Environment.NewLine); }
  /// <summary>
  /// Clamps to 0–100 because ProgressBar.Value throws outside its range. For example, 130 becomes
  /// 100.
  /// </summary>
  protected void Percent(int n) { if(InvokeRequired) { BeginInvoke(new Action<int>(Percent),n); return; } Progress.Value=Math.Max(0,Math.Min(100,n)); }
  protected Button Browse(FlowLayoutPanel row,TextBox field) { Button b=Shared.Button("Browse…"); b.Click+=delegate { using(FolderBrowserDialog dialog=new FolderBrowserDialog()) { dialog.Description="Choose a local folder"; if(Directory.Exists(field.Text)) dialog.SelectedPath=field.Text; if(dialog.ShowDialog(this)==DialogResult.OK) field.Text=dialog.SelectedPath; } }; row.Controls.Add(b); return b; }
  /// <summary>
  /// Must be paired with EndWork. EndWork disposes the source and re-enables the output buttons
  /// only if LastFolder and its report.html exist.
  /// </summary>
  protected void BeginWork() { Cancellation=new CancellationTokenSource(); Stop.Enabled=true; OpenFolder.Enabled=false; Report.Enabled=false; Progress.Value=0; }
  protected void EndWork() { Cancellation.Dispose(); Cancellation=null; Stop.Enabled=false; OpenFolder.Enabled=Directory.Exists(LastFolder); Report.Enabled=File.Exists(Path.Combine(LastFolder??"","report.html")); }
  /// <summary>
  /// Shows the form, pumps messages so it paints, captures its screen area to the given file, then
  /// closes it.
  /// </summary>
  public void Preview(string file) { Show(); Application.DoEvents(); using(Bitmap image=new Bitmap(Width,Height)) { using(Graphics g=Graphics.FromImage(image)) g.CopyFromScreen(Location,Point.Empty,Size); image.Save(file); } Close(); }
 }

 public class Tool {
  /// <summary>
  /// JavaScriptSerializer maps public fields, so these lowercase names match the JSON keys.
  /// </summary>
  public string id,name,publisher,category,purpose,url,page,runtime; public bool core;
 }
 public class DownloadRecord {
  public string id,name,publisher,source,finalUrl,startedUtc,endedUtc,status,error,archiveSha256; public long bytes; public List<object> files=new List<object>();
 }

 public static class Signature {
  [DllImport("wintrust.dll",CharSet=CharSet.Unicode,ExactSpelling=true)] static extern uint WinVerifyTrust(IntPtr window,[In] ref Guid action,[In] TrustData data);
  /// <summary>
  /// Asks WinVerifyTrust about the file's Authenticode signature. A result of 0 counts as valid,
  /// and any other code is reported in hex.
  /// </summary>
  public static string Check(string file) {
   // FileInfo is copied into unmanaged memory because TrustData carries it as a raw pointer.
   FileInfo info=new FileInfo { file=file }; IntPtr native=Marshal.AllocHGlobal(Marshal.SizeOf(info));
   try { Marshal.StructureToPtr(info,native,false); TrustData data=new TrustData { file=native }; Guid action=new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE"); uint result=WinVerifyTrust(new IntPtr(-1),ref action,data); return result==0?"Valid Authenticode trust (offline; revocation not checked)":"Not verified (WinTrust 0x"+result.ToString("X8")+")"; }
   finally { Marshal.DestroyStructure(native,typeof(FileInfo)); Marshal.FreeHGlobal(native); }
  }
  [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode)] private class FileInfo {
   /// <summary>
   /// The size field must hold the structure's own marshalled size, which the constructor computes.
   /// </summary>
   public uint size=(uint)Marshal.SizeOf(typeof(FileInfo)); [MarshalAs(UnmanagedType.LPWStr)] public string file; public IntPtr handle=IntPtr.Zero, subject=IntPtr.Zero;
  }
  [StructLayout(LayoutKind.Sequential,CharSet=CharSet.Unicode)] private class TrustData {
   public uint size=(uint)Marshal.SizeOf(typeof(TrustData)); public IntPtr policy=IntPtr.Zero, sip=IntPtr.Zero; public uint ui=2, revocation=0, choice=1; public IntPtr file; public uint stateAction=0; public IntPtr state=IntPtr.Zero, url=IntPtr.Zero; public uint flags=0x00001000, context=0;
  }
 }
}
