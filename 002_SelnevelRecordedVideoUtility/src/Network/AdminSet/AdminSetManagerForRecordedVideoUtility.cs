/*
 * Extends the shared AdminSetManager, passing the connection data and true to its constructor, and
 * adds a query for the GMT offset value.
 */
using Selnevel.Common.NetWork;
using Selnevel.Common.NetWork.AdminSet;

namespace Selnevel.RecordedVideoUtility.Network.AdminSet
{
    /// <summary>
    /// Adminセット制御の共通クラス
    /// </summary>
    public class AdminSetManagerForRecordedVideoUtility : Common.NetWork.AdminSet.AdminSetManager
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectData">パソコンの設定状態などの接続情報クラス</param>
        public AdminSetManagerForRecordedVideoUtility(ConnectionData connectData)
            : base(connectData, true)
        {
        }

        /// <summary>
        /// 解析したGMTOffsetの値を取得する
        /// </summary>
        /// <returns>解析したGMTOffsetの値を取得する</returns>
        public string GetGMTOffset()
        {
            string strGMTOffset = string.Empty;
            // Sends a synchronous request with Em 2 and El "bc00" through the inherited adminSet
            // and extracts the "bc00" value from the reply. An empty reply gives an empty string.
            string strOut = adminSet.DoAdminSetSyncStr(new AdminSetParameter { Em = 2, El = "bc00" });
            if (!string.IsNullOrEmpty(strOut))
            {
                GetStringValue(strOut, "bc00", out strGMTOffset);
            }
            return strGMTOffset;
        }
    }
}
