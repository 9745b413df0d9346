/*
 * A borderless form that pages through and plays the frames of a multi-frame image held by a
 * DcmViewImage. SetDcmViewImage binds an image and runs BtnReset_Click, which sizes the scroll
 * bar, marks the whole frame range, sets speed from the image's CineRate and may start playback.
 * Each timer1 tick calls Interval, which moves FramesIndex within the start and end marks and
 * writes it into hScrollBar1. The scroll bar's ValueChanged handler then copies that value back
 * and raises OnMultiFrameDraw so the owner repaints, while the step buttons set FramesIndex
 * directly and raise the event themselves.
 */
using System;
using System.Linq;
using System.Windows.Forms;

namespace Mivotix.Dicom.View
{
    public partial class DcmMultiFrame : Form
    {
        public delegate void OnMultiFrameDrawEH();                // 表示に変化があった時に親フォームを更新するためのデリゲート

        public event OnMultiFrameDrawEH OnMultiFrameDraw;   // 呼ばれるイベント

        private float _fps = 15;
        private bool _reverse;
        private bool _play = false;
        private bool _loop = false;
        private bool _loop_reverse = false;

        /// <summary>
        /// Zero-based frame indices bounding playback; they are set only through SetImgIdxTop and
        /// SetImgIdxEnd so the labels stay in step.
        /// </summary>
        private int _imgIdxTop;
        private int _imgIdxEnd;
        private bool _AutoStart = false;

        private DcmViewImage _dcmViewImage = null;

        public DcmMultiFrame()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Has the signature of a System.Timers.Timer Elapsed handler and performs the same single
        /// step as timer1_Tick.
        /// </summary>
        private void timer2_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            Interval();
        }

        public void SetDcmViewImage(DcmViewImage dcmViewImage, bool AutoStart )
        {
            // nullが入ったりしたらエラー止めする。
            if (dcmViewImage == null)
            {
                // Only the binding is cleared and the timer disabled; _play and the button caption
                // stay as they were.
                _dcmViewImage = null;
                timer1.Enabled = false;
                return;
            }

            // 連続で同じ物が来たらなにもしない
            if (_dcmViewImage == dcmViewImage)
            {
                // Returning here keeps the current frame, the marks and the speed when the same
                // image is passed again.
                return;
            }
 
            DcmDataImage image = dcmViewImage.GetImageData();

            // With no dataset the previous binding and _AutoStart are kept; only a redraw is
            // requested.
            if (image.dataset == null)
            {
                if (OnMultiFrameDraw != null)
                {
                    OnMultiFrameDraw();
                }
                return;
            }
            _AutoStart = AutoStart;
            // Must be assigned before the reset call, because BtnReset_Click returns at once while
            // _dcmViewImage is null.
            _dcmViewImage = dcmViewImage;

            // ここでフレーム数とか取ってくる
            BtnReset_Click(new object(), new EventArgs());
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            Interval();
        }

        private void Interval()
        {
            // 更新しない
            if (_dcmViewImage == null)
            {
                return;
            }

            // Loop mode ignores _reverse and bounces between the marks. With marks 2 and 4,
            // starting at 2: 3, 4 (turn), 3, 2, then 1 is pulled back to 2 (turn), so frame 2 is
            // held for one extra tick.
            if (_loop)
            {
                if (_loop_reverse)
                {
                     _dcmViewImage.FramesIndex--;
                    if (_dcmViewImage.FramesIndex < _imgIdxTop)
                    {
                        _dcmViewImage.FramesIndex = _imgIdxTop;
                        _loop_reverse = !_loop_reverse;
                    }                  
                }
                else
                {
                    _dcmViewImage.FramesIndex++;
                    if (_dcmViewImage.FramesIndex >= _imgIdxEnd)
                    {
                        _dcmViewImage.FramesIndex = _imgIdxEnd;
                        _loop_reverse = !_loop_reverse;
                    }
                }
            }
            else
            {
                if (_reverse)
                {
                    _dcmViewImage.FramesIndex--;
                    if (_dcmViewImage.FramesIndex < _imgIdxTop)
                    {
                        // Reverse play wraps from below the start mark to the end mark.
                        _dcmViewImage.FramesIndex = _imgIdxEnd;
                    }
                }
                else
                {
                    _dcmViewImage.FramesIndex++;
                    // In plain looping, passing the end mark wraps to the start mark, so the frame
                    // at the end mark itself is shown on a forward pass too.
                    if (_dcmViewImage.FramesIndex > _imgIdxEnd)
                    {
                        _dcmViewImage.FramesIndex = _imgIdxTop;
                    }
                }
            }
            // Setting Value raises hScrollBar1_ValueChanged only when the value differs, and that
            // handler is what raises OnMultiFrameDraw during playback.
            hScrollBar1.Value = _dcmViewImage.FramesIndex;
        }

