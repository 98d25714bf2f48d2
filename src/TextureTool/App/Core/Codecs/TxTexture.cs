using System;

namespace TextureTool.App.Core.Codecs {
    /// <summary>
    /// Six ints (flags, width, height, mip count, format code, size of level 0), then the levels,
    /// largest first; only the level asked for is decoded.
    /// </summary>
    internal sealed class TxTexture {
        private byte[] data;

        public TextureFormatDescriptor Descriptor { get; private set; }
        public int MipCount { get; private set; }

        public static TxTexture Read(byte[] data) {
            if (data.Length < 24) throw ReadError();
            if (!TextureFormatRegistry.TryGetByTxCode(BitConverter.ToInt32(data, 16), out TextureFormatDescriptor descriptor)) {
                throw new TextureConversionException(ConversionErrorKind.UnsupportedFormat, "Файл имеет неподдерживаемый формат.");
            }
            TxTexture texture = new TxTexture { data = data, Descriptor = descriptor, MipCount = BitConverter.ToInt32(data, 12) };
            if (texture.MipCount < 1) throw new TextureConversionException(ConversionErrorKind.InvalidMipCount, "Неверное число MIP-уровней.");
            return texture;
        }

        public int LevelWidth(int level) {
            return Math.Max(1, BitConverter.ToInt32(data, 4) >> level);
        }

        public int LevelHeight(int level) {
            return Math.Max(1, BitConverter.ToInt32(data, 8) >> level);
        }

        // 32-bit BGRA, top row first
        public byte[] DecodeLevel(int level) {
            int blockWidth = Descriptor.BlockWidth, blockHeight = Descriptor.BlockHeight, offset = 24;
            for (int i = 0; i < level; i++) offset += Blocks(i) * Descriptor.BytesPerBlock;
            int width = LevelWidth(level), height = LevelHeight(level), blocks = Blocks(level), blocksWide = (width + blockWidth - 1) / blockWidth;
            if (offset + blocks * Descriptor.BytesPerBlock > data.Length) throw ReadError();

            byte[] pixels = new byte[width * height * 4], texels = new byte[blockWidth * blockHeight * 4];
            for (int b = 0; b < blocks; b++) {
                DecodeBlock(offset + b * Descriptor.BytesPerBlock, texels);
                for (int t = 0; t < blockWidth * blockHeight; t++) {
                    int x = b % blocksWide * blockWidth + t % blockWidth, y = b / blocksWide * blockHeight + t / blockWidth;
                    if (x < width && y < height) Array.Copy(texels, t * 4, pixels, (y * width + x) * 4, 4);
                }
            }
            return pixels;
        }

        private int Blocks(int level) {
            return (LevelWidth(level) + Descriptor.BlockWidth - 1) / Descriptor.BlockWidth
                * ((LevelHeight(level) + Descriptor.BlockHeight - 1) / Descriptor.BlockHeight);
        }

        private static TextureConversionException ReadError() {
            return new TextureConversionException(ConversionErrorKind.ReadError, "Файл повреждён или обрезан.");
        }

        /// <summary>
        /// 16 bits split 5-6-5, 5-5-5 or 4-4-4 under the alpha bits; a DXT block ends in its colours.
        /// </summary>
        private void DecodeBlock(int at, byte[] texels) {
            if (Descriptor.BytesPerBlock == 4) {
                Array.Copy(data, at, texels, 0, 4);
                if (!Descriptor.HasAlphaBits) texels[3] = 255;
                return;
            }
            if (!Descriptor.IsCompressed) {
                int alpha = Descriptor.AlphaBitsPerPixel, colour = (16 - alpha) / 3;
                Unpack(BitConverter.ToUInt16(data, at), texels, 0, colour, 16 - alpha - 2 * colour, colour, alpha);
                return;
            }
            int colours = at + Descriptor.BytesPerBlock - 8, c0 = BitConverter.ToUInt16(data, colours), c1 = BitConverter.ToUInt16(data, colours + 2);
            byte[] palette = new byte[16];
            Unpack(c0, palette, 0, 5, 6, 5, 0);
            Unpack(c1, palette, 4, 5, 6, 5, 0);
            bool four = Descriptor.Format != TxPixelFormat.DXT1 || c0 > c1;
            for (int c = 0; c < 4; c++) {
                palette[8 + c] = (byte)(four ? (2 * palette[c] + palette[4 + c]) / 3 : (palette[c] + palette[4 + c]) / 2);
                palette[12 + c] = (byte)(four ? (palette[c] + 2 * palette[4 + c]) / 3 : 0);
            }
            uint indices = BitConverter.ToUInt32(data, colours + 4);
            for (int t = 0; t < 16; t++) Array.Copy(palette, (indices >> 2 * t & 3) * 4, texels, t * 4, 4);

            if (Descriptor.Format == TxPixelFormat.DXT3) {
                for (int t = 0; t < 16; t++) texels[t * 4 + 3] = (byte)((data[at + t / 2] >> t % 2 * 4 & 15) * 17);
            } else if (Descriptor.Format == TxPixelFormat.DXT5) {
                int a0 = data[at], a1 = data[at + 1], steps = a0 > a1 ? 7 : 5;
                int[] alphas = new int[] { a0, a1, 0, 0, 0, 0, 0, 255 };
                for (int i = 1; i < steps; i++) alphas[i + 1] = ((steps - i) * a0 + i * a1) / steps;
                long alphaIndices = BitConverter.ToInt64(data, at) >> 16;
                for (int t = 0; t < 16; t++) texels[t * 4 + 3] = (byte)alphas[alphaIndices >> 3 * t & 7];
            }
        }

        private static void Unpack(int word, byte[] texels, int at, params int[] bits) {
            for (int c = 0; c < 4; c++) {
                int max = (1 << bits[c]) - 1;
                texels[at + c] = bits[c] == 0 ? (byte)255 : (byte)(((word & max) * 255 + max / 2) / max);
                word >>= bits[c];
            }
        }
    }
}
