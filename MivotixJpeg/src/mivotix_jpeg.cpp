// Mivotix.Jpeg: native JPEG / RLE codec entry points (djpeg, drle, cjpeg) as Module1.cs declares them,
// built on the IJG 8/12/16-bit codec classes of DCMTK. Errors return -1 and never end the process.
#include "dcmtk/config/osconfig.h"
#include "dcmtk/dcmjpeg/djcparam.h"
#include "dcmtk/dcmjpeg/djdijg8.h"
#include "dcmtk/dcmjpeg/djdijg12.h"
#include "dcmtk/dcmjpeg/djdijg16.h"
#include "dcmtk/dcmjpeg/djeijg8.h"
#include "dcmtk/dcmjpeg/djeijg12.h"
#include "dcmtk/dcmjpeg/djeijg16.h"
#include <cstring>
#include <vector>

#define MIVOTIX_EXPORT extern "C" __attribute__((visibility("default")))

typedef unsigned char uchar;

static DJCodecParameter codecParameter(ECC_lossyYCbCr, EDC_photometricInterpretation, EUC_default, EPC_default);

// Photometric is ASCII without a terminating NUL: compare at most the prefix length.
static bool startsWith(const uchar *photometric, const char *prefix)
{
    if (photometric == NULL) return false;
    for (size_t i = 0; prefix[i] != 0; i++)
        if (photometric[i] != (uchar)prefix[i]) return false;
    return true;
}

// Reads precision, rows, columns and components from the first SOF marker segment.
static bool readSOF(const uchar *p, unsigned len, int &precision, int &rows, int &cols, int &comps)
{
    if (len < 4 || p[0] != 0xFF || p[1] != 0xD8) return false;
    unsigned i = 2;
    while (i + 4 <= len)
    {
        if (p[i] != 0xFF) return false;
        uchar m = p[i + 1];
        if (m == 0xFF) { i++; continue; }
        unsigned seglen = (p[i + 2] << 8) | p[i + 3];
        bool sof = (m >= 0xC0 && m <= 0xCF) && m != 0xC4 && m != 0xC8 && m != 0xCC;
        if (sof)
        {
            if (i + 10 > len) return false;
            precision = p[i + 4];
            rows = (p[i + 5] << 8) | p[i + 6];
            cols = (p[i + 7] << 8) | p[i + 8];
            comps = p[i + 9];
            return true;
        }
        i += 2 + seglen;
    }
    return false;
}

// Decodes one JPEG frame into pOutBuf. The IJG variant follows the stream's SOF precision
// (8, 12 or 16 bit), so 12-bit lossy and 16-bit lossless streams in 16-bit pixels both decode.
MIVOTIX_EXPORT int djpeg(uchar *pJpegData, unsigned nJpegLength, uchar *pOutBuf, uchar *Photometric,
    unsigned BitsAllocated, unsigned BitsStored, unsigned SamplesPerPixel)
{
    int precision, rows, cols, comps;
    if (pJpegData == NULL || pOutBuf == NULL || BitsAllocated > 16) return -1;
    if (!readSOF(pJpegData, nJpegLength, precision, rows, cols, comps)) return -1;
    // The size the caller allocated: rows x columns x bytes per pixel, plus 16.
    unsigned outSize = (unsigned)(rows * cols) * (BitsAllocated <= 8 ? SamplesPerPixel : 2 * SamplesPerPixel) + 16;
    bool isYBR = startsWith(Photometric, "YBR");
    DJDecoder *dec;
    if (precision > 12) dec = new DJDecompressIJG16Bit(codecParameter, isYBR);
    else if (precision > 8) dec = new DJDecompressIJG12Bit(codecParameter, isYBR);
    else dec = new DJDecompressIJG8Bit(codecParameter, isYBR);
    OFCondition cond = dec->init();
    if (cond.good())
        cond = dec->decode(pJpegData, nJpegLength, pOutBuf, outSize, OFFalse);
    delete dec;
    return cond.good() ? 0 : -1;
}

// PackBits decoding of one RLE segment (as DcmDrle.DecodeRleSegment); the rest is zero-filled.
static int decodeRleSegment(const uchar *rle, int rleLen, uchar *raw, int rawLen)
{
    int pos = 0;
    for (int i = 0; i < rleLen && pos < rawLen; i++)
    {
        int n = (signed char)rle[i];
        if (n >= 0)
        {
            int run = n + 1 < rawLen - pos ? n + 1 : rawLen - pos;
            if (run > rleLen - i - 1) run = rleLen - i - 1;
            memcpy(raw + pos, rle + i + 1, run);
            pos += run;
            i += run;
        }
        else if (n >= -127)
        {
            if (i + 1 >= rleLen) break;
            int run = 1 - n < rawLen - pos ? 1 - n : rawLen - pos;
            memset(raw + pos, rle[i + 1], run);
            pos += run;
            i++;
        }
    }
    if (pos < rawLen) memset(raw + pos, 0, rawLen - pos);
    return pos;
}

