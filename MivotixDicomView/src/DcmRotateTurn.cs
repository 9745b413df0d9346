/*
 * Rotates and mirrors the pixel buffer of one frame of a DICOM image, and keeps the combined
 * orientation in the image's rotateTurn value. RotateTurn stores the image and frame in fields and
 * picks a sample width from the photometric interpretation and bits allocated. It then uses the
 * current state and the requested mode to choose one private transform and the state that results.
 * Each transform checks that the buffer is big enough and copies the pixels into a new array in
 * the new order. It then writes back the buffer, Rows, Columns and pixel spacing, and sets
 * Rebuild. RotateTurnPoint reads only the stored state and the current sizes to map a single
 * point, and never touches pixel data.
 */
namespace Mivotix.Dicom.View
{
    /// <summary>
    /// 영상 회전, 상하, 좌우 반전을 구현하는 class
    /// </summary>
    public class DcmRotateTurn
    {
        /*****************************************************************************/
        /******************* 방향,상하좌우,회전 등을 위한 인덱스**********************/
        /*****************************************************************************/
        /*  0 : origin   1 : TB   2 : LR   3 : R90   4 : R180   5 : R270   6 : R90TB   7 : R270TB  */
        /*****************************************************************************/
        public const int ModeORG = 0;   //원본 영상
        /// <summary>
        /// These values serve both as the requests passed to RotateTurn and as the state kept in
        /// dcmDataImage.rotateTurn. They must stay distinct because each is a case label below. A
        /// value outside 0 to 7 matches no case, so RotateTurn changes nothing and RotateTurnPoint
        /// returns the point as given.
        /// </summary>
        public const int ModeTB = 1;    //상하 반전
        public const int ModeLR = 2;    //좌우 반전
        public const int ModeR90 = 3;   //90도 회전
        public const int ModeR180 = 4;  //180도 회전
        public const int ModeR270 = 5;  //270도 회전
        /// <summary>
        /// ModeR90TB and ModeR270TB are the two diagonal mirrors, and ModeR270TB is the plain
        /// transpose. Each is its own inverse, as the undo cases in RotateTurn show.
        /// </summary>
        public const int ModeR90TB = 6; //90도 회전 상하 반전
        public const int ModeR270TB = 7;//270도 회전 상하 반전




        /// <summary>
        /// These fields are set at the start of RotateTurn and read by the private transforms, so
        /// those transforms act only on the image and frame given in the latest call.
        /// </summary>
        private DcmDataImage dcmDataImage;
        /// <summary>
        /// Index into PixelList. Only this frame's buffer is replaced, while Rows, Columns,
        /// PixelSpacing and rotateTurn are read from and written to the image object itself.
        /// </summary>
        private int FrameIndex;
        /// <summary>
        /// Bits per pixel that the transforms work in: 8 and 16 are one grey sample, 24 is three
        /// 8-bit colour samples. It keeps its value between calls, so an interpretation or bit
        /// depth not matched below reuses the previous value, starting at 16.
        /// </summary>
        private int dataByte = 16;

