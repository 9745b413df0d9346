using System.Drawing;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// This class uses pointers, so the project must be built with unsafe code enabled.
	/// </summary>
	public unsafe class DcmDataPixel
	{
		//--------------------------------------------------------
		// フィールド
		//--------------------------------------------------------
		public int			type;		// フォーマットの種類
		public byte[]		PixelData;	// 画素データ
		public float		zoom;		// ビットマップのズーム値
		public Bitmap		bitmap;		// 画素データを変換したビットマップ
		public Bitmap		thumbnail;	// サムネイル
		public long			pos;		// ファイル上の位置
		public int			len;		// データの絶対長


		//--------------------------------------------------------
		/// <summary>
		/// Dispose
		/// </summary>
		//--------------------------------------------------------
		public void Dispose()
		{
			// This drops the pixel array and disposes both bitmaps. Because each field is set to
			// null, a second call does nothing further.
			PixelData = null;

			if(bitmap != null)
			{
				bitmap.Dispose();
				bitmap = null;
			}

			if(thumbnail != null)
			{
				thumbnail.Dispose();
				thumbnail = null;
			}
		}

		public short[] ToShort()
		{
			// Each sample takes two bytes, and an odd trailing byte is ignored. For example, 5
			// bytes give 2 values.
			int max = PixelData.Length/2;
			short[] ptr = new short[max];

			fixed(byte *src = PixelData)
			{
				// The bytes are reinterpreted in place in the machine's native byte order, with no
				// swapping.
				short *p = (short *)src;
				for(int i=0; i<max; i++)
				{
					ptr[i] = *(p++);
				}
			}
			return ptr;
		}

		/// <summary>
		/// This is the same as ToShort, but the samples are read as unsigned.
		/// </summary>
		public ushort[] ToUshort()
		{
			int max = PixelData.Length/2;
			ushort[] ptr = new ushort[max];

			fixed(byte *src = PixelData)
			{
				ushort *p = (ushort *)src;
				for(int i=0; i<max; i++)
				{
					ptr[i] = *(p++);
				}
			}
			return ptr;
		}
	}




	/// <summary>
	/// This holds the overlay attributes. Most of them are kept as strings, which start out empty.
	/// </summary>
	public unsafe class DcmDataOverlay
	{
		//--------------------------------------------------------
		// フィールド
		//--------------------------------------------------------
		/// <remarks>
		/// オーバーレイ行数
		/// </remarks>
		public int OverlayRows;

		/// <remarks>
		/// オーバーレイ列数
		/// </remarks>
		public int OverlayColumns;

		/// <remarks>
		/// オーバーレイビット位置
		/// </remarks>
		public int OverlayBitsPosition;

		/// <remarks>
		/// オーバーレイデータ
		/// </remarks>
		public byte[] OverlayData;

		/// <remarks>
		/// オーバーレイ平面数
		/// </remarks>
		public string OverlayPlanes = "";

		/// <remarks>
		/// オーバーレイ内イメージ数
		/// </remarks>
		public string NumberOfFramesInOverlay = "";

		/// <remarks>
		/// オーバーレイ記述
		/// </remarks>
		public string OverlayDescription = "";

		/// <remarks>
		/// オーバーレイサブタイプ
		/// </remarks>
		public string OverlaySubtype = "";

		/// <remarks>
		/// イメージ要素数
		/// </remarks>
		public string ImageFrameOrigin = "";

		/// <remarks>
		/// オーバーレイ原点
		/// </remarks>
		public string OverlayPlaneOrigin = "";

		/// <remarks>
		/// 圧縮コード
		/// </remarks>
		public string CompressionCode = "";

		/// <remarks>
		/// オーバーレイフォーマット
		/// </remarks>
		public string OverlayFormat = "";

		/// <remarks>
		/// オーバーレイ位置
		/// </remarks>
		public string OverlayLocation = "";

		/// <remarks>
		/// オーバーレイ活性化レイヤー
		/// </remarks>
		public string OverlayActivationLayer = "";

		/// <remarks>
		/// オーバーレイ階調表示LUT記述子
		/// </remarks>
		public string OverlayDescriptorGray = "";

		/// <remarks>
		/// オーバーレイ赤LUT記述子
		/// </remarks>
		public string OverlayDescriptorRed = "";

		/// <remarks>
		/// オーバーレイ　緑LUT記述子
		/// </remarks>
		public string OverlayDescriptorGreen = "";

		/// <remarks>
		/// オーバーレイ青LUT記述子
		/// </remarks>
		public string OverlayDescriptorBlue = "";

		/// <remarks>
		/// オーバーレイ階調表示LUTデータ
		/// </remarks>
		public string OverlaysGray = "";

		/// <remarks>
		/// オーバーレイ赤LUTデータ
		/// </remarks>
		public string OverlaysRed = "";

		/// <remarks>
		/// オーバーレイ緑LUTデータ
		/// </remarks>
		public string OverlaysGreen = "";

		/// <remarks>
		/// オーバーレイ青LUTデータ
		/// </remarks>
		public string OverlaysBlue = "";

		/// <remarks>
		/// ROI面積
		/// </remarks>
		public string ROIArea = "";

		/// <remarks>
		/// ROI平均値
		/// </remarks>
		public string ROIMean = "";

		/// <remarks>
		/// ROI標準偏差
		/// </remarks>
		public string ROIStandardDeviation = "";

		/// <remarks>
		/// オーバーレイラベル
		/// </remarks>
		public string OverlayLabel = "";

		/// <remarks>
		/// オーバーレイコメント
		/// </remarks>
		public string OverlayComments = "";

		/// <remarks>
		/// オーバーレイタイプ
		/// </remarks>
		public string OverlayType = "";

		/// <remarks>
		/// オーバーレイ原点
		/// </remarks>
		public int[] OverlayOrigin = new int[2];

		/// <remarks>
		/// オーバーレイ画素当たりのビット数
		/// </remarks>
		public int OverlayBitsAllocated = 1;

		//--------------------------------------------------------
		/// <summary>
		/// Dispose
		/// </summary>
		//--------------------------------------------------------
		public void Dispose()
		{
			// Only the data array is released; the other fields keep their values.
			OverlayData = null;
		}
	}
}
