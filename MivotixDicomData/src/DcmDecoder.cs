/*
 * Decompresses DICOM pixel data by calling native libraries. dcmdjpeg and dcmdrle convert whole
 * files, and the RLE one can optionally run as a separate executable. djpeg and drle decode one
 * compressed frame held in memory. DecompressJpg and DecompressRle read image geometry and sample
 * layout from a Dataset, allocate the raw output buffer themselves, and return null on any
 * non-zero native result. GetFragmentData collects the PixelData fragments as byte arrays, the
 * form both decompressors take as compressed input.
 */
using System;
using System.Text;
using System.Collections;
using System.Runtime.InteropServices;       // DllImport
using System.Diagnostics; 
 

namespace Mivotix.Dicom.Data
{
    public class DcmDecoder
    {
        public bool UseMivotixJpegDll = false;

        /// <summary>
        /// Path arguments are marshaled as ANSI strings with the C calling convention, and
        /// _dcmdjpeg passes the integer result back unchanged.
        /// </summary>
        [DllImport("dcmdjpeg.dll", CharSet = CharSet.Ansi,  
        CallingConvention = CallingConvention.Cdecl  )]
        public static extern int dcmdjpeg(string inputFile,string outPutFile);
        [DllImport("dcmdrle.dll", CharSet = CharSet.Ansi,  
        CallingConvention = CallingConvention.Cdecl)]
        public static extern int dcmdrle(string inputFile, string outPutFile,bool reversebyteorder);
        /// <summary>
        /// The decoded pixels are written into pOutBuf, whose size is not passed, so DecompressJpg
        /// must size it from the dataset geometry. A return of 0 is treated as success.
        /// </summary>
        [DllImport("Mivotix.Jpeg.dll", CharSet = CharSet.Ansi,
        CallingConvention = CallingConvention.Cdecl)]
        public static extern int djpeg(byte[] pJpegData, int nJpegLength,
          Byte[] pOutBuf, Byte[] Photometric, int BitsAllocated, int BitsStored, int SamplesPerPixel);
      
        /// <summary>
        /// Unlike djpeg, drle receives the output length nRawLen, so the 16 spare bytes
        /// DecompressRle allocates are not offered to it.
        /// </summary>
        [DllImport("Mivotix.Jpeg.dll", CharSet = CharSet.Ansi,
        CallingConvention = CallingConvention.Cdecl)]
        public static extern  int drle(byte[] lpRle, int nRleLen,  int nBytesPerSample,
                  byte[] lpRaw, int nRawLen, int PlanarConfiguration);
     
        public DcmDecoder()
        {

        }

        public int _dcmdjpeg(string inputFile, string outPutFile)
        {
            return dcmdjpeg(inputFile, outPutFile);
        }
        /// <summary>
        /// With ExeCall true the conversion runs as a child process. It reports 0 only on a zero
        /// exit code, and -1 on timeout, on a non-zero exit code, or on any exception such as the
        /// executable not being found. Otherwise the DLL result is returned as is.
        /// </summary>
        public int _dcmdrle(bool ExeCall, string inputFile, string outPutFile)
        {
            if(ExeCall==true)
            {
                try
                {
                    string FileName = "dcmdrle.exe";
                    int MaxRunTime = 30000;
                    ProcessStartInfo startInfo = new ProcessStartInfo(FileName);
                    startInfo.UseShellExecute = false;
                    startInfo.RedirectStandardError = true;
                    startInfo.CreateNoWindow = true;
                    // Both paths are quoted so that spaces and quote characters survive the
                    // child's command-line parsing.
                    startInfo.Arguments = QuoteArgument(inputFile) + " " + QuoteArgument(outPutFile);
                    using (Process p = Process.Start(startInfo))
                    {
                        //最多执行30秒, 超时则结束进程.
                        if (!p.WaitForExit(MaxRunTime))
                        {
                            p.Kill();
                            return -1;
                        }
                        if (p.ExitCode != 0)
                            return -1;
                    }
                }
                catch
                {
                    return -1;
                }
                return 0;
            }
            else
            {
                return dcmdrle(inputFile, outPutFile, false);
            }

        }

        /// <summary>
        /// Produces one argument in the quoting form that Windows command-line parsing reverses. A
        /// null or empty value becomes a pair of quotes, so the argument is not dropped. For
        /// example, a\"b becomes "a\\\"b".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "\"\"";

