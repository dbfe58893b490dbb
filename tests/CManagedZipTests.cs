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

        foreach (string text in new[] { "", new string('x', 5000), "Grüße, 世界" })
        {
            Array zipped = null;
            string outString = null;
            MemoryStream inflated = new MemoryStream();

            Assert.True(zip.Zip(text, ref zipped));
            new ZLibStream(new MemoryStream((byte[])zipped), CompressionMode.Decompress).CopyTo(inflated);
            Assert.Equal(Encoding.UTF8.GetBytes(text), inflated.ToArray());

            foreach (string hex in new[] { BitConverter.ToString((byte[])zipped), BitConverter.ToString((byte[])zipped).ToLowerInvariant() })
            {
                outString = null;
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

        Assert.False(zip.UnZip(textForm.Substring(1), ref outString));
        Assert.False(zip.UnZip("GarmeVanZipData", ref outString));
        Assert.False(zip.UnZip(textForm.Substring(0, textForm.Length - 12), ref outString));
        Assert.Equal("unchanged", outString);
    }
}
