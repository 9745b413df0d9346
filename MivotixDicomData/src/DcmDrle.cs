/*
 * Pointer-based helpers for RLE pixel data. DecodeRleSegment expands one PackBits-style segment
 * into a buffer the caller supplies. UnswapDeepBit and UnswapRgb reorder a decoded buffer in
 * place, from separate byte planes into interleaved samples. Both reorder helpers build the result
 * in a temporary array, then copy it over the pinned input with RtlMoveMemory.
 */
using System;
using System.Runtime.InteropServices; 


namespace Mivotix.Dicom.Data
{
    public static class  DcmDrle
    {
       [DllImport("Kernel32.dll", EntryPoint = "RtlMoveMemory")]  
        private extern static void CopyMemory(IntPtr Destination  , IntPtr Source, int Length);         
        [DllImport("kernel32.dll", EntryPoint = "RtlFillMemory")]  
        private static extern void FillMemory(IntPtr Destination,uint size,byte fill);
      
        /// <summary>
        /// Treats the first half as high bytes and the second half as low bytes, and emits low then
        /// high for each sample. For example, H0 H1 L0 L1 becomes L0 H0 L1 H1.
        /// </summary>
        static public unsafe void  UnswapDeepBit(byte[]  alpRaw, int nRawLen)
        { 
             fixed (byte* pRaw = alpRaw)
             {
                 int nSamples=nRawLen/2;
                 byte  * lpHigh = pRaw;
                 byte  * lpLow = pRaw + nSamples;

                 byte[] buf=new byte[nRawLen];
                 fixed(byte* pout=buf)
                 {
                     byte* lp=pout;
                     for (int i = 0; i < nSamples; i++)
                     {
                         *lp++ = *lpLow++;
                         *lp++ = *lpHigh++;
                     }
                     CopyMemory((IntPtr)pRaw, (IntPtr)pout,nRawLen);
                 }
             }
        }
        /// <summary>
        /// Treats the buffer as three equal planes, red then green then blue, and interleaves them.
        /// For example, R0 R1 G0 G1 B0 B1 becomes R0 G0 B0 R1 G1 B1.
        /// </summary>
        static public unsafe void UnswapRgb(byte[] alpRaw, int nRawLen)
        {
            fixed (byte* pRaw = alpRaw)
            {
                int nSamples = nRawLen / 3;
                byte* lpRed = pRaw;
                byte* lpGreen = pRaw + nSamples;
                byte* lpBlue = pRaw + 2 * nSamples;

                byte[] buf = new byte[nRawLen];

                fixed (byte* pout = buf)
                {
                    var lp = pout;

                    for (int i = 0; i < nSamples; i++)
                    {
                        *(lp) = lpRed[i];
                        *(lp + 1) = lpGreen[i];
                        *(lp + 2) = lpBlue[i];
                        lp += 3;
                    }

                    CopyMemory((IntPtr)pRaw, (IntPtr)pout, nRawLen);
                }
            }
        }

        /// <summary>
        /// Returns the number of bytes decoded before any zero fill. Output never goes past
        /// nRawLen, and literal copies never read past nRleLen.
        /// </summary>
        static public unsafe int DecodeRleSegment(byte* lpRle, int nRleLen, byte* lpRaw, int nRawLen)
        {
            int nRawPos = 0;
            for (int i = 0; i < nRleLen; i++)
            {
                if (nRawPos >= nRawLen)
                    break;

                int nRunLength;

                // The header byte is read as signed. From 0 to 127 it starts a literal run of n+1
                // bytes, and from -1 to -127 it repeats the next byte 1-n times. A value of -128
                // matches neither branch and is skipped.
                int n = *(sbyte*)(lpRle + i);
                if (0 <= n && n <= 127)
                {
                    // For example, n=4 copies 5 bytes, cut down if less output room or fewer input
                    // bytes remain.
                    nRunLength = (n + 1) < (nRawLen - nRawPos) ? (n + 1) : (nRawLen - nRawPos);
                    if (nRunLength > nRleLen - i - 1)
                        nRunLength = nRleLen - i - 1;

                    int nstep8 = nRunLength;
                    unsafe
                    {
                        long* plp = (long*)(lpRaw + nRawPos);
                        long* plpn = (long*)(lpRle + i + 1);
                        // Copies 8-byte words while more than 8 bytes remain, then copies the last
                        // 1 to 8 bytes singly. For example, a run of 20 copies two words and then
                        // 4 bytes.
                        while (nstep8 > 8)
                        {
                            *plp++ = *plpn++;
                            nstep8 -= 8;
                        }
                        //short  end<8
                        byte* lastpm = lpRaw + nRawPos + nRunLength - nstep8;
                        byte* lastpn = lpRle + i + 1 + nRunLength - nstep8;

                        for (int j = 0; j < nstep8; j++)
                        {
                            *lastpm++ = *lastpn++;
                        }
                    }

                    nRawPos += nRunLength;
                    // Skips over the copied literal bytes, and the loop's own increment then lands
                    // on the next header.
                    i += nRunLength;
                }
                else if (-127 <= n && n <= -1)
                {
                    if (i + 1 >= nRleLen)
                        break;

                    // For example, n=-3 writes the fill byte 4 times.
                    nRunLength = (1 - n) < (nRawLen - nRawPos) ? (1 - n) : (nRawLen - nRawPos);

                    byte* lpData = lpRaw + nRawPos;
                    byte fill = *(lpRle + i + 1);
                    for (int j = 0; j < nRunLength; j++)
                    {
                        lpData[j] = fill;
                    }

                    nRawPos += nRunLength;
                    i++;
                }
            }

            // Zero-fills whatever a short or truncated segment did not reach, so the whole output
            // range holds defined bytes.
            if (nRawPos < nRawLen)
            {
                byte* lpRest = lpRaw + nRawPos;
                for (int j = 0; j < nRawLen - nRawPos; j++)
                {
                    lpRest[j] = 0;
                }
            }

            return nRawPos;
        }
	
    }
}