        /// <summary>
        /// Counter ticks divided by ticks per second gives seconds since the counter's origin; the
        /// difference between a StartTime and a later StopTime result is the elapsed time. StopTime
        /// computes the same value.
        /// </summary>
        public double StartTime()
        {
            long hs = 0;            // 開始時間を格納する変数
            long hc = 0;

            win32.QueryPerformanceCounter(ref hs);        // 開始時間を取得
            win32.QueryPerformanceFrequency(ref hc);     // １秒あたりのカウンタ数を取得

            return (double)hs / hc;
        }

        public double StopTime()
        {
            long hs = 0;            // 開始時間を格納する変数
            long hc = 0;

            win32.QueryPerformanceCounter(ref hs);        // 開始時間を取得
            win32.QueryPerformanceFrequency(ref hc);     // １秒あたりのカウンタ数を取得

            return (double)hs / hc;
        }

        /// <summary>
        /// Unlike Stop, this leaves _play and the button caption unchanged.
        /// </summary>
        public void Abort()
        {
            _dcmViewImage = null;
            timer1.Stop();
        }

        private void BtnPlay_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;

            // 停止
            if (_play)
            {
                Stop();
                return;
            }

            Play();
        }

        /// <summary>
        /// A speed of 0 disables the timer but leaves _play true, so moving the track bar off
        /// centre resumes ticking. Example: 20 fps gives an interval of 1000/20 = 50 ms; 30 fps
        /// gives 33 ms after truncation.
        /// </summary>
        private void SetFPS(float fps)
        {
            if (fps == 0)
            {
                timer1.Enabled = false;
            }
            else
            {
                // _playがfalseだったら始めたくない
                if (_play)
                {
                    timer1.Enabled = true;
                }

                // timer1のintervalはms単位なので
                timer1.Interval = (int)(1000 / fps);
            }
            _fps = fps;
            label_fps.Text = String.Format("{0:F1}", fps) + " fps";
        }

        private void hScrollBar1_ValueChanged(object sender, EventArgs e)
        {
            // 何も指定されていないときは更新しない
            if (_dcmViewImage == null) return;

            // _dcmViewImage自体のFrames数を超えてしまったら指定しない。
            if (hScrollBar1.Value < _dcmViewImage.NumberOfFrames)
            {
                _dcmViewImage.FramesIndex = hScrollBar1.Value;
            }

            if (OnMultiFrameDraw != null)
            {
                OnMultiFrameDraw();
            }
        }

        private void DcmMultiFrame_Resize(object sender, EventArgs e)
        {
            // Centres the panel horizontally: a width of 514 with the 376-wide panel places it at
            // 69.
            int y = (this.Width - MainPanel.Width) / 2;
            MainPanel.Location = new System.Drawing.Point(y, MainPanel.Location.Y);
        }

        public void Play()
        {
            _play = true;
            timer1.Enabled = true;
            // Play enables the timer even if the current speed is 0, in which case it ticks at the
            // last interval set.
            timer1.Start();
            BtnPlayAndStop.Text = "停止";
        }

        public void Stop()
        {
            _play = false;
            timer1.Enabled = false;
            timer1.Stop();
            BtnPlayAndStop.Text = "再生";
        }

        private void BtnTop_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;

            // Jumps to the first frame of the image, not to the start mark; BtnLast likewise
            // ignores the end mark.
            _dcmViewImage.FramesIndex = 0;
            hScrollBar1.Value = _dcmViewImage.FramesIndex;
            if (OnMultiFrameDraw != null)
            {
                OnMultiFrameDraw();
            }
        }

        private void BtnLast_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;
            _dcmViewImage.FramesIndex = _dcmViewImage.NumberOfFrames - 1;
            hScrollBar1.Value = _dcmViewImage.FramesIndex;
            if (OnMultiFrameDraw != null)
            {
                OnMultiFrameDraw();
            }
        }

        private void BtnPrev_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;

            _dcmViewImage.FramesIndex--;

            // Prev and Next clamp to the full frame range, not to the marks.
            if (_dcmViewImage.FramesIndex < 0) _dcmViewImage.FramesIndex = 0;

            hScrollBar1.Value = _dcmViewImage.FramesIndex;
            if (OnMultiFrameDraw != null)
            {
                OnMultiFrameDraw();
            }
        }

        private void BtnNext_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;

            _dcmViewImage.FramesIndex++;

            if (_dcmViewImage.FramesIndex >= _dcmViewImage.NumberOfFrames)
                _dcmViewImage.FramesIndex = _dcmViewImage.NumberOfFrames -1;

            hScrollBar1.Value = _dcmViewImage.FramesIndex;
            if (OnMultiFrameDraw != null)
            {
                OnMultiFrameDraw();
            }
        }

        private void BtnLoop_Click(object sender, EventArgs e)
        {
            if (_loop)
            {
                BtnLoop.Image = Properties.Resources.loop_2;
                _loop = false;
                _loop_reverse = false;
            }
            else
            {
                BtnLoop.Image = Properties.Resources.loop_1;
                _loop = true;
                // The bounce always begins in the forward direction after a toggle.
                _loop_reverse = false;
            }
        }

        private void trackBar1_ValueChanged(object sender, EventArgs e)
        {
            // The track bar runs 1 to 60 with centre 30, so its value maps to a signed speed: 20
            // gives -10, meaning reverse at 10 fps; 30 gives 0, which stops ticking.
            int center = trackBar1.Maximum / 2;

            int val = trackBar1.Value - center;
            bool reverse = false;
            if (val < 0)
            {
                reverse = true;
                val *= -1;
            }

            _reverse = reverse;
            SetFPS(val);
        }

        private void SetImgIdxTop(int index)
        {
            _imgIdxTop = index;
            // The labels show one-based numbers, so index 0 reads "1".
            LabelStartImage.Text = (index + 1).ToString();
        }

        private void SetImgIdxEnd(int index)
        {
            _imgIdxEnd = index;
            LabelEndImage.Text = (index+1).ToString();
        }

        private void BtnStartImage_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;

            // Takes the current frame as the start mark without checking it against the end mark.
            SetImgIdxTop(_dcmViewImage.FramesIndex);
        }

        private void BtnEndImage_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;
            SetImgIdxEnd(_dcmViewImage.FramesIndex);
        }

        private void BtnReset_Click(object sender, EventArgs e)
        {
            if (_dcmViewImage == null) return;

            DcmDataImage image = _dcmViewImage.GetImageData();
            hScrollBar1.Minimum = 0;
            // The scroll bar's LargeChange is 1, so the user can reach Maximum, which is the last
            // frame index.
            hScrollBar1.Maximum = _dcmViewImage.NumberOfFrames - 1;
            SetImgIdxTop(0);
            SetImgIdxEnd(_dcmViewImage.NumberOfFrames - 1);
            // Only FramesIndex is reset here; the scroll bar keeps its previous value until the
            // next step or user action changes it.
            _dcmViewImage.FramesIndex = 0;

            int center = trackBar1.Maximum / 2;
            // CineRate is added to the centre and clamped to the bar's range: a rate of 15 gives
            // 45, that is 15 fps forward, while 40 would give 70 and is clamped to 60, that is 30
            // fps. SetFPS runs through trackBar1_ValueChanged only if the value actually changes.
            trackBar1.Value = Math.Max(trackBar1.Minimum, Math.Min(trackBar1.Maximum, center + (int)image.CineRate));

            if (_AutoStart)
            {
                Play();
            }
        }

        private void BtnReserv_Click(object sender, EventArgs e)
        {
            // nothing todo
        }

    }
}
