/*
 * Converts between a GDI+ Bitmap and a WPF BitmapSource, in each direction.
 */
using System.Drawing;
using System.IO;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using taltaTro.Hurricane.InterOp.WinApi;
using Point = System.Windows.Point;

namespace taltaTro.Hurricane.InterOp.Media
{
    public static class ImageConverter
    {
        public static BitmapSource ConvertToBitmapSource(Bitmap source)
        {
            if (source == null)
                return null;

            using (Bitmap bitmap = new Bitmap(source))
            {
                var hBitmap = bitmap.GetHbitmap();
                var retval = Imaging.CreateBitmapSourceFromHBitmap
                (
                    hBitmap,
                    System.IntPtr.Zero,
                    System.Windows.Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions()
                );

                // GetHbitmap creates a GDI bitmap that the garbage collector does not free, so it
                // is deleted here once WPF has built its BitmapSource from it.
                Gdi32.DeleteObject(hBitmap);
                return retval;
            }
        }

        public static Bitmap ConvertToBitmap(BitmapSource bitmapSource)
        {
            // The frame is encoded as BMP into memory and read back. The stream stays open because
            // a GDI+ Bitmap needs its source stream for as long as the bitmap lives.
            var stream = new MemoryStream();
            BitmapEncoder bitmapEncoder = new BmpBitmapEncoder{Frames = {BitmapFrame.Create(bitmapSource)}};
            bitmapEncoder.Save(stream);
            return new Bitmap(stream);
        }
    }
}
