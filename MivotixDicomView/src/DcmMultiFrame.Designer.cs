namespace Mivotix.Dicom.View
{
    partial class DcmMultiFrame
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.hScrollBar1 = new System.Windows.Forms.HScrollBar();
            this.label_fps = new System.Windows.Forms.Label();
            this.MainPanel = new System.Windows.Forms.Panel();
            this.BtnReset = new System.Windows.Forms.Button();
            this.BtnReserv = new System.Windows.Forms.Button();
            this.BtnLoop = new System.Windows.Forms.Button();
            this.LabelEndImage = new System.Windows.Forms.Label();
            this.LabelStartImage = new System.Windows.Forms.Label();
            this.BtnStartImage = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.BtnEndImage = new System.Windows.Forms.Button();
            this.BtnLast = new System.Windows.Forms.Button();
            this.BtnNext = new System.Windows.Forms.Button();
            this.BtnPrev = new System.Windows.Forms.Button();
            this.BtnTop = new System.Windows.Forms.Button();
            this.trackBar1 = new System.Windows.Forms.TrackBar();
            this.BtnPlayAndStop = new System.Windows.Forms.Button();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.MainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).BeginInit();
            this.SuspendLayout();
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Dock = System.Windows.Forms.DockStyle.Top;
            this.hScrollBar1.LargeChange = 1;
            this.hScrollBar1.Location = new System.Drawing.Point(0, 0);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new System.Drawing.Size(514, 14);
            this.hScrollBar1.TabIndex = 9;
            this.hScrollBar1.ValueChanged += new System.EventHandler(this.hScrollBar1_ValueChanged);
            // 
            // label_fps
            // 
            this.label_fps.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.label_fps.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.label_fps.ForeColor = System.Drawing.Color.White;
            this.label_fps.Location = new System.Drawing.Point(274, 4);
            this.label_fps.Name = "label_fps";
            this.label_fps.Size = new System.Drawing.Size(64, 19);
            this.label_fps.TabIndex = 5;
            this.label_fps.Text = "16 fps";
            this.label_fps.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // MainPanel
            // 
            this.MainPanel.BackColor = System.Drawing.Color.FromArgb(110, 120, 160);
            this.MainPanel.Controls.Add(this.BtnReset);
            this.MainPanel.Controls.Add(this.BtnReserv);
            this.MainPanel.Controls.Add(this.BtnLoop);
            this.MainPanel.Controls.Add(this.LabelEndImage);
            this.MainPanel.Controls.Add(this.LabelStartImage);
            this.MainPanel.Controls.Add(this.BtnStartImage);
            this.MainPanel.Controls.Add(this.label_fps);
            this.MainPanel.Controls.Add(this.label1);
            this.MainPanel.Controls.Add(this.BtnEndImage);
            this.MainPanel.Controls.Add(this.BtnLast);
            this.MainPanel.Controls.Add(this.BtnNext);
            this.MainPanel.Controls.Add(this.BtnPrev);
            this.MainPanel.Controls.Add(this.BtnTop);
            this.MainPanel.Controls.Add(this.trackBar1);
            this.MainPanel.Controls.Add(this.BtnPlayAndStop);
            this.MainPanel.Location = new System.Drawing.Point(0, 16);
            this.MainPanel.Name = "MainPanel";
            this.MainPanel.Size = new System.Drawing.Size(376, 50);
            this.MainPanel.TabIndex = 10;
            // 
            // BtnReset
            // 
            this.BtnReset.BackColor = System.Drawing.Color.Silver;
            this.BtnReset.Font = new System.Drawing.Font("MS UI Gothic", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.BtnReset.Location = new System.Drawing.Point(339, 3);
            this.BtnReset.Name = "BtnReset";
            this.BtnReset.Size = new System.Drawing.Size(34, 21);
            this.BtnReset.TabIndex = 18;
            this.BtnReset.Text = "RST";
            this.BtnReset.UseVisualStyleBackColor = false;
            this.BtnReset.Click += new System.EventHandler(this.BtnReset_Click);
            // 
            // BtnReserv
            // 
            this.BtnReserv.BackColor = System.Drawing.Color.Silver;
            this.BtnReserv.ForeColor = System.Drawing.Color.Black;
            this.BtnReserv.Location = new System.Drawing.Point(83, 26);
            this.BtnReserv.Name = "BtnReserv";
            this.BtnReserv.Size = new System.Drawing.Size(40, 21);
            this.BtnReserv.TabIndex = 16;
            this.BtnReserv.UseVisualStyleBackColor = false;
            this.BtnReserv.Click += new System.EventHandler(this.BtnReserv_Click);
            // 
            // BtnLoop
            // 
            this.BtnLoop.BackColor = System.Drawing.Color.Silver;
            this.BtnLoop.ForeColor = System.Drawing.Color.Black;
            this.BtnLoop.Image = global::Mivotix.Dicom.View.Properties.Resources.loop_2;
            this.BtnLoop.Location = new System.Drawing.Point(43, 26);
            this.BtnLoop.Name = "BtnLoop";
            this.BtnLoop.Size = new System.Drawing.Size(40, 21);
            this.BtnLoop.TabIndex = 15;
            this.BtnLoop.UseVisualStyleBackColor = false;
            this.BtnLoop.Click += new System.EventHandler(this.BtnLoop_Click);
            // 
            // LabelEndImage
            // 
            this.LabelEndImage.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.LabelEndImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LabelEndImage.ForeColor = System.Drawing.Color.White;
            this.LabelEndImage.Location = new System.Drawing.Point(340, 26);
            this.LabelEndImage.Name = "LabelEndImage";
            this.LabelEndImage.Size = new System.Drawing.Size(32, 20);
            this.LabelEndImage.TabIndex = 14;
            this.LabelEndImage.Text = "999";
            this.LabelEndImage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // LabelStartImage
            // 
            this.LabelStartImage.BackColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this.LabelStartImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.LabelStartImage.ForeColor = System.Drawing.Color.White;
            this.LabelStartImage.Location = new System.Drawing.Point(290, 26);
            this.LabelStartImage.Name = "LabelStartImage";
            this.LabelStartImage.Size = new System.Drawing.Size(32, 20);
            this.LabelStartImage.TabIndex = 13;
            this.LabelStartImage.Text = "999";
            this.LabelStartImage.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // BtnStartImage
            // 
            this.BtnStartImage.BackColor = System.Drawing.Color.Silver;
            this.BtnStartImage.ForeColor = System.Drawing.Color.Black;
            this.BtnStartImage.Location = new System.Drawing.Point(273, 26);
            this.BtnStartImage.Name = "BtnStartImage";
            this.BtnStartImage.Size = new System.Drawing.Size(16, 21);
            this.BtnStartImage.TabIndex = 0;
            this.BtnStartImage.Text = "{";
            this.BtnStartImage.UseVisualStyleBackColor = false;
            this.BtnStartImage.Click += new System.EventHandler(this.BtnStartImage_Click);
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.ForeColor = System.Drawing.Color.White;
            this.label1.Location = new System.Drawing.Point(138, 31);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(138, 11);
            this.label1.TabIndex = 12;
            this.label1.Text = "<<    <       >    >>";
            // 
            // BtnEndImage
            // 
            this.BtnEndImage.BackColor = System.Drawing.Color.Silver;
            this.BtnEndImage.ForeColor = System.Drawing.Color.Black;
            this.BtnEndImage.Location = new System.Drawing.Point(323, 26);
            this.BtnEndImage.Name = "BtnEndImage";
            this.BtnEndImage.Size = new System.Drawing.Size(16, 21);
            this.BtnEndImage.TabIndex = 11;
            this.BtnEndImage.Text = "}";
            this.BtnEndImage.UseVisualStyleBackColor = false;
            this.BtnEndImage.Click += new System.EventHandler(this.BtnEndImage_Click);
            // 
            // BtnLast
            // 
            this.BtnLast.BackColor = System.Drawing.Color.Silver;
            this.BtnLast.ForeColor = System.Drawing.Color.Black;
            this.BtnLast.Location = new System.Drawing.Point(93, 3);
            this.BtnLast.Name = "BtnLast";
            this.BtnLast.Size = new System.Drawing.Size(30, 21);
            this.BtnLast.TabIndex = 10;
            this.BtnLast.Text = ">>";
            this.BtnLast.UseVisualStyleBackColor = false;
            this.BtnLast.Click += new System.EventHandler(this.BtnLast_Click);
            // 
            // BtnNext
            // 
            this.BtnNext.BackColor = System.Drawing.Color.Silver;
            this.BtnNext.ForeColor = System.Drawing.Color.Black;
            this.BtnNext.Location = new System.Drawing.Point(63, 3);
            this.BtnNext.Name = "BtnNext";
            this.BtnNext.Size = new System.Drawing.Size(30, 21);
            this.BtnNext.TabIndex = 9;
            this.BtnNext.Text = ">";
            this.BtnNext.UseVisualStyleBackColor = false;
            this.BtnNext.Click += new System.EventHandler(this.BtnNext_Click);
            // 
            // BtnPrev
            // 
            this.BtnPrev.BackColor = System.Drawing.Color.Silver;
            this.BtnPrev.ForeColor = System.Drawing.Color.Black;
            this.BtnPrev.Location = new System.Drawing.Point(33, 3);
            this.BtnPrev.Name = "BtnPrev";
            this.BtnPrev.Size = new System.Drawing.Size(30, 21);
            this.BtnPrev.TabIndex = 8;
            this.BtnPrev.Text = "<";
            this.BtnPrev.UseVisualStyleBackColor = false;
            this.BtnPrev.Click += new System.EventHandler(this.BtnPrev_Click);
            // 
            // BtnTop
            // 
            this.BtnTop.BackColor = System.Drawing.Color.Silver;
            this.BtnTop.ForeColor = System.Drawing.Color.Black;
            this.BtnTop.Location = new System.Drawing.Point(3, 3);
            this.BtnTop.Name = "BtnTop";
            this.BtnTop.Size = new System.Drawing.Size(30, 21);
            this.BtnTop.TabIndex = 7;
            this.BtnTop.Text = "<<";
            this.BtnTop.UseVisualStyleBackColor = false;
            this.BtnTop.Click += new System.EventHandler(this.BtnTop_Click);
            // 
            // trackBar1
            // 
            this.trackBar1.BackColor = System.Drawing.Color.FromArgb(110, 120, 160);
            this.trackBar1.LargeChange = 1;
            this.trackBar1.Location = new System.Drawing.Point(127, 2);
            this.trackBar1.Maximum = 60;
            this.trackBar1.Minimum = 1;
            this.trackBar1.Name = "trackBar1";
            this.trackBar1.Size = new System.Drawing.Size(149, 45);
            this.trackBar1.TabIndex = 6;
            this.trackBar1.TickFrequency = 5;
            this.trackBar1.Value = 30;
            this.trackBar1.ValueChanged += new System.EventHandler(this.trackBar1_ValueChanged);
            // 
            // BtnPlayAndStop
            // 
            this.BtnPlayAndStop.BackColor = System.Drawing.Color.Silver;
            this.BtnPlayAndStop.ForeColor = System.Drawing.Color.Black;
            this.BtnPlayAndStop.Location = new System.Drawing.Point(3, 26);
            this.BtnPlayAndStop.Name = "BtnPlayAndStop";
            this.BtnPlayAndStop.Size = new System.Drawing.Size(40, 21);
            this.BtnPlayAndStop.TabIndex = 1;
            this.BtnPlayAndStop.Text = "再生";
            this.BtnPlayAndStop.UseVisualStyleBackColor = false;
            this.BtnPlayAndStop.Click += new System.EventHandler(this.BtnPlay_Click);
            // 
            // timer1
            // 
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // DcmMultiFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(110, 120, 160);
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.ClientSize = new System.Drawing.Size(514, 64);
            this.ControlBox = false;
            this.Controls.Add(this.MainPanel);
            this.Controls.Add(this.hScrollBar1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "DcmMultiFrame";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Resize += new System.EventHandler(this.DcmMultiFrame_Resize);
            this.MainPanel.ResumeLayout(false);
            this.MainPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackBar1)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.HScrollBar hScrollBar1;
        private System.Windows.Forms.Label label_fps;
        private System.Windows.Forms.Panel MainPanel;
        private System.Windows.Forms.Button BtnPlayAndStop;
        private System.Windows.Forms.Button BtnStartImage;
        private System.Windows.Forms.Timer timer1;
        private System.Windows.Forms.TrackBar trackBar1;
        private System.Windows.Forms.Button BtnLast;
        private System.Windows.Forms.Button BtnNext;
        private System.Windows.Forms.Button BtnPrev;
        private System.Windows.Forms.Button BtnTop;
        private System.Windows.Forms.Button BtnEndImage;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label LabelStartImage;
        private System.Windows.Forms.Button BtnReserv;
        private System.Windows.Forms.Button BtnLoop;
        private System.Windows.Forms.Label LabelEndImage;
        private System.Windows.Forms.Button BtnReset;
    }
}
