using System;
using System.Collections;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Mivotix.Dicom.Data;
using Mivotix.Dicom.Data.Decode;
using Mivotix.Dicom.Util;
using Mivotix.Dicom.Dict;
using Mivotix.Remoting;

namespace Mivotix.Dicom.View
{
	/// <summary>
	/// ファイル名で並び変える場合はこれを使用
	/// </summary>
	public class DcmImageSort : IComparer
	{
		// ソートタイプの定義
		public enum SORT_TYPE
		{
			IMAGE_FILE_NAME = 0,
			INSTANCE_NUMBER = 1
		}

		// メンバー変数
		private SORT_TYPE SortType = SORT_TYPE.INSTANCE_NUMBER;

		// コンストラクタ
		public DcmImageSort(SORT_TYPE SortType)
		{
			this.SortType = SortType;
		}

		// メソッド
		public int Compare(Object x, Object y)
		{
			// Any cast or parse failure inside makes the two images compare as equal.
			try
			{
				// シリーズ内画像情報
				DcmDataImage img1 = (DcmDataImage)x;
				DcmDataImage img2 = (DcmDataImage)y;

				// 画像ファイルパスで比較するモードが指定されている
				if(SortType == SORT_TYPE.IMAGE_FILE_NAME)
				{
					return img1.ImageFilePath.CompareTo(img2.ImageFilePath);
				}
				// インスタンス番号で比較
				else
				{
					int ret;

					// A pair with an image of this SOP class skips the series-time step and goes
					// straight to instance number.
					if(!img1.SOPClassUID.Equals("1.2.840.10008.5.1.4.1.1.12.2") && !img2.SOPClassUID.Equals("1.2.840.10008.5.1.4.1.1.12.2")) {
						// シリーズ時間で比較
						// CT,MRの場合の不具合修正
						if(img1.SeriesTime != "" && img2.SeriesTime != "")
						{
							// Series times are compared as strings, and the sign is reversed so
							// the later time sorts first.
							ret = string.Compare(img1.SeriesTime, img2.SeriesTime);

							// string.Compare()の返り値は"b<a:1, a=b:0, a>b:-1"のため
							// 数字の大きい方が先にソートされるように符号を反転する。
							ret *= -1;

							// シリーズ時間が等しくない場合は、インスタンス番号を見ない
							if(ret != 0) return ret;
						}
					}
					// インスタンス番号で比較
					if(img1.InstanceNumber != "" && img2.InstanceNumber != "")
					{
						// This sorts by ascending instance number. For example, "3" against "7"
						// gives -4, so 3 comes first.
						return int.Parse(img1.InstanceNumber) - int.Parse(img2.InstanceNumber);
					}

					// DB登録の古い順にする 
					ret = (int)(img1.ImageRowId - img2.ImageRowId);
					// When neither key decides, the lower row id comes first.
					return ret;
				}
			}
			catch
			{
				return 0;
			}
		}
	}



	public static class DcmImageLoader
	{

		/// <summary>
		/// 画像ローダー
		/// </summary>
		public static bool LoadImage(DcmDataImage img, int FrameIndex, GlobalInfo globalInfo)
		{
			// -------------------------------------------------
			// 今すぐ読み込み
			// -------------------------------------------------
			bool ret = LoadImageNow(img, FrameIndex, globalInfo);
			return ret;
		}





		/// <summary>
		/// 画像ローダー(今すぐ)
		/// </summary>
		private static bool LoadImageNow(DcmDataImage img, int FrameIndex, GlobalInfo globalInfo)
		{
			// Locking on the image lets only one thread load it at a time. LoadStatus 1 means
			// loaded, -1 means failed, and any other value means not yet tried. Both 1 and -1
			// return at once without going to the server again.
			lock(img)
			{
				RemoteClient remote;

				// すでにロード済みだった
				if(img.LoadStatus == 1) return true;

				// 以前にロード失敗していた
				if(img.LoadStatus == -1) return false;

				// サーバーから読み込み
				if(img.dcmMode == DcmData.DcmMode.SOLID_SERVER)
				{
					// 初期化
					remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);

					// マルチフレーム
					if(img.IsMultiFrame)
					{
						// FrameIndex is not used here; the multiframe info for the whole file is
						// loaded.
						bool ret = img.dcmData.AddMultiFrameInfo(img, remote.LoadMultiFrameInfo(img.Server, img.ImageFilePath));
						img.LoadStatus = ret ? 1 : -1;
						return ret;
					}
					// 通常
					else
					{
						bool ret = img.dcmData.AddData(img, remote.LoadStorage(img.Server, img.ImageFilePath, "SVR"));
						img.LoadStatus = ret ? 1 : -1;
						return ret;
					}
				}

				// 取り込みデータの場合
				else if(img.dcmMode == DcmData.DcmMode.LOCAL_IMAGES)
				{
					// 初期化
					try
					{
						// In this mode any exception marks the image as failed and sets a message.
						// In SOLID_SERVER mode, exceptions reach the caller and LoadStatus is left
						// unchanged.
						remote = new RemoteClient(globalInfo.SqlConnect, globalInfo.UseRemoting);

						// マルチフレーム
						if(img.IsMultiFrame)
						{
							bool ret = img.dcmData.AddMultiFrameInfo(img, remote.LoadMultiFrameInfo(img.Server, img.ImageFilePath));
							img.LoadStatus = ret ? 1 : -1;
							return ret;
						}
						// 通常
						else
						{
							bool ret = img.dcmData.AddData(img, remote.LoadStorage(img.Server, img.ImageFilePath, "SVR"));
							img.LoadStatus = ret ? 1 : -1;
							return ret;
						}
					}
					catch(System.IO.FileNotFoundException)
					{
						img.LoadMessage = "ファイルが見つかりません。";
						img.LoadStatus = -1;
						return false;
					}
					catch(System.IO.FileLoadException)
					{
						img.LoadMessage = "ファイルが見つかりません。";
						img.LoadStatus = -1;
						return false;
					}
					catch(Exception)
					{
						img.LoadMessage = "ファイルが見つかりません。";
						img.LoadStatus = -1;
						return false;
					}
				}
			}

			// いずれにも該当しない
			return false;
		}
	}
}
