/*
 * Wraps one camera connection behind protocol-specific clients: a WVHttp manager for the
 * external-memory session and STRM recordings, WVData clients for listing, downloading and
 * deleting other recordings, an AdminSet manager for the GMT offset and an SD-card control client.
 * Every public call takes a lock chosen by the protocol it uses, so calls over one protocol run
 * one at a time while calls over different protocols may overlap. Recordings of type STRM go to
 * the WVHttp manager and all other types go to WVData, with the recording type translated into a
 * WVData file type. Each request gets freshly built settings with the same 900000 connect, read
 * and write timeout.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.CardCtrl;
using Selnevel.Common.Tools;
using Selnevel.RecordedVideoUtility.Data;
using Selnevel.RecordedVideoUtility.Network.AdminSet;
using Selnevel.RecordedVideoUtility.Network.WVData;
using Selnevel.RecordedVideoUtility.Network.WVHttp;
using static Selnevel.RecordedVideoUtility.Network.WVHttp.Exmem;
using Selnevel.RecordedVideoUtility.Tool;

namespace Selnevel.RecordedVideoUtility.Network
{
    public class CameraCommunicator
    {
        public const int CONNECT_TIMEOUT = 900000;

        /// <summary>
        /// Total number of SD-card status reads, counting the first, that GetSDCardInformation
        /// makes before it stops retrying.
        /// </summary>
        private const int CONTROL_SDCARD_MAX_COUNT = 5;

        public enum ProtocolList
        {
            AdminSet,
            WVHttp,
            WVData,
            SDCtrl
        }

        public enum GetRecordFileDataResult
        {
            Success,
            ConnectingFailed,
            FileTypeChange
        }

        /// <summary>
        /// One lock per ProtocolList member, indexed by the member's integer value; the constructor
        /// sizes the array from the enum, so adding a member also adds a lock.
        /// </summary>
        private readonly object[] lockObjects;

        private AdminSetManagerForRecordedVideoUtility adminSetManager;

        private WVHttpManagerForRecordedVideoUtility wvHttpManager;

        private ExFileData exFileData;

        private ExFileDelete exFileDelete;

        private ExFileList exFileList;

        private ControlSDCard controlSDCard;

        /// <summary>
        /// A new RequestSettings is built on every read, so a callee that changes the settings it
        /// receives cannot affect later requests.
        /// </summary>
        private RequestSettings requestSettings
        {
            get
            {
                return new RequestSettings
                {
                    ConnectTimeout = CONNECT_TIMEOUT,
                    ReadTimeout = CONNECT_TIMEOUT,
                    WriteTimeout = CONNECT_TIMEOUT
                };
            }
        }

        /// <summary>
        /// Read only by the date-range DeleteFile; a RecType missing from this table, such as STRM,
        /// would throw KeyNotFoundException there, though STRM is routed away before the lookup.
        /// </summary>
        private Dictionary<BaseMovieData.RecType, WVData.ExFileParameter.ExFileType> typeMapping = new Dictionary<BaseMovieData.RecType, WVData.ExFileParameter.ExFileType>
        {
            {
                BaseMovieData.RecType.OTHR,
                WVData.ExFileParameter.ExFileType.Other
            },
            {
                BaseMovieData.RecType.EVNT,
                WVData.ExFileParameter.ExFileType.E
            },
            {
                BaseMovieData.RecType.MANL,
                WVData.ExFileParameter.ExFileType.M
            },
            {
                BaseMovieData.RecType.TIMR,
                WVData.ExFileParameter.ExFileType.T
            },
            {
                BaseMovieData.RecType.UPLD,
                WVData.ExFileParameter.ExFileType.U
            },
            {
                BaseMovieData.RecType.ONVF,
                WVData.ExFileParameter.ExFileType.O
            }
        };

        /// <summary>
        /// All six clients are built from the same connectionData, and each one is used only while
        /// the lock of its protocol is held.
        /// </summary>
        public CameraCommunicator(ConnectionData connectionData)
        {
            lockObjects = new object[Enum.GetNames(typeof(ProtocolList)).Length];
            for (int i = 0; i < lockObjects.Length; i++)
            {
                lockObjects[i] = new object();
            }
            adminSetManager = new AdminSetManagerForRecordedVideoUtility(connectionData);
            wvHttpManager = new WVHttpManagerForRecordedVideoUtility(connectionData);
            exFileData = new ExFileData(connectionData);
            exFileDelete = new ExFileDelete(connectionData);
            exFileList = new ExFileList(connectionData);
            controlSDCard = new ControlSDCard(connectionData);
        }

        /// <summary>
        /// Runs three steps in order: it checks that the hardware ID is supported, opens the camera
        /// server, then locks external memory. The first failing step decides the error code, and
        /// later steps are not tried. The whole sequence holds the WVHttp lock, so no other WVHttp
        /// call can run between the steps.
        /// </summary>
        public ErrorCode LockExMem()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                if (!UtilFunction.IsSupportCamera(wvHttpManager.GetHWID(requestSettings)))
                {
                    return ErrorCode.CODE_ERROR_HWID;
                }
                if (!wvHttpManager.OpenCameraServer(requestSettings))
                {
                    return ErrorCode.CODE_ERROR_501;
                }
                return wvHttpManager.LockExMem(requestSettings);
            }
        }

        /// <summary>
        /// Undoes LockExMem in reverse order, unlocking external memory before closing the camera
        /// server, within one hold of the WVHttp lock; the results of both calls are ignored.
        /// </summary>
        public void UnlockExMem()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                wvHttpManager.UnlockExMem(requestSettings);
                wvHttpManager.CloseCameraServer(requestSettings);
            }
        }

        /// <summary>
        /// Passes the optional date bounds and worker straight to the WVHttp manager under the
        /// WVHttp lock and returns its error code unchanged.
        /// </summary>
        public ErrorCode GetFileListExMem(out List<string> fileList, DateTime? startDate = default(DateTime?), DateTime? endDate = default(DateTime?), BackgroundWorker worker = null)
        {
            ErrorCode fileListExMem;
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                fileListExMem = wvHttpManager.GetFileListExMem(out fileList, requestSettings, startDate, endDate, worker);
            }
            return fileListExMem;
        }

        /// <summary>
        /// Holds the WVData lock, which downloads and deletes also use, so listing never overlaps
        /// those requests.
        /// </summary>
        public List<string> GetExFileList(ExFileParameter parameter, BackgroundWorker worker = null)
        {
            List<string> result;
            lock (lockObjects[(int)ProtocolList.WVData])
            {
                result = exFileList.GetList(parameter, requestSettings, worker);
            }
            return result;
        }

        /// <summary>
        /// Fetches one recording by ID. STRM is read through WVHttp and succeeds only if the call
        /// reports success and returns non-empty bytes. Other types go through WVData with a
        /// one-element ID list and no callback, so the bytes collect in fileDataList and the first
        /// entry is copied out. Every failure is reported as ConnectingFailed; this overload never
        /// returns FileTypeChange.
        /// </summary>
        public GetRecordFileDataResult GetRecordFileData(BaseMovieData.RecType type, BaseMovieData.CodecType codecType, string id, ref byte[] recordFileData)
        {
            bool isSucceeded = false;
            if (type == BaseMovieData.RecType.STRM)
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    isSucceeded = wvHttpManager.GetFileExMem(id, ref recordFileData, requestSettings);
                }
                // A null or empty buffer counts as a failed connection even when GetFileExMem
                // returned true.
                if (recordFileData == null || recordFileData.Length == 0)
                {
                    return GetRecordFileDataResult.ConnectingFailed;
                }
            }
            else
            {
                lock (lockObjects[(int)ProtocolList.WVData])
                {
                    List<byte[]> fileDataList = new List<byte[]>();
                    List<string> idList = new List<string>();
                    idList.Add(id);
                    // The assignment inside the condition keeps isSucceeded in step with the WVData
                    // result for the check below.
                    if (isSucceeded = exFileData.GetFile(codecType, idList, ref fileDataList, null, requestSettings))
                    {
                        // A successful call can still yield no parts, for example when the reply
                        // stops at a part of the wrong type, and that is also reported as
                        // ConnectingFailed.
                        if (fileDataList == null || fileDataList.Count <= 0)
                        {
                            return GetRecordFileDataResult.ConnectingFailed;
                        }
                        recordFileData = fileDataList[0];
                    }
                    else
                    {
                        return GetRecordFileDataResult.ConnectingFailed;
                    }
                }
            }
            // Only the STRM path can arrive here with isSucceeded false, because the WVData path
            // has already returned on failure.
            if (!isSucceeded)
            {
                return GetRecordFileDataResult.ConnectingFailed;
            }
            return GetRecordFileDataResult.Success;
        }

        /// <summary>
        /// Downloads recordings of one type in a date range, optionally starting at firstFileID;
        /// STRM is not handled here and yields FileTypeChange. When getRecordedFileData is given,
        /// each file goes to it and recordFileDataList stays empty; otherwise files are collected
        /// in the list. recordedFileDataCount counts the delivered files either way.
        /// </summary>
        public GetRecordFileDataResult GetRecordFileData(BaseMovieData.RecType type, BaseMovieData.CodecType codecType, DateTime fromDate, DateTime toDate, string firstFileID, ref List<byte[]> recordFileDataList, ExFileData.GetRecordedFileDataDelegate getRecordedFileData, ref int recordedFileDataCount, BackgroundWorker worker = null)
        {
            if (type == BaseMovieData.RecType.STRM)
            {
                return GetRecordFileDataResult.FileTypeChange;
            }
            bool isSucceeded = false;
            // result is never changed from ConnectingFailed, so every non-success return below
            // reports ConnectingFailed.
            GetRecordFileDataResult result = GetRecordFileDataResult.ConnectingFailed;
            lock (lockObjects[(int)ProtocolList.WVData])
            {
                // OTHR and any type not listed below keep the Other file type; ONVF, EVNT, MANL,
                // TIMR and UPLD map to O, E, M, T and U, the same pairs as in typeMapping.
                WVData.ExFileParameter.ExFileType exFileType = WVData.ExFileParameter.ExFileType.Other;
                switch (type)
                {
                    case BaseMovieData.RecType.ONVF:
                        exFileType = WVData.ExFileParameter.ExFileType.O;
                        break;
                    case BaseMovieData.RecType.EVNT:
                        exFileType = WVData.ExFileParameter.ExFileType.E;
                        break;
                    case BaseMovieData.RecType.MANL:
                        exFileType = WVData.ExFileParameter.ExFileType.M;
                        break;
                    case BaseMovieData.RecType.TIMR:
                        exFileType = WVData.ExFileParameter.ExFileType.T;
                        break;
                    case BaseMovieData.RecType.UPLD:
                        exFileType = WVData.ExFileParameter.ExFileType.U;
                        break;
                }
                if (!(isSucceeded = exFileData.GetFile(codecType, exFileType, fromDate, toDate, firstFileID, ref recordFileDataList, getRecordedFileData, ref recordedFileDataCount, requestSettings, worker)))
                {
                    result = GetRecordFileDataResult.ConnectingFailed;
                }
                // A cancelled worker is reported as Success even if GetFile failed, and the checks
                // on the collected data below are skipped.
                if (worker != null && worker.CancellationPending)
                {
                    return GetRecordFileDataResult.Success;
                }
            }
            // The data checks apply only when files were collected in the list: an empty list, or
            // any null or empty entry, is reported as a failure.
            if (getRecordedFileData == null)
            {
                if (recordFileDataList == null || recordFileDataList.Count == 0)
                {
                    return result;
                }
                foreach (byte[] recordFileData in recordFileDataList)
                {
                    if (recordFileData == null || recordFileData.Length == 0)
                    {
                        return result;
                    }
                }
            }
            if (!isSucceeded)
            {
                return result;
            }
            return GetRecordFileDataResult.Success;
        }

        /// <summary>
        /// Deletes one recording by ID. For STRM the result is what the WVHttp manager reports. For
        /// other types true is returned once the WVData request finishes without throwing, because
        /// ExFileDelete returns nothing.
        /// </summary>
        public bool DeleteFile(BaseMovieData.RecType type, string id)
        {
            bool result = false;
            if (type == BaseMovieData.RecType.STRM)
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    result = wvHttpManager.DeleteFileExMem(id, requestSettings);
                }
            }
            else
            {
                lock (lockObjects[(int)ProtocolList.WVData])
                {
                    List<string> idList = new List<string>();
                    idList.Add(id);
                    exFileDelete.DeleteFile(idList, requestSettings);
                }
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Deletes recordings in a date range. Non-STRM types are translated through typeMapping,
        /// and, as in the single-ID overload, the WVData branch returns true whenever no exception
        /// is thrown.
        /// </summary>
        public bool DeleteFile(BaseMovieData.RecType type, DateTime startDate, DateTime endDate)
        {
            bool result = false;
            if (type == BaseMovieData.RecType.STRM)
            {
                lock (lockObjects[(int)ProtocolList.WVHttp])
                {
                    result = wvHttpManager.DeleteFileExMem(startDate, endDate, requestSettings);
                }
            }
            else
            {
                lock (lockObjects[(int)ProtocolList.WVData])
                {
                    exFileDelete.DeleteFile(typeMapping[type], startDate, endDate, requestSettings);
                }
                result = true;
            }
            return result;
        }

        public bool SendAck()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                return wvHttpManager.SendAckExMem(requestSettings);
            }
        }

        public bool CheckSession()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                return wvHttpManager.CheckSession(requestSettings);
            }
        }

        public double GetGMTOffset()
        {
            lock (lockObjects[(int)ProtocolList.AdminSet])
            {
                // The camera writes the offset with a period, whatever the PC's culture; text
                // that cannot be parsed throws.
                return DoubleForVBAdminTools.Parse(adminSetManager.GetGMTOffset());
            }
        }

        /// <summary>
        /// Reads the SD-card state up to CONTROL_SDCARD_MAX_COUNT times while the result is null or
        /// NotInitialized, waiting 200 ms between reads. With a count of 5 that is one read plus at
        /// most four retries, or about 800 ms of waiting. The last result is returned as it is, so
        /// callers can still receive null or NotInitialized.
        /// </summary>
        public SDCardInformation GetSDCardInformation()
        {
            lock (lockObjects[(int)ProtocolList.SDCtrl])
            {
                SDCardInformation sDCardInformation = controlSDCard.GetSDCardInformation(null);
                for (int i = 1; (sDCardInformation == null || sDCardInformation.Status == SDCardInformation.StatusList.NotInitialized) && i < CONTROL_SDCARD_MAX_COUNT; i++)
                {
                    Thread.Sleep(200);
                    sDCardInformation = controlSDCard.GetSDCardInformation(null);
                }
                return sDCardInformation;
            }
        }

        /// <summary>
        /// Only a mount status of 2 counts as not writable; any other value, including an
        /// unexpected one, is reported as writable.
        /// </summary>
        public bool IsSDCardWritable()
        {
            lock (lockObjects[(int)ProtocolList.WVHttp])
            {
                if (wvHttpManager.GetSDCardMountStatus(requestSettings) != 2)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the first warning that applies, in this order: write protection (only when
        /// requested), no mounted card, camera busy, then any non-zero image management state. If
        /// the SD-card information cannot be read at all, None is returned. The write check and the
        /// card read take different locks one after the other, so the card state can change between
        /// them.
        /// </summary>
        public RecordedVideoUtilityMessageBox.MessageCode CheckSDCardStatus(bool isCheckWriteProtection = false)
        {
            RecordedVideoUtilityMessageBox.MessageCode result = RecordedVideoUtilityMessageBox.MessageCode.None;
            if (isCheckWriteProtection && !IsSDCardWritable())
            {
                return RecordedVideoUtilityMessageBox.MessageCode.Warning_WriteProtectionOnSD;
            }
            SDCardInformation sDCardInformation = GetSDCardInformation();
            if (sDCardInformation != null)
            {
                if (sDCardInformation.Status != SDCardInformation.StatusList.Mount)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Warning_NoSD;
                }
                if (sDCardInformation.OperatingState == SDCardInformation.OperatingStateList.DoingOperation)
                {
                    return RecordedVideoUtilityMessageBox.MessageCode.Warning_CameraAction;
                }
                SDCardInformation.ImageManagementInfoStateList[] imageManagementInfoStates = sDCardInformation.ImageManagementInfoStates;
                foreach (SDCardInformation.ImageManagementInfoStateList imageManagementInfoStateList in imageManagementInfoStates)
                {
                    if (imageManagementInfoStateList != 0)
                    {
                        return RecordedVideoUtilityMessageBox.MessageCode.Warning_SDManagedInfoUnusual;
                    }
                }
            }
            return result;
        }
    }
}
