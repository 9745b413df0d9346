/*
 * Computes and draws a reference line showing where the plane of one DICOM slice (dst) crosses the
 * image on screen (src). CalcSliceLine loads src's position, orientation and pixel spacing into
 * the scout fields and dst's into the image fields. It then projects dst's four corners and four
 * edge midpoints into src pixel coordinates and stores them in the box and axis fields.
 * DrawSliceLine only reads the stored axis fields, so it reflects whichever CalcSliceLine call
 * last reached the projection step. CalcOrientation also writes the scout orientation fields, so
 * those fields act as shared scratch state.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Mivotix.Dicom.View
{
    public class DcmSliceLine
    {
        /// <summary>
        /// Geometry of the reference image the line is drawn on (src): origin, row and column
        /// direction cosines, pixel spacing, size in pixels and the physical extent derived from
        /// them.
        /// </summary>
        private bool _mScoutValid;

        private float _mScoutx;
        private float _mScouty;
        private float _mScoutz;

        private float _mScoutRowCosx;
        private float _mScoutRowCosy;
        private float _mScoutRowCosz;
        private float _mScoutColCosx;
        private float _mScoutColCosy;
        private float _mScoutColCosz;

        private float _mScoutxSpacing;
        private float _mScoutySpacing;

        private float _mScoutRowLen;
        private float _mScoutColLen;

        private int _mScoutRows;
        private int _mScoutCols;



        /// <summary>
        /// Geometry of the slice whose plane is drawn as a line (dst), with the same layout as the
        /// scout fields.
        /// </summary>
        private bool _mImgValid;

        private float _mImgx;
        private float _mImgy;
        private float _mImgz;

        private float _mImgRowCosx;
        private float _mImgRowCosy;
        private float _mImgRowCosz;
        private float _mImgColCosx;
        private float _mImgColCosy;
        private float _mImgColCosz;

        private float _mImgxSpacing;
        private float _mImgySpacing;

        private float _mImgRowLen;
        private float _mImgColLen;

        private int _mImgRows;
        private int _mImgCols;

        /// <summary>
        /// Normal of the scout plane, the cross product of the scout row and column cosines. It is
        /// the third axis used by rotateImage.
        /// </summary>
        private float _mNrmCosX;
        private float _mNrmCosY;
        private float _mNrmCosZ;

        /// <summary>
        /// Corners of dst projected into scout pixel coordinates: upper-left, upper-right,
        /// lower-left, lower-right, in dst's own row and column order.
        /// </summary>
        private int _mBoxUlx;
        private int _mBoxUly;
        private int _mBoxUrx;
        private int _mBoxUry;
        private int _mBoxLlx;
        private int _mBoxLly;
        private int _mBoxLrx;
        private int _mBoxLry;

        /// <summary>
        /// Midpoints of dst's four edges in scout pixel coordinates; top-bottom and left-right are
        /// the two candidate segments for the drawn line.
        /// </summary>
        private int _mAxisTopx;
        private int _mAxisTopy;
        private int _mAxisLeftx;
        private int _mAxisLefty;
        private int _mAxisBottomx;
        private int _mAxisBottomy;
        private int _mAxisRightx;
        private int _mAxisRighty;

        //原始的
        DcmDataImage src;
        //希望转换成的
        DcmDataImage dst;

        /// <summary>
        /// Copied from src on each CalcSliceLine call.
        /// </summary>
        int rotateTurn;

        /// <summary>
        /// 依据ImageOrientation，得到当前切片的Orientation
        /// </summary>
        /// <returns>0：无效 1：横切面 2：冠切面 3：矢状面</returns>
        public int CalcOrientation(DcmDataImage img)
        {
            // Returns 0 for a missing image, a missing or short orientation, or no matching plane.
            if (img == null)
            {
                return 0;
            }

            float[] vImgOrientation = img.ImageOrientation;

            if (vImgOrientation == null || vImgOrientation.Length == 0)
            {
                return 0;
            }

            // Loads the orientation into the scout fields, so calling this overwrites the scout
            // row and column cosines as a side effect.
            if (!setScoutOrientation(vImgOrientation))
            {
                return 0;
            }

            // The checks run in order and the first match wins. Axial 1,0,0,0,1,0 has both z parts
            // at 0, giving 1. Coronal 1,0,0,0,0,-1 fails on z (column z is -1), then both y parts
            // are 0, giving 2. Sagittal 0,1,0,0,0,-1 fails on z and on y (row y is 1), then both x
            // parts are 0, giving 3.
            if (_mScoutRowCosz <= 0.5f && _mScoutRowCosz >= -0.5f && _mScoutColCosz <= 0.5f && _mScoutColCosz >= -0.5f)
            {
                return 1;
            }

            if (_mScoutRowCosy <= 0.5f && _mScoutRowCosy >= -0.5f && _mScoutColCosy <= 0.5f && _mScoutColCosy >= -0.5f)
            {
                return 2;
            }

            if (_mScoutRowCosx <= 0.5f && _mScoutRowCosx >= -0.5f && _mScoutColCosx <= 0.5f && _mScoutColCosx >= -0.5f)
            {
                return 3;
            }


            return 0;
        }

        /// <summary>
        /// 角平分参考切片线
        /// </summary>
        /// <param name="src">旧图片</param>
        /// <param name="dst">切片线图片</param>
        public bool CalcSliceLine(DcmDataImage src, DcmDataImage dst)
        {
            // Stored before any check so DrawSliceLine can pass src to RotateTurnPoint later, even
            // when this call returns false.
            this.src = src;
            this.dst = dst;

            bool bRes = false;

            if (src == null || dst == null)
            {
                return false;
            }

            //如果两张图片的切面一样，则让旧图片原样输出即可，不需要计算
            if (CalcOrientation(src) == CalcOrientation(dst))
            {
                // Two slices in the same plane give no crossing line. This branch also catches
                // both slices being invalid, since 0 equals 0.
                return false;
            }

            rotateTurn = src.rotateTurn;

            #region 得到原有图片的各个信息，并进入计算

            float[] vImgPosition = src.ImagePosition;
            float[] vImgOrientation = src.ImageOrientation;
            float[] vPixelSpacing = src.PixelSpacing;
            // A turned view holds swapped spacing; position and orientation are un-turned, so the
            // spacing is taken from the data set.
            if (src.dataset != null)
                vPixelSpacing = src.dataset.GetFloats((uint)Mivotix.Dicom.Data.DcmTag.PixelSpacing);
            int vRows = src.Rows;
            int vCols = src.Columns;

            #endregion

            #region 获得切片线图片的各个信息

            float[] vDstImgPosition = dst.ImagePosition;
            float[] vDstImgOrientation = dst.ImageOrientation;
            float[] vDstPixelSpacing = dst.PixelSpacing;
            int vDstRows = dst.Rows;
            int vDstCols = dst.Columns;

            #endregion

            // The && chain short-circuits, so a failing setter stops the later ones. The
            // orientation set here replaces what the two CalcOrientation calls above left in the
            // scout fields, which was dst's orientation from the second call.
            if (vImgPosition != null && vImgOrientation != null && vPixelSpacing != null &&
                setScoutPosition(vImgPosition) && setScoutOrientation(vImgOrientation) && setScoutSpacing(vPixelSpacing))
            {
                _mScoutRows = vRows;
                _mScoutCols = vCols;

                setScoutDimensions();

                // bRes becomes true only here, and only when the scout normal passes checkVector.
                // A failure on the scout side therefore leaves it false.
                bRes = normalizeScout();

            }

            // A failure on the dst side forces false even when the scout side succeeded.
            if (vDstImgPosition != null && vDstImgOrientation != null && vDstPixelSpacing != null &&
                setImgPosition(vDstImgPosition) && setImgOrientation(vDstImgOrientation) && setImgSpacing(vDstPixelSpacing))
            {
                _mImgRows = vDstRows;
                _mImgCols = vDstCols;

                setImgDimensions();
            }
            else
            {
                bRes = false;
            }


            // The box and the axis points are computed only when both images have their geometry
            // and the normal check passes. Otherwise the previous box and axis values stay.
            if (bRes)
            {
                calculateBoundingBox();
                calculateAxisPoints();
            }

            return bRes;

        }

        /// <summary>
        /// 获得BoundingBox
        /// </summary>
        private bool getBoundingBox(ref int Ulx, ref int Uly, ref int Urx, ref int Ury, ref int Llx, ref int Lly, ref int Lrx, ref int Lry)
        {
            // Copies out the last values stored by calculateBoundingBox; the return value is
            // always true.
            Ulx = _mBoxUlx;
            Uly = _mBoxUly;
            Urx = _mBoxUrx;
            Ury = _mBoxUry;
            Llx = _mBoxLlx;
            Lly = _mBoxLly;
            Lrx = _mBoxLrx;
            Lry = _mBoxLry;

            return true;
        }

        /// <summary>
        /// 获得四个轴点
        /// </summary>
        private bool getAxisPoints(ref int TopX, ref int TopY, ref int BottomX, ref int BottomY, ref int LeftX, ref int LeftY, ref int RightX, ref int RightY)
        {
            // Copies out the last values stored by calculateAxisPoints; the return value is always
            // true.
            TopX    = _mAxisTopx;
            TopY    = _mAxisTopy;
            BottomX = _mAxisBottomx;
            BottomY = _mAxisBottomy;
            LeftX   = _mAxisLeftx;
            LeftY   = _mAxisLefty;
            RightX  = _mAxisRightx;
            RightY  = _mAxisRighty;

            return true;
        }

        /// <summary>
        /// 从\分隔符将字符串转换为Float
        /// </summary>
        private float[] SplitStrToFloat(string Pos,int SplitNum)
        {
            //分隔符
            string[] array = Pos.Split('\\');
            // Each backslash-separated piece becomes one float, and float.Parse throws on a piece
            // that is not a number. The result length follows the string, not SplitNum.
            float[] floatArray = new float[array.Length];

            for (int i = 0; i < array.Length; i++)
            {
                floatArray[i] = float.Parse(array[i]);
            }

            return floatArray;
        }

        private bool setScoutPosition(float[] Pos)
        {
            // DICOM Image Position needs x, y and z. A shorter array clears all scout fields,
            // including the orientation.
            if (Pos.Length < 3)
            {
                clearScout();
                return false;
            }

            // Patient-space coordinates of the first transmitted pixel, which is the origin of the
            // scout pixel grid.
            _mScoutx = Pos[0];
            _mScouty = Pos[1];
            _mScoutz = Pos[2];

            _mScoutValid = true;

            return true;
        }

        /// <summary>
        /// 设定切片线旋转的方向
        /// </summary>
        private bool setScoutOrientation(float[] Pos)
        {
            // Six values are needed: three row cosines, then three column cosines.
            if (Pos.Length < 6)
            {
                clearScout();
                return false;
            }

            _mScoutRowCosx = Pos[0];
            _mScoutRowCosy = Pos[1];
            _mScoutRowCosz = Pos[2];
            _mScoutColCosx = Pos[3];
            _mScoutColCosy = Pos[4];
            _mScoutColCosz = Pos[5];

            // If the check fails, clearScout zeroes both the orientation and the position.
            _mScoutValid = checkScoutVector();

            if (!_mScoutValid)
            {
                clearScout();
            }

            return true;
        }

        private bool setImgPosition(float[] Pos)
        {
            // Mirrors setScoutPosition for the dst slice.
            if (Pos.Length < 3)
            {
                clearImg();
                return false;
            }

            _mImgx = Pos[0];
            _mImgy = Pos[1];
            _mImgz = Pos[2];

            _mImgValid = true;

            return true;
        }

        /// <summary>
        /// 设定切片线图片的方向
        /// </summary>
        private bool setImgOrientation(float[] Pos)
        {
            // Mirrors setScoutOrientation for the dst slice.
            if (Pos.Length < 6)
            {
                clearImg();
                return false;
            }

            _mImgRowCosx = Pos[0];
            _mImgRowCosy = Pos[1];
            _mImgRowCosz = Pos[2];
            _mImgColCosx = Pos[3];
            _mImgColCosy = Pos[4];
            _mImgColCosz = Pos[5];

            _mImgValid = checkImgVector();

            if (!_mImgValid)
            {
                clearImg();
            }

            return true;
        }

        private bool checkScoutVector()
        {
            bool isCalcSuc = true;

            isCalcSuc = checkVector(_mScoutRowCosx, _mScoutRowCosy, _mScoutRowCosz);
            isCalcSuc = checkVector(_mScoutColCosx, _mScoutColCosy, _mScoutColCosz);

            return isCalcSuc;
        }

        private bool checkImgVector()
        {
            bool isCalcSuc = true;

            isCalcSuc = checkVector(_mImgRowCosx, _mImgRowCosy, _mImgRowCosz);
            isCalcSuc = checkVector(_mImgColCosx, _mImgColCosy, _mImgColCosz);

            return isCalcSuc;
        }

        private void clearScout()
        {
            // Zeroes the orientation and position and marks the scout invalid. Spacing, dimensions
            // and the normal are left unchanged.
            _mScoutRowCosx = 0;
            _mScoutRowCosy = 0;
            _mScoutRowCosz = 0;
            _mScoutColCosx = 0;
            _mScoutColCosy = 0;
            _mScoutColCosz = 0;
            _mScoutx = 0;
            _mScouty = 0;
            _mScoutz = 0;

            _mScoutValid = false;
        }

        private void clearImg()
        {
            // Zeroes the dst orientation and position and marks it invalid. Spacing and dimensions
            // are left unchanged.
            _mImgRowCosx = 0;
            _mImgRowCosy = 0;
            _mImgRowCosz = 0;
            _mImgColCosx = 0;
            _mImgColCosy = 0;
            _mImgColCosz = 0;
            _mImgx = 0;
            _mImgy = 0;
            _mImgz = 0;

            _mImgValid = false;
        }

        /// <summary>
        /// 检查旋转方向矩阵
        /// </summary>
        private bool checkVector(float CosX, float CosY, float CosZ)
        {
            if (Math.Abs(CosX * CosX + CosY * CosY + CosZ * CosZ - 1) < 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 计算基准图像的法向量
        /// </summary>
        private bool normalizeScout()
        {
            // Cross product row × col. For axial row 1,0,0 and column 0,1,0 it gives 0,0,1,
            // pointing along z.
            _mNrmCosX = _mScoutRowCosy * _mScoutColCosz - _mScoutRowCosz * _mScoutColCosy;
            _mNrmCosY = _mScoutRowCosz * _mScoutColCosx - _mScoutRowCosx * _mScoutColCosz;
            _mNrmCosZ = _mScoutRowCosx * _mScoutColCosy - _mScoutRowCosy * _mScoutColCosx;

            return checkVector(_mNrmCosX, _mNrmCosY, _mNrmCosZ);
        }

        private bool setScoutSpacing(float[] Spacing)
        {
            // DICOM Pixel Spacing holds the row spacing (between rows, the y step) first and the
            // column spacing (the x step) second. The assignments below follow that order.
            if (Spacing.Length != 2)
            {
                return false;
            }

            _mScoutySpacing = Spacing[0];
            _mScoutxSpacing = Spacing[1];

            // A zero spacing is rejected because calculateBoundingBox and calculateAxisPoints
            // divide by these values.
            if (_mScoutxSpacing == 0 || _mScoutySpacing == 0)
            {
                return false;
            }

            return true;
        }

        private bool setImgSpacing(float[] Spacing)
        {
            // Same layout and zero check as setScoutSpacing, applied to the dst slice.
            if (Spacing.Length != 2)
            {
                return false;
            }

            _mImgySpacing = Spacing[0];
            _mImgxSpacing = Spacing[1];

            if (_mImgxSpacing == 0 || _mImgySpacing == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 就是超平面向量乘以矩阵得到的新的坐标
        /// </summary>
        private float[] rotateImage(float imgPosx, float imgPosy, float imgPosz, float scoutPosx, float scoutPosy, float scoutPosz)
        {
            float[] vPos = new float[3];
            // Takes the dot product of the offset vector with the scout row axis, the column axis
            // and the normal. This gives the offset in the scout's own frame: along the row, down
            // the column and off the plane. Only the first three parameters are read.
            vPos[0] = _mScoutRowCosx * imgPosx + _mScoutRowCosy * imgPosy + _mScoutRowCosz * imgPosz;
            vPos[1] = _mScoutColCosx * imgPosx + _mScoutColCosy * imgPosy + _mScoutColCosz * imgPosz;
            vPos[2] = _mNrmCosX * imgPosx + _mNrmCosY * imgPosy + _mNrmCosZ * imgPosz;

            return vPos;
        }

        /// <summary>
        /// 取得长宽
        /// </summary>
        private bool setScoutDimensions()
        {
            // Example: 512 columns at 0.5 mm column spacing give a 256 mm row.
            _mScoutRowLen = _mScoutCols * _mScoutxSpacing;
            _mScoutColLen = _mScoutRows * _mScoutySpacing;

            return true;
        }

        private bool setImgDimensions()
        {
            // Physical width and height of the dst slice: pixel count times spacing.
            _mImgRowLen = _mImgCols * _mImgxSpacing;
            _mImgColLen = _mImgRows * _mImgySpacing;

            return true;
        }

        /// <summary>
        /// 角平分4个坐标
        /// </summary>
        private void calculateBoundingBox()
        {
            float[] vPosx = new float[4];
            float[] vPosy = new float[4];
            float[] vPosz = new float[4];
            Int32[] vPointx = new Int32[4];
            Int32[] vPointy = new Int32[4];

            // Corner 0 is dst's origin. Corner 1 is reached by moving a full row length along the
            // row cosines, corner 2 by then moving a full column length, and corner 3 by moving
            // the column length from the origin.
            vPosx[0] = _mImgx;
            vPosy[0] = _mImgy;
            vPosz[0] = _mImgz;
            vPosx[1] = vPosx[0] + _mImgRowCosx * _mImgRowLen;
            vPosy[1] = vPosy[0] + _mImgRowCosy * _mImgRowLen;
            vPosz[1] = vPosz[0] + _mImgRowCosz * _mImgRowLen;
            vPosx[2] = vPosx[1] + _mImgColCosx * _mImgColLen;
            vPosy[2] = vPosy[1] + _mImgColCosy * _mImgColLen;
            vPosz[2] = vPosz[1] + _mImgColCosz * _mImgColLen;
            vPosx[3] = vPosx[0] + _mImgColCosx * _mImgColLen;
            vPosy[3] = vPosy[0] + _mImgColCosy * _mImgColLen;
            vPosz[3] = vPosz[0] + _mImgColCosz * _mImgColLen;

            for (int i = 0; i < 4; i++)
            {
                // Each corner is made relative to the scout origin before projection, so pixel 0,0
                // of the scout maps to 0,0.
                vPosx[i] -= _mScoutx;
                vPosy[i] -= _mScouty;
                vPosz[i] -= _mScoutz;

                // The third projected value is the distance off the scout plane. It is dropped,
                // leaving only the in-plane position.
                float[] vPos = rotateImage(vPosx[i], vPosy[i], vPosz[i], vPosx[i], vPosy[i], vPosz[i]);
                vPosx[i] = vPos[0];
                vPosy[i] = vPos[1];
                vPosz[i] = vPos[2];

                // Dividing by spacing turns millimetres into pixels. Adding 0.5 and truncating
                // rounds non-negative values to the nearest pixel; negative values truncate toward
                // zero. Example: an offset of 128 along the row at 0.5 spacing gives 256.5, which
                // becomes 256.
                vPointx[i] = (int)(vPosx[i] / _mScoutxSpacing + 0.5);
                vPointy[i] = (int)(vPosy[i] / _mScoutySpacing + 0.5);
            }

            _mBoxUlx = vPointx[0];
            _mBoxUly = vPointy[0];
            _mBoxUrx = vPointx[1];
            _mBoxUry = vPointy[1];
            _mBoxLrx = vPointx[2];
            _mBoxLry = vPointy[2];
            _mBoxLlx = vPointx[3];
            _mBoxLly = vPointy[3];
        }

        private void calculateAxisPoints()
        {
            float[] vPosx = new float[4];
            float[] vPosy = new float[4];
            float[] vPosz = new float[4];
            Int32[] vPointx = new Int32[4];
            Int32[] vPointy = new Int32[4];

            // Top is the midpoint of the first row and right is the midpoint of the last column
            // edge. Bottom is top shifted by the full column length, and left is the midpoint of
            // the first column edge.
            vPosx[0] = _mImgx + _mImgRowCosx * _mImgRowLen / 2;
            vPosy[0] = _mImgy + _mImgRowCosy * _mImgRowLen / 2;
            vPosz[0] = _mImgz + _mImgRowCosz * _mImgRowLen / 2;
            vPosx[1] = _mImgx + _mImgRowCosx * _mImgRowLen + _mImgColCosx * _mImgColLen / 2;
            vPosy[1] = _mImgy + _mImgRowCosy * _mImgRowLen + _mImgColCosy * _mImgColLen / 2;
            vPosz[1] = _mImgz + _mImgRowCosz * _mImgRowLen + _mImgColCosz * _mImgColLen / 2;
            vPosx[2] = vPosx[0] + _mImgColCosx * _mImgColLen;
            vPosy[2] = vPosy[0] + _mImgColCosy * _mImgColLen;
            vPosz[2] = vPosz[0] + _mImgColCosz * _mImgColLen;
                
            vPosx[3] = _mImgx + _mImgColCosx * _mImgColLen / 2;
            vPosy[3] = _mImgy + _mImgColCosy * _mImgColLen / 2;
            vPosz[3] = _mImgz + _mImgColCosz * _mImgColLen / 2;

            for (int i = 0; i < 4; i++)
            {
                // Same projection as the bounding box: subtract the scout origin, project onto the
                // scout axes, then scale by spacing and round.
                vPosx[i] -= _mScoutx;
                vPosy[i] -= _mScouty;
                vPosz[i] -= _mScoutz;

                float[] vPos = rotateImage(vPosx[i], vPosy[i], vPosz[i], vPosx[i], vPosy[i], vPosz[i]);
                vPosx[i] = vPos[0];
                vPosy[i] = vPos[1];
                vPosz[i] = vPos[2];

                vPointx[i] = (int)(vPosx[i] / _mScoutxSpacing + 0.5);
                vPointy[i] = (int)(vPosy[i] / _mScoutySpacing + 0.5);
            }

            _mAxisTopx = vPointx[0];
            _mAxisTopy = vPointy[0];
            _mAxisRightx = vPointx[1];
            _mAxisRighty = vPointy[1];
            _mAxisBottomx = vPointx[2];
            _mAxisBottomy = vPointy[2];
            _mAxisLeftx =  vPointx[3];
            _mAxisLefty =  vPointy[3];
        }

        /// <summary>
        /// 画出切片线
        /// </summary>
        public void DrawSliceLine(Graphics g, Pen pen, float ImageZoom, PointF ImageLocation)
        {
            // Lengths of the two projected midlines, in scout pixels. Example: axial scout with
            // origin -128,-128,0 and spacing 0.5; coronal dst at y = -28 with rows 200, columns
            // 512 and spacing 0.5. Top and bottom both land at 256,200, so ulength is 0. Left is
            // 0,200 and right is 512,200, so vlength is 512.
            int ulength = (int)(Math.Sqrt(((float)_mAxisBottomx-_mAxisTopx)*((float)_mAxisBottomx-_mAxisTopx)
                + ((float)_mAxisBottomy-_mAxisTopy)*((float)_mAxisBottomy-_mAxisTopy)) + 0.5);
            int vlength = (int)(Math.Sqrt(((float)_mAxisRightx-_mAxisLeftx)*((float)_mAxisRightx-_mAxisLeftx)
                + ((float)_mAxisRighty-_mAxisLefty)*((float)_mAxisRighty-_mAxisLefty)) + 0.5);
            int x1, y1, x2, y2;

            // The longer midline is drawn, since the other shrinks as dst stands more nearly
            // across the scout plane. When the lengths are equal, the left-right segment is used.
            if (ulength > vlength)
            {
                x1 = _mAxisTopx;
                y1 = _mAxisTopy;
                x2 = _mAxisBottomx;
                y2 = _mAxisBottomy;
            }
            else
            {
                x1 = _mAxisLeftx;
                y1 = _mAxisLefty;
                x2 = _mAxisRightx;
                y2 = _mAxisRighty;
            }

            //根据原始的图片获得现有的坐标
            DcmRotateTurn rotate = new DcmRotateTurn();
            // The two endpoints are in unturned scout pixel coordinates and are passed through
            // RotateTurnPoint with src before zooming.
            Point vp1 = rotate.RotateTurnPoint(src, x1, y1);

            x1 = vp1.X;
            y1 = vp1.Y;

            Point vp2 = rotate.RotateTurnPoint(src, x2, y2);

            x2 = vp2.X;
            y2 = vp2.Y;

            // Image pixels become control coordinates: scaled by ImageZoom, shifted by
            // ImageLocation, then truncated to int.
            x1 = (int)(x1 * ImageZoom + ImageLocation.X);
            y1 = (int)(y1 * ImageZoom + ImageLocation.Y);
            x2 = (int)(x2 * ImageZoom + ImageLocation.X);
            y2 = (int)(y2 * ImageZoom + ImageLocation.Y);

            // The caller's smoothing mode is saved and restored, so the anti-aliased line leaves
            // the shared Graphics state as it was.
            System.Drawing.Drawing2D.SmoothingMode oldMode = g.SmoothingMode;
            g.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            g.DrawLine(pen, x1, y1, x2, y2);
            g.SmoothingMode = oldMode;
        }
    }
}
