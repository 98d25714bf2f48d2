using System;

namespace TextureTool.App.Core.Codecs {
    /// <summary>
    /// Carries the kind beside the message for the user, so a caller can tell the errors apart
    /// without reading the text.
    /// </summary>
    internal sealed class TextureConversionException : Exception {
        public TextureConversionException(ConversionErrorKind kind, string message) : base(message) {
            Kind = kind;
        }

        public ConversionErrorKind Kind { get; private set; }
    }
}
