/*
 * Keeps three views of recorded-video entries: those read from the SD card, those found in local
 * download folders, and a merged display list that is saved to an index file. SetSDIndexData and
 * SetLocalIndexData wrap raw movie data in IndexData keys held in two dictionaries. LoadIndex
 * rebuilds the display list from the index file and registers each downloaded entry's folder
 * again. Merge reconciles both dictionaries into DataList and works out each entry's download
 * status by comparing file names on disk with the SD image list. Entries are matched by value on
 * four fields (recording start date, record type, codec and date offset), not by reference.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Selnevel.RecordedVideoUtility.Control;
using Selnevel.RecordedVideoUtility.Data;
using System.Text.RegularExpressions;

namespace Selnevel.RecordedVideoUtility.Tool
{
	/// <summary>
	/// インデックス管理クラス
	/// </summary>
    public class IndexManager
    {
		/// <summary>
		/// Name of the index file directly under the host root folder; SaveIndex keeps a copy with
		/// ".tmp" appended as a backup while it rewrites the file.
		/// </summary>
		static readonly string INDEXFILENAME = "rvListIndex";
		/// <summary>
		/// Upper bound on DataList after Merge; the oldest entries beyond it are dropped.
		/// </summary>
		static readonly int _LIST_LIMITNUMBER = 10000;

		/// <summary>
		/// Hours added to the GMT offset when an SD entry reports summer time; only whether
		/// SummerTimeOffset is non-zero matters, not its value.
		/// </summary>
		static readonly int _SUMMER_TIME_OFFSET = 1;

        /// <summary>
        /// SDインデックスデータ
        /// </summary>
        Dictionary<IndexData, SDMoiveData> sdList { get; set; }

		/// <summary>
		/// ローカルインデックスデータ
		/// </summary>
		Dictionary<IndexData, LocalMovieData> localList { get; set; }

		/// <summary>
		/// 表示インデックスデータ
		/// </summary>
		public List<IndexData> DataList{ get; set; }

		/// <summary>
		/// GMTオフセット
		/// </summary>
		public double GMTOffset { get; set; }

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public IndexManager()
        {
            this.DataList = new List<IndexData>();
			this.sdList = new Dictionary<IndexData, SDMoiveData>();
			this.localList = new Dictionary<IndexData, LocalMovieData>();
        }

        /// <summary>
        /// SDカードから取得した動画リストをインデックスデータに変換して保存する
        /// </summary>
        /// <param name="data"></param>
        public void SetSDIndexData(SDMoiveData data)
        {
			// Any exception, including First() on an empty ImageList, is swallowed, and the entry
			// is then not added to sdList.
			try
			{
				// The entry's offset is GMTOffset plus one hour under summer time, e.g. 9 becomes
				// 10.
				data.DateOffset = GMTOffset;
                if (data.SummerTimeOffset != 0)
                {
                    data.DateOffset += _SUMMER_TIME_OFFSET;
                }
				// The first image time is moved to local time and widened to that whole local
				// hour. For example, an image at 01:25 with offset 9 is 10:25 local, giving
				// 10:00:00 to 10:59:59.
				DateTime st = data.ImageList.First().Date.AddHours(data.DateOffset);
				DateTime left = new DateTime(st.Year, st.Month, st.Day, st.Hour, 0, 0);
				DateTime right = new DateTime(st.Year, st.Month, st.Day, st.Hour, 59, 59);

				// Shifting back by the offset stores the hour window without the offset: 01:00:00
				// to 01:59:59 in the example above.
				data.StartDate = left.AddHours(data.DateOffset * -1);
				data.LastDate = right.AddHours(data.DateOffset * -1);

				IndexData id = new IndexData();
				id.SDIndexData = data;
				id.SDCardExist = true;
				id.SDCardImageNumber = data.ImageList.Count;
				id.SetProperties();
                // The offset is one of the four fields every lookup compares, so the key must
                // carry the same value as the SD data.
                id.DateOffset = data.DateOffset;

                this.sdList.Add(id, data);
			}
			catch
			{
			}
        }

		/// <summary>
		/// ローカルインデックスデータからSDデータを削除する
		/// </summary>
		/// <param name="data">削除対象</param>
        public void RemoveSDIndexData(IndexData data)
        {
			// First() throws when no SD key matches; the catch then leaves DataList and localList
			// untouched.
			try
			{
				KeyValuePair<IndexData, SDMoiveData> kv =
					this.sdList.First(x => x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
											x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
											x.Key.Codec.CompareTo(data.Codec) == 0 &&
											x.Key.DateOffset.CompareTo(data.DateOffset) == 0);

				sdList.Remove(kv.Key);

				// Entries without a complete local copy leave the display list entirely; completed
				// downloads stay listed but are marked as no longer on the card.
				if (data.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD ||
					data.LocalExist == IndexData.DownloadedType.DOWNLOADPARTLY)
				{
					this.DataList.Remove(data);
				}
				else
				{
					data.SDCardExist = false;
					data.SDCardImageNumber = 0;
				}

				// Only entries with nothing downloaded also lose their local dictionary entry;
				// partly downloaded ones keep it.
				if (data.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD)
				{
					// The Count check guards the First() below, which would throw when nothing
					// matches.
					if (localList.Count(x => x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
												x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
												x.Key.Codec.CompareTo(data.Codec) == 0 &&
                                                x.Key.DateOffset.CompareTo(data.DateOffset) == 0) > 0)
					{
						KeyValuePair<IndexData, LocalMovieData> localData =
							localList.First(x => x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
													x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
													x.Key.Codec.CompareTo(data.Codec) == 0 &&
                                                    x.Key.DateOffset.CompareTo(data.DateOffset) == 0);
						this.localList.Remove(localData.Key);
					}
				}
			}
			catch
			{
			}
        }

		/// <summary>
		/// ローカルインデックスデータからローカル動画データを削除する
		/// </summary>
		/// <param name="data">削除対象</param>
        public void RemoveLocalIndexData(IndexData data)
        {
			try
			{
				// The matching local dictionary entry is removed if there is one. DataList is not
				// changed here.
				if (localList.Count(x => x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
											x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
											x.Key.Codec.CompareTo(data.Codec) == 0 &&
                                            x.Key.DateOffset.CompareTo(data.DateOffset) == 0) > 0)
				{
					KeyValuePair<IndexData, LocalMovieData> localData =
						localList.First(x => x.Key.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
												x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
												x.Key.Codec.CompareTo(data.Codec) == 0 &&
                                                x.Key.DateOffset.CompareTo(data.DateOffset) == 0);
					this.localList.Remove(localData.Key);
				}

				// The passed entry's image list is cleared even when no dictionary entry matched;
				// a null LocalIndexData throws here and is swallowed.
				data.LocalIndexData.ImageList.Clear();
			}
			catch
			{
			}
        }

        /// <summary>
        /// SDインデックスデータを削除する
        /// </summary>
        public void ClearSDIndexData()
        {
            // Each key's image list is cleared before the dictionary is emptied. There is no
            // catch, so a key without SD data would throw.
            foreach (IndexData key in this.sdList.Keys)
            {
                key.SDIndexData.ImageList.Clear();
            }
            this.sdList.Clear();
        }

        /// <summary>
        /// ローカルから取得した動画リストをインデックスデータに変換して保存する
        /// </summary>
        /// <param name="data"></param>
        public void SetLocalIndexData(LocalMovieData data)
        {
			try
			{
				// The folder's own name is expected to be "<start>_<end>_<offset>", and its parent
				// folder name is the date; both are passed to DateTimeUtility.Parse.
				string folderPath = Path.GetFileName(data.DownloadFolderPath);
				string[] splittedFilePath = data.DownloadFolderPath.Split(Path.DirectorySeparatorChar);
				// Paths with fewer than two segments throw here, and the catch leaves the folder
				// unregistered.
				string dateFolderName = splittedFilePath[splittedFilePath.Length-2];
				// Fewer than three underscore-separated parts throws IndexOutOfRangeException,
				// which is swallowed.
				string[] timeValues = folderPath.Split('_');	//0：開始時刻、1：終了時刻、2：GMTオフセット時刻
				data.StartDate = DateTimeUtility.Parse(dateFolderName, timeValues[0]);
				data.LastDate = DateTimeUtility.Parse(dateFolderName, timeValues[1]);
				double newDateOffset = 0;
				// If the offset part is not a number, DateOffset keeps the value the caller set,
				// as LoadIndex does before calling.
				if (double.TryParse(timeValues[2], out newDateOffset))
				{
					data.DateOffset = newDateOffset;
				}
				// Matching uses the parsed StartDate against each key's RecStartDate, so reloading
				// the same folder replaces the existing entry rather than adding a second key.
				if (localList.Count(x => x.Key.RecStartDate.CompareTo(data.StartDate) == 0 &&
											x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
											x.Key.Codec.CompareTo(data.Codec) == 0 &&
                                            x.Key.DateOffset.CompareTo(data.DateOffset) == 0) > 0)
				{
					// keyでフォルダではなく動画データが引き当てられなければ意味が無いのでFirst()を使用する
					var keyValue = localList.First(x => x.Key.RecStartDate.CompareTo(data.StartDate) == 0 &&
															x.Key.RecordType.CompareTo(data.RecordType) == 0 &&
                                                            x.Key.Codec.CompareTo(data.Codec) == 0 &&
                                                            x.Key.DateOffset.CompareTo(data.DateOffset) == 0);
					// The existing key object is kept and only its data is replaced, so anything
					// already holding that key sees the new folder data.
					localList[keyValue.Key] = data;
					keyValue.Key.LocalIndexData = data;
				}
				else
				{
					// New local entries start as COMPLETE; Merge recalculates the status when SD
					// data exists for the same recording.
					IndexData id = new IndexData();
					id.LocalIndexData = data;
					id.LocalExist = IndexData.DownloadedType.COMPLETE;
					id.SetProperties();
					id.DateOffset = data.DateOffset;
					this.localList.Add(id, data);
				}
			}
			catch
			{
			}
        }

        /// <summary>
        /// ローカルインデックスデータを削除する
        /// </summary>
        public void ClearLocalIndexData()
        {
            // Same as ClearSDIndexData, for the local dictionary; there is no catch here either.
            foreach (IndexData key in this.localList.Keys)
            {
                key.LocalIndexData.ImageList.Clear();
            }
            this.localList.Clear();
        }

        /// <summary>
        /// インデックスファイルを保存する
        /// </summary>
        /// <param name="hostRootFolderPath">保存パス</param>
        /// <returns>エラーコード</returns>
        public RecordedVideoUtilityMessageBox.MessageCode SaveIndex(string hostRootFolderPath)
        {
            // An empty path writes nothing and still reports success (None).
            if (string.IsNullOrEmpty(hostRootFolderPath))
            {
                return RecordedVideoUtilityMessageBox.MessageCode.None;
            }

            // A failed directory creation is ignored here; the check below reports it.
            if (!Directory.Exists(hostRootFolderPath))
            {
                try
                {
                    Directory.CreateDirectory(hostRootFolderPath);
                }
                catch (Exception)
                {
                }
            }

            if (!Directory.Exists(hostRootFolderPath))
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Error_DownloadFolderCreateFailed;
            }

            string srcPath = Path.Combine(hostRootFolderPath, IndexManager.INDEXFILENAME);
            string bkPath = srcPath + ".tmp";
            bool success = true;

            #region 書き込み用StringBuilder作成
            // One line per entry from IndexData.ToString; LoadIndex splits on '\n' and parses each
            // line with the IndexData(string) constructor.
            StringBuilder sb = new StringBuilder();
            foreach(IndexData id in DataList)
            {
                sb.AppendLine(id.ToString());
            }
            #endregion

            #region バックアップ
            // バックアップ
            if (File.Exists(srcPath))
            {
                try
                {
                    // The backup is taken before FileMode.Create truncates the file. If copying
                    // fails, the index is left untouched and the update is reported as failed.
                    File.Copy(srcPath, bkPath, true);
                }
                catch (Exception)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
                }
            }
            #endregion

            #region 更新
            try
            {
                #region 更新
                using (FileStream fs = new FileStream(srcPath, FileMode.Create, FileAccess.Write))
                {
                    using (StreamWriter sw = new StreamWriter(fs))
                    {
                        sw.Write(sb.ToString());
                        sw.Flush();
                    }
                }
                #endregion
            }
            // 更新失敗した場合はバックアップを戻す
            catch (Exception)
            {
                try
                {
                    // The backup is restored after a failed write. On a first save there is no
                    // backup, so this Copy throws and is ignored.
                    File.Copy(bkPath, srcPath, true);
                }
                catch
                {
                }
                success = false;
            }
            finally
            {
                try
                {
                    // The backup is deleted after both success and failure, so no ".tmp" file
                    // stays after a normal return.
                    if (File.Exists(bkPath))
                    {
                        File.Delete(bkPath);
                    }
                }
                catch
                {
                }
            }
            if (!success)
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Error_UpdateFailed;
            }

            #endregion

            return RecordedVideoUtilityMessageBox.MessageCode.None;
        }

        /// <summary>
        /// ローカルに手動でダウンロードをした場合リストに表示する
        /// </summary>
        /// <param name="hostRootFolderPath"></param>
        /// <returns></returns>
        public bool LoadIndex(string hostRootFolderPath)
        {
			// A missing folder returns false and leaves DataList as it was.
			if (!Directory.Exists(hostRootFolderPath))
			{
				return false;
			}
			// DataList is emptied before the file check, so a folder without an index returns true
			// with an empty list and an unchanged local dictionary.
			DataList.Clear();
            string srcPath = Path.Combine(hostRootFolderPath, IndexManager.INDEXFILENAME);
            if (!File.Exists(srcPath))
            {
                return true;
            }
            // The local dictionary is rebuilt only when an index file exists.
            ClearLocalIndexData();
            try
            {
                #region 読み込みデータ作成
                string readData = null;
                using (FileStream fs = new FileStream(srcPath, FileMode.Open, FileAccess.Read))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        readData= sr.ReadToEnd();
                    }
                }

                if (readData == null)
                {
                    return false;
                }

                // Blank pieces, such as the one after the final newline, are skipped below.
                string[] readedData = readData.Split('\n');    //NEWLINE
                List<IndexData> listData = new List<IndexData>();
                foreach (string value in readedData)
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A line that fails to parse ends the whole load with false; DataList
                        // stays empty because entries are only added after all lines are parsed.
                        listData.Add(new IndexData(value));
                    }
                }

                #endregion
                if (listData.Count > 0)
                {
                    this.DataList.AddRange(listData);
                    foreach (IndexData data in this.DataList)
                    {
                        // Each entry with any download status gets its folder path rebuilt from
                        // the entry. SetLocalIndexData then parses that path back into dates,
                        // creating local keys that Merge matches by value.
                        if (data.LocalExist != IndexData.DownloadedType.NOTDOWNLOAD)
                        {
                            LocalMovieData local = new LocalMovieData();
                            local.DownloadFolderPath = Path.Combine(hostRootFolderPath, UtilFunction.GetMoiveFolderName(data));
                            local.Codec = data.Codec;
                            local.RecordType = data.RecordType;
                            local.DateOffset = data.DateOffset;
                            this.SetLocalIndexData(local);
                        }
                    }
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// SDカードから取得した情報とローカルの情報を結合する
        /// </summary>
        public RecordedVideoUtilityMessageBox.MessageCode Merge(bool isInitializeStatus = true)
        {
            // SD flags are cleared on every listed entry, and only entries matching the current
            // sdList get them back below.
            foreach (IndexData data in DataList)
            {
                data.SDCardExist = false;
                data.SDCardImageNumber = 0;
            }

            if (this.sdList.Count > 0)
            {
                // A matching listed entry takes over the SD data and its offset. An SD key with no
                // match is appended as is.
                foreach (IndexData data in this.sdList.Keys)
                {
                    IndexData findData = this.DataList.Find(x => x.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
                                                                x.RecordType.CompareTo(data.RecordType) == 0 &&
                                                                x.Codec.CompareTo(data.Codec) == 0 &&
                                                                x.DateOffset.CompareTo(data.DateOffset) == 0);

                    if (findData != null)
                    {
                        findData.SDCardExist = true;
                        findData.SDCardImageNumber = this.sdList[data].ImageList.Count;
                        findData.SDIndexData = this.sdList[data];
                        findData.DateOffset = findData.SDIndexData.DateOffset;
                    }
                    else
                    {
                        this.DataList.Add(data);
                    }
                }
            }

			{
				//前のプロセス終了時にダウンロード中だったデータを完了状態にする
				bool isCancel = true;
				// Entries still in a non-Normal state are collected before any reset. isCancel
				// stays true only when every entry is Normal.
				List<IndexData> filteredList = new List<IndexData>();
				foreach (IndexData data in this.DataList)
				{
					if (data.CurrentOperateState != IndexData.OperateState.Normal)
					{
						filteredList.Add(data);
						isCancel = false;
					}
				}
				// If every entry is Normal, every status is reset to NOTDOWNLOAD and then worked
				// out again from the folders below. Otherwise only the non-Normal entries are
				// reset, and those in Downloading keep their LocalExist. In both cases the state
				// becomes Normal.
				if (isInitializeStatus)
				{
					foreach (IndexData data in this.DataList)
					{
						if (isCancel || data.CurrentOperateState != IndexData.OperateState.Normal)
						{
							if (data.CurrentOperateState != IndexData.OperateState.Downloading)
							{
								data.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
							}
							data.CurrentOperateState = IndexData.OperateState.Normal;
						}
					}
				}

				if (this.localList.Count > 0)
				{
					//正規表現取得
					Regex imageFilter = UtilFunction.GetFileNameRegex("jpg");
					Regex videoFilter = UtilFunction.GetFileNameRegex("mov");
					foreach (IndexData data in this.localList.Keys)
					{
						IndexData findData = this.DataList.Find(x => x.RecStartDate.CompareTo(data.RecStartDate) == 0 &&
																	x.RecordType.CompareTo(data.RecordType) == 0 &&
																	x.Codec.CompareTo(data.Codec) == 0 &&
                                                                    x.DateOffset.CompareTo(data.DateOffset) == 0);

						if (findData != null)
						{
							// When some entries were mid-operation, only local entries matching
							// one of them are checked again; all others keep their status and
							// current local data.
							if (filteredList.Count > 0)
							{
								IndexData filterData = filteredList.Find(x => x.RecStartDate.CompareTo(findData.RecStartDate) == 0 &&
																			x.RecordType.CompareTo(findData.RecordType) == 0 &&
																			x.Codec.CompareTo(findData.Codec) == 0 &&
                                                                            x.DateOffset.CompareTo(findData.DateOffset) == 0);
								if (filterData == null)
								{
									continue;
								}
							}
                            // Without SD data there is no image list to compare with, so the local
                            // copy is treated as complete.
                            if (findData.SDIndexData != null)
                            {
                                string searchPattern = "*.jpg";
                                // H264 recordings are stored as .mov files and all other codecs as
                                // .jpg images.
                                if (data.Codec == BaseMovieData.CodecType.H264)
                                {
                                    searchPattern = "*.mov";
                                }

                                DirectoryInfo di = new DirectoryInfo(data.LocalIndexData.DownloadFolderPath);
                                // A missing folder means nothing is downloaded; continue skips the
                                // local data assignment further down.
                                if (!di.Exists)
                                {
                                    findData.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
                                    continue;
                                }

                                // Only files with the right extension whose names also match the
                                // pattern from UtilFunction are counted.
                                FileInfo[] fis = di.GetFiles(searchPattern);
                                List<FileInfo> outMissMatch = new List<FileInfo>(fis.ToArray());
                                Regex filter = imageFilter;
                                if (data.Codec == BaseMovieData.CodecType.H264)
                                {
                                    filter = videoFilter;
                                }
                                foreach (FileInfo fileInfo in fis)
                                {
                                    if (!filter.IsMatch(fileInfo.Name))
                                    {
                                        outMissMatch.Remove(fileInfo);
                                    }
                                }
                                fis = outMissMatch.ToArray();

                                if (fis.Length > 0)
                                {
                                    // With at least as many files as SD images, each expected name
                                    // is checked; with fewer, the copy is partial without checking
                                    // names.
                                    if (fis.Length >= findData.SDIndexData.ImageList.Count)
                                    {
                                        Array.Sort(fis, (FileInfo a, FileInfo b) =>
                                        {
                                            return a.Name.CompareTo(b.Name);
                                        });

                                        // Expected name pieces look like "-HHmmss-ID.ext", e.g. an
                                        // image at 10:25:03 with ID 12 gives "-102503-12.jpg".
                                        string[] disk = new string[findData.SDIndexData.ImageList.Count];
                                        for (int i = 0; i < disk.Length; i++)
                                        {
                                            string diskName = "-";
                                            diskName += UtilFunction.DateTimeToString(findData.SDIndexData.ImageList[i].Date, "HHmmss");
                                            diskName += "-";
                                            diskName += findData.SDIndexData.ImageList[i].ID.ToString();
                                            diskName += searchPattern.TrimStart('*');
                                            disk[i] = diskName;
                                        }
                                        // Both arrays are sorted so one forward pass is enough: k
                                        // never goes back, so each expected piece must be found at
                                        // or after the file where the previous one matched.
                                        Array.Sort(disk);

                                        int j, k;
                                        for (j = 0, k = 0; j < findData.SDIndexData.ImageList.Count; j++)
                                        {
                                            bool isFound = false;
                                            for (; k < fis.Length; k++)
                                            {
                                                // IndexOf matches the piece anywhere in the file
                                                // name, so names may carry a prefix before it.
                                                if (0 <= fis[k].Name.IndexOf(disk[j]))
                                                {
                                                    isFound = true;
                                                    break;
                                                }
                                            }
                                            // The first expected image that cannot be found marks
                                            // the copy as partial and stops the search.
                                            if (!isFound)
                                            {
                                                findData.LocalExist = IndexData.DownloadedType.DOWNLOADPARTLY;
                                                break;
                                            }
                                        }

                                        // j reaches the image count only when every piece was
                                        // found. An empty SD image list therefore counts as
                                        // complete whenever matching files exist.
                                        if (j == findData.SDIndexData.ImageList.Count)
                                        {
                                            findData.LocalExist = IndexData.DownloadedType.COMPLETE;
                                        }
                                    }
                                    else if (fis.Length < findData.SDIndexData.ImageList.Count)
                                    {
                                        findData.LocalExist = IndexData.DownloadedType.DOWNLOADPARTLY;
                                    }
                                }
                                else
                                {
                                    // No matching files in an existing folder means not
                                    // downloaded.
                                    findData.LocalExist = IndexData.DownloadedType.NOTDOWNLOAD;
                                }
                            }
                            else
                            {
                                findData.LocalExist = IndexData.DownloadedType.COMPLETE;
                                // The SD flags are cleared on the local key, not on the listed
                                // entry.
                                data.SDCardExist = false;
                                data.SDCardImageNumber = 0;
                            }

                            // The local data and its offset replace what the SD branch copied onto
                            // the listed entry earlier.
                            findData.LocalIndexData = localList[data];
                            findData.DateOffset = findData.LocalIndexData.DateOffset;
						}
						else
						{
							// Local entries missing from the list are appended with the COMPLETE
							// status set by SetLocalIndexData.
							this.DataList.Add(data);
						}
					}
				}
				// カメラになく、ローカルにもダウンロードされていないデータを消去
				this.DataList.RemoveAll(x => x.SDCardExist == false && x.LocalExist == IndexData.DownloadedType.NOTDOWNLOAD);

				// リストを昇順でソート
				this.DataList.Sort(new MovieListSorter(MovieListViewColumn.ColumnDataType.RecDate, MovieListSorter.SortDirection.Ascend));

				// After the ascending sort, RemoveRange from index 0 drops the oldest entries;
				// e.g. 10250 entries lose their first 250 and the warning is returned.
				if (this.DataList.Count > _LIST_LIMITNUMBER)
				{
					this.DataList.RemoveRange(0, this.DataList.Count - _LIST_LIMITNUMBER);
					return RecordedVideoUtilityMessageBox.MessageCode.Warning_DownloadLimit;
				}
			}
			return RecordedVideoUtilityMessageBox.MessageCode.None;
        }

        /// <summary>
        /// フィルター設定で絞り込んだリストを取得する
        /// </summary>
        /// <param name="setting">フィルター設定</param>
        /// <param name="filteredList">絞り込んだリスト</param>
        public void GetFilteredDataList(FilterSettingData setting, ref List<IndexData> filteredList)
        {
            // A null setting leaves filteredList untouched, even when it is null.
            if (setting == null)
            {
                return;
            }
            List<IndexData> filteredData = new List<IndexData>();
            foreach (IndexData data in DataList)
            {
				if (setting.StartDate != null)
				{
					// Times are compared in local time by adding each entry's offset. An entry is
					// kept only if it overlaps the range: one ending exactly at StartDate is
					// excluded.
					if (DateTime.Compare(data.RecLastDate.AddHours(data.DateOffset), setting.StartDate.Value) <= 0)
					{
						continue;
					}
				}

				if (setting.EndDate != null)
				{
                    // An entry starting exactly at EndDate or later is excluded.
                    if (DateTime.Compare(data.RecStartDate.AddHours(data.DateOffset), setting.EndDate.Value) >= 0)
                    {
                        continue;
                    }
				}

                // An empty Codec, RecordType or Download set, or a null ExistInCamera, means no
                // restriction on that field.
                if (setting.Codec.Count > 0)
                {
                    if (!setting.Codec.Contains(data.Codec))
                    {
                        continue;
                    }
                }

                if (setting.RecordType.Count > 0)
                {
                    if (!setting.RecordType.Contains(data.RecordType))
                    {
                        continue;
                    }
                }

                if (setting.ExistInCamera != null)
                {
                    if (setting.ExistInCamera.Value != data.SDCardExist)
                    {
                        continue;
                    }
                }

                if (setting.Download.Count > 0)
                {
                    if (!setting.Download.Contains(data.LocalExist))
                    {
                        continue;
                    }
                }

                filteredData.Add(data);
            }

            // ref lets a null list be created here; the results are appended to any existing
            // contents, not put in their place.
            if (filteredList == null)
            {
                filteredList = new List<IndexData>();
            }
            filteredList.AddRange(filteredData);
        }
    }
}
