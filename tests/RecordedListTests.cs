/*
 * Drives IndexManager through its list work: camera card lists (SDMoiveData, times in GMT) and
 * download folders (LocalMovieData) become IndexData rows, which are filtered, merged into
 * download states, saved and loaded again. MovieListSorter and UtilFunction.IsSupportCamera are
 * checked on their own. Tests that write files use a fresh folder under the temp path and delete
 * it in finally, so a failed assertion leaves nothing behind. Row gives hand-made rows that differ
 * by day, so filter and sort results can be traced by day.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Selnevel.RecordedVideoUtility;
using Selnevel.RecordedVideoUtility.Control;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Tool;
using Xunit;

namespace Selnevel.Tests
{
    public class RecordedListTests
    {
        /// <summary>
        /// Each row covers 01:00:00 to 01:59:59 of the given day with DateOffset 9, and
        /// SDCardImageNumber is set to the day, so only day, codec and the two presence flags vary
        /// between rows.
        /// </summary>
        static IndexData Row(int day, BaseMovieData.CodecType codec, bool onCard, IndexData.DownloadedType local)
        {
            return new IndexData { RecStartDate = new DateTime(2024, 1, day, 1, 0, 0), RecLastDate = new DateTime(2024, 1, day, 1, 59, 59), DateOffset = 9,
                Codec = codec, RecordType = BaseMovieData.RecType.EVNT, SDCardExist = onCard, LocalExist = local, SDCardImageNumber = day };
        }

        [Fact]
        public void IndexManagerTurnsCardEntriesAndFoldersIntoRowsFiltersAndSavesThem()
        {
            string host = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // A camera list entry (GMT) spans the local hour of its first image, in camera time.
                var manager = new IndexManager { GMTOffset = 5.5 };
                var card = new SDMoiveData { Codec = BaseMovieData.CodecType.JPEG, RecordType = BaseMovieData.RecType.EVNT };
                card.ImageList.Add(new BaseMovieData.ImageId("E0000000001", new DateTime(2024, 1, 5, 10, 30, 15), 0));
                manager.SetSDIndexData(card);
                // Worked example: 10:30:15 GMT plus 5.5 hours is 16:00:15 camera time; that hour
                // starts at 16:00:00, which is 10:30:00 GMT, and ends one second short of the next
                // hour, at 11:29:59 GMT.
                Assert.Equal(new DateTime(2024, 1, 5, 10, 30, 0), card.StartDate);
                Assert.Equal(new DateTime(2024, 1, 5, 11, 29, 59), card.LastDate);

                // The row's download folder reads back as the same row.
                var row = new IndexData { SDIndexData = card };
                // SetProperties fills the row from its SDIndexData before the folder name is built
                // from the row; the folder itself is not created here.
                row.SetProperties();
                var local = new LocalMovieData { DownloadFolderPath = Path.Combine(host, UtilFunction.GetMoiveFolderName(row)) };
                manager.SetLocalIndexData(local);
                Assert.Equal(new[] { card.StartDate, card.LastDate }, new[] { local.StartDate, local.LastDate });
                // The LocalMovieData was made without an offset, so the 5.5 read back matches the
                // manager's GMTOffset.
                Assert.Equal(5.5, local.DateOffset);

                // The filter keeps the rows it selects; its dates are local time.
                IndexData complete = Row(1, BaseMovieData.CodecType.JPEG, true, IndexData.DownloadedType.COMPLETE);
                IndexData partly = Row(2, BaseMovieData.CodecType.H264, true, IndexData.DownloadedType.DOWNLOADPARTLY);
                IndexData pcOnly = Row(3, BaseMovieData.CodecType.JPEG, false, IndexData.DownloadedType.COMPLETE);
                IndexData notLoaded = Row(4, BaseMovieData.CodecType.JPEG, true, IndexData.DownloadedType.NOTDOWNLOAD);
                manager.DataList.AddRange(new[] { complete, partly, pcOnly, notLoaded });
                // ExistInCamera drops pcOnly and the Download set drops notLoaded, leaving
                // complete and partly in list order; filtered starts null and is filled through
                // ref.
                var setting = new FilterSettingData { ExistInCamera = true };
                setting.Download.Add(IndexData.DownloadedType.COMPLETE);
                setting.Download.Add(IndexData.DownloadedType.DOWNLOADPARTLY);
                List<IndexData> filtered = null;
                manager.GetFilteredDataList(setting, ref filtered);
                Assert.Equal(new[] { complete, partly }, filtered);
                // With DateOffset 9 each row covers 10:00 to 10:59 local: day 1 ends before
                // StartDate, day 2 is H264, and day 4 runs past EndDate, so only day 3 remains.
                setting = new FilterSettingData { StartDate = new DateTime(2024, 1, 2, 10, 30, 0), EndDate = new DateTime(2024, 1, 4, 10, 0, 0) };
                setting.Codec.Add(BaseMovieData.CodecType.JPEG);
                filtered = null;
                manager.GetFilteredDataList(setting, ref filtered);
                Assert.Equal(new[] { pcOnly }, filtered);

                // rvListIndex round-trips the rows.
                Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.None, manager.SaveIndex(host));
                var loaded = new IndexManager();
                Assert.True(loaded.LoadIndex(host));
                Assert.Equal(manager.DataList.Select(x => x.ToString()), loaded.DataList.Select(x => x.ToString()));
            }
            finally
            {
                if (Directory.Exists(host))
                {
                    Directory.Delete(host, true);
                }
            }
        }

        /// <summary>A download folder of the row holding these images, stored as LoadLocal stores it.</summary>
        static void Download(IndexManager manager, string host, IndexData row, params BaseMovieData.ImageId[] images)
        {
            // The folder is named from the row; each image becomes a one-byte file named from its
            // date and time, its time again and its ID, and the folder is then registered with the
            // row's codec, record type and offset.
            string folder = Path.Combine(host, UtilFunction.GetMoiveFolderName(row));
            Directory.CreateDirectory(folder);
            foreach (var image in images)
            {
                File.WriteAllBytes(Path.Combine(folder, image.Date.ToString("yyyyMMddHHmmss") + "-" + image.Date.ToString("HHmmss") + "-" + image.ID + ".jpg"), new byte[1]);
            }
            manager.SetLocalIndexData(new LocalMovieData { DownloadFolderPath = folder, Codec = row.Codec, RecordType = row.RecordType, DateOffset = row.DateOffset });
        }

        [Fact]
        public void MergeJoinsCameraListsAndDownloadFoldersIntoDownloadStates()
        {
            string host = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                // The camera's lists (GMT), stored as LoadSD stores them.
                var manager = new IndexManager { GMTOffset = 9 };
                var rows = new List<IndexData>();
                // The hours go in as 1, 3, 2, so the ordered result below differs from input
                // order; each card holds two images, ten and twenty minutes past its hour, and
                // CalculateSpan sets its span before the manager takes it.
                foreach (int hour in new[] { 1, 3, 2 })
                {
                    var card = new SDMoiveData { Codec = BaseMovieData.CodecType.JPEG, RecordType = BaseMovieData.RecType.EVNT };
                    card.ImageList.Add(new BaseMovieData.ImageId("E00000000" + hour + "1", new DateTime(2024, 1, 5, hour, 10, 0), 0));
                    card.ImageList.Add(new BaseMovieData.ImageId("E00000000" + hour + "2", new DateTime(2024, 1, 5, hour, 20, 0), 0));
                    card.CalculateSpan();
                    manager.SetSDIndexData(card);
                    var row = new IndexData { SDIndexData = card };
                    row.SetProperties();
                    rows.Add(row);
                }
                // Downloaded: all of the first, one image of the second, none of the third; one folder only on the computer.
                Download(manager, host, rows[0], rows[0].SDIndexData.ImageList.ToArray());
                Download(manager, host, rows[1], rows[1].SDIndexData.ImageList[1]);
                // Row sets SDCardImageNumber 6 and SDCardExist false for this folder-only row; its
                // one image carries the row's start time.
                IndexData pcOnly = Row(6, BaseMovieData.CodecType.JPEG, false, IndexData.DownloadedType.COMPLETE);
                Download(manager, host, pcOnly, new BaseMovieData.ImageId("E0000000061", pcOnly.RecStartDate, 0));

                // Merge returns rows by start date: hours 1, 2, 3, then day 6. Two of two images
                // gives COMPLETE, one gives DOWNLOADPARTLY and none NOTDOWNLOAD; card rows count
                // their two card images, while the folder-only row shows 0 and no card, whatever
                // Row set.
                Assert.Equal(RecordedVideoUtilityMessageBox.MessageCode.None, manager.Merge(true));
                Assert.Equal(new[] { rows[0].RecStartDate, rows[2].RecStartDate, rows[1].RecStartDate, pcOnly.RecStartDate },
                    manager.DataList.Select(x => x.RecStartDate));
                Assert.Equal(new[] { IndexData.DownloadedType.COMPLETE, IndexData.DownloadedType.NOTDOWNLOAD, IndexData.DownloadedType.DOWNLOADPARTLY, IndexData.DownloadedType.COMPLETE },
                    manager.DataList.Select(x => x.LocalExist).ToArray());
                Assert.Equal(new[] { 2, 2, 2, 0 }, manager.DataList.Select(x => x.SDCardImageNumber));
                Assert.Equal(new[] { true, true, true, false }, manager.DataList.Select(x => x.SDCardExist));
            }
            finally
            {
                if (Directory.Exists(host))
                {
                    Directory.Delete(host, true);
                }
            }
        }

        [Fact]
        public void MovieListSorterOrdersByColumnBothWaysThenByStartDate()
        {
            IndexData jpeg1 = Row(1, BaseMovieData.CodecType.JPEG, true, IndexData.DownloadedType.COMPLETE);
            IndexData h264 = Row(2, BaseMovieData.CodecType.H264, true, IndexData.DownloadedType.COMPLETE);
            IndexData jpeg3 = Row(3, BaseMovieData.CodecType.JPEG, true, IndexData.DownloadedType.COMPLETE);
            var list = new List<IndexData> { jpeg3, h264, jpeg1 };

            // Codec ascending puts both JPEG rows before H264 and breaks the tie by start date,
            // jpeg1 before jpeg3; descending reverses the tie order too. List.Sort is not stable,
            // so tie order comes from the comparer alone.
            list.Sort(new MovieListSorter(MovieListViewColumn.ColumnDataType.Codec, MovieListSorter.SortDirection.Ascend));
            Assert.Equal(new[] { jpeg1, jpeg3, h264 }, list);
            list.Sort(new MovieListSorter(MovieListViewColumn.ColumnDataType.Codec, MovieListSorter.SortDirection.Descend));
            Assert.Equal(new[] { h264, jpeg3, jpeg1 }, list);
        }

        [Fact]
        public void IsSupportCameraAcceptsOnlyListedHardwareIds()
        {
            // A listed hardware id is accepted; an unlisted one and the empty string are refused.
            Assert.True(UtilFunction.IsSupportCamera("3A01"));
            Assert.False(UtilFunction.IsSupportCamera("FFFF"));
            Assert.False(UtilFunction.IsSupportCamera(string.Empty));
        }
    }
}
