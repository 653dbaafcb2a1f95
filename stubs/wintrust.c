/* Stand-in for Windows' wintrust.dll, built into libwintrust.so so that Mono finds "wintrust.dll".
   There is no Windows trust store here, so WinVerifyTrust never answers 0 (trusted): it answers
   TRUST_E_NOSIGNATURE for a file without an Authenticode certificate table, CERT_E_UNTRUSTEDROOT for one with it. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef struct { uint32_t size; const uint16_t *file; void *handle, *subject; } FileInfo;
typedef struct { uint32_t size; void *policy, *sip; uint32_t ui, revocation, choice; FileInfo *file; } TrustData;

static uint32_t u32(const unsigned char *p) { return p[0] | p[1] << 8 | p[2] << 16 | (uint32_t)p[3] << 24; }

static int signed_pe(FILE *f) {
  unsigned char h[64], pe[24 + 112 + 5 * 8]; uint32_t at;
  if (fread(h, 1, 64, f) != 64 || h[0] != 'M' || h[1] != 'Z') return 0;
  at = u32(h + 0x3C);
  if (fseek(f, at, SEEK_SET) || fread(pe, 1, sizeof pe, f) != sizeof pe || memcmp(pe, "PE\0\0", 4)) return 0;
  unsigned magic = pe[24] | pe[25] << 8, dirs = magic == 0x20b ? 24 + 112 : 24 + 96;
  if ((magic != 0x10b && magic != 0x20b) || u32(pe + dirs - 4) < 5) return 0;
  return u32(pe + dirs + 4 * 8) != 0 && u32(pe + dirs + 4 * 8 + 4) != 0;
}

uint32_t WinVerifyTrust(void *window, void *action, TrustData *data) {
  char path[4096], *in = (char *)data->file->file, *out = path; size_t n = 0, left = sizeof path - 1;
  while (data->file->file[n]) n++;
  n *= 2; iconv_t utf8 = iconv_open("UTF-8", "UTF-16LE"); iconv(utf8, &in, &n, &out, &left); iconv_close(utf8); *out = 0;
  FILE *f = fopen(path, "rb"); int found = f && signed_pe(f);
  if (f) fclose(f);
  return found ? 0x800B0109u : 0x800B0100u;
}
