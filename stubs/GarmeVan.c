/* Stand-in for GarmeVan.dll, the native half of GarmeVan, which exists only for Windows.
   Built as GarmeVan.dll.so beside each assembly and linked with -lz, so Module's imports
   that the C library serves (malloc, free, memcmp, isdigit, isxdigit, fopen, fread, fwrite,
   fseek, ftell, fclose) resolve through it. It exports only what needs Module's signatures:
   new and delete, and compress and uncompress with 32-bit lengths, handed on to zlib. */
#include <stdlib.h>
#define compress zlib_compress
#define uncompress zlib_uncompress
#include <zlib.h>
#undef compress
#undef uncompress

void *new(unsigned int size)
{
    return malloc(size);
}

void delete(void *p)
{
    free(p);
}

int compress(Bytef *dest, int *destLen, const Bytef *source, unsigned int sourceLen)
{
    uLongf length = (uLongf)*destLen;
    int result = compress2(dest, &length, source, sourceLen, Z_DEFAULT_COMPRESSION);

    *destLen = (int)length;
    return result;
}

int uncompress(Bytef *dest, int *destLen, const Bytef *source, unsigned int sourceLen)
{
    uLongf length = (uLongf)*destLen;
    uLong sourceLength = sourceLen;
    int result = uncompress2(dest, &length, source, &sourceLength);

    *destLen = (int)length;
    return result;
}
