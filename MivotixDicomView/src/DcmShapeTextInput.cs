/*
 * Dialog for entering or editing text together with its font and color; its two buttons close it
 * with OK or Cancel. The font button opens a FontDialog seeded from the text box. The chosen color
 * lives in the fontColor label's BackColor and is mirrored to the text box ForeColor. The font
 * lives on the text box and is echoed as name, style and size in three labels.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// DcmShapeTextInput の概要の説明です。
	/// </summary>
	public class DcmShapeTextInput : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.Button button1;
		private System.Windows.Forms.Button button2;
		private System.Windows.Forms.ColorDialog colorDialog1;
		private System.Windows.Forms.FontDialog fontDialog1;
		private System.Windows.Forms.Button buttonFont;
		private System.Windows.Forms.Label fontName;
		private System.Windows.Forms.Label fontStyle;
		private System.Windows.Forms.Label fontSize;
		private System.Windows.Forms.Label fontColor;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DcmShapeTextInput()
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();
		}

		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナ生成コード
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.button1 = new System.Windows.Forms.Button();
			this.button2 = new System.Windows.Forms.Button();
			this.colorDialog1 = new System.Windows.Forms.ColorDialog();
			this.fontDialog1 = new System.Windows.Forms.FontDialog();
			this.buttonFont = new System.Windows.Forms.Button();
			this.fontName = new System.Windows.Forms.Label();
			this.fontStyle = new System.Windows.Forms.Label();
			this.fontSize = new System.Windows.Forms.Label();
			this.fontColor = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// textBox1
			// 
			this.textBox1.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(64)), ((System.Byte)(64)), ((System.Byte)(64)));
			this.textBox1.Location = new System.Drawing.Point(8, 60);
			this.textBox1.Multiline = true;
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(376, 108);
			this.textBox1.TabIndex = 0;
			// 
			// button1
			// 
			this.button1.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button1.Location = new System.Drawing.Point(120, 176);
			this.button1.Name = "button1";
			this.button1.Size = new System.Drawing.Size(75, 23);
			this.button1.TabIndex = 1;
			this.button1.Text = "適用";
			// 
			// button2
			// 
			this.button2.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button2.Location = new System.Drawing.Point(208, 176);
			this.button2.Name = "button2";
			this.button2.Size = new System.Drawing.Size(75, 23);
			this.button2.TabIndex = 2;
			this.button2.Text = "取消";
			// 
			// buttonFont
			// 
			this.buttonFont.Location = new System.Drawing.Point(8, 12);
			this.buttonFont.Name = "buttonFont";
			this.buttonFont.Size = new System.Drawing.Size(60, 40);
			this.buttonFont.TabIndex = 6;
			this.buttonFont.Text = "フォント";
			this.buttonFont.Click += new System.EventHandler(this.buttonFont_Click);
			// 
			// fontName
			// 
			this.fontName.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.fontName.Location = new System.Drawing.Point(72, 28);
			this.fontName.Name = "fontName";
			this.fontName.Size = new System.Drawing.Size(168, 23);
			this.fontName.TabIndex = 7;
			this.fontName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// fontStyle
			// 
			this.fontStyle.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.fontStyle.Location = new System.Drawing.Point(244, 28);
			this.fontStyle.Name = "fontStyle";
			this.fontStyle.Size = new System.Drawing.Size(68, 23);
			this.fontStyle.TabIndex = 8;
			this.fontStyle.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// fontSize
			// 
			this.fontSize.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.fontSize.Location = new System.Drawing.Point(316, 28);
			this.fontSize.Name = "fontSize";
			this.fontSize.Size = new System.Drawing.Size(40, 23);
			this.fontSize.TabIndex = 9;
			this.fontSize.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// fontColor
			// 
			this.fontColor.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.fontColor.Location = new System.Drawing.Point(360, 28);
			this.fontColor.Name = "fontColor";
			this.fontColor.Size = new System.Drawing.Size(24, 23);
			this.fontColor.TabIndex = 10;
			this.fontColor.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(72, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(168, 13);
			this.label1.TabIndex = 11;
			this.label1.Text = "フォント名";
			this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(248, 12);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 13);
			this.label2.TabIndex = 12;
			this.label2.Text = "スタイル";
			this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(320, 12);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(36, 13);
			this.label3.TabIndex = 13;
			this.label3.Text = "サイズ";
			this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(364, 12);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(20, 13);
			this.label4.TabIndex = 14;
			this.label4.Text = "色";
			this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// DcmShapeTextInput
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 12);
			this.ClientSize = new System.Drawing.Size(392, 205);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.fontColor);
			this.Controls.Add(this.fontSize);
			this.Controls.Add(this.fontStyle);
			this.Controls.Add(this.fontName);
			this.Controls.Add(this.buttonFont);
			this.Controls.Add(this.button2);
			this.Controls.Add(this.button1);
			this.Controls.Add(this.textBox1);
			this.Name = "DcmShapeTextInput";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "テキスト編集";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		/// <summary>
		/// Cancel leaves the text box and labels untouched. Otherwise the font and color go to the
		/// text box and the labels, including fontColor.BackColor, so InputTextColor then returns
		/// the color chosen in the dialog.
		/// </summary>
		private void buttonFont_Click(object sender, System.EventArgs e)
		{
			fontDialog1.ShowColor	 = true;
			fontDialog1.Font		 = textBox1.Font;
			fontDialog1.Color		 = textBox1.ForeColor;

			if(fontDialog1.ShowDialog() == DialogResult.Cancel)
			{
				return;
			}

			textBox1.Font				= fontDialog1.Font;
			textBox1.ForeColor			= fontDialog1.Color;

			fontName.Text				= fontDialog1.Font.Name;
			fontStyle.Text				= fontDialog1.Font.Style.ToString();
			fontSize.Text				= fontDialog1.Font.Size.ToString();
			fontColor.BackColor			= fontDialog1.Color;
		}

		public string InputText
		{
			get{ return textBox1.Text; }
			set{ textBox1.Text = value; }
		}

		public bool InputReadOnly
		{
			get{ return textBox1.ReadOnly; }
			set{ textBox1.ReadOnly = value; }
		}

		/// <summary>
		/// The setter writes the label first and copies its color to the text box, so both hold the
		/// same value that the getter returns.
		/// </summary>
		public Color InputTextColor
		{
			get { return fontColor.BackColor; }
			set
			{
				fontColor.BackColor = value;
				textBox1.ForeColor = fontColor.BackColor;
			}
		}

		/// <summary>
		/// Setting the font refreshes the name, style and size labels but leaves the color as it
		/// was.
		/// </summary>
		public Font InputTextFont
		{
			get{ return textBox1.Font; }
			set
			{
				textBox1.Font = value;
				fontName.Text = textBox1.Font.Name;
				fontStyle.Text = textBox1.Font.Style.ToString();
				fontSize.Text = textBox1.Font.Size.ToString();
			}
		}
	}
}
