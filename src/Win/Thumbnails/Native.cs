/*
 * Declares managed views of the Windows Shell thumbnail-provider and initializer COM interfaces,
 * along with the GDI bitmap structures and three gdi32 functions used to create, inspect and
 * delete bitmaps. The interface GUIDs, the method order and the struct field layouts must match
 * the native definitions, because they are marshalled directly across COM and P/Invoke.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

namespace Win.Thumbnails {
    // https://learn.microsoft.com/en-us/windows/win32/api/thumbcache/nn-thumbcache-ithumbnailprovider
    [ComImport]
    [Guid("e357fccd-a995-4576-b01f-234630154e96")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IThumbnailProvider
    {
        /// <summary>
        /// cx is the requested maximum edge length in pixels; phbmp receives an HBITMAP, and
        /// pdwAlpha tells the shell how to treat its alpha channel.
        /// </summary>
        void GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha);
    }

    /// <summary>
    /// The numeric values cross the COM boundary as integers, so they must stay equal to the native
    /// ones.
    /// </summary>
    public enum WTS_ALPHATYPE
    {
        WTSAT_UNKNOWN = 0,
        WTSAT_RGB = 1,
        WTSAT_ARGB = 2
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/shobjidl_core/nn-shobjidl_core-iinitializewithfile
    [ComImport]
    [Guid("b7d14566-0509-4cce-a71f-0a554233bd9b")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithFile
    {
        /// <summary>
        /// grfMode carries STGM access flags.
        /// </summary>
        void Initialize([MarshalAs(UnmanagedType.LPWStr)] string pszFilePath, uint grfMode);
    }

    // https://learn.microsoft.com/en-us/windows/win32/api/propsys/nn-propsys-iinitializewithstream
    [ComImport]
    [Guid("b824b49d-22ac-4161-ac8a-9916e8fa3f7f")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IInitializeWithStream
    {
        void Initialize(IStream pstream, uint grfMode);
    }

    /// <summary>
    /// bmiColors stands in for the native one-element RGBQUAD array; being four bytes, it keeps the
    /// struct size the same.
    /// </summary>
    internal struct BITMAPINFO
    {
        public BITMAPINFOHEADER bmiHeader;
        public uint             bmiColors;
    }

    /// <summary>
    /// biSize must be set to this struct's marshalled size before it is passed to CreateDIBSection.
    /// A negative biHeight requests top-down row order.
    /// </summary>
    internal struct BITMAPINFOHEADER
    {
        public uint   biSize;
        public int    biWidth;
        public int    biHeight;
        public ushort biPlanes;
        public ushort biBitCount;
        public uint   biCompression;
        public uint   biSizeImage;
        public int    biXPelsPerMeter;
        public int    biYPelsPerMeter;
        public uint   biClrUsed;
        public uint   biClrImportant;
    }

    /// <summary>
    /// bmBits is pointer-sized, so the struct's size differs between 32-bit and 64-bit processes.
    /// </summary>
    internal struct BITMAP
    {
        public int    bmType;
        public int    bmWidth;
        public int    bmHeight;
        public int    bmWidthBytes;
        public ushort bmPlanes;
        public ushort bmBitsPixel;
        public IntPtr bmBits;
    }

    internal static class NativeMethods
    {
        /// <summary>
        /// Returns an HBITMAP, or zero on failure; ppvBits points at pixel memory owned by that
        /// bitmap, which stays valid until DeleteObject.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint usage, out IntPtr ppvBits, IntPtr hSection, uint offset);

        /// <summary>
        /// c should be the size of BITMAP; the return value is the number of bytes written, or 0 on
        /// failure.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern int GetObject(IntPtr h, int c, out BITMAP pv);

        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr ho);
    }
}
