// Stand-in for the Windows DLLs dcmdjpeg.dll and dcmdrle.dll that DcmDecoder P/Invokes
// (dcmdjpeg(in, out), dcmdrle(in, out, reversebyteorder)): the same file conversions done with
// Debian's DCMTK. Each decodes a DICOM file (JPEG, JPEG-LS or RLE) to Explicit VR little endian
// and returns 0, or -1 on failure. Mono reaches it through dllmap in Mivotix.Dicom.Data.dll.config.
#include "dcmtk/config/osconfig.h"
#include "dcmtk/dcmdata/dctk.h"
#include "dcmtk/dcmdata/dcrledrg.h"
#include "dcmtk/dcmjpeg/djdecode.h"
#include "dcmtk/dcmjpls/djdecode.h"
#include <mutex>

#define DCMTK_DLL_EXPORT extern "C" __attribute__((visibility("default")))

static std::mutex codecLock;

static int decodeFile(const char *inputFile, const char *outputFile)
{
    if (inputFile == NULL || outputFile == NULL) return -1;
    DcmFileFormat file;
    if (file.loadFile(inputFile).bad()) return -1;
    if (file.loadAllDataIntoMemory().bad()) return -1;
    DcmDataset *ds = file.getDataset();
    if (ds->chooseRepresentation(EXS_LittleEndianExplicit, NULL).bad()) return -1;
    if (!ds->canWriteXfer(EXS_LittleEndianExplicit)) return -1;
    return file.saveFile(outputFile, EXS_LittleEndianExplicit).good() ? 0 : -1;
}

DCMTK_DLL_EXPORT int dcmdjpeg(const char *inputFile, const char *outputFile)
{
    std::lock_guard<std::mutex> guard(codecLock);
    DJDecoderRegistration::registerCodecs();
    DJLSDecoderRegistration::registerCodecs();
    return decodeFile(inputFile, outputFile);
}

DCMTK_DLL_EXPORT int dcmdrle(const char *inputFile, const char *outputFile, int reversebyteorder)
{
    std::lock_guard<std::mutex> guard(codecLock);
    DcmRLEDecoderRegistration::cleanup();
    DcmRLEDecoderRegistration::registerCodecs(OFFalse, reversebyteorder != 0);
    return decodeFile(inputFile, outputFile);
}
