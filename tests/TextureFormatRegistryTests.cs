using TextureTool.App.Core.Codecs;
using Xunit;

namespace Tests {
    public class TextureFormatRegistryTests {
        [Theory]
        [InlineData(2, "R5G6B5")]
        [InlineData(23, "R5G6B5")]
        [InlineData(9, "DXT1")]
        [InlineData(0x31545844, "DXT1")]
        public void EachCodeOfAFormatReachesIt(int code, string id) {
            Assert.True(TextureFormatRegistry.TryGetByTxCode(code, out TextureFormatDescriptor descriptor));
            Assert.Equal(id, descriptor.Id);
            Assert.Same(descriptor, TextureFormatRegistry.Get(descriptor.Format));
        }

        [Fact]
        public void IdsIgnoreCaseAndUnknownOnesAreRefused() {
            Assert.Equal(TxPixelFormat.DXT5, TextureFormatRegistry.ParseWritableFormat("dxt5"));
            Assert.Equal(ConversionErrorKind.UnsupportedFormat, Assert.Throws<TextureConversionException>(() => TextureFormatRegistry.ParseWritableFormat("BC7")).Kind);
        }
    }
}
