using System;

namespace TextureTool.App.Core.Codecs {
    internal sealed class TextureConversionException : Exception {
        public TextureConversionException(ConversionErrorKind kind, string message) : base(message) {
            Kind = kind;
        }

        public ConversionErrorKind Kind { get; private set; }
    }
}
