/*
 * Limits a text box to digits, with minus signs and decimal points allowed or banned by IsOnlyPlus
 * and IsOnlyInteger. Both setters, and the constructor, rebuild InvalidPattern, a negated
 * character class. Any character outside the allowed set makes the base class reject the edit.
 * Only which characters appear is checked, not where they are placed or how often they occur.
 */
namespace Selnevel.Common.Control
{
    /// <summary>
    /// 数値のみ入力可能なテキストボックスクラス
    /// </summary>
    public class NumericTextBox : InputLimitationTextBox
    {
        /// <summary>
        /// 小数点入力不可フラグ
        /// </summary>
        private bool isOnlyInteger = false;

        /// <summary>
        /// マイナス入力不可フラグ
        /// </summary>
        private bool isOnlyPlus = false;

        /// <summary>
        /// 小数点以下が入力可能かどうか
        /// </summary>
        public bool IsOnlyInteger
        {
            get
            {
                return isOnlyInteger;
            }

            set
            {
                isOnlyInteger = value;
                // 入力不可との設定変更でNumericTextBoxの不正値判定用の正規表現文字列を変更
                SetInvalidPattern();
            }
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public NumericTextBox()
        {
            // Sets the pattern at construction so it exists before any text is typed. With both
            // flags false, the result is "[^0-9-.]".
            SetInvalidPattern();
        }

        /// <summary>
        /// マイナスが入力可能かどうか
        /// </summary>
        public bool IsOnlyPlus
        {
            get
            {
                return isOnlyPlus;
            }

            set
            {
                isOnlyPlus = value;
                // 入力不可との設定変更でNumericTextBoxの不正値判定用の正規表現文字列を変更
                SetInvalidPattern();
            }
        }

        /// <summary>
        /// 各項目ごとの正規表現文字列
        /// </summary>
        private void SetInvalidPattern()
        {
            // 設定に一致しない文字列は数値入力ボックスとして入力できない
            InvalidPattern = "[^0-9";
            // When IsOnlyPlus is false, "-" is added to the allowed characters. With only
            // IsOnlyPlus true, the pattern is "[^0-9.]".
            if (!this.IsOnlyPlus)
            {
                InvalidPattern += "-";
            }
            // When IsOnlyInteger is false, "." is allowed. With both flags true, the pattern is
            // "[^0-9]" and only digits pass.
            if (!this.IsOnlyInteger)
            {
                InvalidPattern += ".";
            }
            InvalidPattern += "]";
        }
    }
}
