/*
 * Tests CManagedZip against the standard zlib decoder and against itself. Text is zipped, checked
 * by inflating it with ZLibStream, then turned into the marker-prefixed hex text form and unzipped
 * back. Files take the same path through a temp file.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using GarmeVan;
using Xunit;

public class CManagedZipTests
{
    [Fact]
    public void ZipAndUnZipRoundTripText()
    {
        CManagedZip zip = new CManagedZip();

        // Covers empty input, a long repetitive string and non-ASCII text, which must survive as
        // UTF-8.
        foreach (string text in new[] { "", new string('x', 5000), "Grüße, 世界" })
        {
            Array zipped = null;
            MemoryStream inflated = new MemoryStream();

            Assert.True(zip.Zip(text, ref zipped));
            // The zipped bytes must be a zlib stream of the UTF-8 text.
            new ZLibStream(new MemoryStream((byte[])zipped), CompressionMode.Decompress).CopyTo(inflated);
            Assert.Equal(Encoding.UTF8.GetBytes(text), inflated.ToArray());

            // UnZip has to accept both upper- and lowercase hex.
            foreach (string hex in new[] { BitConverter.ToString((byte[])zipped), BitConverter.ToString((byte[])zipped).ToLowerInvariant() })
            {
                string outString = null;
                Assert.True(zip.UnZip("GarmeVanZipData" + hex, ref outString));
                Assert.Equal(text, outString);
            }
        }
    }

    [Fact]
    public void UnZipRefusesWhatIsNotZippedText()
    {
        CManagedZip zip = new CManagedZip();
        Array zipped = null;
        string outString = "unchanged";

        zip.Zip("some text to cut off", ref zipped);
        string textForm = "GarmeVanZipData" + BitConverter.ToString((byte[])zipped);

        // Each form is refused: a broken marker, the marker with no data, and data missing its
        // last four bytes.
        Assert.False(zip.UnZip(textForm.Substring(1), ref outString));
        Assert.False(zip.UnZip("GarmeVanZipData", ref outString));
        Assert.False(zip.UnZip(textForm.Substring(0, textForm.Length - 12), ref outString));
        // A failed UnZip leaves the out string as it was.
        Assert.Equal("unchanged", outString);
    }

    [Fact]
    public void ZipFileAndUnZipFileRoundTripBytes()
    {
        CManagedZip zip = new CManagedZip();
        string fileName = Path.GetTempFileName();
        Array zipped = null;

        File.WriteAllBytes(fileName, new byte[] { 0, 0xFF, 0, 0xFF, 7 });
        Assert.True(zip.ZipFile(fileName, ref zipped));
        Assert.True(zip.UnZipFile("GarmeVanZipData" + BitConverter.ToString((byte[])zipped), fileName + ".unzipped"));
        Assert.Equal(new byte[] { 0, 0xFF, 0, 0xFF, 7 }, File.ReadAllBytes(fileName + ".unzipped"));

        Assert.False(zip.ZipFile(fileName + ".missing", ref zipped));
        // Writing into a directory that does not exist must make UnZipFile fail.
        Assert.False(zip.UnZipFile("GarmeVanZipData" + BitConverter.ToString((byte[])zipped), fileName + ".missing/out"));
        File.Delete(fileName);
        File.Delete(fileName + ".unzipped");
    }
}
