/*
 * Starts the WPF application in a mode chosen by the first command-line argument. A named system
 * mutex guards each mode, so only one instance of each runs at a time. In the normal mode, a
 * second launch brings the running instance's window to the front and then exits. Exit releases
 * that mutex, clears the image queue and frees the WebP library loaded at startup. A resumable
 * background download saves an update to the temp folder, and a separate step writes a batch
 * script from a resource template and runs it before shutting down. Unhandled dispatcher
 * exceptions are saved to a temp file, which a later normal start sends, and may relaunch the
 * program in its error mode.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Cache;
using System.Resources;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using DorreTor.Api;
using DorreTor.Data;
using DorreTor.Module;
using DorreTor.Properties;


namespace DorreTor
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// These four values are the first command-line arguments that OnStartup recognizes; the
        /// exception handler also passes Error as the argument when it relaunches the program.
        /// </summary>
        public const string Auto = "auto";
        public const string Rand = "rand";
        public const string Error = "error";
        public const string Evritra = "evritra";
        public const string os = "windows";
        public const string clientId = "1004";
        public const int versionCode = 23;
        public const string baseUrl = "http://api.wallpaper-host.example/windows_v2.php";
        public const string platform = "windows";
        /// <summary>
        /// Sent with each error report that the exception handler writes.
        /// </summary>
        public const string version = "2.1.5";

        /// <summary>
        /// Set in the constructor, so it is available as soon as the instance exists, before
        /// startup runs.
        /// </summary>
        public static App CurrentApp { get; set; }
        public MainData Data { get; set; }
        public static MainWindow Root { get; set; }
        public static Frame NavigationWindow { get; set; }

        /// <summary>
        /// Holds whatever LoadWebPLibrary returns during OnStartup; it stays empty until then.
        /// </summary>
        public String DllPath = String.Empty;

        /// <summary>
        /// The first command-line argument, or empty when there is none; the exception handler
        /// compares it with Error so that error mode never relaunches itself.
        /// </summary>
        public String startupMode = String.Empty;
        /// <summary>
        /// Set only by the Evritra argument; unlike the other modes, this one still takes the
        /// normal startup path, including its mutex.
        /// </summary>
        public bool IsEvritraMode = false;
        public static RequestCachePolicy Cache { get; set; }

        public ApiRoot Api { get; set; }
        public IList<string> SourceIds;
        public ApiStart ApiStart { get; set; }
        public ApiInit ApiInit { get; set; }
        public ApiHome ApiHome { get; set; }
        public int adPower = 1;
        public int adCount = 0;
        public App()
            :base()
        {
            App.CurrentApp = this;
            // Registering here, in the constructor, means exceptions raised on the dispatcher
            // during OnStartup are caught too.
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(Application_DispatcherUnhandledException);
            // Revalidate checks any cached response against the server before using it.
            Cache = new RequestCachePolicy(RequestCacheLevel.Revalidate);
            this.SourceIds = new List<string>();
        }
        /// <summary>
        /// The named mutex this instance acquired; it is set back to null when another instance
        /// owns it, so OnExit releases only a mutex that was actually taken.
        /// </summary>
        private Mutex mutext;
        public bool IsExit = false;
        public static bool exit = false;
        protected override void OnExit(ExitEventArgs e)
        {
            IsExit = true;
            ImageQueue.ClearQueue();
            base.OnExit(e);
            WebP.FreeWebPLibrary();
            // Releasing the mutex lets the next launch of the same mode start.
            if (mutext != null)
                mutext.ReleaseMutex();
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Loaded before the mode switch, so every mode runs with it; OnExit frees it.
            DllPath = WebP.LoadWebPLibrary();
            // Stays true only when there is no argument, the Evritra argument or an unrecognized
            // one; those cases take the main-window path below.
            bool IsStart = true;
            if (e.Args.Length > 0)
            {
                startupMode = e.Args[0];
                switch (e.Args[0])
                {
                    case Auto:
                        mutext = new Mutex(false, "DorreTorAuto");
                        // WaitOne(0) tests the mutex without blocking; false means another process
                        // of this mode owns it, so this one shuts down with exit code 0.
                        if (!mutext.WaitOne(0))
                        {
                            mutext = null;
                            Application.Current.Shutdown(0);
                        }
                        else
                        {
                            StartupUri = new Uri("/Auto.xaml", UriKind.Relative);
                        }
                        // Cleared even on the shutdown branch, so the normal startup block below
                        // never runs for this mode.
                        IsStart = false;
                        break;
                    case Rand:
                        mutext = new Mutex(false, "DorreTorRand");
                        if (!mutext.WaitOne(0))
                        {
                            mutext = null;
                            Application.Current.Shutdown(0);
                        }
                        else
                        {
                            // Rand mode opens no window: the callback shows any error text and
                            // then shuts down, whether or not the wallpaper was set.
                            Action<bool, string> setWallpaperRandomCallback = (result, error) =>
                            {
                                if (!result)
                                    MessageBox.Show(error);
                                this.Shutdown();
                            };
                            Wallpaper.SetWallpaperRandomAsync(setWallpaperRandomCallback, null);
                        }
                        IsStart = false;
                        break;
                    case Error:
                        mutext = new Mutex(false, "DorreTorError");
                        if (!mutext.WaitOne(0))
                        {
                            mutext = null;
                            Application.Current.Shutdown(0);
                        }
                        else
                        {
                            StartupUri = new Uri("/Error.xaml", UriKind.Relative);
                        }
                        IsStart = false;
                        break;
                    case Evritra:
                        IsEvritraMode = true;
                        break;
                }
            }
            if (IsStart)
            {
                // A report left by an earlier crash is sent in the background before the main
                // window opens.
                var ei = ErrorInfomation.FromTempFile();
                if (ei != null)
                {
                    ei.SendMessageAsync(null);
                }
                Data = new MainData();
                mutext = new Mutex(false, "DorreTor");
                if (!mutext.WaitOne(0))
                {
                    // When another normal instance owns the mutex, every other process with the
                    // same name that has a main window is brought to the foreground, and then this
                    // one exits.
                    var processes = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                    foreach (Process process in processes)
                    {
                        if (Process.GetCurrentProcess().Id != process.Id && process.MainWindowHandle != IntPtr.Zero)
                        {
                            Win32Api.SetForegroundWindow(process.MainWindowHandle);
                        }
                    }
                    mutext = null;
                    Application.Current.Shutdown(0);
                }
                else
                {
                    StartupUri = new Uri("/MainWindow.xaml", UriKind.Relative);
                }
            }
        }


        #region 自动更新

        /// <summary>
        /// Same as the overload below, with resuming turned on.
        /// </summary>
        public BackgroundWorker DownloadExe(string url, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completed)
        {
            return DownloadExe(url, true, progress, completed);
        }
        /// <summary>
        /// Runs the download on a BackgroundWorker and returns it so the caller can cancel it.
        /// Progress goes to the progress handler as a percentage, and completed gets the part file
        /// path in Result, or no path when the status is neither 200 nor 206; an exception thrown
        /// in DoWork reaches completed through its Error property.
        /// </summary>
        public BackgroundWorker DownloadExe(string url, bool con, ProgressChangedEventHandler progress, RunWorkerCompletedEventHandler completed)
        {
            var worker = new BackgroundWorker();

            worker.DoWork += (s, e) =>
            {
                string dUrl = (string)((object[])e.Argument)[0];
                bool resume = (bool)((object[])e.Argument)[1];
                BackgroundWorker wk = s as BackgroundWorker;
                Int64 current = 0;
                // The part file name comes from UserMd5 of the URL, so a retry of the same URL
                // finds the same file.
                var file = Path.Combine(Common.TempFolder, Common.UserMd5(dUrl) + ".bak");
                if (resume)
                {
                    if (File.Exists(file))
                    {
                        var fi = new FileInfo(file);
                        // Resumes only from a part file written within the last day; with an older
                        // one, current stays 0 and the file is written again from the start.
                        if (fi.LastWriteTime.AddDays(1) >= DateTime.Now)
                        {
                            current = fi.Length;
                        }
                    }
                }


                var myRequest = Http.Create(dUrl);
                // Asks for the bytes after those already on disk; with current at 0, this asks for
                // the whole file from byte 0.
                myRequest.AddRange((int)current); //设置Range值

                //向服务器请求，获得服务器回应数据流
                myRequest.CachePolicy = new RequestCachePolicy(RequestCacheLevel.Revalidate);
                var myResponse = (myRequest.GetResponse() as HttpWebResponse);
                if (myResponse.StatusCode == HttpStatusCode.OK || myResponse.StatusCode == HttpStatusCode.PartialContent)
                {
                    // A server that ignores the range sends the whole file, which replaces the part.
                    if (myResponse.StatusCode == HttpStatusCode.OK) current = 0;
                    using (Stream sr = myResponse.GetResponseStream())
                    {
                        // Content-Length counts only this response's bytes, so adding current
                        // gives the full size; for example, 40000 bytes on disk plus a 60000-byte
                        // partial response gives 100000.
                        Int64 totalBytes = Int64.Parse(myResponse.Headers[HttpResponseHeader.ContentLength]) + current;
                        Int64 stopPos = current;
                        // Append continues the existing part; Create truncates the file and starts
                        // over.
                        using (FileStream fs = new FileStream(file, current == 0 ? FileMode.Create : FileMode.Append))
                        {
                            int bytes = 0;
                            byte[] b = new byte[8192];
                            while ((bytes = sr.Read(b, 0, b.Length)) > 0)
                            {
                                fs.Write(b, 0, bytes);
                                stopPos += bytes;
                                // For example, 50000 bytes written of 100000 reports 50.
                                wk.ReportProgress((int)(stopPos * 100 / totalBytes));
                                if (wk.CancellationPending)
                                {
                                    // After a cancel, the part file stays on disk, so a later call
                                    // with resume turned on continues from it.
                                    e.Cancel = true;
                                    break;
                                }
                            }
                        }
                    }
                    e.Result = file;
                }
            };
            // Progress reporting must be enabled, or ReportProgress inside DoWork throws.
            worker.WorkerSupportsCancellation = true;
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += progress;
            worker.RunWorkerCompleted += completed;
            // The URL and the resume flag travel as an object array that DoWork unpacks by
            // position.
            worker.RunWorkerAsync(new object[] { url, con });
            return worker;
        }
        /// <summary>
        /// Fills the "update" resource template with the process name, the downloaded file and the
        /// path of the running executable, saves it as a .bat file, starts it and shuts down. If
        /// the template is empty, nothing happens and the app keeps running.
        /// </summary>
        public void StartUpdata(string file)
        {
            bool IsAuto = false;
            // Only in this case is the time recorded in AutoLast and the {Auto} placeholder
            // filled; otherwise {Auto} stays in the script text unchanged.
            if (RegistryHelper.AutoChanged && Common.AutoProcess != null)
            {
                RegistryHelper.AutoLast = DateTime.Now.ToString();
                IsAuto = true;
            }
            string batContent = null;
            var resourceManager = new ResourceManager(typeof(Resources));
            batContent = resourceManager.GetString("update");
            if (!string.IsNullOrEmpty(batContent))
            {
                Process cp = Process.GetCurrentProcess();
                batContent = batContent.Replace("{App}", cp.ProcessName);
                batContent = batContent.Replace("{Source}", file);
                batContent = batContent.Replace("{Taget}", cp.MainModule.FileName);
                if (IsAuto)
                {
                    batContent = batContent.Replace("{Auto}", "Auto");
                }
                // The tick count in the file name gives each call a new file.
                string batFile = Path.Combine(Common.CurrentFolder, DateTime.Now.Ticks.ToString() + ".bat");
                try
                {
                    using (FileStream fileStream = new FileStream(batFile, FileMode.Create, FileAccess.Write))
                    {
                        // Writes with the system's default ANSI code page.
                        StreamWriter streamWriter = new StreamWriter(fileStream, Encoding.Default);
                        streamWriter.Write(batContent);
                        streamWriter.Flush();
                    }
                }
                catch (Exception ex)
                {
                    // Without the batch file nothing would update, so the app stays open.
                    MessageBox.Show("更新失败：" + ex.Message, "爱壁纸HD");
                    return;
                }
                Process.Start(batFile);
                // The static flag is set before Shutdown, as the exception handler does.
                App.exit = true;
                this.Shutdown();
            }
        }
        #endregion

        #region 捕获异常
        /// <summary>
        /// Marking the exception handled stops the runtime's default crash; the handler then writes
        /// a report, may relaunch the program in error mode, and shuts down in every case.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            e.Handled = true;
            try
            {
                var exp = "http://clientapi.wallpaper-host.example/feedback.php?a=error&client_id=" + App.clientId;
                // The report goes to the built-in feedback address unless the loaded API data
                // supplies its own exception address.
                if (this.Api != null && this.Api.more != null && this.Api.more != null && !string.IsNullOrEmpty(this.Api.more.exception))
                {
                    exp = this.Api.more.exception;
                }
                // The report body is the runtime version and the full exception text, separated by
                // a CRLF.
                ErrorInfomation.WriteToTempFile(exp, Common.GetUUID(), App.version, Environment.Version.ToString() + "\r\n" + e.Exception.ToString());
            }
            catch { }
            // The relaunch is skipped in error mode itself, which would otherwise loop, and when
            // there is no internet connection.
            if (!Error.Equals(this.startupMode) && Win32Api.IsInternetConnected)
            {
                Process errorProcess = new Process();
                // Starts the same executable again with the error argument.
                errorProcess.StartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                errorProcess.StartInfo.Arguments = Error;
                errorProcess.Start();
            }
            App.exit = true;
            this.Shutdown();
        }
        #endregion
    }
}
