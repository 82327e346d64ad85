using System;
using System.Windows;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// 制御コントロールクラスのプロパティを制御する共通メソッドなどが宣言されています
    /// </summary>
    internal class ControlProperty
    {
        #region プロパティプロパティ

        /// <summary>
        /// 各カメラ制御プロパティの共通の型を宣言
        /// </summary>
        public enum PropertyType
        {
            /// <summary>
            /// None
            /// </summary>
            None,

            /// <summary>
            /// 全てのコントロールを使用可能か
            /// </summary>
            Enabled,

            /// <summary>
            /// カメラ制御権
            /// </summary>
            CtrlRight,

            /// <summary>
            /// 明るさ
            /// </summary>
            Brightness,

            /// <summary>
            /// シェーディング補正の有効無効
            /// </summary>
            ShadeCorrection,

            /// <summary>
            /// フォーカスの状態
            /// </summary>
            Focus,

            /// <summary>
            /// フォーカスのモードリスト
            /// </summary>
            FocusList,

            /// <summary>
            /// パン・チルト・ズーム共通のプロパティ
            /// </summary>
            PTZMinimum,
            /// <summary>
            /// The upper bound of the pan, tilt or zoom range, covered by the shared summary above.
            /// </summary>
            PTZMaximum,
            /// <summary>
            /// The current position. A handler receives one of these members along with a value;
            /// the control right handler acts only on CtrlRight and ignores the value.
            /// </summary>
            PTZ,
        }
        #endregion

        #region 制御メソッド（プロパティ名毎にメソッド化）

        /// <summary>
        /// UI操作スレッドで各コントロールのプロパティを操作する実態を宣言
        /// </summary>
        /// <param name="PropType">プロパティ種類</param>
        /// <param name="PropValue">値</param>
        public delegate void SetControlPropertyDelegate(PropertyType PropType, Object PropValue);

        #endregion
        
    }
}
