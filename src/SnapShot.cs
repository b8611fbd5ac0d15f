/*
 * Saves screen captures of the primary screen as JPEG files in a folder that is created on
 * assignment, and opens that folder in Explorer. The short MakeSnapShot overload names each file
 * from the current time to the second and drops a second request that falls in the same second.
 * The long overload captures the screen twice, once at full pixel size and once as a tenth-size
 * thumbnail, and writes both into one JPEG frame.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows;
using Lornevia.CommonAndInterfaces.Utility;
using Lornevia.CommonAndInterfaces.Utility.Logging;

namespace Lornevia.ScreenManagement.WindowManager
{
    public class SnapShot
    {
        [DllImport("gdi32.dll", EntryPoint = "DeleteObject")]
        public static extern bool DeleteObject(IntPtr hObject);

        [DllImport("user32.dll", EntryPoint = "GetSystemMetrics")]
        private static extern int GetSystemMetrics(int nIndex);
        private const int SmCxScreen = 0;
        private const int SmCyScreen = 1;

        /// <summary>
        /// Empty until Folder is set, so files are written relative to the process's working
        /// directory before then.
        /// </summary>
        private string _folder = "";
        public string Folder
        {
            get { return _folder; }
            set
            {
                _folder = value;
                if (!Directory.Exists(_folder))
                {
                    Directory.CreateDirectory(_folder);
                }
            }
        }

        private string _lastFileName = "";

        public void MakeSnapShot(Window window2Copy)
        {
            DateTime now = DateTime.Now;
            // The name changes once per second: a capture at 14:05:09 gives a name ending
            // "_T140509_Image", so any further call during that second repeats it and is dropped.
            string filename = "D" + now.ToString("yyyyMMdd") + "_T" + now.ToString("HHmmss") + "_Image";
            if (!filename.Equals(_lastFileName))
            {
                _lastFileName = filename;
                MakeSnapShot(window2Copy, "Jpeg", filename);
            }
            else
            {
                MsgLog.LogDebugMessage("ScreenCaptured dropped.");
            }
        }
        public void MakeSnapShot(Window window2Copy, string format, string filename)
        {
            // FileMode.Create replaces any existing file of the same name. The stream is closed even
            // when the copy or the encoding throws.
            using (var fsout = new FileStream(Folder + "\\" + filename + ".jpg", FileMode.Create))
            {
                var bfenc = new JpegBitmapEncoder();
                // CopyScreen runs twice, so the thumbnail comes from a separate capture taken just
                // after the main image.
                bfenc.Frames.Add(BitmapFrame.Create(CopyScreen("main"), CopyScreen("thumbnail")));
                bfenc.Save(fsout);
                fsout.Flush();
            }
            GC.Collect();
        }
        public void OpenSnapShotFolder()
        {
            // The folder is passed as Explorer's argument, so Explorer opens in that folder.
            ProcessUtilities.RunApplication(ProcessUtilities.WindowsPath() + "explorer.exe", _folder, ProcessWindowStyle.Normal, true);
        }

        private static BitmapSource CopyScreen(string mode)
        {
            // The copy is sized in the screen's pixels. SystemParameters gives device-independent
            // units, fewer than the pixels when the display is scaled above 100 percent.
            using (var screenBmp = new Bitmap(
                GetSystemMetrics(SmCxScreen),
                GetSystemMetrics(SmCyScreen),
                PixelFormat.Format32bppArgb))
            using (var screenGfx = Graphics.FromImage(screenBmp))
            {
                // Copies from the screen origin into the bitmap's origin, covering the primary
                // screen's pixel size.
                screenGfx.CopyFromScreen(0, 0, 0, 0, screenBmp.Size);

                // The thumbnail uses the device-independent size divided by ten with integer
                // division, so a 1920 by 1080 screen gives 192 by 108.
                BitmapSizeOptions sizeOptions = mode == "thumbnail" ?
                    BitmapSizeOptions.FromWidthAndHeight((int)SystemParameters.PrimaryScreenWidth / 10, (int)SystemParameters.PrimaryScreenHeight / 10)
                    : BitmapSizeOptions.FromWidthAndHeight(screenBmp.Width, screenBmp.Height);

                // GetHbitmap creates a GDI bitmap that the managed Bitmap does not dispose, so it
                // is deleted here once the BitmapSource has been built. Int32Rect.Empty takes the
                // whole bitmap, and IntPtr.Zero passes no palette.
                IntPtr handle = screenBmp.GetHbitmap();
                BitmapSource bs = Imaging.CreateBitmapSourceFromHBitmap(handle, IntPtr.Zero, Int32Rect.Empty, sizeOptions);
                DeleteObject(handle);
                return bs;
            }
        }
    }
}
