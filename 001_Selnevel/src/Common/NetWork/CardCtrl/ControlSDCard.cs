using System;

namespace Selnevel.Common.NetWork.CardCtrl
{
    /// <summary>
    /// Reads the camera's SD-card state with -wvhttp-01-/sdcard.cgi, which answers one
    /// "key:=value" line per item:
    ///   sd.status:=0|1|2|3      not initialised, no card, not mounted, mounted
    ///   sd.operation:=0|1|2     normal, doing an operation, new card
    ///   sd.manage:=n,n,n,n,n,n  management-info state per type (0 = normal)
    ///   sd.using:=n,n,n,n,n,n   using state per type (0 = saving allowed)
    ///   sd.used:=KB
    ///   sd.capacity:=KB
    /// The per-type lists are in the order stream, upload, event, timer, manual, ONVIF.
    /// </summary>
    public class ControlSDCard : HttpProtocol
    {
        public ControlSDCard(ConnectionData connectionData)
            : base(connectionData) { }

        /// <summary>
        /// Returns null when the reply carried no sd.status line. Exceptions reach the caller
        /// after the disconnect.
        /// </summary>
        public SDCardInformation GetSDCardInformation(RequestSettings requestSetting)
        {
            SDCardInformation info = new SDCardInformation();
            bool isRead = false;
            try
            {
                if (Connect("-wvhttp-01-/sdcard.cgi", requestSetting != null ? requestSetting : new RequestSettings()))
                {
                    string line = string.Empty;
                    while (string.Empty != (line = ReadLine()))
                    {
                        string[] item = line.Split(new string[] { ":=" }, 2, StringSplitOptions.None);
                        if (item.Length != 2)
                        {
                            continue;
                        }
                        switch (item[0])
                        {
                            case "sd.status":
                                info.Status = (SDCardInformation.StatusList)int.Parse(item[1]);
                                isRead = true;
                                break;
                            case "sd.operation":
                                info.OperatingState = (SDCardInformation.OperatingStateList)int.Parse(item[1]);
                                break;
                            case "sd.manage":
                                info.ImageManagementInfoStates = Array.ConvertAll(item[1].Split(','), s => (SDCardInformation.ImageManagementInfoStateList)int.Parse(s));
                                break;
                            case "sd.using":
                                info.UsingStates = Array.ConvertAll(item[1].Split(','), int.Parse);
                                break;
                            case "sd.used":
                                info.Used = long.Parse(item[1]);
                                break;
                            case "sd.capacity":
                                info.Capacity = long.Parse(item[1]);
                                break;
                        }
                    }
                }
            }
            finally
            {
                Disconnect();
            }

            return isRead ? info : null;
        }
    }
}