// Segments hold the high bytes, then the low bytes: interleave to little-endian samples.
static void unswapDeepBit(uchar *raw, int rawLen)
{
    int samples = rawLen / 2;
    std::vector<uchar> buf(rawLen);
    for (int i = 0; i < samples; i++)
    {
        buf[2 * i] = raw[samples + i];
        buf[2 * i + 1] = raw[i];
    }
    memcpy(raw, buf.data(), rawLen);
}

// R, G and B planes to interleaved RGB.
static void unswapRgb(uchar *raw, int rawLen)
{
    int samples = rawLen / 3;
    std::vector<uchar> buf(rawLen);
    for (int i = 0; i < samples; i++)
    {
        buf[3 * i] = raw[i];
        buf[3 * i + 1] = raw[samples + i];
        buf[3 * i + 2] = raw[2 * samples + i];
    }
    memcpy(raw, buf.data(), rawLen);
}

static unsigned readU32(const uchar *p)
{
    return p[0] | (p[1] << 8) | (p[2] << 16) | ((unsigned)p[3] << 24);
}

// Decodes one DICOM RLE frame: header (segment count and offsets), each segment, then the
// byte (2 bytes per sample) or plane (RGB, planar configuration 0) unswap.
MIVOTIX_EXPORT int drle(uchar *lpRle, int nRleLen, int nBytesPerSample, uchar *lpRaw, int nRawLen, int PlanarConfiguration)
{
    if (lpRle == NULL || lpRaw == NULL || nRleLen < 8 || nBytesPerSample <= 0 || nRawLen < 0) return -1;
    unsigned segmentCount = readU32(lpRle);
    if (segmentCount > (unsigned)nBytesPerSample || 4L * ((long)segmentCount + 1L) > (long)nRleLen) return -1;
    unsigned segmentSize = (unsigned)(nRawLen / nBytesPerSample);
    unsigned offset = readU32(lpRle + 4);
    uchar *output = lpRaw;
    for (unsigned index = 0; index < segmentCount; index++)
    {
        unsigned end = index != segmentCount - 1 ? readU32(lpRle + 8 + 4 * index) : (unsigned)nRleLen;
        if (end < offset || end > (unsigned)nRleLen) return -1;
        decodeRleSegment(lpRle + offset, (int)(end - offset), output, (int)segmentSize);
        offset = end;
        output += segmentSize;
    }
    if (nBytesPerSample == 2) unswapDeepBit(lpRaw, nRawLen);
    else if (nBytesPerSample == 3 && PlanarConfiguration == 0) unswapRgb(lpRaw, nRawLen);
    return 0;
}

static EP_Interpretation interpretation(const uchar *photometric)
{
    if (startsWith(photometric, "MONOCHROME1")) return EPI_Monochrome1;
    if (startsWith(photometric, "RGB")) return EPI_RGB;
    if (startsWith(photometric, "YBR_FULL_422")) return EPI_YBR_Full_422;
    if (startsWith(photometric, "YBR_FULL")) return EPI_YBR_Full;
    return EPI_Monochrome2;
}

// Encodes one frame into pJpegData. *nJpegLength is the buffer size on entry and the stream
// length on return. 8 and 12 bit are lossy (quality 1-100), 16 bit is lossless.
MIVOTIX_EXPORT int cjpeg(uchar *image_buffer, int image_width, int image_height, uchar *pJpegData, unsigned *nJpegLength,
    int quality, uchar *Photometric, int BitsAllocated, int BitsStored, int SamplesPerPixel)
{
    if (image_buffer == NULL || pJpegData == NULL || nJpegLength == NULL || BitsAllocated > 16) return -1;
    if (quality <= 0 || quality > 100) quality = 90;
    EP_Interpretation interpr = interpretation(Photometric);
    Uint8 *to = NULL;
    Uint32 length = 0;
    OFCondition cond;
    if (BitsAllocated <= 8)
    {
        DJCompressIJG8Bit enc(codecParameter, EJM_baseline, (Uint8)quality);
        cond = enc.encode((Uint16)image_width, (Uint16)image_height, interpr, (Uint16)SamplesPerPixel, image_buffer, to, length);
    }
    else if (BitsAllocated <= 12)
    {
        DJCompressIJG12Bit enc(codecParameter, EJM_sequential, (Uint8)quality);
        cond = enc.encode((Uint16)image_width, (Uint16)image_height, interpr, (Uint16)SamplesPerPixel, (Uint16 *)image_buffer, to, length);
    }
    else
    {
        DJCompressIJG16Bit enc(codecParameter, EJM_lossless, 1, 0);
        cond = enc.encode((Uint16)image_width, (Uint16)image_height, interpr, (Uint16)SamplesPerPixel, (Uint16 *)image_buffer, to, length);
    }
    int result = -1;
    if (cond.good() && to != NULL && length <= *nJpegLength)
    {
        memcpy(pJpegData, to, length);
        *nJpegLength = length;
        result = 0;
    }
    delete[] to;
    return result;
}
