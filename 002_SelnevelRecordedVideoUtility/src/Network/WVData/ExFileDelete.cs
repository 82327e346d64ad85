/*
 * Asks the camera to delete recorded files with a -wvdata-/ExFileDelete request that selects files
 * either by a list of IDs or by file type and date range. Both public overloads fill an
 * ExFileParameter for the private DeleteFile. It builds the command by the same rules as
 * ExFileData, connects, reads the reply as a string and discards it, then disconnects. Nothing is
 * returned, so failures show only as exceptions.
 */
using System;
using System.Collections.Generic;
using Selnevel.Common.NetWork;

namespace Selnevel.RecordedVideoUtility.Network.WVData
{
    public class ExFileDelete : HttpProtocol
    {
        public ExFileDelete(ConnectionData connectData)
            : base(connectData)
        {
        }

        public void DeleteFile(List<string> idList, RequestSettings requestSetting)
        {
            ExFileParameter exFileParameter = new ExFileParameter();
            exFileParameter.idList = idList;
            DeleteFile(exFileParameter, requestSetting);
        }

        public void DeleteFile(ExFileParameter.ExFileType type, DateTime fromDate, DateTime toDate, RequestSettings requestSetting)
        {
            ExFileParameter exFileParameter = new ExFileParameter();
            exFileParameter.type = type;
            exFileParameter.fromDate = fromDate;
            exFileParameter.toDate = toDate;
            DeleteFile(exFileParameter, requestSetting);
        }

        /// <summary>
        /// An empty command, from no IDs and a type of 0, sends nothing, and a refused connection
        /// also passes silently. The reply text is read but not examined.
        /// </summary>
        private void DeleteFile(ExFileParameter parameter, RequestSettings requestSetting)
        {
            string commandString = GetCommandString(parameter);
            if (!string.IsNullOrEmpty(commandString))
            {
                try
                {
                    if (Connect(commandString, (requestSetting != null) ? requestSetting : new RequestSettings()))
                    {
                        ReadAllString();
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    Disconnect();
                }
            }
        }

        /// <summary>
        /// Same rules as ExFileData.GetCommandString apart from the path: IDs joined with ':' take
        /// priority; otherwise the type name is sent with an optional yyyyMMddHHmmss date pair, and
        /// unset ends are left empty.
        /// </summary>
        private string GetCommandString(ExFileParameter parameter)
        {
            string command = string.Empty;
            if (parameter != null)
            {
                if (parameter.idList != null)
                {
                    command = string.Format("-wvdata-/ExFileDelete?ID={0}", string.Join(":", parameter.idList.ToArray()));
                }
                else if (parameter.type != 0)
                {
                    command = string.Format("-wvdata-/ExFileDelete?type={0}", parameter.type.ToString());
                    if (parameter.fromDate != ExFileParameter.NULL_DATETIME || parameter.toDate != ExFileParameter.NULL_DATETIME)
                    {
                        command += string.Format("&date={0}:{1}", (parameter.fromDate != ExFileParameter.NULL_DATETIME) ? Tool.UtilFunction.DateTimeToString(parameter.fromDate, "yyyyMMddHHmmss") : string.Empty, (parameter.toDate != ExFileParameter.NULL_DATETIME) ? Tool.UtilFunction.DateTimeToString(parameter.toDate, "yyyyMMddHHmmss") : string.Empty);
                    }
                }
            }
            return command;
        }
    }
}
