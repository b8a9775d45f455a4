/*
 * Decodes WebP images into WPF bitmaps through a native library extracted to the settings folder.
 * LoadWebPLibrary must run first: it loads the DLL and binds its GetInfo and Load exports to Cdecl
 * delegates, and Get returns null while GetInfo is unbound. Get checks the RIFF/WEBP header, pins
 * the input and an output buffer, and asks GetInfo for the size. Load then fills width × height
 * BGRA pixels, which are wrapped in a 96-DPI BitmapSource.
 */
using System;
using System.Text;
using System.IO;

namespace DorreTor.Module
{
    public class WebP
    {
        [System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint = "LoadLibrary")]
        public static extern IntPtr LoadLibrary(string fileName);
        [System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint = "FreeLibrary")]
        public static extern int FreeLibrary(IntPtr handle);
        [System.Runtime.InteropServices.DllImport("Kernel32", EntryPoint = "GetProcAddress")]
        public static extern IntPtr GetProcAddress(IntPtr handle, string funcname);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate int GetInfoDelegate(out int oWidth, out int oHeight, IntPtr iWebp, int iSize);


        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        public delegate int LoadDelegate(IntPtr iBitmap, IntPtr iWebP, int iSize);

        private static GetInfoDelegate GetInfo;
        private static LoadDelegate Load;
        private static IntPtr hModule = IntPtr.Zero;
        /// <summary>
        /// Returns the settings folder path whether or not loading worked; Succeeded tells whether
        /// a module handle was obtained. Errors are swallowed, and an export that is not found
        /// leaves its delegate unset.
        /// </summary>
        public static string LoadWebPLibrary()
        {
			string tmp = Common.SettingsFolder;
            try
            {
                string path = System.IO.Path.Combine(tmp, "WebPLibrary.dll");
                Common.ExtractTools("WebPLibrary", path);
                hModule = WebP.LoadLibrary(path);
                if (hModule != IntPtr.Zero)
                {

                    IntPtr GetInfoPtr = WebP.GetProcAddress(hModule, "GetInfo");
                    if (GetInfoPtr != IntPtr.Zero)
                    {
                        WebP.GetInfo = (GetInfoDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(GetInfoPtr, typeof(GetInfoDelegate));
                    }

                    IntPtr LoadPtr = WebP.GetProcAddress(hModule, "Load");
                    if (LoadPtr != IntPtr.Zero)
                    {
                        WebP.Load = (LoadDelegate)System.Runtime.InteropServices.Marshal.GetDelegateForFunctionPointer(LoadPtr, typeof(LoadDelegate));
                    }
                }

            }
            catch (Exception ex)
            {
            }
			return tmp;
        }
        public static void FreeWebPLibrary()
        {
            if (hModule != IntPtr.Zero)
            {
                WebP.FreeLibrary(hModule);
                hModule = IntPtr.Zero;
            }
        }
        public static bool Succeeded { get { return hModule != IntPtr.Zero; } }

        /// <summary>
        /// Compares the last five characters case-insensitively: photo.WEBP gives true and
        /// photo.webp?x=1 gives false. A string shorter than five characters makes Substring throw.
        /// </summary>
        public static bool IsWebP(string uri)
        {
            return uri.Substring(uri.Length - 5, 5).ToLower().Equals(@".webp");
        }

        /// <summary>
        /// Reads from the current position into a buffer sized by Length, so the stream must
        /// support Length.
        /// </summary>
        public static System.Windows.Media.Imaging.BitmapSource Get(Stream stream)
        {
            byte[] buffer = new byte[stream.Length];
            // Read may return less than asked, so it is called until the buffer is full.
            int read = 0, n;
            while (read < buffer.Length && (n = stream.Read(buffer, read, buffer.Length - read)) > 0) read += n;
            return Get(buffer);
        }
        public static System.Windows.Media.Imaging.BitmapSource Get(byte[] buf)
        {
            // Once the app is exiting, no native call is made.
            if(App.CurrentApp.IsExit)
            {
                return null;
            }
            // A valid file starts with RIFF, then a 4-byte size, then WEBP, and the size counts
            // everything after the first 8 bytes: a 1000-byte file must state 992. The size is
            // read in machine byte order.
            if (buf.Length < 12)
                return null;
            if (!@"RIFF".Equals(System.Text.Encoding.UTF8.GetString(buf, 0, 4)))
                return null;
            if (!@"WEBP".Equals(System.Text.Encoding.UTF8.GetString(buf, 8, 4)))
                return null;
            uint riffSize = BitConverter.ToUInt32(buf, 4);
            if ((riffSize + 8) != buf.Length)
                return null;

            try
            {
                if (WebP.GetInfo == null)
                    return null;
                int width;
                int height;
                byte[] data;
                // Both arrays are pinned so the native code sees fixed addresses, and each handle
                // is freed in finally even when a call fails.
                System.Runtime.InteropServices.GCHandle hObject = System.Runtime.InteropServices.GCHandle.Alloc(buf, System.Runtime.InteropServices.GCHandleType.Pinned);
                try
                {
                    WebP.GetInfo(out width, out height, hObject.AddrOfPinnedObject(), buf.Length);
                    // Rejects sizes whose BGRA buffer would exceed int.MaxValue bytes: 30000 ×
                    // 30000 × 4 is 3.6 billion, so such an image returns null.
                    if (width <= 0 || height <= 0 || (long)width * height * 4 > int.MaxValue)
                        return null;
                    data = new byte[width * height * 4];
                    System.Runtime.InteropServices.GCHandle dataHandle = System.Runtime.InteropServices.GCHandle.Alloc(data, System.Runtime.InteropServices.GCHandleType.Pinned);
                    try
                    {
                        // Exceptions from Load are swallowed, and the buffer keeps whatever was
                        // written, all zeros if nothing was.
                        WebP.Load(dataHandle.AddrOfPinnedObject(), hObject.AddrOfPinnedObject(), buf.Length);
                    }
                    catch (System.AccessViolationException ae)
                    {
                    }
                    catch (Exception ex)
                    {
                    }
                    finally
                    {
                        dataHandle.Free();
                    }
                }
                finally
                {
                    hObject.Free();
                }
                // Bgra32 has 32 bits per pixel, so (32 + 7) / 8 = 4 bytes, and a 1920-pixel row
                // has a stride of 7680.
                int frameWidth = (System.Windows.Media.PixelFormats.Bgra32.BitsPerPixel + 7) / 8;
                int stride = width * frameWidth;
                return System.Windows.Media.Imaging.BitmapSource.Create(width, height, 96.0, 96.0, System.Windows.Media.PixelFormats.Bgra32, null, data, stride);
            }
            catch (Exception ex) { }
            return null;
        }
        public static System.Windows.Media.Imaging.BitmapSource Get(string file)
        {
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read))
            {
                return Get((Stream)fs);
            }
        }
    }
}