            StringBuilder sb = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char ch in value)
            {
                // Backslashes are only counted here, because how many to emit depends on whether a
                // quote, another character or the end of the string follows.
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }
                // Before a quote, each pending backslash is doubled and one more escapes the quote
                // itself. Before any other character, the backslashes are copied as they are.
                if (ch == '"')
                    sb.Append('\\', backslashes * 2 + 1);
                else
                    sb.Append('\\', backslashes);
                backslashes = 0;
                sb.Append(ch);
            }
            // Trailing backslashes are doubled so they do not escape the closing quote, e.g.
            // C:\dir\ becomes "C:\dir\\".
            sb.Append('\\', backslashes * 2);
            sb.Append('"');
            return sb.ToString();
        }
     
        public bool decode(string TransferSyntaxUID,string   inputFile, string outPutFile)
        {
            switch (TransferSyntaxUID)
            {
                case "1.2.840.10008.1.2.4.50":
                case "1.2.840.10008.1.2.4.51":
                case "1.2.840.10008.1.2.4.57":
                case "1.2.840.10008.1.2.4.70":
                case "1.2.840.10008.1.2.4.80":
                case "1.2.840.10008.1.2.4.81":
                case "1.2.840.10008.1.2.4.90":
                    return false ; 
                case "1.2.840.10008.1.2.4.91":
                    return false;
                case "1.2.840.10008.1.2.5":
                    return false;
                case "1.2.840.10008.1.2":
                case "1.2.840.10008.1.2.1":
                case "1.2.840.10008.1.2.1.99":
                case "1.2.840.10008.1.2.2":
                    return false;
                default:
                    return false;
                
            }                         
        }

        public byte[] DecompressJpg(Dataset ds, byte[] jpeg)
        {
            string PhotometricInterpretation = ds.GetString(HexTags.PhotometricInterpretation, "");
            int NumberOfFrames = ds.GetInt(Tags.NumberOfFrames, 1);

            int SamplesPerPixel = ds.GetInt(HexTags.SamplesPerPixel, 1);
            int PlanarConfiguration = ds.GetInt((uint)DcmTag.PlanarConfiguration, 0);
            int i_Rows = ds.GetInt(HexTags.Rows, 0);
            int i_Columns = ds.GetInt(HexTags.Columns, 0);

            int i_BitsAllocated = ds.GetInt(HexTags.BitsAllocated, 0);
            int i_BitsStored = ds.GetInt(HexTags.BitsStored, 0);

            // This value is really bytes per pixel. For example, 16-bit with 3 samples gives 6,
            // and 8-bit with 1 sample gives 1. Any other BitsAllocated keeps 2, without
            // multiplying by SamplesPerPixel.
            int nBytesPerSample = 2;

            if (i_BitsAllocated == 16)
            {
                nBytesPerSample = 2 * SamplesPerPixel;
            }
            else if (i_BitsAllocated == 12)
            {
                nBytesPerSample = 2 * SamplesPerPixel;
            }
            else if (i_BitsAllocated == 8)
            {
                nBytesPerSample = SamplesPerPixel;
            }
           
            // Sized for a single frame, e.g. 512 rows x 512 columns x 2 = 524288 bytes, plus 16
            // spare bytes. A missing Rows or Columns defaults to 0, which leaves a 16-byte buffer.
            int nRawLen = i_Columns * i_Rows * nBytesPerSample ;
            byte[] lpOutBuf = new byte[nRawLen+16];
        
            // The photometric interpretation reaches the native decoder as ASCII bytes.
            byte[] Photometric = Encoding.ASCII.GetBytes(PhotometricInterpretation);

            int iRet = djpeg(jpeg, jpeg.Length, lpOutBuf, Photometric,
            i_BitsAllocated, i_BitsStored, SamplesPerPixel);
            // A non-zero native result becomes a null return rather than an exception.
            if (iRet != 0)
                return null;

            return lpOutBuf;
        }

        /// <summary>
        /// Uses the same buffer sizing as DecompressJpg. The native drle call also receives the
        /// per-pixel byte count and the dataset's PlanarConfiguration to lay out the decoded bytes.
        /// </summary>
        public byte[] DecompressRle(Dataset ds, byte[] rle)
        {
            string PhotometricInterpretation = ds.GetString(HexTags.PhotometricInterpretation, "");
            int NumberOfFrames = ds.GetInt(Tags.NumberOfFrames, 1);
            int SamplesPerPixel = ds.GetInt(HexTags.SamplesPerPixel, 1);
            int PlanarConfiguration = ds.GetInt((uint)DcmTag.PlanarConfiguration, 0);
            int i_Rows = ds.GetInt(HexTags.Rows, 0);
            int i_Columns = ds.GetInt(HexTags.Columns, 0);

            int i_BitsAllocated = ds.GetInt(HexTags.BitsAllocated, 0);
            int i_BitsStored = ds.GetInt(HexTags.BitsStored, 0);

            int nBytesPerSample = 2;

            if (i_BitsAllocated == 16)
            {
                nBytesPerSample = 2 * SamplesPerPixel;
            }
            else if (i_BitsAllocated == 12)
            {
                nBytesPerSample = 2 * SamplesPerPixel;
            }
            else if (i_BitsAllocated == 8)
            {
                nBytesPerSample = SamplesPerPixel;
            }
            int nRawLen = i_Columns * i_Rows * nBytesPerSample ;
            byte[] lpOutBuf = new byte[nRawLen + 16];

            // Exceptions from the native call, such as a missing DLL or entry point, become a null
            // result, just like a non-zero return.
            try
            {
                if (drle(rle, rle.Length, nBytesPerSample,lpOutBuf,
                    nRawLen, PlanarConfiguration) != 0)
                    return null;
            }
            catch
            {
                return null;
        
            }
            return lpOutBuf;
        }

        public ArrayList GetFragmentData(Dataset ds)
        {
            ArrayList r = new ArrayList();
            // The cast throws if PixelData is not a FragmentElement. A missing element gives null,
            // and the following vm() call then throws.
            FragmentElement tag = (FragmentElement)ds.Get(HexTags.PixelData);
            int vm = tag.vm();
            for (int i = 0; i < vm; i++)
            {
                // Index 0 is never returned, so the list holds fragments only from index 1 onward.
                if (i == 0)
                {
                    continue;
                }
                else
                {
                    Mivotix.Dicom.Util.ByteBuffer bf =tag.GetDataFragment(i);

                    bf.FileSeekPos();
                    int length = bf.length();
                    byte[] data = bf.GetData();
                    // Null or zero-length fragments are dropped, so list positions need not match
                    // fragment indices.
                    if (data != null && length != 0) r.Add(data);
                }
            }
            return r;
        }
	
    }
}
