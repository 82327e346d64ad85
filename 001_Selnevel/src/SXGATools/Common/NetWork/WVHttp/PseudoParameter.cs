/*
 * Carries the settings for one pseudo.cgi call: session, type, mode, priority and paired
 * minimum/maximum thresholds, a byte polygon and a mask type. It can be built empty, or from a
 * string array that holds the values at fixed positions. The static isSupportNewParam flag is
 * shared by every instance. It decides both whether the array constructor reads Fopft and whether
 * Pseudo sends it.
 */
using System;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// pseudo.cgiのパラメータ
    /// </summary>
    public class PseudoParameter
    {
        /// <summary>
        /// pseudo.cgiのモード列挙型
        /// </summary>
        public enum PseudoMode
        {
            /// <summary>
            /// 測定開始
            /// </summary>
            start = 2,
            /// <summary>
            /// 測定終了
            /// </summary>
            end = 4,
        }

        /// <summary>
        /// pseudo.cgiのタイプ列挙型
        /// </summary>
        public enum PseudoType
        {
            /// <summary>
            /// 混雑度測定
            /// </summary>
            va,
        }

        /// <summary>
        /// セッションID
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// pseudoのタイプ
        /// </summary>
        public PseudoType PseType { get; set; }

        /// <summary>
        /// pseudoのモード
        /// </summary>
        public PseudoMode PseMode { get; set; }

        /// <summary>
        /// 優先度(n:0～7)
        /// </summary>
        public int Priority { get; set; }

        /// <summary>
        /// 領域カバー率下限(n:0～99)
        /// </summary>
        public int RegionCoveredMin { get; set; }

        /// <summary>
        /// 領域カバー率上限(n:0～99)
        /// </summary>
        public int RegionCoveredMax { get; set; }

        /// <summary>
        /// 物体カバー率下限(n:0～99)
        /// </summary>
        public int ObjectCoveredMin { get; set; }

        /// <summary>
        /// 物体カバー率上限(n:0～99)
        /// </summary>
        public int ObjectCoveredMax { get; set; }

        /// <summary>
        /// 大きさ下限(n:0～99)
        /// </summary>
        public int SizeMin { get; set; }

        /// <summary>
        /// 大きさ上限(n:0～99)
        /// </summary>
        public int SizeMax { get; set; }

        /// <summary>
        /// 歳下限(n:0～99)
        /// </summary>
        public int AgeMin { get; set; }

        /// <summary>
        /// 歳上限(n:0～99)
        /// </summary>
        public int AgeMax { get; set; }

        /// <summary>
        /// 積算浪潤下限(n:0～99)
        /// </summary>
        public int HitcountRatioMin { get; set; }

        /// <summary>
        /// 積算浪潤上限(n:0～99)
        /// </summary>
        public int HitcountRatioMax { get; set; }

        /// <summary>
        /// 最大接触域大きさ下限(n:0～99)
        /// </summary>
        public int OverRapSizeMin { get; set; }

        /// <summary>
        /// 最大接触域大きさ上限(n:0～99)
        /// </summary>
        public int OverRapSizeMax { get; set; }

        /// <summary>
        /// 閉領域挿入矩形座標配列 多角形領域 (0～11,235)
        /// </summary>
        public byte[] PolyXy { get; set; }

        /// <summary>
        /// マスクタイプ
        /// </summary>
        public int Fopft { get; set; }

        /// <summary>
        /// 4.0以上対応フラグ
        /// </summary>
        public static bool isSupportNewParam { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public PseudoParameter()
        {
            // The other numeric fields stay at zero, and SessionID and PolyXy stay null. Pseudo
            // treats a null session as absent and sends the zeros.
            PseType = PseudoType.va;
            PseMode = PseudoMode.start;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="values">数値</param>
        public PseudoParameter(string[] values)
        {
            // A null array leaves every field at its type default. PseMode then equals zero, which
            // is neither start nor end, so Pseudo sends no mode field.
            if (null != values)
            {
                SessionID = string.Empty;
                PseType = PseudoType.va;
                PseMode = PseudoMode.start;
                // Only positions 6 to 19 are read, plus 29 when the flag is set. The array
                // therefore needs at least 20 entries, or 30 with the flag. A non-numeric entry
                // makes Convert.ToInt32 throw.
                Priority = Convert.ToInt32(values[6]);
                RegionCoveredMin = Convert.ToInt32(values[7]);
                RegionCoveredMax = Convert.ToInt32(values[8]);
                ObjectCoveredMin = Convert.ToInt32(values[9]);
                ObjectCoveredMax = Convert.ToInt32(values[10]);
                SizeMin = Convert.ToInt32(values[11]);
                SizeMax = Convert.ToInt32(values[12]);
                AgeMin = Convert.ToInt32(values[13]);
                AgeMax = Convert.ToInt32(values[14]);
                HitcountRatioMin = Convert.ToInt32(values[15]);
                HitcountRatioMax = Convert.ToInt32(values[16]);
                OverRapSizeMin = Convert.ToInt32(values[17]);
                OverRapSizeMax = Convert.ToInt32(values[18]);
                // A null polygon entry leaves PolyXy null, and Pseudo then sends an empty vi32
                // value.
                if (null != values[19])
                {
                    // Splitting on both ',' and ':' reverses the format that Pseudo writes. For
                    // example, "1:2,3:4" becomes {1, 2, 3, 4}.
                    string[] splitValues = values[19].Split(',' , ':');
                    PolyXy = new byte[splitValues.Length];
                    for (int i = 0; i < splitValues.Length; i++)
                    {
                        // Convert.ToByte throws for any item outside 0 to 255 or that is not a
                        // number, and for empty items produced by adjacent separators.
                        PolyXy[i] = Convert.ToByte(splitValues[i]);
                    }
                }
                //4.0以降拡張メンバ
                if (isSupportNewParam)
                {
                    // When the flag is off, Fopft stays 0. If the flag is switched on later,
                    // Pseudo sends vi50=0 for this object.
                    Fopft = Convert.ToInt32(values[29]);
                }
            }
        }
    }
}
