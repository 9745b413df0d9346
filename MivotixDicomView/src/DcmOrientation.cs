/*
 * Derives the patient-direction letters for the four edges of an image from its orientation
 * cosines and reports them for each display rotation or flip. The constructor reads the
 * orientation values from the dataset once. The first three values give the right and left edge
 * letters and the next three give the bottom and top, through two helpers that differ only in the
 * letter chosen for each sign. The four accessors map the requested screen side onto the stored
 * edge for the given mode, and an unknown mode is treated like ModeORG.
 */
using Mivotix.Dicom.Data;

namespace Mivotix.Dicom.View
{
    /// <summary>
    /// Summary description for DcmOrientation.
    /// </summary>
    public class DcmOrientation
    {
        public const int ModeORG = 0;
        public const int ModeTB = 1;
        public const int ModeLR = 2;
        public const int ModeR90 = 3;
        public const int ModeR180 = 4;
        public const int ModeR270 = 5;
        public const int ModeR90TB = 6;
        public const int ModeR270TB = 7;

        /// <summary>
        /// Letters for each edge of the unrotated image; they stay empty when the orientation is
        /// missing, too short or fails to read.
        /// </summary>
        protected string _ImageRightStr;
        protected string _ImageBottomStr;
        protected string _ImageLeftStr;
        protected string _ImageTopStr;

        #region
        /// <summary>
        /// RightString get
        /// </summary>
        public string ImageRightStr(int mode)
        {
            // ModeR90 shows the original top at the right, ModeR180 the left and ModeR270 the
            // bottom. ModeLR swaps left and right, while ModeTB leaves the right edge as it is.
            switch (mode)
            {
                case ModeR90: return _ImageTopStr;
                case ModeR180: return _ImageLeftStr;
                case ModeR270: return _ImageBottomStr;
                case ModeLR: return _ImageLeftStr;
                case ModeTB: return _ImageRightStr;
                case ModeR90TB: return _ImageTopStr;
                case ModeR270TB: return _ImageBottomStr;
                default: return _ImageRightStr;
            }
        }

        /// <summary>
        /// TopString get
        /// </summary>
        public string ImageTopStr(int mode)
        {
            switch (mode)
            {
                case ModeR90: return _ImageLeftStr;
                case ModeR180: return _ImageBottomStr;
                case ModeR270: return _ImageRightStr;
                case ModeLR: return _ImageTopStr;
                case ModeTB: return _ImageBottomStr;
                case ModeR90TB: return _ImageRightStr;
                case ModeR270TB: return _ImageLeftStr;
                default: return _ImageTopStr;
            }
        }

        /// <summary>
        /// LeftString get
        /// </summary>
        public string ImageLeftStr(int mode)
        {
            // For every mode, this returns the edge opposite the one ImageRightStr returns.
            switch (mode)
            {
                case ModeR90: return _ImageBottomStr;
                case ModeR180: return _ImageRightStr;
                case ModeR270: return _ImageTopStr;
                case ModeLR: return _ImageRightStr;
                case ModeTB: return _ImageLeftStr;
                case ModeR90TB: return _ImageBottomStr;
                case ModeR270TB: return _ImageTopStr;
                default: return _ImageLeftStr;
            }
        }

        /// <summary>
        /// For every mode, this returns the edge opposite the one ImageTopStr returns, so the two
        /// labels always show opposite directions.
        /// </summary>
        public string ImageBottomStr(int mode)
        {
            switch (mode)
            {
                case ModeR90: return _ImageRightStr;
                case ModeR180: return _ImageTopStr;
                case ModeR270: return _ImageLeftStr;
                case ModeLR: return _ImageBottomStr;
                case ModeTB: return _ImageTopStr;
                case ModeR90TB: return _ImageLeftStr;
                case ModeR270TB: return _ImageRightStr;
                default: return _ImageBottomStr;
            }
        }
        public DcmOrientation(Dataset ds)
        {
            _ImageRightStr = "";
            _ImageBottomStr = "";
            _ImageLeftStr = "";
            _ImageTopStr = "";

            // Any error while reading leaves the strings empty. A value with three to five entries
            // fills only the right and left edges.
            try
            {
                float[] tmp = ds.GetFloats((uint)DcmTag.ImageOrientation);
                if (tmp == null)
                {
                    return;
                }
                if (tmp.Length >= 3)
                {
                    _ImageRightStr = CalcOrientationRightBottom(tmp[0], tmp[1], tmp[2]);
                    _ImageLeftStr = CalcOrientationLeftTop(tmp[0], tmp[1], tmp[2]);
                }
                if (tmp.Length >= 6)
                {
                    _ImageBottomStr = CalcOrientationRightBottom(tmp[3], tmp[4], tmp[5]);
                    _ImageTopStr = CalcOrientationLeftTop(tmp[3], tmp[4], tmp[5]);
                }
            }
            catch
            {
            }
        }
        #endregion
        #region privateメソッド
        /// <summary>
        /// Builds up to three letters, strongest axis first. Each pass appends the letter of the
        /// component strictly larger than both others and then zeroes it. For (0.8, -0.6, 0) it
        /// appends L, then A, then stops because the remaining Z is not above 0.0001, giving LA.
        /// </summary>
        private string CalcOrientationRightBottom(double absX, double absY, double absZ)
        {
            string StringBuffer = "";
            char X = absX < 0 ? 'R' : 'L';
            char Y = absY < 0 ? 'A' : 'P';
            char Z = absZ < 0 ? 'F' : 'H';

            if (absX < 0) absX = -absX;
            if (absY < 0) absY = -absY;
            if (absZ < 0) absZ = -absZ;
            for (int i = 0; i < 3; i++)
            {
                // Equal largest components match no branch and end the loop, so (0.707, 0.707, 0)
                // yields an empty string and (0.8, 0.3, 0.3) yields a single letter.
                if (absX > 0.0001 && absX > absY && absX > absZ)
                {
                    StringBuffer += X;
                    absX = 0;
                }
                else if (absY > 0.0001 && absY > absX && absY > absZ)
                {
                    StringBuffer += Y;
                    absY = 0;
                }
                else if (absZ > 0.0001 && absZ > absX && absZ > absY)
                {
                    StringBuffer += Z;
                    absZ = 0;
                }
                else
                {
                    break;
                }
            }
            return StringBuffer;
        }

        /// <summary>
        /// Uses the opposite letter for each sign, which gives the far edge; the same (0.8, -0.6,
        /// 0) yields RP.
        /// </summary>
        private string CalcOrientationLeftTop(double absX, double absY, double absZ)
        {
            string StringBuffer = "";
            char X = absX < 0 ? 'L' : 'R';
            char Y = absY < 0 ? 'P' : 'A';
            char Z = absZ < 0 ? 'H' : 'F';

            if (absX < 0) absX = -absX;
            if (absY < 0) absY = -absY;
            if (absZ < 0) absZ = -absZ;
            for (int i = 0; i < 3; i++)
            {
                if (absX > 0.0001 && absX > absY && absX > absZ)
                {
                    StringBuffer += X;
                    absX = 0;
                }
                else if (absY > 0.0001 && absY > absX && absY > absZ)
                {
                    StringBuffer += Y;
                    absY = 0;
                }
                else if (absZ > 0.0001 && absZ > absX && absZ > absY)
                {
                    StringBuffer += Z;
                    absZ = 0;
                }
                else
                {
                    break;
                }
            }

            return StringBuffer;
        }

        #endregion
    }
}
