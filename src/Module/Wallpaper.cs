/*
 * Changes the desktop wallpaper and the logon-screen background. SetWallpaper writes the tile and
 * style values under the user's Control Panel\Desktop key, then applies the image on the
 * application dispatcher. It uses the IActiveDesktop COM object on 6.1 and later, with
 * SystemParametersInfo as the fallback. The random path walks the enabled local, loved and
 * category sources in turn, resuming after the one used last, and either picks a local JPEG or
 * downloads the head of a cached remote list. The lock-screen path first probes write access to
 * System32\oobe\info\backgrounds; if that fails, it runs an elevated script and retries from the
 * process's Exited handler.
 */
using DorreTor.Module.AutoDesk;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Interop;

namespace DorreTor.Module
{
    public class Wallpaper
    {
        /// <summary>
        /// imageFile, cmdFile and progressEvent hold a pending lock-screen request across the
        /// elevated script run. SetLockWallpaper fills them when access fails, p_Exited reads them,
        /// and a successful run clears them so no retry stays pending.
        /// </summary>
        private string imageFile;                               //файл с картинкой
        private string cmdFile;

        private ProgressChangedEventHandler progressEvent;//функция прогресса

        /// <summary>
        /// Callable from any thread. The registry update runs on the caller's thread, and
        /// Dispatcher.Invoke blocks that thread until the image is applied on the UI thread.
        /// Background callers such as SetWallpaperWithList therefore return only after the change
        /// is made.
        /// </summary>
        public static void SetWallpaper(string file)
        {

            // This value is written below as the WallpaperStyle registry string; it stays 10 from
            // major version 6 on, and the pre-6 branch replaces it with 2.
            int WallpaperStyle = 10;

            // Before Vista (major version below 6), SPI_SETDESKWALLPAPER needs a BMP. The image is
            // copied as DorreTor.bmp into Windows\Web\Wallpaper, the parent of System32. If this
            // fails, the original path is used.
            if (Environment.OSVersion.Version.Major < 6)
            {
                WallpaperStyle = 2;
                try
                {
                    FileInfo fiTemp = new FileInfo(file);
                    DirectoryInfo di = new DirectoryInfo(Environment.GetFolderPath(Environment.SpecialFolder.System));
                    // The System folder is Windows\System32, so its parent is the Windows folder;
                    // for example, C:\Windows\System32 leads to C:\Windows\Web\Wallpaper.
                    string windows = di.Parent.FullName;
                    string newdir = System.IO.Path.Combine(windows, @"Web\Wallpaper");
                    if (!Directory.Exists(newdir))
                    {
                        Directory.CreateDirectory(newdir);
                    }
                    // file changes only once the BMP is saved, and the source is released.
                    using (Bitmap bitmb = new Bitmap(file))
                    {
                        string bmp = System.IO.Path.Combine(newdir, "DorreTor.bmp");
                        bitmb.Save(bmp, ImageFormat.Bmp);
                        file = bmp;
                    }
                }
                catch (Exception ex)
                {
                }
            }
            try
            {
                // A missing key or any registry error leaves these values unchanged, but the image
                // is still applied below. Both values are stored with RegistryValueKind.String,
                // including the numbers.
                RegistryKey key = Registry.CurrentUser.OpenSubKey("Control Panel\\Desktop", true);
                if (key != null)
                {
                    key.SetValue("TileWallpaper", 0, RegistryValueKind.String);
                    key.SetValue("WallpaperStyle", WallpaperStyle, RegistryValueKind.String);
                    key.Close();
                }
            }
            catch (Exception ex) { }

            // Invoke is synchronous, and file is handed to the lambda as f, so the path chosen
            // above (possibly the BMP copy) is the one applied.
            App.Current.Dispatcher.Invoke(new Action<string>((f) =>
            {
                bool isSet = false;
                if (IsWindows7)
                {
                    isSet = switch_to_next_waller(f);
                }

                // SystemParametersInfo is used before 6.1, and whenever the COM route reports
                // false.
                if (!isSet)
                {
                    Win32Api.SystemParametersInfo(Win32Api.SPI_SETDESKWALLPAPER, 0, f, Win32Api.SPIF_UPDATEINIFILE | Win32Api.SPIF_SENDCHANGE);
                }

            }), file);

        }

