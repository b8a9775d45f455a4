/*
 * Static helpers shared across the app: HSV-to-RGB conversion, stream copying, registry-backed
 * settings (install id, channel, theme, save folder), next-run scheduling for timed changes, an
 * analytics request, desktop shortcut creation through a generated script, visual tree search,
 * process lookup and image conversion to JPEG. Several members read and write RegistryHelper keys,
 * so the first read of UUID or Channel also stores a default. Shortcut creation needs a fixed
 * order: CreateVBS builds the script text, WriteToTemp saves it as temp.vbs under TempFolder, and
 * RunProcess starts that file. The folder properties create their directories on demand, except
 * the ImageFolder getter.
 */
using DorreTor.Properties;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Serialization;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Security.Cryptography;
using System.Runtime.InteropServices;


namespace DorreTor.Module
{
    public class Common
    {
        /// <summary>
        /// Name of the subfolder under ImageFolder that ImageIncFolder returns and creates.
        /// </summary>
        public const string IncMark = "inc";
        /// <summary>
        /// Converts hue in degrees (0 to 360) and saturation and value in percent (0 to 100) to an
        /// opaque color, clamping out-of-range inputs first. Example: h=120, s=100, v=100 gives
        /// sector 2 with f=0, so p=0, t=0, and r=p, g=v, b=t yields pure green (0,255,0).
        /// </summary>
        public static Color hsvToRgb(double h, double s, double v)
        {
            h = Math.Max(0, Math.Min(360, h));
            s = Math.Max(0, Math.Min(100, s));
            v = Math.Max(0, Math.Min(100, v));

            s /= 100;
            v /= 100;

            double r, g, b;

            // Zero saturation is a gray whose level is the value, whatever the hue.
            if (s == 0)
            {
                r = g = b = v;
            }
            else
            {
                // Splits the hue into six 60-degree sectors: i is the sector and f the position
                // within it, from 0 up to 1.
                h /= 60;

                var i = Math.Floor(h);
                var f = h - i;
                // p is the lowest channel level, q falls and t rises across a sector; each case
                // below assigns v, p, q and t to r, g and b for its sector.
                var p = v * (1 - s);
                var q = v * (1 - s * f);
                var t = v * (1 - s * (1 - f));

                // A hue of 360 is sector 6, which is sector 0 again.
                switch ((int)i % 6)
                {
                    case 0:
                        r = v;
                        g = t;
                        b = p;
                        break;

                    case 1:
                        r = q;
                        g = v;
                        b = p;
                        break;

                    case 2:
                        r = p;
                        g = v;
                        b = t;
                        break;

                    case 3:
                        r = p;
                        g = q;
                        b = v;
                        break;

                    case 4:
                        r = t;
                        g = p;
                        b = v;
                        break;

                    default:
                        r = v;
                        g = p;
                        b = q;
                        break;
                }
            }

            // Channels are scaled from 0..1 to 0..255 and rounded, and alpha is always full.
            return Color.FromArgb(0xff
                , (byte)Math.Round(r * 255)
                , (byte)Math.Round(g * 255)
                , (byte)Math.Round(b * 255));
        }
        /// <summary>
        /// Copies the stream from its current position into file and returns true. With cover
        /// false, an existing file is left untouched and false is returned.
        /// </summary>
        public static bool ConvertStreamToFile(Stream stream, string file, bool cover = true)
        {
            if (File.Exists(file) == true && cover == false)
            {
                return false;
            }
            // FileMode.Create truncates an existing file, so no old bytes remain past the new
            // length.
            using (var target = new FileStream(file, FileMode.Create))
            {
                Common.ConvertStreamToStream(stream, target);
            }
            return true;
        }
        /// <summary>
        /// Loads a whole file into a MemoryStream positioned at its start, so the file handle is
        /// already closed when the caller reads; a missing file returns null.
        /// </summary>
        public static Stream ConvertFileToMemory(string file)
        {
            Stream ret = null;
            if (File.Exists(file))
            {
                using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
                {
                    ret = Common.ConvertStreamToMemory(stream);
                }
            }
            else
            {
                return null;
            }
            return ret;
        }
        public static MemoryStream ConvertStreamToMemory(Stream stream)
        {
            var ms = new MemoryStream();
            Common.ConvertStreamToStream(stream, ms);
            // Rewinds so the caller reads from the first copied byte instead of the end.
            ms.Seek(0, SeekOrigin.Begin);
            return ms;
        }
        /// <summary>
        /// Copies src to dst in 8 KB chunks until Read returns 0 and returns the byte count;
        /// neither stream is rewound or closed. Example: a 20,000-byte source takes reads of 8192,
        /// 8192 and 3616 and returns 20000.
        /// </summary>
        public static int ConvertStreamToStream(Stream src, Stream dst)
        {
            var total = 0;
            var buffer = new byte[1024 * 8];
            var len = 0;
            while ((len = src.Read(buffer, 0, buffer.Length)) > 0)
            {
                dst.Write(buffer, 0, len);
                total += len;
            }
            return total;
        }
        /// <summary>
        /// Per-installation id: on the first call a new GUID is formatted as 32 hex digits without
        /// dashes and stored, and later calls return the stored value.
        /// </summary>
        public static string GetUUID()
        {
            var ret = RegistryHelper.Get("UUID", null) as string;
            if (ret == null)
            {
                ret = Guid.NewGuid().ToString().Replace("-", "");
                RegistryHelper.Set("UUID", ret);
            }
            return ret;
        }
        /// <summary>
        /// The first call stores the default channel in the registry; evritra mode changes only the
        /// returned value, not what is stored.
        /// </summary>
        public static string GetChannel()
        {
            var ret = RegistryHelper.Get("Channel", null) as string;
            if (ret == null)
            {
                ret = "30001";
                RegistryHelper.Set("Channel", ret);
            }
            if (App.CurrentApp.IsEvritraMode == true)
            {
                ret = "30002";
            }
            return ret;
        }
        /// <summary>
        /// Bounds of the primary screen, as reported by Windows Forms.
        /// </summary>
        public static System.Windows.Size GetDisplaySize()
        {
            var rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;

            return new System.Windows.Size(rect.Width, rect.Height);
        }
        /// <summary>
        /// Dark-theme flag kept under the Theme registry key; it reads as true when nothing is
        /// stored.
        /// </summary>
        private static bool isdrak
        {
            get
            {
                return (bool)RegistryHelper.Get("Theme", true);
            }
            set
            {
                RegistryHelper.Set("Theme", value);
            }
        }
        /// <summary>
        /// Pushes theme colors into the application resources, first toggling the stored flag when
        /// change is true. Dark gives a black background and white foreground, and light swaps
        /// them.
        /// </summary>
        public static void SetTheme(bool change)
        {
            if (change == true)
            {
                isdrak = !isdrak;
            }
            // k is the foreground level and r the background level, and they are always opposite
            // (0xff against 0x00).
            var k = (byte)(isdrak ? 0xff : 0x00);
            var r = (byte)(isdrak ? 0x00 : 0xff);
            var backgroundColor = Color.FromRgb(r, r, r);
            var foregroundColor = Color.FromRgb(k, k, k);
            App.CurrentApp.Resources["themeBackgroundColor"] = backgroundColor;
            App.CurrentApp.Resources["themeForegroundColor"] = foregroundColor;
            App.CurrentApp.Resources["themeBackground"] = new SolidColorBrush(backgroundColor);
            App.CurrentApp.Resources["themeForeground"] = new SolidColorBrush(foregroundColor);
            // Half-transparent foreground (alpha 0x80), stored as a Color rather than a brush.
            App.CurrentApp.Resources["themeForegroundHalf"] = Color.FromArgb(0x80, k, k, k);
        }
        /// <summary>
        /// Returns the inc subfolder of ImageFolder, creating it when missing; because the
        /// ImageFolder getter creates nothing, this call can also create the parent folder.
        /// </summary>
        public static string ImageIncFolder
        {
            get
            {
                var ret = System.IO.Path.Combine(ImageFolder, IncMark);
                if (!System.IO.Directory.Exists(ret))
                {
                    System.IO.Directory.CreateDirectory(ret);
                }
                return ret;
            }
        }

