using System;
using System.Runtime.InteropServices;

namespace RaldaLor.Utils
{
    /// <summary>
    /// gdi32 calls
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Frees a GDI object, such as the HBITMAP that Bitmap.GetHbitmap creates
        /// </summary>
        [DllImport("gdi32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool DeleteObject(IntPtr hObject);
    }
}
