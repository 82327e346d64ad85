/*
 * Holds a camera's visible-area limits (top, bottom, left, right, tele, wide) parsed from received
 * strings and scaled by 100 into integers. int.MinValue marks a limit that was not set, and
 * IsEmpty tests all six for it. Clone copies every field, including IsApply, and Equals compares
 * every field, so a clone equals its source.
 */
using System;

namespace Selnevel.Common.Tools
{
    /// <summary>カメラ機器の可視領域情報を格納するクラスです。</summary>
    public class VisibleAreaInfo : System.ICloneable, System.IEquatable<VisibleAreaInfo>
    {
        public bool IsApply;
        /// <summary>
        /// int.MinValue marks "not set". Parse keeps it for empty fields, and IsEmpty relies on it.
        /// </summary>
        public int Top = int.MinValue, Bottom = int.MinValue, Left = int.MinValue, Right = int.MinValue, Tele = int.MinValue, Wide = int.MinValue;

        /// <summary>
        /// 可視領域の幅。
        /// </summary>
        public int Width
        {
            // Math.Abs makes the width independent of which edge has the larger value.
            get { return Math.Abs(Right - Left);}
        }

        /// <summary>
        /// 可視領域の高さ。
        /// </summary>
        public int Height
        {
            get { return Math.Abs(Top - Bottom); }
        }

        /// <summary>
        /// カメラ機器から受信した情報を解析します。
        /// </summary>
        public static VisibleAreaInfo Parse(string[] strInfos)
        {
            VisibleAreaInfo info = new VisibleAreaInfo();

            // A null array or one with fewer than seven fields leaves every limit unset and
            // IsApply false.
            if ((strInfos != null) && strInfos.Length >= 7)
            {
                info.IsApply = (strInfos[0] == "1");
                // Each non-empty field is scaled by 100 and rounded, so "-30.5" becomes -3050,
                // while an empty field keeps int.MinValue.
                if (!string.IsNullOrEmpty(strInfos[1]))
                { info.Top = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[1]) * 100); }
                if (!string.IsNullOrEmpty(strInfos[2]))
                { info.Bottom = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[2]) * 100); }
                if (!string.IsNullOrEmpty(strInfos[3]))
                { info.Left = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[3]) * 100); }
                if (!string.IsNullOrEmpty(strInfos[4]))
                { info.Right = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[4]) * 100); }
                if (!string.IsNullOrEmpty(strInfos[5]))
                { info.Tele = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[5]) * 100); }
                if (!string.IsNullOrEmpty(strInfos[6]))
                { info.Wide = (int)Math.Round(DoubleForVBAdminTools.Parse(strInfos[6]) * 100); }
            }

            return info;
        }

        /// <summary>
        /// このオブジェクトのコピーを作成する。
        /// </summary>
        public object Clone()
        {
            return new VisibleAreaInfo()
            {
                IsApply = this.IsApply,
                Top = this.Top,
                Bottom = this.Bottom,
                Left = this.Left,
                Right = this.Right,
                Tele = this.Tele,
                Wide = this.Wide
            };
        }

        /// <summary>
        /// 指定された他の値と等しかったら True。
        /// </summary>
        public bool Equals(VisibleAreaInfo info)
        {
            // Only this typed overload compares values, so a call made through object.Equals uses
            // the inherited reference comparison.
            if ((info != null) 
                && info.IsApply == this.IsApply
                && info.Top == this.Top
                && info.Bottom == this.Bottom
                && info.Left == this.Left
                && info.Right == this.Right
                && info.Tele == this.Tele
                && info.Wide == this.Wide)
            { return true; }

            return false;
        }

        /// <summary>
        /// 全ての同名データに数値がセットされていない場合は True。
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                // IsApply is not checked, so an area with IsApply true but no parsed limits still
                // counts as empty.
                return this.Top == int.MinValue && this.Bottom == int.MinValue && this.Left == int.MinValue && this.Right == int.MinValue && this.Tele == int.MinValue && this.Wide == int.MinValue;
            }
        }
    }
}
