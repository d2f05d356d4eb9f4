/*
 * Converts a GDI+ Icon into a WPF ImageSource. It goes through an intermediate Bitmap and a GDI
 * bitmap handle, and releases the handle once the WPF bitmap exists.
 */
using System;
using System.Drawing;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace ZenleNix.ControlCenter
{
  #region [ IconUtilities ]
  internal static class IconUtilities
  {
    public static ImageSource ToImageSource( this Icon icon )
    {
      using Bitmap bitmap = icon.ToBitmap();
      IntPtr hBitmap      = bitmap.GetHbitmap();

      ImageSource wpfBitmap = Imaging.CreateBitmapSourceFromHBitmap( hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions() );
      // The handle from GetHbitmap must be freed here. A failed delete is raised as a
      // Win32Exception.
      if (!NativeMethods.DeleteObject( hBitmap ))
        throw new System.ComponentModel.Win32Exception();
      return wpfBitmap;
    }
  }
  #endregion
}
