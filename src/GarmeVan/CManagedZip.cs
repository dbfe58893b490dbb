using System;

namespace GarmeVan
{
    public unsafe class CManagedZip
    {
        public CManagedZip()
        {
        }

        private byte* StringToPBYTE(string inString)
        {

            // The buffer comes from the HGlobal heap and must be released with
            // Marshal.FreeHGlobal, not with free or delete.
            System.IntPtr a = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(inString);
            return (byte*)a.ToPointer();
        }

        private void PBYTEToArray(byte* pBuffer, int nLength, ref System.Array outArray)
        {
           
            System.IntPtr p = new System.IntPtr();
            p = new System.IntPtr(pBuffer);

            byte[] tmp = new byte[nLength];
            tmp.Initialize();
            // Copies exactly nLength bytes, so pBuffer must hold at least that many.
            System.Runtime.InteropServices.Marshal.Copy(p, tmp, 0, nLength);
            outArray = tmp;
            
        }

        private void PBYTEToString(byte* pBuffer, int nLength, ref string outString)
        {
            System.IntPtr p = new System.IntPtr();

            p = new System.IntPtr(pBuffer);
            // Reads exactly nLength bytes and does not stop at an embedded zero.
            outString = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(p, nLength);
        }

        private sbyte* StringToChar(string sString)
        {
            UInt16 Counter;
            int nLength = sString.Length;
            
            // One extra byte for the terminating zero. Each character is cast to its low byte, so
            // non-ANSI characters are truncated.
            sbyte* sMessage = (sbyte*)Module.@new((UInt32)(nLength + 1));

            for (Counter = 0; Counter < nLength; Counter++)
                *(sMessage + Counter) = (sbyte)(sString[Counter]);

            sMessage[nLength] = (sbyte)'\0';
            return sMessage;
        }

    }
}
