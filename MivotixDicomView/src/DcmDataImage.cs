/*
 * Holds one DICOM image's attributes together with its per-frame pixel buffers, overlays and
 * palette lookup tables, and renders frames to bitmaps. SetPixelData fills PixelList according to
 * TransferSyntaxUID. It either decodes the frames from the dataset at once or, when MultiFrameInfo
 * is given, records only each frame's storage position and length. LoadPixcelData later fetches
 * those bytes through RemoteClient and decompresses them by frame type. GetBitmap renders through
 * a per-frame cache governed by Rebuild and zoom. It then drops the raw pixels of images under
 * 1024 on both sides, so ReloadPixelData must read them again and reapply the stored turn.
 */
using System;
using System.Collections;
using Mivotix.Dicom.Dict;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using System.Drawing;
using Mivotix.Remoting;
using Mivotix.Data.Table;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// DcmDataImageWindow の概要の説明です。
	/// </summary>
	/// 
	public class DcmDataImage
	{
		#region Searialize data
		public int index;
		public DcmData dcmData;
		public DcmDataStudy dcmDataStudy;
		public DcmDataSeries dcmDataSeries;
		/// <summary>
		/// Set by SetPixelData only once a supported transfer syntax has been handled, and by then
		/// its PixelData element has been removed. The JPEG and RLE decoders in LoadPixcelData
		/// receive this dataset.
		/// </summary>
		public Mivotix.Dicom.Data.Dataset dataset;

		// DB rowid
		public Int64 StudyRowId; // study tbl rowid
		public Int64 SeriesRowId;	// series tbl rowid
		public Int64 ImageRowId;	// image tbl rowid

		/// <summary>
		/// While true, the next GetBitmap1 call disposes the cached bitmap of every frame and
		/// renders again. RotateTurn and ClearBitmap set it, and GetBitmap1 clears it.
		/// </summary>
		public bool Rebuild = true;
		/// <summary>
		/// Chooses the decoding path in SetPixelData; an empty or unlisted value is rejected there
		/// with status -1.
		/// </summary>
		public string TransferSyntaxUID="";
		public string AccessionNumber="";
		public string StudyInstanceUID="";
		public string SeriesInstanceUID="";
		public string SOPInstanceUID="";
		public string SOPClassUID="";
		/// <summary>
		/// Bounds every frame index check and sets the frame split in SetPixelDataNormal; a value
		/// below 1 makes SetPixelData fail.
		/// </summary>
		public int NumberOfFrames=1;
		public string AcquisitionDate="";
		public string AcquisitionTime="";
		public string ContentDate="";
		public string ContentTime="";
		public string EchoTime="";
		public string PositionReferenceIndicator="";
		public string ImageType="";
		public string ProtocolName="";
		public string SeriesTime="";
		public string InstanceNumber="";
		public string FrameOfReferenceUID="";
		public string PhotometricInterpretation="";

		public string RescaleType = "";
		public int EchoNumber=0;
		public int AcquisitionNumber=0;
		public int TemporalPositionIdentifier=0;
		public int NumberOfTemporalPositions=0;
		public float CineRate = 15;
		public float SliceLocation=0;
		public float[] ImagePosition;
		public float[] ImageOrientation;
		public int SamplesPerPixel;
		public int PlanarConfiguration=0;	// 0: R1R2R3G1G2G3B1B2B3, 1:R1G1B1R2G2B2R3G3B3
		public int Rows=0;
		public int Columns=0;
		/// <summary>
		/// ReloadPixelData copies these back into Rows and Columns before the turn is reapplied.
		/// </summary>
		public int RowsOrg=0;
		public int ColumnsOrg=0;
		public float[] PixelSpacing;
		public int BitsAllocated;
		public int BitsStored;
		public int HighBit;
		private float _WindowCenter;
		private float _WindowWidth;
		/// <summary>
		/// Baselines for the WindowCenter and WindowWidth setters; only values that differ from
		/// them are recorded in ModifyData.
		/// </summary>
		public float WindowCenterOrg;
		public float WindowWidthOrg;
		public float WindowUP;
		public float WindowLO;
		public int PixelRepresentation=0;	// unsigned int
		public int PixelPaddingValue=-32768;
		public float RescaleIntercept=0;
		public float RescaleSlope;
		public float SliceThickness = 0.0f;

		public ushort[] LutR;
		public ushort[] LutG;
		public ushort[] LutB;
		public ushort[] VOILUT;
		public DcmOrientation Orientation;
		private bool _IsColorReverse=false;
		/// <summary>
		/// One entry per frame, created by SetPixelData; SetBitmap replaces the array with a single
		/// type -1 entry.
		/// </summary>
		public DcmDataPixel[] PixelList;
		public DcmDataOverlay[] OverlayList;

		public string LoadMessage="";
		public DcmData.DcmMode dcmMode=DcmData.DcmMode.LOCAL_IMAGES;
		/// <summary>
		/// Server and ImageFilePath are passed, with a frame's pos and len, to
		/// RemoteClient.LoadStorage when pixels are fetched.
		/// </summary>
		public string Server;
		public string ImageFilePath;

		/// <summary>
		/// Set together with LoadMessage by SetError; the failures in SetPixelData use -1.
		/// </summary>
		public int LoadStatus=0;
		public int rotateTurn=0;
		/// <summary>
		/// -1 means not yet computed; SliceLine fills it on first use.
		/// </summary>
		int _SliceLine = -1;

		public int FileSize = 0;

		/// <summary>
		/// A nonzero value makes SetPixelData skip reading the VOI lookup table, so VOILUT keeps
		/// its previous value.
		/// </summary>
		public int CR_WWWL;	// Cに対し計算したWWWL
        public float ReconstructionDiameter=0; // DFOV スキャンフィールド
        public float SpacingBetweenSlices = 0; // スライス間ギャップ
		public float GAP = 0;	// スライス間の距離
		public string RepetitionTime="";
		public float FlipAngle=0;
		public float ExposureTime = 0;
        public float XRayTubeCurrent = 0;
        public float Exposure = 0;
        public float KVP = 0;
        public double RevolutionTime = 0;
        public string DerivationDescription = "";
		public string ReferringPhysicianName="";
		public string OperatorName="";
		public string General1="";
		public string General2="";
		public string General3="";

		public string ReceiveCoilName="";
		public bool NeedCalcWWWC;
		#endregion Searialize data

		/// <summary>
		/// 画像に埋め込まれた
		/// </summary>
		public int[] AcquisitionMatrix=null;

		// 画像修正用に使う、変更内容
		public ImageData ModifyData = new ImageData();

		#region Property

		/// <summary>
		/// Computes the slice line once through DcmSliceLine.CalcOrientation and caches it. If the
		/// calculation itself yields -1, it runs again on the next call.
		/// </summary>
		public int SliceLine()
		{
			if (_SliceLine != -1)
				return _SliceLine;

			DcmSliceLine dsl = new DcmSliceLine();

			_SliceLine = dsl.CalcOrientation(this);
			return _SliceLine;
		}

		/// <summary>
		/// マルチフレームか
		/// </summary>
		public bool IsMultiFrame
		{
			get
			{
				// One frame, or a count of zero or below, counts as single-frame.
				if (NumberOfFrames <= 1)
					return false;

				return true;
			}
		}

		/// <summary>
    /// グレースケールを反転
    /// </summary>
		public bool IsColorReverse
		{
			get
			{
				return _IsColorReverse;
			}

			// Setting true makes the pending PhotometricInterpretation the opposite of the stored
			// one; setting false drops it again. The two checks compare the unchanged stored
			// value, so at most one of them fires.
			set
			{
				_IsColorReverse = value;
				if (!value)
				{
					this.ModifyData.PhotometricInterpretation = null;
					return;
				}

				if (this.PhotometricInterpretation.Equals("MONOCHROME1"))
				{
					this.ModifyData.PhotometricInterpretation = "MONOCHROME2";
					this.isModify = true;
				}

				if (this.PhotometricInterpretation.Equals("MONOCHROME2"))
				{
					this.ModifyData.PhotometricInterpretation = "MONOCHROME1";
					this.isModify = true;
				}

			}
		}




    /// <summary>
    /// WindowCenter
    /// </summary>
		public float WindowCenter
		{
			get
			{
				return _WindowCenter;
			}

			set
			{
				_WindowCenter = value;

				// Only a value that differs from WindowCenterOrg is recorded, as text, in
				// ModifyData. Setting it back to the original later leaves the earlier entry and
				// isModify as they were.
				if (WindowCenterOrg != _WindowCenter)
				{
					this.ModifyData.WindowCenter = _WindowCenter.ToString();
					this.isModify = true;
				}
			}
		}

    /// <summary>
    /// WindowWidth
    /// </summary>
		public float WindowWidth
		{
			get
			{
				return _WindowWidth;
			}

			set
			{
				_WindowWidth = value;
				// Same rule as WindowCenter, compared against WindowWidthOrg.
				if (WindowWidthOrg != _WindowWidth)
				{
					this.ModifyData.WindowWidth = _WindowWidth.ToString();
					this.isModify = true;
				}
			}
		}
		#endregion Property

		/// <summary>
		/// エラー登録
		/// </summary>
		/// <param name="status">ステータス</param>
		/// <param name="message">メッセージ</param>
		public void SetError(int status, string message)
		{
			LoadMessage=message;
			LoadStatus=status;
		}

		/// <summary>
		/// Sets Rebuild before the frame is validated, so even a rejected index forces the next
		/// GetBitmap1 to render again. A valid frame with a pixel entry is then turned by
		/// DcmRotateTurn.
		/// </summary>
		public void RotateTurn(int FrameIndex, int rotateTurn)
		{
			this.Rebuild = true;

			if (FrameIndex < 0 || FrameIndex >= NumberOfFrames)
				return;

			if (PixelList == null || FrameIndex >= PixelList.Length)
				return;

			DcmDataPixel pixel = PixelList[FrameIndex];

			if (pixel == null)
			{
				return;
			}

			DcmRotateTurn drt = new DcmRotateTurn();

			drt.RotateTurn(this, FrameIndex, rotateTurn);
		}


    /// <summary>
    /// Returns true on every path and does no bounds check, so FrameIndex must index PixelList.
    /// Pixels already in memory are kept. Otherwise the frame's bytes at pos and len are read, then
    /// kept as they are for type 0 or decompressed with the stored dataset for type 1 (JPEG) and
    /// type 2 (RLE). Any other type leaves PixelData null.
    /// </summary>
    public bool LoadPixcelData(GlobalInfo globalInfo, int FrameIndex)
    {
      if (this.PixelList[FrameIndex].PixelData != null)
        return true;

      DcmDataPixel pixel = this.PixelList[FrameIndex];

      RemoteClient remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);

      byte[] data = remote.LoadStorage(this.Server, this.ImageFilePath, pixel.pos, pixel.len);

      if (pixel.type == 0)
      {
        // 普通はここ
        pixel.PixelData = data;
      }
      else if (pixel.type == 1)
      {
        // Jpegはここ
        DcmDecoder decoder = new DcmDecoder();
        pixel.PixelData = decoder.DecompressJpg(this.dataset, data);
      }
      else if (pixel.type == 2)
      {
        // RLEはここ
        DcmDecoder decoder = new DcmDecoder();
        pixel.PixelData = decoder.DecompressRle(this.dataset, data);
      }

      return true;
    }

		/// <summary>
		/// 画像をビットマップ化
		/// </summary>
		/// <param name="FrameIndex">FrameIndex</param>
		/// <param name="zoom">ズーム</param>
		/// <returns>ビットマップ</returns>
		public Bitmap GetBitmap(GlobalInfo globalInfo, int FrameIndex, float zoom)
		{
			Bitmap bmp;

			// Locks on this instance, so concurrent GetBitmap calls on the same image render one
			// at a time.
			lock(this)
			{
				bmp = GetBitmap1(globalInfo, FrameIndex, zoom);

				// Raw pixels of images under 1024 in both dimensions are dropped after rendering
				// so they are not held in memory; ReloadPixelData fetches them again on the next
				// rebuild. Larger images keep them. The empty catch absorbs a frame index that
				// GetBitmap1 already rejected.
				if(Rows<1024 && Columns<1024) { try{ this.PixelList[FrameIndex].PixelData=null;}catch{}; }

				return bmp;
			}
		}






		/// <summary>
		/// ビットマップを破棄
		/// </summary>
		/// <param name="FrameIndex">FrameIndex</param>
		public void ClearBitmap(int FrameIndex)
		{
			// Does no bounds or null check. Disposes the frame's resources, drops its pixels and
			// sets Rebuild, so the next GetBitmap1 renders every frame again.
			DcmDataPixel pixel=PixelList[FrameIndex];
			pixel.Dispose();
			pixel.PixelData=null;
			this.Rebuild=true;
		}


		/// <summary>
		/// 画像をビットマップ化
		/// </summary>
		/// <param name="FrameIndex">FrameIndex</param>
		/// <param name="zoom">ズーム</param>
		/// <returns>ビットマップ</returns>
		public Bitmap CreateBitmap(GlobalInfo globalInfo, int FrameIndex, float zoom)
		{
			// Builds a new bitmap on every call and leaves the frame's cached bitmap alone, so the
			// caller owns and disposes the result. Unlike GetBitmap, it takes no lock.
			Bitmap bmp=null;

			if (FrameIndex < 0 || FrameIndex >= NumberOfFrames)
				return null;

			if (PixelList==null || FrameIndex >= PixelList.Length)
				return null;

			DcmDataPixel pixel=PixelList[FrameIndex];

			if (pixel == null)
			{
				return null;
			}

			// 毎回読み直すと速くないので、メモリに残しておく
			ReloadPixelData(globalInfo, FrameIndex);

			bmp=DcmImaging.dcm2bmp(this, FrameIndex, zoom);

			if (bmp != null && OverlayList != null && OverlayList.Length > 0)
			{
				// オーバレイ
				for (int i=0;i < OverlayList.Length;i++)
				{
					// Each overlay is stretched over the whole bitmap with black made transparent,
					// so only its non-black pixels cover the image. Overlays are drawn in
					// OverlayList order.
					Bitmap overlay=DcmOverlay.Overlay(OverlayList[i]);
					overlay.MakeTransparent(Color.Black);

					Graphics g2=Graphics.FromImage(bmp);

					int w=bmp.Width;
					int h=bmp.Height;
					System.Drawing.Rectangle rectDraw=new System.Drawing.Rectangle(0, 0, w, h);

					g2.DrawImage(overlay, rectDraw, 0, 0,overlay.Width, overlay.Height, GraphicsUnit.Pixel);

					g2.Dispose();
					g2=null;
					overlay.Dispose();
					overlay=null;
				}
			}

			// Drops the raw pixels in the same way as GetBitmap.
			if(Rows<1024 && Columns<1024) { try{ this.PixelList[FrameIndex].PixelData=null;}catch{}; }

			return bmp;

		}





		/// <summary>
		/// Frames that GetBitmap dropped are read again and the turn is applied again. Frames that
		/// still hold pixels, and type -1 frames from SetBitmap, are left as they are.
		/// </summary>
		public void ReloadPixelData(GlobalInfo globalInfo, int FrameIndex)
		{
			DcmDataPixel pixel = PixelList == null ? null : PixelList[FrameIndex];
			if (pixel == null || pixel.PixelData != null || pixel.type == -1)
				return;
			LoadPixcelData(globalInfo, FrameIndex);

			// The current turn is saved and rotateTurn cleared to match the freshly read,
			// unrotated pixels. RotateTurn then reapplies the saved turn and also sets Rebuild.
			int backup=rotateTurn;
			rotateTurn=0;
			// The reloaded pixels are unrotated: the original size and spacing go back before the
			// turn is applied again.
			if (dataset != null)
			{
				Rows=RowsOrg;
				Columns=ColumnsOrg;
				PixelSpacing=dataset.GetFloats((uint)DcmTag.PixelSpacing);
			}
			RotateTurn(FrameIndex, backup);
		}

		/// <summary>
		/// Returns the frame's cached bitmap, rendering it again only when none exists, Rebuild is
		/// set or the requested zoom exceeds the cached one. A smaller zoom reuses the larger
		/// bitmap: cached at 1.0, a request at 2.0 renders again, and a later request at 0.5
		/// returns the 2.0 bitmap. Returned bitmaps stay owned by PixelList and are disposed by a
		/// later rebuild.
		/// </summary>
		public Bitmap GetBitmap1(GlobalInfo globalInfo, int FrameIndex, float zoom)
		{
			if (FrameIndex < 0 || FrameIndex >= NumberOfFrames)
				return null;
			if (PixelList == null || FrameIndex >= PixelList.Length)
				return null;
			DcmDataPixel pixel = PixelList[FrameIndex];
			if (pixel == null)
			{
				return null;
			}

			// Entries made by SetBitmap hold a caller's bitmap and no pixels, so that bitmap is
			// returned untouched.
			if (pixel.type == -1)
				return pixel.bitmap;

			if (pixel.bitmap == null || this.Rebuild || pixel.zoom<zoom)
			{
				// 毎回読み直すと速くないので、メモリに残しておく
				ReloadPixelData(globalInfo, FrameIndex);

				// Disposes the cached bitmaps of all frames, not just this one. ReloadPixelData
				// ends in RotateTurn, which sets Rebuild, so any frame whose pixels were reloaded
				// also clears every frame's cache here.
				if(this.Rebuild || pixel.zoom<zoom)
				{
					for(int i=0; i< this.PixelList.Length; i++)
					{
						if(PixelList[i].bitmap!=null)
						{
							this.PixelList[i].bitmap.Dispose();
							this.PixelList[i].bitmap=null;
						}
					}
				}
				// Cleared before rendering; frames whose bitmaps were disposed above are rendered
				// again on their own next call.
				this.Rebuild = false;
				
				pixel.bitmap = DcmImaging.dcm2bmp(this, FrameIndex, zoom);
				// Recording the zoom lets later calls at an equal or smaller zoom reuse this
				// bitmap.
				pixel.zoom = zoom;

				if (pixel.bitmap!=null && OverlayList != null && OverlayList.Length > 0)
				{
					// オーバレイ
					for (int i=0;i < OverlayList.Length;i++)
					{
						Bitmap overlay=DcmOverlay.Overlay(OverlayList[i]);
						overlay.MakeTransparent(Color.Black);

						Graphics g=Graphics.FromImage(pixel.bitmap);

						int w=pixel.bitmap.Width;
						int h=pixel.bitmap.Height;
						System.Drawing.Rectangle rectDraw=new System.Drawing.Rectangle(0, 0, w, h);

						g.DrawImage(overlay, rectDraw, 0, 0,overlay.Width, overlay.Height, GraphicsUnit.Pixel);

						g.Dispose();
						g=null;
						overlay.Dispose();
						overlay=null;
					}
				}
			}

			return pixel.bitmap;
		}




		/// <summary>
		/// Replaces all frames with one type -1 entry holding the given bitmap, which GetBitmap1
		/// then returns as it is. NumberOfFrames is not changed, and any index above 0 fails the
		/// PixelList length check. A null bitmap leaves everything unchanged.
		/// </summary>
		public void SetBitmap(Bitmap bmp)
		{
			if (bmp == null)
				return;

			this.Columns=bmp.Width;
			this.Rows=bmp.Height;
			this.PixelList=new DcmDataPixel[1];
			this.PixelList[0]=new DcmDataPixel();
			this.PixelList[0].bitmap=bmp;
			this.PixelList[0].type=-1;
		}



		/// <summary>
		/// サムネイルを表示
		/// </summary>
		/// <param name="FrameIndex">FrameIndex</param>
		/// <param name="zoom">ズーム</param>
		/// <returns>ビットマップ</returns>
		public Bitmap GetThumbnail(GlobalInfo globalInfo, int FrameIndex, float zoom, System.Drawing.Drawing2D.InterpolationMode mode)
		{
			if (FrameIndex < 0 || FrameIndex >= NumberOfFrames)
				return null;

			if (PixelList==null || FrameIndex >= PixelList.Length)
				return null;

			DcmDataPixel pixel=PixelList[FrameIndex];

			if (pixel == null)
			{
				return null;
			}

			// The thumbnail is built once, then returned on every later call whatever zoom or
			// Rebuild say. Missing pixels are loaded but, unlike in GetBitmap, not dropped
			// afterwards, and no turn is reapplied.
			if (pixel.thumbnail==null)
			{
				if (pixel.thumbnail != null)
				{
					pixel.thumbnail.Dispose();
					pixel.thumbnail=null;
				}

				if (pixel.PixelData == null)
				{
					LoadPixcelData(globalInfo, FrameIndex);
				}

				pixel.thumbnail=DcmImaging.dcm2bmp(this, FrameIndex, zoom);

				if (pixel.thumbnail != null && OverlayList != null && OverlayList.Length > 0)
				{
					// オーバレイ
					for (int i=0;i < OverlayList.Length;i++)
					{
						Bitmap overlay=DcmOverlay.Overlay(OverlayList[i]);
						overlay.MakeTransparent(Color.Black);

						Graphics g=Graphics.FromImage(pixel.thumbnail);

						int w=pixel.thumbnail.Width;
						int h=pixel.thumbnail.Height;
						System.Drawing.Rectangle rectDraw=new System.Drawing.Rectangle(0, 0, w, h);

						g.DrawImage(overlay, rectDraw, 0, 0,overlay.Width, overlay.Height, GraphicsUnit.Pixel);

						g.Dispose();
						g=null;
						overlay.Dispose();
						overlay=null;
					}
				}
			}

			return pixel.thumbnail;
		}

		/// <summary>
		/// ピクセルをセット (Jpg)
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		private bool SetPixelDataJpeg(Dataset ds)
		{
			// Skips fragment 0 and takes each later fragment as one frame, decompressed at once
			// and marked type 1. pos and len are kept so LoadPixcelData can read the bytes again
			// after they are dropped. Four fragments fill frames 0 to 2; there must be no more
			// than NumberOfFrames fragments after the first.
			DcmDecoder decoder=new DcmDecoder();

			FragmentElement fe=(FragmentElement)ds.Get(Tag.PixelData);
			int nFragments=fe.vm();

			int j=0;
			for (int i = 0; i < nFragments; i++)
			{
				if (i == 0)
				{
					continue;
				}
				else
				{
					ByteBuffer fragmentBB=fe.GetDataFragment(i);
					PixelList[j].PixelData=decoder.DecompressJpg(ds, fragmentBB.GetData());
					PixelList[j].type=1;
					//////////////////////////////////////////////
					//  ここからここにデータを貰いに行くように設定する
					PixelList[j].pos=fragmentBB.FileSeekPos()+8;
					PixelList[j].len=fragmentBB.length();
					j++;
				}
			}

			return true;
		}

		/// <summary>
		/// ピクセルをセット (RLE)
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		private bool SetPixelDataRle(Dataset ds)
		{
			// Same fragment-to-frame layout as the JPEG reader, with RLE decompression and type 2.
			DcmDecoder decoder=new DcmDecoder();

			FragmentElement fe=(FragmentElement)ds.Get(Tag.PixelData);
			int nFragments=fe.vm();

			int j=0;
			for (int i = 0; i < nFragments; i++)
			{
				if (i == 0)
				{
					continue;
				}
				else
				{
					ByteBuffer fragmentBB=fe.GetDataFragment(i);
					PixelList[j].PixelData=decoder.DecompressRle(ds, fragmentBB.GetData());
					PixelList[j].type=2;
					//////////////////////////////////////////////
					//  ここからここにデータを貰いに行くように設定する
					PixelList[j].pos=fragmentBB.FileSeekPos()+8;
					PixelList[j].len=fragmentBB.length();
					j++;
				}
			}

			return true;
		}

		/// <summary>
		/// ピクセルをセット (RLE)
		/// </summary>
		/// <param name="MultiFrameInfo"></param>
		/// <returns></returns>
		private bool SetPixelDataRle(Hashtable[] MultiFrameInfo)
		{
			// Skips entry 0 of MultiFrameInfo, and entry i+1 describes frame i, so four entries
			// fill frames 0 to 2. Pixels stay null until LoadPixcelData fetches them. The pos and
			// len values must be boxed exactly as long and int, or the unboxing casts throw
			// InvalidCastException.
			for (int i=0;i < MultiFrameInfo.Length - 1;i++)
			{
				Hashtable info=MultiFrameInfo[1  + i];

				PixelList[i].PixelData=null;
				PixelList[i].type=2;
				PixelList[i].pos=(long)info["pos"];
				PixelList[i].len=(int)info["len"];
			}

			return true;
		}


		/// <summary>
		/// ピクセルをセット (Jpeg)
		/// </summary>
		/// <param name="MultiFrameInfo"></param>
		/// <returns></returns>
		private bool SetPixelDataJpeg(Hashtable[] MultiFrameInfo)
		{
			// Same mapping as the RLE version, marking frames as type 1.
			for (int i=0;i < MultiFrameInfo.Length - 1;i++)
			{
				Hashtable info=MultiFrameInfo[1 + i];

				PixelList[i].PixelData=null;
				PixelList[i].type=1;
				PixelList[i].pos=(long)info["pos"];
				PixelList[i].len=(int)info["len"];
			}

			return true;
		}


		/// <summary>
		/// ピクセルをセット
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		private bool SetPixelDataNormal(Dataset ds)
		{
			// Returns false when the dataset has no pixel element. Otherwise the buffer is closed
			// and disposed before true is returned.
			ByteBuffer fragmentBB=ds.GetByteBuffer(Tag.PixelData);
			if (fragmentBB == null)
			{
				return false;
			}

			// A single little-endian frame takes the whole buffer. Every other case, including a
			// single big-endian frame, goes through the split below. pos is stored 12 bytes past
			// the buffer's seek position here, against 8 for fragments.
			if (NumberOfFrames == 1 &&  fragmentBB.GetOrder() == ByteOrder.LITTLE_ENDIAN)
			{
				// １枚の時
				PixelList[0].PixelData = fragmentBB.GetData ();
				/////////////////////////////////////////////
				///  ここからここにデータを貰いに行くように設定する
				PixelList[0].pos=fragmentBB.FileSeekPos()+8 + 4;
				PixelList[0].len=fragmentBB.length() ;
			}
			else
			{
				int len=fragmentBB.length();
				// Frames get equal shares of the element: 1,048,576 bytes over 2 frames gives
				// 524,288 each, with frame 1 at the seek position plus 12 plus 524,288. Any
				// remainder of the division is not read.
				int bufferSize=len/NumberOfFrames;

				// マルチフレーム
				int chkpos=0;
				for (int i = 0; i < NumberOfFrames; i++)
				{
					PixelList[i].PixelData=new byte[bufferSize];

					PixelList[i].type=0;	// ここだけ他と異なる

					//////////////////////////////////////////////
					//  ここからここにデータを貰いに行くように設定する
					PixelList[i].pos=fragmentBB.FileSeekPos()+8 + 4 + (i * bufferSize);
					PixelList[i].len=bufferSize;

					fragmentBB.Read(PixelList[i].PixelData, 0, bufferSize);
					chkpos += bufferSize;
				}
			}

			fragmentBB.Close();
			fragmentBB.Dispose();
			fragmentBB=null;

			return true;
		}



		/// <summary>
		/// ピクセルをセット (Normal)
		/// </summary>
		/// <param name="MultiFrameInfo"></param>
		/// <returns></returns>
		private bool SetPixelDataNormal(Hashtable[] MultiFrameInfo)
		{
			// Same mapping as the RLE version, marking frames as type 0 so they are used without
			// decompression.
			for (int i=0;i < MultiFrameInfo.Length - 1;i++)
			{
				Hashtable info=MultiFrameInfo[1 + i];

				PixelList[i].PixelData=null;
				PixelList[i].type=0;
				PixelList[i].pos=(long)info["pos"];
				PixelList[i].len=(int)info["len"];
			}

			return true;
		}

		/// <summary>
		/// ピクセルをセット
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public bool SetPixelData(Dataset ds, Hashtable[] MultiFrameInfo)
		{
			// Requires at least one frame. PixelList is replaced with fresh entries before
			// decoding, so a later failure leaves the new empty entries in place while dataset and
			// Orientation keep their old values.
			if (NumberOfFrames < 1)
			{
				SetError(-1, "フレーム数が不正です。(" + NumberOfFrames + ")");
				return false;
			}

			PixelList=new DcmDataPixel[NumberOfFrames];

			for (int i = 0; i < NumberOfFrames; i++)
			{
				PixelList[i]=new DcmDataPixel();
			}

			// Palette tables are read on every call; the VOI lookup table is read only while
			// CR_WWWL is 0.
			LutR=ds.GetLUT(Tag.RedPaletteColorLookupTableData);
			LutG=ds.GetLUT(Tag.GreenPaletteColorLookupTableData);
			LutB=ds.GetLUT(Tag.BluePaletteColorLookupTableData);
			if (CR_WWWL == 0) VOILUT=ds.GetVOILUT(Tag.VOILUT);

			// Handles six JPEG syntaxes, RLE and four uncompressed syntaxes. Each decodes from ds
			// when MultiFrameInfo is null and otherwise only records positions from
			// MultiFrameInfo. JPEG 2000 and any unlisted syntax fail with status -1.
			switch (TransferSyntaxUID)
			{
				case Mivotix.Dicom.Data.UIDs.JPEGBaseline:
				case "1.2.840.10008.1.2.4.51":
				case "1.2.840.10008.1.2.4.57":
				case "1.2.840.10008.1.2.4.70":
				case "1.2.840.10008.1.2.4.80":
				case "1.2.840.10008.1.2.4.81":

					// JPEG 情報が無かったら画像を読んでから、画像を展開する
					if (MultiFrameInfo == null)
					{
						if (SetPixelDataJpeg(ds) == false)
							return false;
					}
					else
					{
						if (SetPixelDataJpeg(MultiFrameInfo) == false)
							return false;
					}
					break;
				case Mivotix.Dicom.Data.UIDs.JPEG2000Lossless:

					SetError(-1, "JPEG2000Losslessは未サポートです");
					return false;

				case Mivotix.Dicom.Data.UIDs.JPEG2000Lossy:

					SetError(-1, "JPEG2000Lossyは未サポートです");
					return false;

				case Mivotix.Dicom.Data.UIDs.RLELossless:

					// RLE 情報が無かったら画像を読んでから、画像を展開する
					if (MultiFrameInfo == null)
					{
						if (SetPixelDataRle(ds) == false)
							return false;
					}
					else
					{
						if (SetPixelDataRle(MultiFrameInfo) == false)
							return false;
					}
					break;

				case Mivotix.Dicom.Data.UIDs.ImplicitVRLittleEndian:
				case Mivotix.Dicom.Data.UIDs.ExplicitVRLittleEndian:
				case Mivotix.Dicom.Data.UIDs.DeflatedExplicitVRLittleEndian:
				case Mivotix.Dicom.Data.UIDs.ExplicitVRBigEndian:
					{
						// 何もくっついてきていないものと
						// 情報をくっつけているもの

						// NONE情報が無かったら画像を読んでから、画像を展開する
						if (MultiFrameInfo == null)
						{
							if (SetPixelDataNormal(ds) == false)
								return false;
						}
						else
						{
							// リモート経由の場合は、
							// ここから読みに行く
							if(SetPixelDataNormal(MultiFrameInfo)==false)
							{
								return false;
							}
						}
					}
					break;
				default:

					SetError(-1, "サポートされていない転送構文です。(" + TransferSyntaxUID + ")");
					return false;
			}

			// m_dcmに情報を記録
			this.dataset=ds;
			this.Orientation=new DcmOrientation(ds);

			// PixelDataを削除
			ds.Remove(Tag.PixelData);

			return true;
		}

		/// <summary>
		/// オーバレイデータをセット
		/// </summary>
		/// <param name="ds"></param>
		/// <returns></returns>
		public bool SetOverlayData(Dataset ds)
		{
			ArrayList files=new ArrayList();

			// Scans the eight overlay groups from 0x6000 to 0x600E; i*0x20000 steps the group by
			// 2, so i=1 reads data at 0x60023000 and rows at 0x60020010. Groups whose data is
			// missing or empty are skipped. OverlayList is replaced only when at least one overlay
			// is found, and true is returned either way.
			for (uint i = 0; i < 8; i++)
			{
				uint number=i*0x20000u;		// グループ 0x6000, 0x6002, ...
				uint tag=0x60003000u + number;

				ByteBuffer bb=ds.GetByteBuffer(tag);
				if (bb == null) continue;
				if (bb.length() == 0) continue;

				DcmDataOverlay o=new DcmDataOverlay();
				byte[] data=new byte[bb.length()];
				bb.Read(data, 0, bb.length());
				o.OverlayData=data;

				o.OverlayRows=ds.GetInt(0x60000010u + number, 0);
				o.OverlayColumns=ds.GetInt(0x60000011u + number, 0);
				o.OverlayType=ds.GetString(0x60000040u + number, "");
				o.OverlayOrigin=ds.GetInts(0x60000050u + number);
				// Bits allocated defaults to 1 and bit position to 0 when absent, while rows and
				// columns default to 0.
				o.OverlayBitsAllocated=ds.GetInt(0x60000100u + number, 1);
				o.OverlayBitsPosition=ds.GetInt(0x60000102u + number, 0);

				bb=null;

				files.Add(o);
			}

			if (files.Count > 0)
			{
				OverlayList=(DcmDataOverlay[])(files.ToArray(typeof(DcmDataOverlay)));
			}

			return true;
		}

		/// <summary>
		/// Every PixelList entry must be non-null here. Each one is disposed, and the array is then
		/// released, leaving the image with no frames.
		/// </summary>
		public void Dispose()
		{
			if (PixelList != null)
			{
				for (int i = 0; i < PixelList.Length; i++)
				{
					PixelList[i].Dispose();
					PixelList[i]=null;
				}
			}
			PixelList=null;
		}

		// 画像修正用に使う、変更有り/なし
		public bool isModify = false;

		// 画像修正用に使う、削除/使用
		public bool isDelete = false;

		// 画像修正用に使う、着色用のデータ
		public DcmColorMap dcmColorMap = null;
	}
}
