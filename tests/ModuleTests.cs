/*
 * Tests the native hex decoder Module.AsciiToBin through a wrapper that pins the input, copies the
 * returned buffer and frees it.
 */
using System;
using System.Text;
using Xunit;

public unsafe class ModuleTests
{
    private static byte[] AsciiToBin(string text, out int nBuffSize)
    {
        byte[] ascii = Encoding.ASCII.GetBytes(text);
        nBuffSize = ascii.Length;

        fixed (byte* pAscii = ascii)
        fixed (int* pSize = &nBuffSize)
        {
            // pSize is in-out: it carries the input length in and the decoded byte count out.
            byte* pBinary = Module.AsciiToBin(pAscii, pSize);
            if (pBinary == null)
                return null;
            byte[] result = new Span<byte>(pBinary, *pSize).ToArray();
            Module.free(pBinary);
            return result;
        }
    }

    [Fact]
    public void AsciiToBinDecodesHexAfterTheMarker()
    {
        // Dashes and spaces are skipped and hex case is ignored, and a lone last digit fills the
        // high nibble, so 7 gives 0x70.
        Assert.Equal(new byte[] { 0x4F, 0xA2, 0x70 }, AsciiToBin("GarmeVanZipData4f-a2 7", out int nSize));
        Assert.Equal(3, nSize);

        // Without the whole marker the result is null and the size keeps the input length.
        Assert.Null(AsciiToBin("GarmeVanZip", out nSize));
        Assert.Equal(11, nSize);
        Assert.Null(AsciiToBin("GarmeVanZipDat4F", out nSize));
        Assert.Equal(16, nSize);
    }
}
