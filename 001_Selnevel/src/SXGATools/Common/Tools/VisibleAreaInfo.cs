/*
 * Holds a visible area as top, bottom, left and right bounds plus tele and wide limits, all
 * integers scaled by 100, with int.MinValue meaning unset. Parse fills it from a seven-field
 * string array. Clone and Equals copy and compare all seven fields, and IsEmpty reports whether
 * none of the six bounds were set.
 */
using System;

namespace Selnevel.SXGATools.Common.Tools
{
    public class VisibleAreaInfo : ICloneable, IEquatable<VisibleAreaInfo>
    {
        public bool IsApply;
        public int Top = int.MinValue;
        public int Bottom = int.MinValue;
        public int Left = int.MinValue;
        public int Right = int.MinValue;
        public int Tele = int.MinValue;
        public int Wide = int.MinValue;

        /// <summary>
        /// Takes the absolute difference, so the result does not depend on which bound is larger;
        /// Left 500 and Right -250 give 750.
        /// </summary>
        public int Width { get { return Math.Abs(this.Right - this.Left); } }
        public int Height { get { return Math.Abs(this.Top - this.Bottom); } }


        public static VisibleAreaInfo Parse(string[] strInfos)
        {
            VisibleAreaInfo obj = new VisibleAreaInfo();

            // With fewer than seven fields, or a null array, the result stays empty and IsApply
            // stays false.
            if (null != strInfos && 7 <= strInfos.Length)
            {
                obj.IsApply = (strInfos[0] == "1");
                
                if (null != strInfos[1] && !string.IsNullOrEmpty(strInfos[1]))
                {
                    // Each value is multiplied by 100 and rounded to an int, so "12.34" gives
                    // 1234; null or empty fields keep int.MinValue.
                    obj.Top = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[1]) * 100.0);
                }
                if (null != strInfos[2] && !string.IsNullOrEmpty(strInfos[2]))
                {
                    obj.Bottom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[2]) * 100.0);
                }

                if (null != strInfos[3] && !string.IsNullOrEmpty(strInfos[3]))
                {
                    obj.Left = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[3]) * 100.0);
                }
                if (null != strInfos[4] && !string.IsNullOrEmpty(strInfos[4]))
                {
                    obj.Right = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[4]) * 100.0);
                }

                if (null != strInfos[5] && !string.IsNullOrEmpty(strInfos[5]))
                {
                    obj.Tele = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[5]) * 100.0);
                }
                if (null != strInfos[6] && !string.IsNullOrEmpty(strInfos[6]))
                {
                    obj.Wide = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[6]) * 100.0);
                }
            }

            return obj;
        }

        #region ICloneable メンバ

        public object Clone()
        {
            // Copies every field into a new instance; all fields are value types, so the clone
            // shares nothing with this instance.
            VisibleAreaInfo clonedInfo = new VisibleAreaInfo();

            clonedInfo.IsApply = this.IsApply;
            clonedInfo.Top = this.Top;
            clonedInfo.Bottom = this.Bottom;
            clonedInfo.Left = this.Left;
            clonedInfo.Right = this.Right;
            clonedInfo.Tele = this.Tele;
            clonedInfo.Wide = this.Wide;


            return clonedInfo;
        }

        #endregion

        #region IEquatable<VisibleAreaInfo> メンバ

        /// <summary>
        /// A null argument gives false; IsApply is compared too, so two areas with equal bounds but
        /// different flags are not equal.
        /// </summary>
        public bool Equals(VisibleAreaInfo info)
        {
            if( null != info
             && info.IsApply == this.IsApply
             && info.Top == this.Top
             && info.Bottom == this.Bottom
             && info.Left == this.Left
             && info.Right == this.Right
             && info.Tele == this.Tele
             && info.Wide == this.Wide )
            {
                return true;
            }

            return false;
        }

        #endregion

        /// <summary>
        /// 内部状態格納変数の初期化判定(すべてInt32.MinValueならtrue)
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // IsApply is not checked, so an area parsed with "1" but no bounds still counts as
                // empty.
                return ( this.Top == int.MinValue && this.Bottom == int.MinValue && this.Left == int.MinValue 
                    && this.Right == int.MinValue && this.Tele == int.MinValue && this.Wide == int.MinValue );
            }
        }
    }
}
