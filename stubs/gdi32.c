/* Stand-in for gdi32.dll's AddFontMemResourceEx, which Mono's libgdiplus lacks.
   Built as libgdi32.so; InstallNotice.exe.config sends only this entry here.
   Returns NULL for no data, else a handle, and writes the number of fonts in the data. */
#include <stddef.h>
#include <string.h>

void *AddFontMemResourceEx(void *pbFont, unsigned int cbFont, void *pdv, unsigned int *pcFonts)
{
    const unsigned char *p = pbFont;
    if (p == NULL || cbFont < 4 || pdv != NULL || pcFonts == NULL)
        return NULL;
    *pcFonts = cbFont >= 12 && memcmp(p, "ttcf", 4) == 0
        ? (unsigned int)p[8] << 24 | p[9] << 16 | p[10] << 8 | p[11] : 1;
    return pbFont;
}
