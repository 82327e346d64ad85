/*
 * Turns a TextBox into one that rejects edits: after each text change, the whole text is tested
 * against InvalidPattern, and any match restores the last accepted text and selection. While a
 * text composition is in progress, as tracked by the start and end handlers, checking is put off.
 * oldText holds the last text that passed. SetOldSelection records the offset and removed length
 * of a change so that ResetText can re-select the region that the rejected edit replaced. The
 * isResetProcessing flag stops the restore from being checked again.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 入力制限テキストボックスクラス
    /// </summary>
    public class InputLimitationTextBox : TextBox
    {
        /// <summary>
        /// Last text that passed the check. It starts empty, so a first invalid edit restores an
        /// empty box.
        /// </summary>
        protected string oldText = string.Empty;
        /// <summary>
        /// Set when a composition starts and cleared when its text arrives. While set, changes are
        /// neither checked nor saved as oldText.
        /// </summary>
        private bool isStartingTextComposition = false;
        private bool isResetProcessing = false;
        /// <summary>
        /// False after each checked change, so the next change records its own offset and removed
        /// length before it is tested. During a composition the flag stays true after the first
        /// change, so the final change reuses the position of the first composed change.
        /// </summary>
        private bool isOldSelectionUpdated = true;

        /// <summary>
        /// Start and length passed to Select when a change is rejected. Until the first recording
        /// they are 0.
        /// </summary>
        protected int oldSelectionStart;
        protected int oldSelectionLength;

        /// <summary>
        /// 入力値判定用の正規表現
        /// </summary>
        public string InvalidPattern { get; set; }

        /// <summary>
        /// 入力値が不正かどうか
        /// </summary>
        protected bool IsInvalidInput
        {
            get
            {
                // A match anywhere in the text counts as invalid. InvalidPattern must be set
                // before the first text change.
                return Regex.IsMatch(this.Text, this.InvalidPattern, RegexOptions.Compiled);
            }
        }

        /// <summary>
        /// コンストラクタ。
        /// </summary>
        public InputLimitationTextBox()
        {
            // Dropping text onto the box is turned off.
            this.AllowDrop = false;
            TextCompositionManager.AddPreviewTextInputStartHandler(this, OnPreviewTextInputStart);
            TextCompositionManager.AddPreviewTextInputHandler(this, OnPreviewTextInput);
        }

        /// <summary>
        /// テキスト入力検証が開始する直前のイベント
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnPreviewTextInputStart(object sender, TextCompositionEventArgs e)
        {
            // IMEの入力が開始
            isStartingTextComposition = true;
        }

        /// <summary>
        /// テキストが入力された時のイベント
        /// </summary>
        /// <param name="sender">イベント発行元オブジェクト</param>
        /// <param name="e">イベント引数</param>
        private void OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IMEの入力が終了
            isStartingTextComposition = false;
        }

        /// <summary>
        /// テキストが変更された時点で呼ばれるメソッド
        /// </summary>
        /// <param name="e">テキストが変更された時点</param>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            // 入力値のリセット処理実行中なら何もせずに戻る
            if (isResetProcessing)
            {
                // Returning here also skips base.OnTextChanged, so no TextChanged event is raised
                // for the restore done by ResetText.
                return;
            }

            // 考えられないケースだが、前回の入力値データが更新されていない場合入力制限に引っかかる前の選択を更新
            if (!isOldSelectionUpdated)
            {
                // 前回の選択部分の保持
                SetOldSelection(e);

                // 更新済みフラグを更新
                isOldSelectionUpdated = true;
            }

            // 入力が開始されているかつIMEの入力中ではない
            if (!isStartingTextComposition)
            {
                // 入力制限以外の入力値かどうか
                if (IsInvalidInput)
                {
                    // 入力制限外の入力値だったので、無効化
                    ResetText();
                }
                else
                {
                    // 現在の入力値を最新の文字列として保持する
                    oldText = string.Copy(Text);
                }

                // 入力値判定後フラグを入力値判定前に変更
                isOldSelectionUpdated = false;
            }

            // 基本処理を実行
            base.OnTextChanged(e);
        }

        /// <summary>
        /// 入力制限に引っかかる前の選択位置を取得する
        /// </summary>
        /// <param name="e">テキストが変更された時点</param>
        protected void SetOldSelection(TextChangedEventArgs e)
        {
            // Only the first non-null change is used. For example, if "2" in "12" is selected and
            // "a" is typed, the change has offset 1 and removed length 1, so a rejection restores
            // "12" with "2" selected again.
            var tempChanges = new TextChange[e.Changes.Count];
            e.Changes.CopyTo(tempChanges, 0);

            for (int i = 0; i < tempChanges.Length; i++)
            {
                if (tempChanges[i] != null)
                {
                    // 入力処理単位の先頭位置
                    this.oldSelectionStart = tempChanges[i].Offset;

                    // 入力処理単位の文字の長さ
                    this.oldSelectionLength = tempChanges[i].RemovedLength;

                    return;
                }
            }

            // 保持していた選択部分の位置とする
            this.oldSelectionStart = 0;
            // Used when the event carries no usable change. The caret then goes to the start of
            // the text with nothing selected.
            this.oldSelectionLength = 0;
        }

        /// <summary>
        /// 前回の入力値に戻す
        /// </summary>
        protected void ResetText()
        {
            // 入力値リセット処理開始
            isResetProcessing = true;

            // 文字列リセット
            this.Text = string.Copy(oldText);

            // 選択位置をリセット
            this.Select(oldSelectionStart, oldSelectionLength);

            // 入力値リセット処理終了
            isResetProcessing = false;
        }
    }
}