        /// <summary>
        /// True for 6.1 and later: 6.0 gives false, 6.1 and 6.2 give true, and any major version
        /// above 6, such as 10.0, gives true whatever the minor.
        /// </summary>
        public static bool IsWindows7
        {
            get
            {
                int Major = Environment.OSVersion.Version.Major;
                int Minor = Environment.OSVersion.Version.Minor;
                if (Major > 6)
                {
                    return true;
                }
                else
                {
                    if (Major == 6 && Minor >= 1)//Windows7以上
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns false only when a call throws, which sends SetWallpaper to its
        /// SystemParametersInfo fallback. The COM object is released after ApplyChanges rather than
        /// kept between changes.
        /// </summary>
        private static bool switch_to_next_waller(string path)
        {
            try
            {
                IActiveDesktop iad = shlobj.GetActiveDesktop();
                if (iad != null)
                {
                    iad.SetWallpaper(path, 0);
                    iad.ApplyChanges(AD_Apply.SAVE | AD_Apply.HTMLGEN | AD_Apply.REFRESH | AD_Apply.FORCE | AD_Apply.BUFFERED_REFRESH);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(iad);
                }
                return true;
            }
            catch (Exception ex) { }
            return false;
        }
        /// <summary>
        /// Re-entry guard. It is set before the worker starts and cleared in RunWorkerCompleted, so
        /// a call made while a change is running returns at once and neither of its callbacks is
        /// invoked.
        /// </summary>
        private static bool IsRandomWallpaperChanging = false;
        /// <summary>
        /// msg receives one bool, true when the first source tried is remote. action then receives
        /// (true, empty text) on success, or (false, message) on failure.
        /// </summary>
        public static void SetWallpaperRandomAsync(Action<bool, string> action, Action<bool> msg = null)
        {
            if (IsRandomWallpaperChanging)
                return;
            IsRandomWallpaperChanging = true;
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;
            worker.DoWork += new DoWorkEventHandler((s, e) =>
            {
                e.Result = Wallpaper.SetWallpaperRandom((b) =>
                {
                    // ReportProgress carries an int, so the bool travels as percentage 1 or 0 and
                    // ProgressChanged turns 1 back into true.
                    worker.ReportProgress(b ? 1 : 0);
                });
            });
            worker.ProgressChanged += new ProgressChangedEventHandler((s, e) =>
            {
                if (msg != null)
                    msg(e.ProgressPercentage == 1);
            });
            worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler((s, e) =>
            {
                if (action != null)
                {
                    // An empty result string means success; a non-empty one is the error text. A
                    // worker that threw has no result, and its exception's message is passed.
                    bool r = e.Error == null && string.IsNullOrEmpty((string)e.Result);
                    action(r, e.Error != null ? e.Error.Message : (string)e.Result);
                }
                // The guard is cleared only after action runs, so a new request started from
                // inside action is rejected.
                IsRandomWallpaperChanging = false;
            });
            worker.RunWorkerAsync();
        }

        public static string SetWallpaperRandom(Action<bool> msg = null)
        {
            // RegistryHelper.CurrentBackground is passed as the image to avoid, so a local pick
            // differs from the current background whenever the gallery holds two or more files.
            return SetWallpaperRandom(RegistryHelper.CurrentBackground, msg);
        }

        /// <summary>
        /// Returns a random JPEG path, from the top level of ImageFolder and ImageIncFolder, that
        /// differs from old. Returns null when ImageFolder is missing, no file is found, or the
        /// only file found equals old. A listing error keeps what was collected before it; for
        /// example, a missing ImageIncFolder still leaves ImageFolder's files.
        /// </summary>
        public static string GetRandomWallpaper(string old)
        {
            if (Directory.Exists(Common.ImageFolder))
            {
                List<string> files = new List<string>();
                try
                {
                    files.AddRange(Directory.GetFiles(Common.ImageFolder, "*.jpg", SearchOption.TopDirectoryOnly));
                    files.AddRange(Directory.GetFiles(Common.ImageIncFolder, "*.jpg", SearchOption.TopDirectoryOnly));
                }
                catch { }
                int count = files.Count;
                if (count > 0)
                {
                    // The seed is the tick count truncated to int, so each call gets a new
                    // sequence.
                    Random r = new Random((int)(DateTime.Now.Ticks));
                    int index;
                    // Draws until a different path comes up. With [a, b] and old = a, draws of a
                    // repeat until b is drawn; with only [a] and old = a, the loop breaks and null
                    // is returned.
                    while (true)
                    {
                        index = r.Next(count);
                        if (files[index] != old) return files[index];
                        else if (count < 2) break;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns an empty string on success, or the message from the last source that failed.
        /// Sources are tried in rotated order until one sets a wallpaper, and that source's name is
        /// saved as autochange.last for the next rotation.
        /// </summary>
        private static string SetWallpaperRandom(string old, Action<bool> msg = null)
        {
            string msgtext = string.Empty;

            // A missing setting falls back to a default ApiSources.
            Api.ApiSources source = Settings.Get<Api.ApiSources>("autochange.source", null);
            if (source == null)
                source = new Api.ApiSources();

            OAuth.Auth.Current.LoadFromFile();

            // Candidate order is local, loved, category, keeping only the enabled ones.
            List<string> pahs = new List<string>();
            if (source.local.open)
            {
                pahs.Add("local");
            }
            if (source.loved.open)
            {
                pahs.Add("loved");
            }
            if (source.category.open)
            {
                pahs.Add("category");
            }

            string last = Settings.Get<string>("autochange.last", string.Empty);

            // Rotation starts right after the source used last. With [local, loved, category] and
            // last = loved, index becomes 2 and two rotations give [category, local, loved]. A
            // last value not in the list gives IndexOf -1, then index 0 and no rotation; last =
            // category wraps 3 to 0.
            int index = pahs.IndexOf(last);
            if ((++index) >= pahs.Count)
                index = 0;
            for (int i = 0; i < index; i++)
            {
                pahs.Add(pahs[0]);
                pahs.RemoveAt(0);
            }
            // Tells the caller, before any work, whether the first attempt is remote; an empty
            // list reports false.
            if (msg != null)
                msg(pahs.Count > 0 && !(pahs[0].Equals("local", StringComparison.OrdinalIgnoreCase)));
            foreach (string fi in pahs)
            {
                if ("local".Equals(fi, StringComparison.OrdinalIgnoreCase))
                {
                    // A successful local pick is also recorded in History; on failure the loop
                    // moves on to the next source with an error text set.
                    string file = SetWallpaperRandomByLocal(old);
                    if (!string.IsNullOrEmpty(file))
                    {
                        History.Add(file);
                        Settings.Set("autochange.last", fi);
                        return string.Empty;
                    }
                    msgtext = "您的图库中必须要有2张以上的图片。";
                }
                else
                {
                    string url = Settings.Get<string>("autochange.url", string.Empty);
                    // With no autochange.url setting, the remote source is skipped without
                    // changing msgtext.
                    if (!string.IsNullOrEmpty(url))
                    {
                        // Each remote source keeps its own cached queue, for example
                        // autochange.loved.list, and it is refetched only when empty.
                        string listfile = string.Format("autochange.{0}.list", fi);
                        IList<Api.ApiItem> list = Settings.Get<List<Api.ApiItem>>(listfile, null);
                        if (list == null || list.Count == 0)
                        {
                            // A refetch reloads the sources and nulls the other remote entry, so
                            // the posted options describe only the source being filled. Loved also
                            // needs a login; without one, that source is skipped with a message.
                            source = Settings.Get<DorreTor.Api.ApiSources>("autochange.source", null);
                            if (fi.Equals("category", StringComparison.OrdinalIgnoreCase))
                            {
                                source.loved = null;
                            }
                            else if (fi.Equals("loved", StringComparison.OrdinalIgnoreCase))
                            {
                                source.category = null;
                                if (!OAuth.Auth.Current.Available)//登录
                                {
                                    msgtext = "您需要登录才能使用收藏的壁纸.";
                                    continue;
                                }
                            }

                            Dictionary<string, string> request = new Dictionary<string, string>();
                            // The options are sent JSON-encoded as one form field, and the reply
                            // is parsed as an item list; a null or empty result moves on to the
                            // next source.
                            request["options"] = JsonParser.Encode(source);
                            string response = DorreTor.Module.Http.PostSync(url, request);
                            list = DorreTor.Module.JsonParser.Parse<List<Api.ApiItem>>(response);
                            if (list == null || list.Count == 0)
                            {
                                msgtext = "请求壁纸列表失败.";
                                continue;
                            }
                        }
                        // A WebException gets a fixed network message, while any other error keeps
                        // its own message; either way the loop continues with the next source.
                        try
                        {
                            string f = SetWallpaperWithList(list, listfile);
                            if (!string.IsNullOrEmpty(f))
                            {
                                Settings.Set("autochange.last", fi);
                                return string.Empty;
                            }
                        }
                        catch (WebException ex)
                        {
                            msgtext = "请求网络失败，请检查您的网络.";
                        }
                        catch (Exception ex)
                        {
                            msgtext = ex.Message;
                        }
                    }
                }
            }
            return msgtext;
        }

        /// <summary>
        /// Treats list as a queue. The head item's original image is downloaded to wallpaper.jpg in
        /// the settings folder, applied, added to History and removed, and the shortened list is
        /// saved back under listfile so the next call uses the next item. Returns the image URI, or
        /// an empty string for an empty list. An exception before the removal leaves the head item
        /// in place, so it is tried again next time.
        /// </summary>
        private static string SetWallpaperWithList(IList<Api.ApiItem> list, string listfile)
        {
            if (list != null && list.Count > 0)
            {
                string uri = list[0].image.original;

                WebClient http = DorreTor.Module.Http.Create(true);
                string file = System.IO.Path.Combine(Common.SettingsFolder, "wallpaper.jpg");
                // WebP images are decoded in memory and re-encoded as JPEG at quality 90, so
                // wallpaper.jpg holds JPEG data in both branches.
                if (WebP.IsWebP(uri))
                {
                    byte[] buf = http.DownloadData(uri);
                    System.Windows.Media.Imaging.BitmapSource bmp = WebP.Get(buf);
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                    System.Windows.Media.Imaging.JpegBitmapEncoder je = new System.Windows.Media.Imaging.JpegBitmapEncoder();
                    je.Frames.Add(System.Windows.Media.Imaging.BitmapFrame.Create(bmp));
                    je.QualityLevel = 90;
                    using (System.IO.FileStream fs = new System.IO.FileStream(file, FileMode.Create, FileAccess.Write))
                    {
                        je.Save(fs);
                    }
                    Wallpaper.SetWallpaper(file);

                }
                else
                {
                    if (System.IO.File.Exists(file))
                    {
                        System.IO.File.Delete(file);
                    }
                    http.DownloadFile(uri, file);
                    Wallpaper.SetWallpaper(file);
                }

                History.Add(list[0]);
                list.RemoveAt(0);
                Settings.Set(listfile, list);

                return uri;
            }
            return string.Empty;
        }

        private static string SetWallpaperRandomByLocal(string old)
        {
            string file = GetRandomWallpaper(old);
            if (!string.IsNullOrEmpty(file))
            {
                Wallpaper.SetWallpaper(file);
            }
            return file;
        }

        /// <summary>
        /// Probes write access by emptying or creating each target file: backgroundDefault.jpg,
        /// plus one backgroundWxH.jpg per row of imgResolutions. If the folder is missing or any
        /// probe fails, the request is parked in fields and askForWritePermission runs the elevated
        /// script, whose Exited handler calls this method again. Otherwise ImagesCreation.run
        /// builds the images on a BackgroundWorker, with progress forwarded to progress.
        /// </summary>
        public void SetLockWallpaper(string file, ProgressChangedEventHandler progress)
        {
            // Redirection is switched off so the System folder path reaches the real System32
            // rather than the 32-bit redirect. The catch below swallows every error, so the revert
            // at the end always runs.
            Win32Api.Wow64DisableWow64FsRedirection();
            try
            {
                string s = Environment.GetFolderPath(Environment.SpecialFolder.System);
                DirectoryInfo di = new DirectoryInfo(s + @"\oobe\info\backgrounds\");

                bool fail = false;
                if (di.Exists)
                {
                    List<string> destFiles = new List<string>();
                    destFiles.Add("backgroundDefault.jpg");
                    for (int i = 0; i < ImagesCreation.imgResolutions.GetLength(0); i++)
                    {
                        destFiles.Add("background" + ImagesCreation.imgResolutions[i, 0] + "x" + ImagesCreation.imgResolutions[i, 1] + ".jpg");
                    }

                    foreach (string destFileName in destFiles)
                    {
                        FileInfo fullDestFileName = new FileInfo(Path.Combine(di.FullName, destFileName));

                        try
                        {
                            // Truncating an existing file and creating a new empty one both need
                            // write access, and the first failure stops probing.
                            if (fullDestFileName.Exists)
                            {
                                using (var fs = fullDestFileName.Open(FileMode.Truncate)) { }
                            }
                            else
                            {
                                fullDestFileName.Create().Close();
                            }
                        }
                        catch (Exception ex)
                        {
                            fail = true;
                            break;
                        }
                    }
                }
                else
                {
                    fail = true;
                }

                if (fail)
                {
                    imageFile = file;
                    progressEvent = progress;

                    askForWritePermission();
                }
                else
                {
                    // Clearing the parked request means no retry remains pending once image
                    // creation starts.
                    cmdFile = null;
                    imageFile = null;
                    progressEvent = null;

                    var i = new ImagesCreation(file);

                    var worker = new BackgroundWorker();
                    if (progress != null)
                        worker.ProgressChanged += progress;
                    worker.WorkerReportsProgress = true;
                    worker.DoWork += new DoWorkEventHandler(i.run);
                    worker.RunWorkerAsync();
                }

            }
            catch (Exception ex)
            {
            }
            Win32Api.Wow64RevertWow64FsRedirection();
        }


        private void askForWritePermission()
        {
            System.Resources.ResourceManager rm = new System.Resources.ResourceManager(typeof(DorreTor.Properties.Resources));
            string s = rm.GetString("setup");

            string allFilesCmd = "backgroundDefault.jpg";
            for (int i = 0; i < ImagesCreation.imgResolutions.GetLength(0); i++)
            {
                allFilesCmd += " background" + ImagesCreation.imgResolutions[i, 0] + "x" + ImagesCreation.imgResolutions[i, 1] + ".jpg";
            }

            s = s.Replace("@files@", allFilesCmd);

            cmdFile = System.IO.Path.Combine(Common.TempFolder, "enable background change.cmd");
            var cmdFileStream = File.Open(cmdFile, FileMode.Create);
            var cmdFileStreamWriter = new StreamWriter(cmdFileStream);
            cmdFileStreamWriter.Write(s);
            cmdFileStreamWriter.Close();
            cmdFileStream.Close();

            launchCmd(true);
        }

        /// <summary>
        /// Runs the named script from TempFolder through cmd /C, hidden, with the runas verb, which
        /// asks for elevation; the name has no extension and cmd resolves it to the .cmd file.
        /// Returns false if Start throws, for example when elevation is declined, and then no
        /// Exited event fires and no retry happens.
        /// </summary>
        private bool launchCmd(bool enable)
        {
            string s = Common.TempFolder;
            try
            {
                System.Diagnostics.Process process = new System.Diagnostics.Process();
                process.StartInfo.FileName = "cmd.exe";
                if (enable)
                {
                    process.StartInfo.Arguments = "/C \"" + s + "\\enable background change\"";
                }
                else
                {
                    process.StartInfo.Arguments = "/C \"" + s + "\\disable background change\"";
                }
                process.StartInfo.Verb = "runas";
                process.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Hidden;

                // Exited is raised only when EnableRaisingEvents is set.
                process.EnableRaisingEvents = true;
                process.Exited += new EventHandler(p_Exited);
                process.Start();

                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        /// <summary>
        /// Deletes the script, then retries SetLockWallpaper with the parked file and progress
        /// handler. If access is still missing, the retry parks the request and launches the script
        /// again.
        /// </summary>
        private void p_Exited(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(cmdFile))
            {
                System.IO.File.Delete(cmdFile);
            }
            if (!String.IsNullOrEmpty(imageFile))
            {
                SetLockWallpaper(imageFile, progressEvent);
            }
        }

        /// <summary>
        /// Empties each background file in the oobe folder to zero bytes, with redirection handled
        /// as in SetLockWallpaper. truncateFile throws on a missing or locked file, and the outer
        /// catch then ends the loop, leaving the remaining files as they were.
        /// </summary>
        public static void disableCustomBackground()
        {
            Win32Api.Wow64DisableWow64FsRedirection();

            try
            {
                string s = Environment.GetFolderPath(Environment.SpecialFolder.System) + @"\oobe\info\backgrounds\";

                if (Directory.Exists(s))
                {
                    for (int i = 0; i < ImagesCreation.imgResolutions.GetLength(0); i++)
                    {
                        int resX = ImagesCreation.imgResolutions[i, 0];
                        int resY = ImagesCreation.imgResolutions[i, 1];
                        truncateFile(s + "background" + resX + "x" + resY + ".jpg");
                    }

                    truncateFile(s + "backgroundDefault.jpg");
                }
            }
            catch (Exception ex)
            {
            }

            Win32Api.Wow64RevertWow64FsRedirection();
        }

        /// <summary>
        /// FileMode.Truncate requires the file to exist and cuts it to zero length.
        /// </summary>
        public static void truncateFile(string path)
        {
            var fs = File.Open(path, FileMode.Truncate, FileAccess.ReadWrite);
            fs.Close();
        }
    }
}
