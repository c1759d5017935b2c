/*
 * Declares the COM interface used to hand an owner window handle to a COM object.
 */
using System;
using System.Runtime.InteropServices;

namespace pdfconverter
{
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("3E68D4BD-7135-4D10-8018-9FB6D9F33FA1")]
    public interface IInitializeWithWindow
    {
        void Initialize(IntPtr hwnd);
    }

}
