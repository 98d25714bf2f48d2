/*
 * Describes the texture pixel formats the tool understands and answers lookups against a fixed
 * descriptor table. A format can be found by its enum value, by its text id, or by a numeric code
 * read from a texture file. Each descriptor records how pixels are laid out: bits per pixel, alpha
 * bits, and for compressed formats the block size in pixels and bytes. Failed lookups either
 * return false or throw TextureConversionException with UnsupportedFormat. ConversionErrorKind
 * lists the failure kinds that exception can carry.
 */
using System;
using System.Collections.Generic;

namespace TextureTool.App.Core.Codecs {
    /// <summary>
    /// Uncompressed members use small values from 0x15 up, while compressed members use large
    /// values; both appear again as codes in the registry table.
    /// </summary>
    internal enum TxPixelFormat : int {
        A8R8G8B8 = 0x15,
        X8R8G8B8 = 0x16,
        R5G6B5 = 0x17,
        A1R5G5B5 = 0x19,
        A4R4G4B4 = 0x1A,
        DXT1 = 0x31545844,
        DXT3 = 0x33545844,
        DXT5 = 0x35545844
    }

    /// <summary>
    /// The values are fixed at construction, but TxCodes is the caller's array and is stored as
    /// given.
    /// </summary>
    internal sealed class TextureFormatDescriptor {
        public TextureFormatDescriptor(
            TxPixelFormat format,
            int[] txCodes,
            string id,
            int bitsPerPixel,
            bool hasAlphaBits,
            int alphaBitsPerPixel,
            bool isCompressed,
            int blockWidth,
            int blockHeight,
            int bytesPerBlock,
            bool canWrite,
            bool showInUi) {
            Format = format;
            TxCodes = txCodes;
            Id = id;
            BitsPerPixel = bitsPerPixel;
            HasAlphaBits = hasAlphaBits;
            AlphaBitsPerPixel = alphaBitsPerPixel;
            IsCompressed = isCompressed;
            BlockWidth = blockWidth;
            BlockHeight = blockHeight;
            BytesPerBlock = bytesPerBlock;
            CanWrite = canWrite;
            ShowInUi = showInUi;
        }

        public TxPixelFormat Format { get; private set; }
        public int[] TxCodes { get; private set; }
        public string Id { get; private set; }
        public int BitsPerPixel { get; private set; }
        public bool HasAlphaBits { get; private set; }
        public int AlphaBitsPerPixel { get; private set; }
        public bool IsCompressed { get; private set; }
        public int BlockWidth { get; private set; }
        public int BlockHeight { get; private set; }
        public int BytesPerBlock { get; private set; }
        public bool CanWrite { get; private set; }
        public bool ShowInUi { get; private set; }

        /// <summary>
        /// Returns false when TxCodes is null or empty; otherwise this is a linear scan for an
        /// exact match.
        /// </summary>
        public bool MatchesCode(int code) {
            if (TxCodes == null) return false;
            for (int i = 0; i < TxCodes.Length; i++) {
                if (TxCodes[i] == code) return true;
            }
            return false;
        }
    }

