using System;
using System.IO;
using System.Runtime.InteropServices;
using TextureTool.App.Core.Codecs;
using Win.Thumbnails;

namespace Thumbnail {
    internal static class Program {
        private static int Main(string[] args) {
            TxThumbnailProvider provider = new TxThumbnailProvider();
            provider.Initialize(args[0], 0);
            IntPtr hbmp;
            WTS_ALPHATYPE alpha;
            try {
                provider.GetThumbnail(UInt32.Parse(args[1]), out hbmp, out alpha);
            } catch (TextureConversionException e) {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            NativeMethods.GetObject(hbmp, Marshal.SizeOf(typeof(BITMAP)), out BITMAP bitmap);
            byte[] bits = new byte[bitmap.bmWidthBytes * bitmap.bmHeight];
            Marshal.Copy(bitmap.bmBits, bits, 0, bits.Length);
            NativeMethods.DeleteObject(hbmp);
            using (BinaryWriter writer = new BinaryWriter(File.Create(args[2]))) {
                // BITMAPFILEHEADER, then a top-down BITMAPINFOHEADER
                writer.Write((ushort)0x4D42);
                foreach (int field in new int[] { 54 + bits.Length, 0, 54, 40, bitmap.bmWidth, -bitmap.bmHeight, 0x200001, 0, 0, 0, 0, 0, 0 }) writer.Write(field);
                writer.Write(bits);
            }
            Console.WriteLine("{0}x{1} {2}", bitmap.bmWidth, bitmap.bmHeight, alpha);
            return 0;
        }
    }
}
