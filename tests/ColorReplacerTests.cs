/*
 * Checks that Replace swaps only exact blue, green and red matches while keeping alpha, and that
 * Parse refuses text other than # followed by six hex digits.
 */
using System;

using Xunit;

namespace WeltaVik.ColorReplace
{
    public class ColorReplacerTests
    {
        [Fact]
        public void ExportReplacesTheFromColourByTheToColourAndKeepsAlpha()
        {
            // In BGRA order these bytes are #123456 with an alpha of 0x40.
            byte[] pixels = { 0x56, 0x34, 0x12, 0x40 };
            ColorReplacer.Replace(pixels, ColorReplacer.Parse("#123456"), ColorReplacer.Parse("#abcdef"));
            Assert.Equal(new byte[] { 0xEF, 0xCD, 0xAB, 0x40 }, pixels);
        }

        [Fact]
        public void OnlyExactMatchesChange()
        {
            // Each pixel differs from #123456 in exactly one channel: blue, then green, then red.
            byte[] pixels = { 0x57, 0x34, 0x12, 0xFF, 0x56, 0x35, 0x12, 0xFF, 0x56, 0x34, 0x13, 0xFF };
            byte[] before = (byte[])pixels.Clone();
            ColorReplacer.Replace(pixels, 0x123456, 0xABCDEF);
            Assert.Equal(before, pixels);
        }

        [Theory]
        [InlineData("123456")]
        [InlineData("#12345")]
        [InlineData("#12345G")]
        public void AColourThatDoesNotParseIsRefused(string text)
        {
            Assert.Throws<FormatException>(() => ColorReplacer.Parse(text));
        }
    }
}
