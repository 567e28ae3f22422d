/* Stand-in for the Windows API under Mono: kernel32 GetConsoleWindow, user32 ShowWindow and
 * DestroyIcon, shell32 ExtractIconEx. BraneLix.exe.config maps those DLLs to this library.
 * There is no console window; an icon is a libgdiplus bitmap, as an HICON is under Mono. */
#include <stdint.h>
#include <stddef.h>

typedef struct { uint32_t version; void *callback; int suppress_thread; int suppress_codecs; } GdiplusStartupInput;
extern int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
extern int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, void *scan0, void **bitmap);
extern int GdipBitmapSetPixel(void *bitmap, int x, int y, uint32_t argb);
extern int GdipDisposeImage(void *image);

#define PixelFormat32bppARGB 0x26200A
#define ICON_SIZE 32

void *GetConsoleWindow(void) { return NULL; }

int ShowWindow(void *hwnd, int cmd) { (void)hwnd; (void)cmd; return 0; }

int DestroyIcon(void *icon) { return icon != NULL && GdipDisposeImage(icon) == 0; }

/* The program's icon: a plain square, at most one of each size. */
unsigned int ExtractIconEx(const char *file, int index, void **large, void **small, unsigned int count)
{
    static uintptr_t token;
    GdiplusStartupInput input = { 1, NULL, 0, 0 };
    unsigned int made = 0;
    (void)file;
    if (index != 0 || (token == 0 && GdiplusStartup(&token, &input, NULL) != 0))
        return 0;
    for (int pass = 0; pass < 2; pass++) {
        void **icons = pass ? small : large;
        for (unsigned int i = 0; icons != NULL && i < count && i < 1; i++) {
            void *bitmap = NULL;
            if (GdipCreateBitmapFromScan0(ICON_SIZE, ICON_SIZE, 0, PixelFormat32bppARGB, NULL, &bitmap) != 0)
                return made;
            for (int y = 0; y < ICON_SIZE; y++)
                for (int x = 0; x < ICON_SIZE; x++)
                    GdipBitmapSetPixel(bitmap, x, y, 0xFF3070C0);
            icons[i] = bitmap;
            made++;
        }
    }
    return made;
}
