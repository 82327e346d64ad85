using System;

namespace Selnevel.Common.Control
{
    // 水平操作の制御設定
    public class ControlProperty
    {
        // プロパティ種別
        public enum PropertyType {
            /// <summary>
            /// Members have no explicit values, so each takes its position from zero; inserting or
            /// reordering members changes the numbers of those after it.
            /// </summary>
            None,           // なし
            Enabled,        // 有効
            CtrlRight,      // 制御権
            Brightness,     // 輝度補正
            ShadeCorrection,// 陰影補正
            Focus,          // フォーカス
            FocusList,      // フォーカスリスト
            PTZMinimum,     // PTZMIN 最小値
            PTZMaximum,     // PTZMAX 最大値
            PTZ,            // PTZ 操作値
        }

        // 水平操作制御プロパティの設定委譲メソッド型
        public delegate void SetControlPropertyDelegate(PropertyType PropType, Object PropValue);
    }
}