    internal static class TextureFormatRegistry {
        /// <summary>
        /// Each TxCodes pair holds a small index and the enum's own numeric value, so either
        /// spelling resolves to the same descriptor. For example, 0 and 21 (0x15) both resolve to
        /// A8R8G8B8. For compressed rows, bytesPerBlock times 8 divided by the 16 pixels of a 4x4
        /// block gives bitsPerPixel: DXT1 gives 8*8/16=4, and DXT3 and DXT5 give 16*8/16=8.
        /// Uncompressed rows use a 1x1 block, so bytesPerBlock is bitsPerPixel/8.
        /// </summary>
        private static readonly TextureFormatDescriptor[] Descriptors = new TextureFormatDescriptor[] {
            new TextureFormatDescriptor(TxPixelFormat.A8R8G8B8, new int[] { 0, 21 }, "A8R8G8B8", 32, true, 8, false, 1, 1, 4, true, true),
            new TextureFormatDescriptor(TxPixelFormat.X8R8G8B8, new int[] { 1, 22 }, "X8R8G8B8", 32, false, 0, false, 1, 1, 4, true, true),
            new TextureFormatDescriptor(TxPixelFormat.R5G6B5, new int[] { 2, 23 }, "R5G6B5", 16, false, 0, false, 1, 1, 2, true, true),
            new TextureFormatDescriptor(TxPixelFormat.A1R5G5B5, new int[] { 3, 25 }, "A1R5G5B5", 16, true, 1, false, 1, 1, 2, true, true),
            new TextureFormatDescriptor(TxPixelFormat.A4R4G4B4, new int[] { 4, 26 }, "A4R4G4B4", 16, true, 4, false, 1, 1, 2, true, true),
            new TextureFormatDescriptor(TxPixelFormat.DXT1, new int[] { 9, 0x31545844 }, "DXT1", 4, false, 0, true, 4, 4, 8, true, true),
            new TextureFormatDescriptor(TxPixelFormat.DXT3, new int[] { 10, 0x33545844 }, "DXT3", 8, true, 4, true, 4, 4, 16, true, true),
            new TextureFormatDescriptor(TxPixelFormat.DXT5, new int[] { 11, 0x35545844 }, "DXT5", 8, true, 8, true, 4, 4, 16, true, true)
        };

        /// <summary>
        /// Yields descriptors in table order, which is the order callers such as a format list will
        /// see.
        /// </summary>
        public static IEnumerable<TextureFormatDescriptor> All {
            get { return Descriptors; }
        }

        /// <summary>
        /// Use this when a missing format is an error; TryGet is the version that does not throw.
        /// </summary>
        public static TextureFormatDescriptor Get(TxPixelFormat format) {
            TextureFormatDescriptor descriptor;
            if (TryGet(format, out descriptor)) return descriptor;
            throw new TextureConversionException(ConversionErrorKind.UnsupportedFormat, "Файл имеет неподдерживаемый формат.");
        }

        /// <summary>
        /// This is a linear search, and the first descriptor whose Format matches wins.
        /// </summary>
        public static bool TryGet(TxPixelFormat format, out TextureFormatDescriptor descriptor) {
            for (int i = 0; i < Descriptors.Length; i++) {
                if (Descriptors[i].Format == format) {
                    descriptor = Descriptors[i];
                    return true;
                }
            }
            descriptor = null;
            return false;
        }

        /// <summary>
        /// The match ignores case, so "dxt5" finds DXT5; a null or unknown id returns false.
        /// </summary>
        public static bool TryGetById(string id, out TextureFormatDescriptor descriptor) {
            for (int i = 0; i < Descriptors.Length; i++) {
                if (String.Equals(Descriptors[i].Id, id, StringComparison.OrdinalIgnoreCase)) {
                    descriptor = Descriptors[i];
                    return true;
                }
            }
            descriptor = null;
            return false;
        }

        /// <summary>
        /// Checks every code of each descriptor in table order, so a code listed in two rows would
        /// resolve to the earlier row.
        /// </summary>
        public static bool TryGetByTxCode(int code, out TextureFormatDescriptor descriptor) {
            for (int i = 0; i < Descriptors.Length; i++) {
                if (Descriptors[i].MatchesCode(code)) {
                    descriptor = Descriptors[i];
                    return true;
                }
            }
            descriptor = null;
            return false;
        }

        /// <summary>
        /// An id that is unknown and an id whose descriptor has CanWrite false both raise the same
        /// UnsupportedFormat exception.
        /// </summary>
        public static TxPixelFormat ParseWritableFormat(string id) {
            TextureFormatDescriptor descriptor;
            if (TryGetById(id, out descriptor) && descriptor.CanWrite) return descriptor.Format;
            throw new TextureConversionException(ConversionErrorKind.UnsupportedFormat, "Файл имеет неподдерживаемый формат.");
        }
    }

    /// <summary>
    /// These are the failure categories carried by TextureConversionException; the registry only
    /// raises UnsupportedFormat.
    /// </summary>
    internal enum ConversionErrorKind {
        Unknown,
        NonPowerOfTwoSize,
        UnsupportedFormat,
        InvalidMipCount,
        ReadError,
        WriteError,
        FileInUse,
        ExistingFile
    }
}
