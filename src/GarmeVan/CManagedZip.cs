/*
 * Zips a string or a file into a managed byte array through the native routines in Module, and
 * unzips the text form back into a string or a file. Strings are first copied to native ANSI
 * buffers and handed to a CZip or CUnZip held on the stack. The native result buffer is copied
 * into managed memory or written out, and then the object is reset. The class has no fields, so
 * calls share no state.
 */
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

            // Returns an unmanaged, NUL-terminated ANSI copy, which each caller frees with
            // Marshal.FreeHGlobal when done.
            System.IntPtr p = System.Runtime.InteropServices.Marshal.StringToHGlobalAnsi(inString);
            return (byte*)p.ToPointer();
        }

        private void PBYTEToArray(byte* pBuffer, int nLength, ref System.Array outArray)
        {
           
            System.IntPtr p = new System.IntPtr();
            p = new System.IntPtr(pBuffer);

            // Copies into a fresh managed array, so the native buffer can be released right
            // afterwards, as ResetZip does in ZipPBYTE.
            byte[] tmp = new byte[nLength];
            tmp.Initialize();
            System.Runtime.InteropServices.Marshal.Copy(p, tmp, 0, nLength);
            outArray = tmp;
            
        }

        private void PBYTEToString(byte* pBuffer, int nLength, ref string outString)
        {
            System.IntPtr p = new System.IntPtr();

            p = new System.IntPtr(pBuffer);
            // Converts nLength bytes, using the given length rather than searching for a
            // terminator.
            outString = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(p, nLength);
        }

        private sbyte* StringToChar(string sString)
        {
            UInt16 Counter;
            int nLength = sString.Length;
            
            // Allocated with the native new, with one extra byte for the terminator. The caller
            // owns it and releases it with Module.delete, as OpenFile does.
            sbyte* sMessage = (sbyte*)Module.@new((UInt32)(nLength + 1));

            for (Counter = 0; Counter < nLength; Counter++)
                *(sMessage + Counter) = (sbyte)(sString[Counter]);

            sMessage[nLength] = (sbyte)'\0';
            return sMessage;
        }

        private int PBYTELength(byte* pBuffer)
        {
            int nLength = 0;

            // Counts bytes up to the first zero, which is not counted, so the buffer must be
            // NUL-terminated.
            while (pBuffer[nLength] != 0)
                nLength++;
            return nLength;
        }

        private bool ZipPBYTE(byte* pBuffer, int nLength, ref System.Array outArray)
        {
            CZip zip = new CZip();
            // A zero return from CompressZip means success.
            bool result = Module.CompressZip(&zip, pBuffer, nLength) == 0;

            if (result)
                PBYTEToArray(Module.GetZipData(&zip), Module.GetZipLength(&zip), ref outArray);
            // Runs on success and failure alike and comes after the copy, so the compressed buffer
            // is released only once it is no longer needed.
            Module.ResetZip(&zip);
            return result;
        }

        // Turns the text form (the marker, then the zipped bytes as hex digits) into unZip.
        private bool UnZipToCUnZip(string inString, CUnZip* unZip)
        {
            byte* pText = StringToPBYTE(inString);
            int nLength = PBYTELength(pText);
            // AsciiToBin replaces nLength with the number of decoded bytes. When it returns null,
            // no unzipping is tried.
            byte* pBinary = Module.AsciiToBin(pText, &nLength);
            bool result = pBinary != null && Module.UncompressUnZip(unZip, pBinary, nLength) == 0;

            // Runs on both paths, and pBinary may be null here.
            Module.free(pBinary);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr(pText));
            return result;
        }

        // Zips the text's bytes (all of them, also where they outnumber its characters).
        public bool Zip(string inString, ref System.Array outArray)
        {
            byte* pText = StringToPBYTE(inString);
            bool result = ZipPBYTE(pText, PBYTELength(pText), ref outArray);

            System.Runtime.InteropServices.Marshal.FreeHGlobal(new System.IntPtr(pText));
            return result;
        }

        // False, with outString untouched, when inString is not the text form of zipped data.
        public bool UnZip(string inString, ref string outString)
        {
            CUnZip unZip = new CUnZip();
            bool result = UnZipToCUnZip(inString, &unZip);

            if (result)
                PBYTEToString(Module.GetUnZipData(&unZip), Module.GetUnZipLength(&unZip), ref outString);
            Module.ResetUnZip(&unZip);
            return result;
        }

        private _iobuf* OpenFile(string fileName, string mode)
        {
            sbyte* sName = StringToChar(fileName);
            sbyte* sMode = StringToChar(mode);
            // Null when the file can't be opened, and otherwise the handle is the caller's to
            // fclose. The two name buffers are released as soon as fopen returns.
            _iobuf* pFile = Module.fopen(sName, sMode);

            Module.delete(sName);
            Module.delete(sMode);
            return pFile;
        }

        // Zips the file's whole contents as Zip zips a text. False when the file can't be opened.
        public bool ZipFile(string fileName, ref System.Array outArray)
        {
            _iobuf* pFile = OpenFile(fileName, "rb");
            byte* pBuffer = null;
            int nLength = 0;
            bool result = false;

            if (pFile == null)
                return false;
            // Seeking to the end and reading the position gives the file size. The position then
            // goes back to the start for the read.
            Module.fseek(pFile, 0, 2);
            nLength = Module.ftell(pFile);
            Module.fseek(pFile, 0, 0);
            // One byte more than the data, so even an empty file gets a one-byte buffer.
            pBuffer = (byte*)Module.malloc((UInt32)nLength + 1);
            // fread can return fewer bytes than asked, so nLength becomes the count actually read.
            nLength = (int)Module.fread(pBuffer, 1, (UInt32)nLength, pFile);
            Module.fclose(pFile);
            result = ZipPBYTE(pBuffer, nLength, ref outArray);
            Module.free(pBuffer);
            return result;
        }

        // Unzips the text form as UnZip does and writes the bytes to the file. False when the
        // text doesn't unzip or the file can't be opened.
        public bool UnZipFile(string inString, string fileName)
        {
            CUnZip unZip = new CUnZip();
            _iobuf* pFile = null;
            // Short-circuit: the output file is opened, and so created or truncated, only when the
            // text unzipped. A failed open leaves result false and still reaches ResetUnZip.
            bool result = UnZipToCUnZip(inString, &unZip) && (pFile = OpenFile(fileName, "wb")) != null;

            if (result)
            {
                // The whole unzipped length is written in one call, and result reflects only the
                // unzip and the open, not the count fwrite returns.
                Module.fwrite(Module.GetUnZipData(&unZip), 1, (UInt32)Module.GetUnZipLength(&unZip), pFile);
                Module.fclose(pFile);
            }
            Module.ResetUnZip(&unZip);
            return result;
        }

    }
}