        /// <summary>
        /// Raised by the ImageFolder setter, only after a folder that exists has been stored.
        /// </summary>
        public static event ImageFolderChangedDelegate ImageFolderChanged;
        public delegate void ImageFolderChangedDelegate();

        /// <summary>
        /// Lookup order: the stored folder, returned as is; then My Pictures; then Personal; then
        /// the first fixed drive that is not the system drive's root. Every fallback gets a
        /// "dorretor" subfolder. This getter never creates the folder.
        /// </summary>
        public static string ImageFolder
        {
            get
            {
                var ret = (string)RegistryHelper.Get("SaveFolder", string.Empty);
                if (string.IsNullOrEmpty(ret) == false)
                {
                    return ret;
                }
                ret = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
                if (string.IsNullOrEmpty(ret))
                {
                    ret = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                }
                if (string.IsNullOrEmpty(ret))
                {
                    // Last fallback: drives are scanned in order and the first fixed one whose
                    // root differs, ignoring case, from the system folder's root is taken. If none
                    // qualifies, ret stays empty and the result is the relative path dorretor.
                    var drivers = DriveInfo.GetDrives();
                    var exclude = Environment.GetFolderPath(Environment.SpecialFolder.System);
                    if (string.IsNullOrEmpty(exclude) == false)
                    {
                        exclude = new DirectoryInfo(exclude).Root.Name;
                    }
                    else
                    {
                        // Root assumed for the system drive when the system folder path is
                        // unavailable.
                        exclude = "C:\\";
                    }
                    foreach (var drive in drivers)
                    {
                        if (drive.DriveType == DriveType.Fixed && string.Compare(exclude, drive.Name, true) != 0)
                        {
                            ret = drive.Name;
                            break;
                        }
                    }
                }
                return System.IO.Path.Combine(ret, "dorretor");
            }
            // Creation failures are ignored. The value is stored and ImageFolderChanged raised
            // only if the folder exists afterwards, so a path that cannot be created leaves the
            // setting unchanged.
            set
            {
                if (!System.IO.Directory.Exists(value))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(value);
                    }
                    catch
                    {
                    }
                }

