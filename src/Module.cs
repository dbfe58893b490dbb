/*
 * Binds C runtime and zlib-style entry points exported by GarmeVan.dll. It adds helpers that act
 * on CZip and CUnZip the way member functions would, reading their fields directly or at fixed
 * byte offsets. CompressZip and UncompressUnZip each allocate a native result buffer with malloc
 * and store it in the object, and the Reset calls release it through ClearZip or ClearUnZip.
 * AsciiToBin turns the marker-prefixed hex text into raw bytes that UncompressUnZip can take,
 * decoding each digit with AsciiByteToBinByte.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

[SuppressUnmanagedCodeSecurity]
unsafe partial class Module
{
    [DllImport("GarmeVan.dll")]
    public static extern void delete(void* p0);
    [DllImport("GarmeVan.dll")]
    public static extern void* @new(UInt32 p0);
    [DllImport("GarmeVan.dll")]
    public static extern void* malloc(UInt32 p0);
    [DllImport("GarmeVan.dll")]
    public static extern int isxdigit(int p0);
    [DllImport("GarmeVan.dll")]
    public static extern int isdigit(int p0);
    [DllImport("GarmeVan.dll")]
    public static extern int memcmp(void* p0, void* p1, UInt32 p2);
    [DllImport("GarmeVan.dll")]
    public static extern void free(void* p0);

    /// <summary>
    /// zlib-style signature: p0 receives the output, p1 holds its capacity on entry and the written
    /// size on return, and p2 and p3 are the source and its length.
    /// </summary>
    [DllImport("GarmeVan.dll")]
    public static extern int compress(byte* p0, int* p1, byte* p2, UInt32 p3);

    [DllImport("GarmeVan.dll")]
    public static extern int uncompress(byte* p0, int* p1, byte* p2, UInt32 p3);

    [DllImport("GarmeVan.dll")]
    public static extern UInt32 fwrite(void* p0, UInt32 p1, UInt32 p2, _iobuf *p3);
    [DllImport("GarmeVan.dll")]
    public static extern int fclose(_iobuf* p0);
    [DllImport("GarmeVan.dll")]
    public static extern UInt32 fread(void* p0, UInt32 p1, UInt32 p2, _iobuf* p3);
    [DllImport("GarmeVan.dll")]
    public static extern int ftell(_iobuf* p0);
    [DllImport("GarmeVan.dll")]
    public static extern int fseek(_iobuf* p0, int p1, int p2);

    [DllImport("GarmeVan.dll")]
    public static extern _iobuf* fopen(sbyte* p0, sbyte* p1);

    public static int GetZipLength(CZip* zip)
    {
        return zip->nLength;
    }
    public static byte* GetZipBuffer(CZip* zip)
    {
        // Start of the 300-byte block that AssignZip copies.
        return (byte*)zip + 9;
    }
    public static byte* GetZipData(CZip* zip)
    {
        // Reads the data pointer that CompressZip stores and AssignZip copies.
        return *(byte**)((byte*)zip + 312);
    }
    public static CZip* AssignZip(CZip* zip, CZip* other)
    {
        byte* target = null;
        UInt32 count = 0;
        byte* source = null;

        // Copies the length and flag, then the 300-byte block, then the data pointer itself, so
        // both objects end up pointing at one buffer.
        zip->nLength = other->nLength;
        zip->bInsert = other->bInsert;
        target = (byte*)zip + 9;
        for (count = 300u, source = (byte*)other + 9; count > 0; count -= 1, target += 1, source += 1)
        {
            *target = *source;
        }

        *(byte**)((byte*)zip + 312) = *(byte**)((byte*)other + 312);
        return zip;
    }
    public static void ResetZip(CZip* zip)
    {
        ClearZip(zip, true);
    }
    public static void* DestroyZip(CZip* zip, UInt32 flags)
    {
        CleanUpZip(zip);
        // Bit 1 of flags controls whether the object's memory is released after cleanup. Without
        // it, only CleanUpZip runs.
        if ((flags & 1u) != 0u)
        {
            Module.delete(zip);
        }
        return zip;
    }
    public static int CompressZip(CZip* zip, byte* pSource, int nLength)
    {
        // Room for zlib's worst case, which grows by less than 0.1% of the source plus 13 bytes.
        // The data comes from malloc and ClearZip releases it, also when compress fails.
        int nZipLength = nLength + nLength / 1000 + 13;
        // For a 5000-byte source the buffer is 5000 + 5 + 13 = 5018 bytes. compress lowers
        // nZipLength to the number of bytes it wrote.
        byte* pData = (byte*)Module.malloc((UInt32)nZipLength);
        int result = Module.compress(pData, &nZipLength, pSource, (UInt32)nLength);

        *(byte**)((byte*)zip + 312) = pData;
        // nZipLength now holds the compressed size that GetZipLength reports.
        zip->nLength = nZipLength;
        return result;
    }

    public static byte* GetUnZipData(CUnZip* unZip)
    {
        return unZip->pData;
    }
    public static int GetUnZipLength(CUnZip* unZip)
    {
        return unZip->nLength;
    }
    public static CUnZip* AssignUnZip(CUnZip* unZip, CUnZip* other)
    {
        unZip->bInsert = other->bInsert;
        // pData is shared, not copied, so both objects refer to the same buffer.
        unZip->pData = other->pData;
        unZip->nLength = other->nLength;
        return unZip;
    }
    public static void ResetUnZip(CUnZip* unZip)
    {
        ClearUnZip(unZip, true);
    }
    public static void* DestroyUnZip(CUnZip* unZip, UInt32 flags)
    {
        CleanUpUnZip(unZip);
        // Follows the same flag rule as DestroyZip.
        if ((flags & 1u) != 0u)
        {
            Module.delete(unZip);
        }
        return unZip;
    }
    public static int UncompressUnZip(CUnZip* unZip, byte* pSource, int nLength)
    {
        // Starting at Z_BUF_ERROR makes the loop run at least once.
        int result = -5;
        int nSize = 0;

        // The unzipped size is stored nowhere. While the buffer is too small (Z_BUF_ERROR), it is
        // released and one twice as large is tried. ClearUnZip releases the last one.
        for (nSize = nLength * 4 + 64; result == -5; nSize *= 2)
        {
            ClearUnZip(unZip, true);
            unZip->pData = (byte*)Module.malloc((UInt32)nSize);
            unZip->nLength = nSize;
            // For 100 zipped bytes the tries are 464, 928, 1856 bytes and so on. unZip->nLength
            // goes in as the capacity and comes back as the unzipped size. Any result other than
            // Z_BUF_ERROR, success or another error, ends the loop and is returned.
            result = Module.uncompress(unZip->pData, &unZip->nLength, pSource, (UInt32)nLength);
        }
        return result;
    }

    public static byte AsciiByteToBinByte(byte bAscii)
    {
        if (Module.isdigit(bAscii) != 0)
        {
            // Adding 208 wraps to subtracting 48, so '0' to '9' map to 0 to 9. For example, '7'
            // (55) gives 263, which is 7 as a byte.
            return (byte)(bAscii + 208);
        }
        else if (Module.isxdigit(bAscii) != 0)
        {
            // Clearing bit 5 turns 'a'..'f' into 'A'..'F', and adding 201 wraps to subtracting 55,
            // so both cases map to 10..15. For example, "4F" and "4f" become 0x40 + 15 = 0x4F.
            return (byte)((bAscii & 0xDF) + 201);
        }
        else
        {
            // Any other character decodes as 0, which is also what an unchecked second digit of a
            // pair yields.
            return 0;
        }
    }

    public static byte* AsciiToBin(byte* pAsciiBuffer,int* nBuffSize)
    {
        int nCounter=0;
        byte* pBufferOut, pBufferTmp;
        byte bData;
        byte *pCurAsciiByte;
      
        if((*nBuffSize) < 15)
            return null;

        // The input must start with the 15-byte marker in pZipMarker. Shorter input, or a different
        // prefix, returns null and leaves *nBuffSize unchanged.
        if(memcmp(pAsciiBuffer,pZipMarker,15)!=0)
            return null;

        // Half the input size is enough, since after the 15-byte marker at most (size - 15 + 1) /
        // 2 bytes come out.
        pBufferTmp = (byte*)Module.malloc((uint)(*nBuffSize/2));
        pBufferOut = pBufferTmp;
        nCounter=15;
        if(15 < (*nBuffSize))
        {
            do
            {
                pCurAsciiByte = pAsciiBuffer + nCounter;
                bData = *pCurAsciiByte;
                // A NUL ends the text early, even before *nBuffSize bytes have been read.
                if(bData == 0)
                    break;
                
                // A non-hex character is skipped: stepping back one and then forward two moves on
                // by one, so separators between pairs are ignored.
                if(Module.isxdigit(bData)==0)
                    --nCounter;
                else
                {
                    *pBufferOut = (byte) (AsciiByteToBinByte(*pCurAsciiByte) << 4);
                    // A lone final digit becomes the high nibble with a zero low nibble.
                    if (nCounter + 1 < (*nBuffSize))
                        *pBufferOut += AsciiByteToBinByte((*(pAsciiBuffer + nCounter+1)));
                    ++pBufferOut;
                }
                nCounter+=2;
            }
            while( nCounter < (*nBuffSize) );
        }

        *nBuffSize = (int)(pBufferOut-pBufferTmp);
        // For the marker followed by "4F0A" (19 bytes), the output is 0x4F 0x0A and *nBuffSize
        // becomes 2. The caller releases the buffer with free.
        return pBufferTmp;
    }
}
