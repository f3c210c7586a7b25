/*
 * Converts a System.Drawing Bitmap into a WPF ImageSource for one-way bindings. It goes through a
 * GDI bitmap handle, which is handed back once the WPF bitmap has been built.
 */
#region Using Directives

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Drawing;

using Talretec.Update.Control;

#endregion // Using Directives

namespace Talretec.Update.Updater.Page
{
    #region BitmapToImageSourceConverter

    [ValueConversion(typeof(Bitmap), typeof(ImageSource))]
    public class BitmapToImageSourceConverter : IValueConverter
    {
        #region Implement

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any value that isn't a Bitmap, null included, yields null, so the bound image shows
            // nothing.
            Bitmap bitmap = value as Bitmap;
            if (bitmap == null)
                return null;

            IntPtr hBitmap = bitmap.GetHbitmap();
            try
            {
                return System.Windows.Interop.Imaging.CreateBitmapSourceFromHBitmap(hBitmap,
                                    IntPtr.Zero,
                                    Int32Rect.Empty,
                                    System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            }
            finally
            {
                // Runs whether or not CreateBitmapSourceFromHBitmap throws, so the handle from
                // GetHbitmap is handed back on every call that got one.
                Talretec.Win32.LoadDllBase.DeleteObject(hBitmap);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only source-to-target bindings work; a binding that writes back throws here.
            throw new NotSupportedException();
        }

        #endregion // Implement
    }

    #endregion // BitmapToImageSourceConverter
}
