/* Stand-in da kernel32.dll do Windows sob Mono: só DeleteFileW, que o Installer chama. O Mono procura a
   kernel32 no próprio processo (dllmap para __Internal), então stubs/run a carrega com LD_PRELOAD.
   Converte o caminho UTF-16 em UTF-8 e apaga o arquivo; diferente de zero quando apagou. */
#include <stdint.h>
#include <stdio.h>

int DeleteFileW(const uint16_t *name) {
    char path[4096];
    size_t n = 0;
    for (; *name && n < sizeof path - 5; name++) {
        uint32_t c = *name;
        if (c >= 0xD800 && c < 0xDC00 && name[1] >= 0xDC00 && name[1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (*++name - 0xDC00);
        if (c < 0x80) path[n++] = (char)c;
        else if (c < 0x800) { path[n++] = (char)(0xC0 | c >> 6); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { path[n++] = (char)(0xE0 | c >> 12); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
        else { path[n++] = (char)(0xF0 | c >> 18); path[n++] = (char)(0x80 | (c >> 12 & 0x3F)); path[n++] = (char)(0x80 | (c >> 6 & 0x3F)); path[n++] = (char)(0x80 | (c & 0x3F)); }
    }
    path[n] = 0;
    return remove(path) == 0;
}
