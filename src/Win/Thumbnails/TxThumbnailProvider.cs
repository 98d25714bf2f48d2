using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using TextureTool.App.Core.Codecs;

namespace Win.Thumbnails {
    /// <summary>
    /// Errors are not caught: COM hands Explorer a failure and it shows its own icon.
    /// </summary>
    [ComVisible(true)]
    [Guid("8f49407e-4ac7-4dcf-9815-640d30c6d5c6")]
    [ClassInterface(ClassInterfaceType.None)]
    public sealed class TxThumbnailProvider : IThumbnailProvider, IInitializeWithStream, IInitializeWithFile
    {
        private byte[] data;

        public void Initialize(IStream pstream, uint grfMode)
        {
            pstream.Stat(out System.Runtime.InteropServices.ComTypes.STATSTG stat, 1); // STATFLAG_NONAME
            data = new byte[stat.cbSize];
            pstream.Read(data, data.Length, IntPtr.Zero);
        }

        public void Initialize(string pszFilePath, uint grfMode)
        {
            data = File.ReadAllBytes(pszFilePath);
        }

        // Where no level fits in cx, the smallest keeps every n-th pixel, n the least that fits.
        public void GetThumbnail(uint cx, out IntPtr phbmp, out WTS_ALPHATYPE pdwAlpha)
        {
            TxTexture texture = TxTexture.Read(data);
            int level = 0;
            while (level < texture.MipCount - 1 && Math.Max(texture.LevelWidth(level), texture.LevelHeight(level)) > cx) level++;
            int width = texture.LevelWidth(level), height = texture.LevelHeight(level);
            int step = (int)((Math.Max(width, height) + cx - 1) / cx);
            byte[] pixels = texture.DecodeLevel(level);

            // top-down rows; biCompression 0 is BI_RGB
            BITMAPINFO info = new BITMAPINFO();
            info.bmiHeader = new BITMAPINFOHEADER { biSize = 40, biWidth = (width + step - 1) / step, biHeight = -((height + step - 1) / step), biPlanes = 1, biBitCount = 32 };
            phbmp = NativeMethods.CreateDIBSection(IntPtr.Zero, ref info, 0, out IntPtr bits, IntPtr.Zero, 0);
            for (int y = 0; y < -info.bmiHeader.biHeight; y++)
            {
                for (int x = 0; x < info.bmiHeader.biWidth; x++) Marshal.Copy(pixels, (y * step * width + x * step) * 4, bits + (y * info.bmiHeader.biWidth + x) * 4, 4);
            }
            pdwAlpha = texture.Descriptor.HasAlphaBits ? WTS_ALPHATYPE.WTSAT_ARGB : WTS_ALPHATYPE.WTSAT_RGB;
        }
    }
}