                if (System.IO.Directory.Exists(value))
                {
                    RegistryHelper.Set("SaveFolder", value);
                    if (ImageFolderChanged != null)
                    {
                        ImageFolderChanged();
                    }

                }
            }
        }
        /// <summary>
        /// Returns the first point on a grid of second-long steps starting at midnight of now's day
        /// that is not earlier than now; second must be positive for the loop to advance. Example:
        /// now 10:07:30 with second 600 steps 00:00, 00:10 and so on up to 10:10:00; exactly
        /// midnight returns now.
        /// </summary>
        public static DateTime CalculateNextTime(DateTime now, int second)
        {
            var today = now.Date;
            while (today < now)
            {
                today = today.AddSeconds(second);
            }

            return today;
        }
        /// <summary>
        /// Same grid search, measured from the current local time.
        /// </summary>
        public static DateTime CalculateNextTime(int second)
        {
            return CalculateNextTime(DateTime.Now, second);
        }
        /// <summary>
        /// Seconds until the next grid point. For intervals of an hour or more (0x60 * 60 = 3600
        /// seconds) the search starts from the last automatic change time instead of now. Example:
        /// interval 3600 and last change 09:30 give 10:00, which is 900 seconds away at 09:45.
        /// </summary>
        public static double CalculateNextTimeTotalSeconds(int second)
        {
            var now = System.DateTime.Now;
            if (second >= 0x60 * 60)
            {
                now = new DateTime(RegistryHelper.LastAutoChangedTime);
            }
            var time = CalculateNextTime(now, second);
            var span = (time - System.DateTime.Now);
            if (span.Ticks > 0)
            {
                return span.TotalSeconds;
            }
            // A target at or before the current time gives a 5-second delay instead of a zero or
            // negative one.
            return 5;
        }
        /// <summary>
        /// Prefers the stat URL from the start API response and otherwise uses the AnalyzeUrl
        /// stored in the registry, which may also be missing.
        /// </summary>
        public static void RequestAnalyze()
        {
            if (App.CurrentApp.ApiStart != null
                && string.IsNullOrEmpty(App.CurrentApp.ApiStart.stat) == false)
            {
                RequestAnalyze(App.CurrentApp.ApiStart.stat);
            }
            else
            {
                var url = RegistryHelper.Get("AnalyzeUrl", null) as string;
                RequestAnalyze(url);
            }
        }
        /// <summary>
        /// Appends device and install parameters to url and sends a GET whose response is ignored;
        /// a null or empty url sends nothing.
        /// </summary>
        public static void RequestAnalyze(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return;
            }
            // Continues an existing query string with an ampersand, otherwise starts one with a
            // question mark.
            if(url.IndexOf("?")>=0)
            {
                url += "&";
            }
            else
            {
                url += "?";
            }
            var manufacturer = "";
            var brand = "";
            var model = "";

            try
            {
                // Reads the chassis manufacturer through WMI. With several instances the last one
                // wins, any failure leaves it empty, and brand and model are sent empty.
                var allPro = new System.Management.ManagementClass("Win32_SystemEnclosure");
                var allProCil = allPro.GetInstances();
                foreach (var oj in allProCil)
                {
                    manufacturer = oj["Manufacturer"].ToString();
                }
            }
            catch
            {

            }
            url += "version=2.1.5";
            url += "&client_id=YOUR_CLIENT_ID";
            url += "&platform=" + Uri.EscapeDataString("windows");
            url += "&uuid=" + GetUUID();
            url += "&channel=" + GetChannel();
            url += "&brand=" + Uri.EscapeDataString(brand);
            url += "&model=" + Uri.EscapeDataString(model);
            url += "&manufacturer=" + Uri.EscapeDataString(manufacturer);
            url += "&os=windows";
            url += "&os_version=" + Environment.OSVersion.Version;
            url += "&os_apilevel=" + "0";
            // Screen size is sent in whole pixels, with the fraction truncated.
            var size = Common.GetDisplaySize();
            url += "&screen_width=" + (int)size.Width;
            url += "&screen_height=" + (int)size.Height;
            url += "&imei=";
            Http.Get(url, (json) =>
                {
                });
        }
        /// <summary>
        /// Creates a desktop shortcut by generating, saving and running a script; every failure is
        /// swallowed. With isrand, the shortcut gets the alternate name and passes the rand
        /// argument.
        /// </summary>
        public static void CreateShortCut(bool isrand = false)
        {
            try
            {
                var vbs = CreateVBS(isrand);
                WriteToTemp(vbs);
                RunProcess();
            }
            catch { }
        }
        /// <summary>
        /// Builds CRLF-separated script lines that create a .lnk on the desktop, pointing at the
        /// running assembly with the Ctrl+Shift+Alt+A hotkey and the executable's folder as working
        /// directory.
        /// </summary>
        private static string CreateVBS(bool isrand = false)
        {
            var ret = string.Empty;
            var name = isrand ? "一键更换壁纸" : "爱壁纸HD";
            ret += "set WshShell = WScript.CreateObject(\"WScript.Shell\")" + "\r\n";
            ret += "strDesktop = WshShell.SpecialFolders(\"Desktop\")" + "\r\n";
            ret += "set oShellLink = WshShell.CreateShortcut(strDesktop & \"\\" + name + ".lnk\")" + "\r\n";
            ret += "oShellLink.TargetPath = \"" + System.Reflection.Assembly.GetExecutingAssembly().Location + "\"" + "\r\n";
            ret += "oShellLink.Arguments = \"" + (isrand ? "rand" : "") + "\"" + "\r\n";
            ret += @"oShellLink.WindowStyle = 1" + "\r\n";
            ret += @"oShellLink.Hotkey = ""CTRL+SHIFT+ALT+A""" + "\r\n";
            ret += @"oShellLink.Description = """ + name + @"""" + "\r\n";
            ret += @"oShellLink.WorkingDirectory = """ + CurrentFolder + @"""" + "\r\n";
            ret += @"oShellLink.Save";
            return ret;
        }
        /// <summary>
        /// The lvcache folder under the system temp path, falling back to local application data
        /// and then ImageFolder; it is created when missing, and any failure returns an empty
        /// string.
        /// </summary>
        public static string TempFolder
        {
            get
            {
                try
                {
                    var temp = System.IO.Path.GetTempPath();
                    if (string.IsNullOrEmpty(temp))
                    {
                        temp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    }
                    if (string.IsNullOrEmpty(temp))
                    {
                        temp = Common.ImageFolder;
                    }
                    string tempPath = System.IO.Path.Combine(temp, "lvcache");
                    if (System.IO.Directory.Exists(tempPath) == false)
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                    return tempPath;
                }
                catch
                {
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Uses the same lvcache folder name as TempFolder but tries local application data first,
        /// so the two properties can resolve to different folders.
        /// </summary>
        public static string SettingsFolder
        {
            get
            {
                try
                {
                    var temp = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                    if (string.IsNullOrEmpty(temp))
                    {
                        temp = System.IO.Path.GetTempPath();
                    }
                    if (string.IsNullOrEmpty(temp))
                    {
                        temp = Common.ImageFolder;
                    }
                    string tempPath = System.IO.Path.Combine(temp, "lvcache");
                    if (System.IO.Directory.Exists(tempPath) == false)
                    {
                        System.IO.Directory.CreateDirectory(tempPath);
                    }
                    return tempPath;
                }
                catch
                {
                }
                return string.Empty;
            }
        }
        /// <summary>
        /// Directory of the running executable, also written into the shortcut as its working
        /// directory.
        /// </summary>
        public static string CurrentFolder
        {
            get
            {
                var info = new FileInfo(System.Windows.Forms.Application.ExecutablePath);
                return info.Directory.FullName;
            }
        }
        /// <summary>
        /// Saves the script as temp.vbs in TempFolder as UTF-16 little-endian, replacing any
        /// earlier file; an empty script writes nothing.
        /// </summary>
        private static void WriteToTemp(string vbs)
        {
            if (!string.IsNullOrEmpty(vbs))
            {
                string path = System.IO.Path.Combine(Common.TempFolder, "temp.vbs");
                FileStream stream = new FileStream(path, FileMode.Create, FileAccess.Write);
                try
                {
                    UnicodeEncoding encoding = new UnicodeEncoding();
                    // The byte-order mark tells the script host that the file is UTF-16.
                    byte[] bom = encoding.GetPreamble();
                    stream.Write(bom, 0, bom.Length);
                    byte[] buffer = encoding.GetBytes(vbs);
                    stream.Write(buffer, 0, buffer.Length);
                    stream.Flush();
                    stream.Close();
                }
                finally
                {
                    // Disposing in finally releases the file handle even when a write throws.
                    stream.Dispose();
                }
            }
        }
        /// <summary>
        /// Starts temp.vbs through its shell file association; nothing happens when the file is
        /// missing.
        /// </summary>
        private static void RunProcess()
        {
            string path = System.IO.Path.Combine(Common.TempFolder, "temp.vbs");
            if (System.IO.File.Exists(path))
            {
                System.Diagnostics.Process.Start(path);
            }
        }
        /// <summary>
        /// Deletes the generated script file.
        /// </summary>
        private static void ClearTemp()
        {
            System.IO.File.Delete(System.IO.Path.Combine(Common.TempFolder, "temp.vbs"));
        }

        /// <summary>
        /// Breadth-first search below root that returns the first descendant assignable to T, or
        /// null. Each node's children are checked from last to first, and root itself is never
        /// tested.
        /// </summary>
        public static T FindChildOfType<T>(DependencyObject root) where T : class
        {
            Queue<DependencyObject> queue = new Queue<DependencyObject>();
            queue.Enqueue(root);
            while (queue.Count > 0)
            {
                DependencyObject current = queue.Dequeue();
                for (int i = System.Windows.Media.VisualTreeHelper.GetChildrenCount(current) - 1; 0 <= i; i--)
                {
                    var child = System.Windows.Media.VisualTreeHelper.GetChild(current, i);
                    var typedChild = child as T;
                    if (typedChild != null)
                    {
                        return typedChild;
                    }
                    queue.Enqueue(child);
                }
            }
            return null;
        }
        /// <summary>
        /// Greatest common divisor by Euclid's algorithm; n must not be zero. Example: 1920 and
        /// 1080 give remainders 840, 240 and 120, then 240 % 120 is 0, so 120 is returned.
        /// </summary>
        public static int Divisor(int m, int n)
        {
            while (m % n != 0)
            {
                var temp = m % n;
                m = n;
                n = temp;
            }
            return n;
        }
        /// <summary>
        /// GCD, halved when the reduced ratio is 8:5 so that such sizes read as 16:10. Example:
        /// 1920x1200 has GCD 240, giving 8:5, so 120 is returned and the ratio becomes 16:10.
        /// </summary>
        public static int AspectRatioDivisor(int m, int n)
        {
            var ret = Divisor(m, n);
            if (m / ret == 8 && n / ret == 5)
            {
                ret = ret / 2;
            }
            return ret;
        }
        /// <summary>
        /// First process sharing this process's name whose main window title differs from the fixed
        /// title string, or null; the current process counts too when its own title differs.
        /// </summary>
        public static System.Diagnostics.Process AutoProcess
        {
            get
            {
                var current = Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName);
                foreach (var one in current)
                {
                    if (one.MainWindowTitle != "爱壁纸HD")
                    {
                        return one;
                    }
                }
                return null;
            }
        }
        /// <summary>
        /// Returns the process found by AutoProcess, or else launches this executable with the auto
        /// argument and returns that new process.
        /// </summary>
        public static System.Diagnostics.Process StartProcess()
        {
            var ret = AutoProcess;
            if (ret == null)
            {
                ret = new Process();
                ret.StartInfo.FileName = System.Windows.Forms.Application.ExecutablePath;
                ret.StartInfo.Arguments = "auto";
                ret.Start();
            }
            return ret;
        }
        /// <summary>
        /// True when the current user name appears anywhere in the output of net localgroup
        /// administrators, as a plain substring match; any error gives false.
        /// </summary>
        public static bool IsAdministrator
        {
            get
            {
                try
                {
                    var str = runcmd("net localgroup administrators");

                    if (str.IndexOf(Environment.UserName) >= 0)
                    {
                        return true;
                    }
                }
                catch
                {
                }
                return false;
            }
        }
        /// <summary>
        /// Runs a command through cmd /c with no window and returns everything it wrote to standard
        /// output.
        /// </summary>
        private static string runcmd(string command)
        {
            Process p = new Process();
            p.StartInfo.FileName = "cmd.exe";
            p.StartInfo.Arguments = "/c " + command;
            p.StartInfo.UseShellExecute = false;    //是否使用操作系统shell启动
            p.StartInfo.RedirectStandardInput = true;//接受来自调用程序的输入信息
            p.StartInfo.RedirectStandardOutput = true;//由调用程序获取输出信息
            p.StartInfo.RedirectStandardError = true;//重定向标准错误输出
            p.StartInfo.CreateNoWindow = true;//不显示程序窗口
            p.Start();
            // Output is read to the end before WaitForExit, so the text is complete when the
            // method returns.
            string ret = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            p.Close();
            return ret;
        }
        /// <summary>
        /// Lowercase hex MD5 of the string's UTF-8 bytes, always 32 characters.
        /// </summary>
        public static string UserMd5(string str)
        {
            var sb = new StringBuilder(32);
            var md5 = MD5.Create();
            var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(str));
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
            return sb.ToString();
        }
        /// <summary>
        /// Writes the byte-array resource named tag to path after deleting any existing file;
        /// failures, including a missing resource, are swallowed.
        /// </summary>
        public static void ExtractTools(string tag, string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
                var manager = new System.Resources.ResourceManager(typeof(Resources));
                var data = (byte[])manager.GetObject(tag);
                using (var stream = new FileStream(path, FileMode.Create))
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// Shows the API's echo message, as a toast for type 2 and a message box for type 1, and
        /// shows nothing for other types. Returns true whenever non-empty message data exists, even
        /// when its type shows nothing.
        /// </summary>
        public static bool Echo(DorreTor.Api.ApiBase api)
        {
            try
            {
                if (api != null && api.echo_message != null && string.IsNullOrEmpty(api.echo_message.data) == false)
                {
                    if (api.echo_message.type == 2)
                    {
                        App.Root.Toast("爱壁纸HD", api.echo_message.data);
                    }
                    else if (api.echo_message.type == 1)
                    {
                        MessageBox.Show(api.echo_message.data, "爱壁纸HD");
                    }
                    return true;
                }
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Starts a DispatcherTimer that runs act after span. With once true it runs a single time;
        /// otherwise it repeats every span until the returned timer is stopped.
        /// </summary>
        public static DispatcherTimer RunDelay(Action act, TimeSpan span, bool once = true)
        {
            var timer = new DispatcherTimer();
            timer.Interval = span;
            timer.Tick += (s, e) =>
            {
                if (once)
                {
                    // Stopping before act runs means that an exception thrown by act cannot leave
                    // a one-shot timer running.
                    timer.Stop();
                }
                act();
            };
            timer.Start();
            return timer;
        }
        /// <summary>
        /// A WebP source is decoded and re-encoded as JPEG at quality 92. A JPEG source is copied
        /// over dst unchanged. Both return true; other formats are skipped, and errors are
        /// swallowed, with false.
        /// </summary>
        public static bool ConvertImageToJpeg(string src, string dst)
        {
            try
            {
                // The format is detected from the file itself; a null result falls through to
                // false.
                var info = ImageHelper.handle(src);
                if (info != null)
                {
                    if (info.format == ImageType.Webp)
                    {
                        var bitmap = WebP.Get(src);
                        var encoder = new JpegBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bitmap));
                        encoder.QualityLevel = 92;
                        using (var stream = new FileStream(dst, FileMode.Create, FileAccess.Write))
                        {
                            encoder.Save(stream);
                        }
                        return true;
                    }
                    if (info.format == ImageType.Jpeg)
                    {
                        // The true argument overwrites an existing dst.
                        File.Copy(src, dst, true);
                        return true;
                    }
                }
            }
            catch
            {
            }
            return false;
        }
    }
}
