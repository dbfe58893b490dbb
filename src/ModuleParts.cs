using System;
using System.Runtime.InteropServices;

// The native zip object: the 300-byte buffer at offset 9 and the data pointer at offset 312
// are reached by raw offsets.
[StructLayout(LayoutKind.Explicit, Size = 320)]
struct CZip
{
    [FieldOffset(0)]
    public int nLength;
    [FieldOffset(4)]
    public bool bInsert;
}

unsafe struct CUnZip
{
    public bool bInsert;
    public byte* pData;
    public int nLength;
}

// The C runtime's FILE, only ever handled through a pointer.
struct _iobuf
{
}

unsafe partial class Module
{
    // The marker that starts the text form of zipped data. It lives as long as the program.
    public static byte* pZipMarker = (byte*)Marshal.StringToHGlobalAnsi("GarmeVanZipData");

    public static void ClearZip(CZip* zip, bool bFree)
    {
        if (bFree)
        {
            Module.free(Module.GetZipData(zip));
        }
        *zip = new CZip();
    }
    public static void CleanUpZip(CZip* zip)
    {
        ClearZip(zip, true);
    }

    public static void ClearUnZip(CUnZip* unZip, bool bFree)
    {
        if (bFree)
        {
            Module.free(unZip->pData);
        }
        *unZip = new CUnZip();
    }
    public static void CleanUpUnZip(CUnZip* unZip)
    {
        ClearUnZip(unZip, true);
    }
}