        /// <summary>
        /// 영상의 회전을 처리함..
        /// </summary>
        /// <param name="dcmDataImage">회전시킬 영상을 가진 DcmDataImage 클래스의 인스턴스</param>
        /// <param name="rotateTurn">회전 상태값</param>
        /// <example>dcmDataImage.RotateTurn(DcmRotateTurn.ModeR90);</example>
        public void RotateTurn(DcmDataImage dcmDataImage, int FrameIndex, int rotateTurn)
        {

            // Stored before the null checks because FitsPixelData and the transforms take no
            // parameters and read these fields instead.
            this.dcmDataImage = dcmDataImage;
            this.FrameIndex = FrameIndex;
            // With no pixel list or no data for this frame, nothing changes, including rotateTurn.
            if (dcmDataImage.PixelList == null || dcmDataImage.PixelList[FrameIndex] == null)
            {

                return;
            }

            // Pick the sample width before any transform runs. The transforms use it for both the
            // fit check and the pointer stride.
            if (dcmDataImage.PhotometricInterpretation == "MONOCHROME1" || dcmDataImage.PhotometricInterpretation == "MONOCHROME2")
            {
                // Rotation only moves samples and never changes their values, so the two grey
                // interpretations are handled the same way here. The string compares are exact, so
                // any other spelling matches no branch.
                if (dcmDataImage.BitsAllocated == 8)
                {
                    dataByte = 8;
                }
                else if (dcmDataImage.BitsAllocated == 16)
                {
                    dataByte = 16;
                }
            }
            // RGB is always handled as three bytes per pixel, whatever BitsAllocated says.
            if (dcmDataImage.PhotometricInterpretation == "RGB")
            {
                // Setting 24 also makes FitsPixelData require three bytes per pixel, so an RGB
                // frame shorter than Rows × Columns × 3 bytes is left untouched.
                dataByte = 24;
            }
            // PALETTE COLOR samples are palette indices, so they are moved like grey samples of
            // the same width. No palette data is read or changed here.
            if (dcmDataImage.PhotometricInterpretation == "PALETTE COLOR")
            {
                if (dcmDataImage.BitsAllocated == 8)
                {
                    dataByte = 8;
                }
                else if (dcmDataImage.BitsAllocated == 16)
                {
                    dataByte = 16;
                }
            }

            // Outer switch is the current state, inner switch is the request. Each case applies
            // one pixel transform to the current buffer, then stores the state that results from
            // combining it with the old one.
            switch (dcmDataImage.rotateTurn)
            {
                // From the original state the request itself becomes the new state, so each inner
                // case applies the named transform and stores that same mode.
                case ModeORG: //원본영상
                    switch (rotateTurn)
                    {
                        // Already original, so no pixel work is done.
                        case ModeORG:
                            break;

                        case ModeTB: //반전
                            TB();//해당 methood를 호출하여 반전
                            // For example, a 4-wide, 3-high frame is still 4 × 3 after TB, and
                            // only the row order and the state change.
                            dcmDataImage.rotateTurn = ModeTB;
                            break;

                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;

                        case ModeR90:
                            // R90 swaps Rows and Columns on the image, so a later RotateTurnPoint
                            // call works with the swapped sizes.
                            R90();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;

                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeR180;
                            break;

                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;

                        case ModeR90TB:
                            // R90TB is one pass of its own rather than R90 followed by TB, so only
                            // one new buffer is allocated for this combined move.
                            R90TB();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;

                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;
                    }
                    break;

                // In the mirrored states, repeating the same mirror toggles back: TB then TB gives
                // ModeORG.
                case ModeTB: //상하반전
                    // The pixels are already flipped vertically here, so each request acts on the
                    // flipped buffer. The stored state is the composition of the old flip and the
                    // new move, not the request alone.
                    switch (rotateTurn)
                    {
                        // ModeORG and ModeTB behave the same here because a vertical flip undoes
                        // itself.
                        case ModeORG:
                            TB();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        case ModeLR:
                            LR();
                            // A vertical flip followed by a horizontal flip equals a 180° turn.
                            dcmDataImage.rotateTurn = ModeR180;
                            break;

                        case ModeR90:
                            R90();
                            // TB followed by a clockwise 90° is the same view as 270° then TB.
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;

                        // TB then a half turn leaves only a horizontal flip. For example, the
                        // top-left input pixel goes to the bottom-left and then to the top-right,
                        // which is where LR puts it.
                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;

                        // TB then 270° is the anti-diagonal mirror. Input (r, c) goes to
                        // (Rows−1−r, c) and then to (Columns−1−c, Rows−1−r), which matches R90TB.
                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;

                        // R90TB on top of TB ends as a 270° turn. For example, the input top-left
                        // pixel lands at the bottom-left of the turned frame, as R270 alone would
                        // put it.
                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;

                        // TB followed by the transpose is a clockwise quarter turn, so the state
                        // becomes ModeR90.
                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;
                    }
                    break;

                case ModeLR: //좌우반전
                    switch (rotateTurn)
                    {
                        // A horizontal mirror undoes itself, so both the ModeORG and the ModeLR
                        // requests apply LR once more and end at ModeORG.
                        case ModeORG:
                            LR();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // A horizontal flip then a vertical flip equals a half turn. This is the
                        // same result as TB then LR in the table above.
                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeR180;
                            break;

                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // LR then a clockwise 90° is the anti-diagonal mirror. For example, the
                        // top-left input pixel ends at the bottom-right of the turned frame, as
                        // with R90TB.
                        case ModeR90:
                            R90();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;

                        // LR then a half turn leaves only a vertical flip, so the state becomes
                        // ModeTB.
                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeTB;
                            break;

                        // LR then 270° is the plain transpose. Input (r, c) goes to (r,
                        // Columns−1−c) and then to (c, r).
                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;

                        // LR then the anti-diagonal mirror gives (c, Rows−1−r) for input (r, c),
                        // which is a clockwise quarter turn.
                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;

                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;
                    }
                    break;

                // In this state Rows and Columns already hold the turned sizes. Each transform
                // called here reads those sizes, so it acts on the turned frame.
                case ModeR90: //90도 회전
                    switch (rotateTurn)
                    {
                        // To undo a clockwise 90°, apply 270°. The ModeR270 case below therefore
                        // also ends at ModeORG.
                        case ModeORG:
                            R270();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // R90 then TB sends input (r, c) to (Columns−1−c, Rows−1−r), which is the
                        // anti-diagonal mirror stored as ModeR90TB.
                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;

                        // R90 then LR sends input (r, c) to (c, r), which is the transpose stored
                        // as ModeR270TB.
                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;

                        // Two clockwise quarter turns make a half turn. The sizes swap a second
                        // time, so Rows and Columns match the original again.
                        case ModeR90:
                            R90();
                            dcmDataImage.rotateTurn = ModeR180;
                            break;

                        // 90° plus 180° is 270° in total, and the sizes stay swapped.
                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;

                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // R90 followed by the anti-diagonal mirror leaves only a horizontal flip,
                        // so the state becomes ModeLR.
                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;

                        // R90 followed by the transpose leaves only a vertical flip, so the state
                        // becomes ModeTB.
                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeTB;
                            break;
                    }
                    break;

                // A half turn keeps the frame shape, so TB and LR here leave Rows and Columns as
                // they are, while the quarter-turn and diagonal requests swap them.
                case ModeR180: //180도 회전
                    switch (rotateTurn)
                    {
                        // A half turn is undone by another half turn, so both the ModeORG and the
                        // ModeR180 requests run R180 and end at ModeORG.
                        case ModeORG:
                            R180();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // A half turn plus a vertical flip leaves only a horizontal flip. The two
                        // mirror requests therefore swap roles here: TB stores ModeLR and LR
                        // stores ModeTB.
                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;

                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeTB;
                            break;

                        // 180° plus a clockwise 90° is 270° in total. The ModeR270 request below
                        // gives 90° in the same way, because 180° + 270° = 450°.
                        case ModeR90:
                            R90();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;

                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;

                        // A half turn followed by one diagonal mirror gives the other diagonal
                        // mirror.
                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;

                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;
                    }
                    break;

                // Quarter turns add up modulo 360°. For example, 270° + 90° returns to ModeORG,
                // and 270° + 270° gives ModeR180.
                case ModeR270: //270도 회전
                    switch (rotateTurn)
                    {
                        case ModeORG:
                            // Undo of 270° is one more clockwise 90°, the same as the ModeR90
                            // request below.
                            R90();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // R270 then TB sends input (r, c) to (Columns−1−c, r) and then to (c, r),
                        // which is the transpose stored as ModeR270TB.
                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;

                        // R270 then LR is the anti-diagonal mirror, so the state becomes
                        // ModeR90TB.
                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;

                        case ModeR90:
                            R90();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;

                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeR180;
                            break;

                        // R270 followed by the anti-diagonal mirror leaves only a vertical flip.
                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeTB;
                            break;

                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;
                    }
                    break;

                // In the diagonal mirror states, repeating the same mirror undoes it, the other
                // diagonal mirror gives a half turn, and a straight flip gives a quarter turn.
                case ModeR90TB: //90도 회전 상하 반전
                    switch (rotateTurn)
                    {
                        case ModeORG:
                            // R90TB applied to itself gives the identity, so it serves as its own
                            // undo. R270TB below works the same way.
                            R90TB();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // The anti-diagonal mirror then TB sends input (r, c) to (c, Rows−1−r),
                        // which is exactly a clockwise quarter turn.
                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;

                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;

                        // The anti-diagonal mirror then a clockwise 90° leaves only a vertical
                        // flip, so the state becomes ModeTB.
                        case ModeR90:
                            R90();
                            dcmDataImage.rotateTurn = ModeTB;
                            break;

                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeR270TB;
                            break;

                        // The anti-diagonal mirror then 270° leaves only a horizontal flip, so the
                        // state becomes ModeLR.
                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;

                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeR180;
                            break;
                    }
                    break;

                // In this state the pixels are transposed, with input (r, c) at (c, r). Applying
                // R270TB again undoes it, and R90TB on top gives a half turn.
                case ModeR270TB: //270도 회전 상하 반전
                    switch (rotateTurn)
                    {
                        case ModeORG:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;

                        // The transpose then TB sends input (r, c) to (Columns−1−c, r), which is a
                        // 270° turn.
                        case ModeTB:
                            TB();
                            dcmDataImage.rotateTurn = ModeR270;
                            break;

                        case ModeLR:
                            LR();
                            dcmDataImage.rotateTurn = ModeR90;
                            break;

                        // The transpose then a clockwise 90° sends input (r, c) to (r,
                        // Columns−1−c), which is a horizontal flip.
                        case ModeR90:
                            R90();
                            dcmDataImage.rotateTurn = ModeLR;
                            break;

                        case ModeR180:
                            R180();
                            dcmDataImage.rotateTurn = ModeR90TB;
                            break;

                        // The transpose then 270° leaves only a vertical flip, so the state
                        // becomes ModeTB.
                        case ModeR270:
                            R270();
                            dcmDataImage.rotateTurn = ModeTB;
                            break;

                        // The transpose then the anti-diagonal mirror is a half turn, the same
                        // result as the reverse order in the ModeR90TB table.
                        case ModeR90TB:
                            R90TB();
                            dcmDataImage.rotateTurn = ModeR180;
                            break;

                        case ModeR270TB:
                            R270TB();
                            dcmDataImage.rotateTurn = ModeORG;
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// 현재 프레임의 PixelData가 Rows x Columns 크기의 영상을 담을 수 있는지 확인
        /// </summary>
        private bool FitsPixelData()
        {
            // Guard against indexing past the buffer. Every transform reads Rows × Columns samples
            // by raw pointer, and nothing else bounds those reads.
            byte[] data = dcmDataImage.PixelList[FrameIndex].PixelData;
            // A null buffer means there is nothing to move. The calling transform then returns
            // before any field changes, so sizes and spacing keep their old values.
            if (data == null)
            {
                return false;
            }
            // Widened to long so the product cannot overflow int before the compare. For example,
            // 512 × 512 × 2 = 524288 bytes needed for 16-bit data.
            long columns = dcmDataImage.Columns;
            long rows = dcmDataImage.Rows;
            // Negative sizes are rejected here. A zero size passes, and the loops then copy
            // nothing.
            if (columns < 0 || rows < 0)
            {
                return false;
            }
            // dataByte / 8 is the bytes per pixel: 1, 2 or 3. Extra trailing bytes are allowed,
            // and they stay zero in the new buffer.
            return columns * rows * (dataByte / 8) <= data.Length;
        }

        /// <summary>
        /// 상하 반전 처리
        /// </summary>
        private unsafe void TB()
        {
            // Returning here leaves the buffer, Rows, Columns, PixelSpacing and Rebuild exactly as
            // they were, because nothing has been written yet.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;


            // The frame is looked up through the fields that RotateTurn stored, so it is the same
            // buffer that FitsPixelData just measured.
            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {
                return;
            }
            byte[] Data     = DcmDataPixel.PixelData;
            // A separate buffer of the same length is used because reading and writing in place
            // would overwrite rows not yet copied.
            byte[] bRot     = new byte[Data.Length];
            // The sizes come from the image object, not from the frame. They describe whichever
            // frame FrameIndex selects.
            int colunm      = dcmDataImage.Columns;
            int row         = dcmDataImage.Rows;
            // The spacing is captured only so it can be written back at the end. A flip keeps both
            // axes, so nothing is reversed here.
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;

            // TB keeps the frame shape, so the sizes written back at the end equal the ones read
            // here.
            int tempColumn = colunm;
            int tempRow = row;

            // dataByte picks the copy unit: one byte for 8, one ushort for 16, or three bytes per
            // pixel for 24.
            if (dataByte == 8)
            {
                // fixed pins both arrays, so the garbage collector cannot move them while the raw
                // pointers walk over them.
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        byte* targ_p = p02;

                        // The source row runs from the bottom up while the target pointer only
                        // moves forward, so the result is written top to bottom. For example, with
                        // Rows = 3, output row 0 is input row 2.
                        for (i = row - 1; i >= 0; i--)
                        {
                            // Each inner pass copies one whole source row in its own left-to-right
                            // order, so only the row order changes.
                            for (j = 0; j < colunm; j++)
                            {
                                *targ_p++ = *(sour_p + (i * colunm + j));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                // This is the same traversal as the 8-bit case with a wider element. For example,
                // one 512-wide row here moves 1024 bytes.
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        // 16-bit samples are copied as whole ushorts, so the index counts samples,
                        // not bytes.
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        for (i = row - 1; i >= 0; i--)
                        {
                            for (j = 0; j < colunm; j++)
                            {
                                *targ_p++ = *(sour_p + (i * colunm + j));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                // PlanarConfiguration 0 stores the three colour bytes of each pixel together
                // (interleaved). Any other value is treated as three whole planes one after
                // another.
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    // Interleaved layout: each pixel's three bytes sit side by side, so one source
                    // index covers all three and they are copied in order.
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            for (i = row - 1; i >= 0; i--)
                            {
                                for (j = 0; j < colunm; j++)
                                {
                                    // Byte offset of pixel (i, j) in interleaved data is (i ×
                                    // Columns + j) × 3. For example, with Columns = 4, pixel (1,
                                    // 2) starts at byte 18.
                                    int index = (i * colunm * 3) + (j * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Separate planes: all first samples, then all second samples, then all third
                    // samples, each plane Rows × Columns bytes long.
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            // Size of one plane in bytes. The second plane starts at size and the
                            // third at 2 × size, in both source and target.
                            int size = row * colunm;
                            // r1, g1 and b1 point at the first, second and third source planes,
                            // and the planes are written to the target in that same order.
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            // The first target plane starts at the beginning of the new buffer, so
                            // targ_p needs no offset.
                            byte* targ_p = p02;
                            // These are target plane pointers for the second and third planes.
                            // Each plane is written in the same order it is read.
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            // All three planes are read with one shared index, so a pixel's three
                            // samples stay at matching positions in every plane.
                            for (i = row - 1; i >= 0; i--)
                            {
                                for (j = 0; j < colunm; j++)
                                {
                                    int index = (i * colunm) + (j);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }

            // The frame now owns the new buffer. Setting Rebuild asks the owner to redraw from it.
            DcmDataPixel.PixelData = bRot;
            // Columns and Rows are written back even though TB leaves them unchanged. The turning
            // transforms use the same ending with swapped values.
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            // Rebuild is set last, after the buffer, sizes and spacing are all in place.
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 좌우 반전 처리
        /// </summary>
        private unsafe void LR()
        {
            // This is the same size check as in TB. LR also keeps Rows, Columns and spacing, so
            // only the column order changes.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;


            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {
                return;
            }
            byte[] Data     = DcmDataPixel.PixelData;
            byte[] bRot     = new byte[Data.Length];
            int colunm      = dcmDataImage.Columns;
            int row         = dcmDataImage.Rows;
            // The spacing is only carried through, because a horizontal mirror does not exchange
            // the axes.
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;


            int tempColumn = colunm;
            int tempRow = row;

            // The same width choice as in TB applies. Only the direction of the inner loop
            // differs.
            if (dataByte == 8)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        byte* targ_p = p02;

                        // Unlike TB, rows are taken top to bottom in their own order.
                        for (i = 0; i < row; i++)
                        {
                            // Rows are kept in order and columns are read right to left. For
                            // example, with Columns = 4, output (r, 0) is input (r, 3).
                            for (j = colunm - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (i * colunm + j));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                // The index counts ushort samples. For example, with Columns = 4, pixel (1, 3) is
                // sample 7, which starts at byte 14.
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        for (i = 0; i < row; i++)
                        {
                            for (j = colunm - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (i * colunm + j));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                // The planar layout test is the same as in TB: 0 means interleaved, and any other
                // value means separate planes.
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            for (i = 0; i < row; i++)
                            {
                                // Pixels are taken right to left, but each pixel's three bytes are
                                // copied in forward order, so the colour samples inside a pixel
                                // are not swapped.
                                for (j = colunm - 1; j >= 0; j--)
                                {
                                    // For example, with Columns = 4, row 0 starts with j = 3, so
                                    // bytes 9 to 11 are copied first.
                                    int index = (i * colunm * 3) + (j * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            // The plane size is Rows × Columns bytes. FitsPixelData has already
                            // made sure that three such planes fit in the buffer.
                            int size = row * colunm;
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            byte* targ_p = p02;
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            for (i = 0; i < row; i++)
                            {
                                // Each plane is mirrored with the same reversed column order, so
                                // the three planes stay aligned.
                                for (j = colunm - 1; j >= 0; j--)
                                {
                                    int index = (i * colunm) + (j);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }

            // The mirrored buffer replaces the old one, and the sizes go back unchanged.
            DcmDataPixel.PixelData = bRot;
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 시계방향으로 90도 회전 처리
        /// </summary>
        private unsafe void R90()
        {
            // The check runs before the spacing is reversed, so a frame that is too short keeps
            // its spacing order too.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;


            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {
                return;
            }
            byte[] Data     = DcmDataPixel.PixelData;
            byte[] bRot     = new byte[Data.Length];
            int colunm      = dcmDataImage.Columns;
            int row         = dcmDataImage.Rows;
            // This is the same array object as the image's PixelSpacing, not a copy, so the
            // Array.Reverse below acts on the image directly.
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;

            // The spacing has its two values assigned the other way round, to match the swapped
            // axes. Only an array of exactly two values is touched.
            if (KernelConvolutionSpacing != null)
            {
                if (KernelConvolutionSpacing.Length == 2)
                {
                    // KernelConvolutionSpacing is the same array as dcmDataImage.PixelSpacing, so
                    // the two values trade places in place.
                    System.Array.Reverse(KernelConvolutionSpacing);
                }
            }

            // Width and height trade places. For example, a 4-wide, 3-high frame becomes 3 wide
            // and 4 high.
            int tempColumn = row;
            int tempRow = colunm;

            // The outer loop walks source columns and the inner loop walks rows, so the loop
            // bounds match the old sizes even though the output uses the new ones.
            if (dataByte == 8)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        // targ_p only moves forward, so output rows are filled one after another
                        // in the new width, which is the old row count.
                        byte* targ_p = p02;

                        //X축으로 회전
                        for (i = 0; i < colunm; i++)
                        {
                            // Each input column becomes one output row, read bottom to top. For
                            // example, with Rows = 3, output row 0 is input (2,0), (1,0), (0,0).
                            for (j = row - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                // This is the same column-wise read as the 8-bit case, with one ushort per sample.
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        //X축으로 회전
                        for (i = 0; i < colunm; i++)
                        {
                            for (j = row - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                // Both planar layouts are read column by column, like the grey cases.
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            //X축으로 회전
                            for (i = 0; i < colunm; i++)
                            {
                                for (j = row - 1; j >= 0; j--)
                                {
                                    // For example, with Columns = 4, the pixel at row 2, column 1
                                    // starts at byte (2 × 4 × 3) + (1 × 3) = 27.
                                    int index = (j * colunm * 3) + (i * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            // Rows × Columns is the same before and after the swap, so the target
                            // planes start at the same offsets as the source planes.
                            int size = row * colunm;
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            byte* targ_p = p02;
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            //X축으로 회전
                            for (i = 0; i < colunm; i++)
                            {
                                for (j = row - 1; j >= 0; j--)
                                {
                                    // Within a plane the index is the plain sample position, with
                                    // no factor of 3.
                                    int index = (j * colunm) + (i);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }

            DcmDataPixel.PixelData = bRot;
            // From here on Columns holds the old row count. RotateTurnPoint and the next transform
            // read these swapped values.
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            // The same array goes back; Array.Reverse has already exchanged its two values.
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 시계방향으로 180도 회전 처리
        /// </summary>
        private unsafe void R180()
        {
            // A half turn keeps the shape and both axes, so this transform has no spacing step and
            // no size swap.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;

            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {
                return;
            }
            byte[] Data     = DcmDataPixel.PixelData;
            byte[] bRot     = new byte[Data.Length];
            int colunm      = dcmDataImage.Columns;
            int row         = dcmDataImage.Rows;
            // The spacing is not reversed, because the x and y axes end up along the same
            // directions as before.
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;

            int tempColumn = colunm;
            int tempRow = row;

            if (dataByte == 8)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        byte* targ_p = p02;

                        // Reading the whole buffer backwards pixel by pixel gives the 180° result.
                        // For 24-bit data the three bytes inside a pixel keep their order.
                        for (i = row - 1; i >= 0; i--)
                        {
                            for (j = colunm - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (i * colunm + j));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        // The ushort traversal is the same full reverse as the 8-bit case.
                        for (i = row - 1; i >= 0; i--)
                        {
                            for (j = colunm - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (i * colunm + j));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            // In interleaved data, reversing by pixel rather than by byte is what
                            // keeps each pixel's colour order.
                            for (i = row - 1; i >= 0; i--)
                            {
                                for (j = colunm - 1; j >= 0; j--)
                                {
                                    int index = (i * colunm * 3) + (j * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            int size = row * colunm;
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            byte* targ_p = p02;
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            // Each plane is reversed on its own. Reversing the whole planar buffer
                            // in one pass would also put the planes in reverse order.
                            for (i = row - 1; i >= 0; i--)
                            {
                                for (j = colunm - 1; j >= 0; j--)
                                {
                                    int index = (i * colunm) + (j);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }

            DcmDataPixel.PixelData = bRot;
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 시계방향으로 270도 회전 처리
        /// </summary>
        private unsafe void R270()
        {
            // As in R90, the size check comes before the spacing swap, so nothing changes when the
            // frame is too short.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;


            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {
                return;
            }
            byte[] Data = DcmDataPixel.PixelData;
            byte[] bRot = new byte[Data.Length];
            int colunm = dcmDataImage.Columns;
            int row = dcmDataImage.Rows;
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;

            // A quarter turn in either direction exchanges the axes, so the spacing is reversed
            // just as in R90.
            if (KernelConvolutionSpacing != null)
            {
                if (KernelConvolutionSpacing.Length == 2)
                {
                    System.Array.Reverse(KernelConvolutionSpacing);
                }
            }

            // For example, a 4-wide, 3-high frame becomes 3 wide and 4 high, the same shape change
            // as in R90.
            int tempColumn = row;
            int tempRow = colunm;


            if (dataByte == 8)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        byte* targ_p = p02;

                        // The last input column becomes the first output row, read top to bottom.
                        for (i = colunm - 1; i >= 0; i--)
                        {
                            // For example, with Rows = 3 and Columns = 4, output row 0 is input
                            // (0,3), (1,3), (2,3).
                            for (j = 0; j < row; j++)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        // This is the same column-wise read from the right, one ushort per sample.
                        for (i = colunm - 1; i >= 0; i--)
                        {
                            for (j = 0; j < row; j++)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            for (i = colunm - 1; i >= 0; i--)
                            {
                                for (j = 0; j < row; j++)
                                {
                                    // For example, with Columns = 4, the pixel at row 1, column 3
                                    // starts at byte (1 × 4 × 3) + (3 × 3) = 21.
                                    int index = (j * colunm * 3) + (i * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            int size = row * colunm;
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            byte* targ_p = p02;
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            // Each plane is turned with the same loop order, so the three planes
                            // stay aligned.
                            for (i = colunm - 1; i >= 0; i--)
                            {
                                for (j = 0; j < row; j++)
                                {
                                    int index = (j * colunm) + (i);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }

            // The turned buffer and swapped sizes go back on the image, together with the already
            // reversed spacing.
            DcmDataPixel.PixelData = bRot;
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 시계방향으로 90도와 상하반전 회전 처리
        /// </summary>
        private unsafe void R90TB()
        {
            // This size check comes before the spacing swap, as in the other turning transforms.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;


            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {

                return;
            }
            byte[] Data     = DcmDataPixel.PixelData;
            byte[] bRot     = new byte[Data.Length];
            int colunm      = dcmDataImage.Columns;
            int row         = dcmDataImage.Rows;
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;

            // The diagonal mirror also exchanges the axes, so the spacing is reversed as it is for
            // a rotation.
            if (KernelConvolutionSpacing != null)
            {
                if (KernelConvolutionSpacing.Length == 2)
                {
                    System.Array.Reverse(KernelConvolutionSpacing);
                }
            }

            // The sizes swap as for a quarter turn, so a 4 × 3 frame becomes 3 × 4.
            int tempColumn = row;
            int tempRow = colunm;

            if (dataByte == 8)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        byte* targ_p = p02;

                        // Both loops run backwards. For example, with Rows = 3 and Columns = 4,
                        // output row 0 is input column 3 from row 2 up to row 0.
                        for (i = colunm - 1; i >= 0; i--)
                        {
                            for (j = row - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        // This is the same fully backward column walk with one ushort per sample.
                        for (i = colunm - 1; i >= 0; i--)
                        {
                            for (j = row - 1; j >= 0; j--)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            for (i = colunm - 1; i >= 0; i--)
                            {
                                for (j = row - 1; j >= 0; j--)
                                {
                                    // Pixels go in reversed column and row order, while each
                                    // pixel's three bytes are still copied forward.
                                    int index = (j * colunm * 3) + (i * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            int size = row * colunm;
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            byte* targ_p = p02;
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            // All three planes share this reversed walk, so their samples stay
                            // aligned.
                            for (i = colunm - 1; i >= 0; i--)
                            {
                                for (j = row - 1; j >= 0; j--)
                                {
                                    int index = (j * colunm) + (i);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }

            // The new buffer, swapped sizes and reversed spacing are written back, and Rebuild is
            // set.
            DcmDataPixel.PixelData = bRot;
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 시계방향으로 270도와 상하반전 회전 처리
        /// </summary>
        private unsafe void R270TB()
        {
            // This size check comes before the spacing swap, as in the other turning transforms.
            if (!FitsPixelData())
            {
                return;
            }
            DcmDataPixel DcmDataPixel;
            int i, j;


            DcmDataPixel = dcmDataImage.PixelList[FrameIndex];
            if (DcmDataPixel.PixelData == null)
            {

                return;
            }
            byte[] Data     = DcmDataPixel.PixelData;
            byte[] bRot     = new byte[Data.Length];
            int colunm      = dcmDataImage.Columns;
            int row         = dcmDataImage.Rows;
            float[] KernelConvolutionSpacing = dcmDataImage.PixelSpacing;

            // The transpose exchanges the axes, so the spacing is reversed here as well.
            if (KernelConvolutionSpacing != null)
            {
                if (KernelConvolutionSpacing.Length == 2)
                {
                    System.Array.Reverse(KernelConvolutionSpacing);
                }
            }

            // The sizes swap, so Columns becomes the old row count and Rows the old column count.
            int tempColumn = row;
            int tempRow = colunm;

            if (dataByte == 8)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        byte* sour_p = p01;
                        byte* targ_p = p02;

                        // Input column i becomes output row i in the same top-to-bottom order.
                        for (i = 0; i < colunm; i++)
                        {
                            for (j = 0; j < row; j++)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 16)
            {
                fixed (byte* p01 = Data)
                {
                    fixed (byte* p02 = bRot)
                    {
                        ushort* sour_p = (ushort*)p01;
                        ushort* targ_p = (ushort*)p02;

                        // The ushort transpose uses the same loops as the 8-bit case.
                        for (i = 0; i < colunm; i++)
                        {
                            for (j = 0; j < row; j++)
                            {
                                *targ_p++ = *(sour_p + (j * colunm + i));
                            }
                        }
                    }
                }
            }
            else if (dataByte == 24)
            {
                if (dcmDataImage.PlanarConfiguration == 0)
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            byte* sour_p = p01;
                            byte* targ_p = p02;

                            // Output (i, j) is input (j, i). For example, input row 2, column 1
                            // lands at output row 1, column 2.
                            for (i = 0; i < colunm; i++)
                            {
                                for (j = 0; j < row; j++)
                                {
                                    // For example, with Columns = 4, the pixel at row 2, column 1
                                    // starts at byte 24 + 3 = 27.
                                    int index = (j * colunm * 3) + (i * 3);
                                    *targ_p++ = *(sour_p + index);
                                    *targ_p++ = *(sour_p + index + 1);
                                    *targ_p++ = *(sour_p + index + 2);
                                }
                            }
                        }
                    }
                }
                else
                {
                    fixed (byte* p01 = Data)
                    {
                        fixed (byte* p02 = bRot)
                        {
                            int size = row * colunm;
                            byte* r1 = p01;
                            byte* g1 = p01 + size;
                            byte* b1 = p01 + size + size;
                            byte* targ_p = p02;
                            byte* r2 = p02 + size;
                            byte* g2 = p02 + size + size;

                            // Each plane is transposed on its own with the same loop, so the three
                            // planes stay aligned.
                            for (i = 0; i < colunm; i++)
                            {
                                for (j = 0; j < row; j++)
                                {
                                    int index = (j * colunm) + (i);
                                    *targ_p++ = *(r1 + index);
                                    *r2++ = *(g1 + index);
                                    *g2++ = *(b1 + index);
                                }
                            }
                        }
                    }
                }
            }
            
            // The transposed buffer and swapped sizes replace the old ones on the image.
            DcmDataPixel.PixelData = bRot;
            dcmDataImage.Columns = tempColumn;
            dcmDataImage.Rows = tempRow;
            dcmDataImage.PixelSpacing = KernelConvolutionSpacing;
            dcmDataImage.Rebuild = true;
        }

        /// <summary>
        /// 2D상의의 한 점에대한 회전, 상하ㅘ 좌우, 반전 등에 의한 좌표값을 리턴한다.
        /// </summary>
        /// <param name="dcmDataImage">회전시킬 영상을 가진 DcmDataImage 클래스의 인스턴스</param>
        /// <param name="p">좌표</param>
        /// <returns>회전, 상하ㅘ 좌우, 반전 등이 반영된 좌표</returns>
        public System.Drawing.PointF RotateTurnPoint(DcmDataImage dcmDataImage, System.Drawing.PointF p)
        {
            // The (int) casts truncate toward zero, so fractions are dropped. For example, 2.7
            // becomes 2 and -0.5 becomes 0.
            System.Drawing.Point newpoint = RotateTurnPoint(dcmDataImage, (int)p.X, (int)p.Y);
            // The result is whole numbers stored as floats, so any sub-pixel part of the input is
            // lost.
            return (new System.Drawing.PointF(newpoint.X, newpoint.Y));
        }
        /// <summary>
        /// This overload passes the coordinates straight through, so no truncation happens.
        /// </summary>
        public System.Drawing.Point RotateTurnPoint(DcmDataImage dcmDataImage, System.Drawing.Point p)
        {
            return RotateTurnPoint(dcmDataImage, p.X, p.Y);
        }
        /// <summary>
        /// Maps a point through the stored orientation. Rows and Columns are the current, already
        /// swapped sizes. Points are not range-checked, so points outside the image map outside it.
        /// </summary>
        public System.Drawing.Point RotateTurnPoint(DcmDataImage dcmDataImage, int x, int y)
        {
            int buffer;

            // Only the stored state and the current Rows and Columns are read. Unlike RotateTurn,
            // this does not set the class fields or change any pixels.
            switch (dcmDataImage.rotateTurn)
            {
                case ModeORG:    //원본영상
                    break;

                case ModeTB: //상하반전
                    // Mirror on the last row index. For example, with Rows = 3, y = 0 becomes 2.
                    y = (dcmDataImage.Rows - y - 1);
                    break;

                case ModeLR: //좌우반전
                    // For example, with Columns = 4, x = 0 becomes 3 and x = 3 becomes 0, while y
                    // stays as it is.
                    x = (dcmDataImage.Columns - x - 1);
                    break;

                case ModeR90: //90도 회전
                    // The turned states first swap x and y, then mirror on the current size. For
                    // example, with Columns = 4 in ModeR90, (1, 2) becomes (2, 1) and then (1, 1).
                    buffer = x;
                    x = y;
                    y = buffer;

                    // Only x is mirrored after the swap, using the current width.
                    x = dcmDataImage.Columns - x - 1;
                    break;

                case ModeR180: //180도 회전
                    // Both axes are mirrored. For example, with Rows = 3 and Columns = 4, (0, 0)
                    // becomes (3, 2).
                    y = (dcmDataImage.Rows    - y - 1);
                    x = (dcmDataImage.Columns - x - 1);
                    break;

                case ModeR270: //270도 회전
                    // For example, in ModeR270 with Rows = 4, (1, 2) swaps to (2, 1), and then y
                    // becomes 4 − 1 − 1 = 2, giving (2, 2).
                    buffer = x;
                    x = y;
                    y = buffer;

                    y = (dcmDataImage.Rows - y - 1);
                    break;

                case ModeR90TB: //90도 회전 상하 반전
                    buffer = x;
                    x = y;
                    y = buffer;

                    // Both axes are mirrored after the swap. For example, with Rows = 4 and
                    // Columns = 3, (1, 2) swaps to (2, 1) and then becomes (0, 2).
                    y = (dcmDataImage.Rows - y - 1);
                    x = dcmDataImage.Columns - x - 1;
                    break;

                // The transpose state needs only the swap, with no mirroring.
                case ModeR270TB: //270도 회전 상하 반전
                    buffer = x;
                    x = y;
                    y = buffer;
                    break;

            }
            return new System.Drawing.Point(x, y);
        }
    }

}
