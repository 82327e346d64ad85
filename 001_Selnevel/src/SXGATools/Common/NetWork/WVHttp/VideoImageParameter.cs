namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// image.cgiのパラメータ
    /// </summary>
    public class VideoImageParameter
    {
        /// <summary>
        /// セッションID
        /// </summary>
        public string SessionID { get; set; }

        /// <summary>
        /// ビデオタイプ設定
        /// Width:イメージの横サイズ
        /// Height:イメージの縦サイズ
        /// Q:JPEG圧縮率
        /// FrameRate:フレームレート（0：製品の動作限界値、正数：指定したフレームレート） 
        /// </summary>
        public VideoType VidType { get; set; }

        /// <summary>
        /// パン方向の回転指定文字列
        /// 方向の回転が無効：空文字
        /// 絶対指定　：数値文字列
        /// 相対指定　：「＋or-数値文字列」
        /// 開始指定　：「s」
        /// 停止指定　：「s」
        /// 右指定　　：「cn」（nは移動量の上限値と下限値に対する相対係数で値を指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234）
        /// 左指定　　：「ccwn」（同上）
        /// 右閲覧　　：「cn:an」（nは移動量の上限値と下限値に対する相対係数で値を指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234、aは移動量の上限値と下限値に対する相対係数で値を指定、範囲 0.0～1.0（刻み幅0.000123）、省略時無効）
        /// </summary>
        public string Pan { get; set; }

        /// <summary>
        /// チルト方向の回転指定文字列
        /// 方向の回転が無効：空文字
        /// 絶対指定　：数値文字列
        /// 相対指定　：「＋or-数値文字列」
        /// 開始指定　：「s」
        /// 停止指定　：「s」
        /// 右指定　　：「cn」（nは移動量の上限値と下限値に対する相対係数で値を指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234）
        /// 左指定　　：「ccwn」（同上）
        /// 右閲覧　　：「cn:an」（nは移動量の上限値と下限値に対する相対係数で値を指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234、aは移動量の上限値と下限値に対する相対係数で値を指定、範囲 0.0～1.0（刻み幅0.000123）、省略時無効）
        /// </summary>
        public string Tilt { get; set; }

        /// <summary>
        /// ズーム方向の制御指定文字列
        /// 方向の回転が無効：空文字
        /// 拡大開始指定：zin:n（#nは移動速度相対係数で指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234、拡大中に再度指定すると、速度変更）
        /// 縮小開始指定：zout:n（#nは移動速度相対係数で指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234、縮小中に再度指定すると、速度変更）
        /// 拡大開始指定：zoptin:n（#nは移動倍率相対係数で指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234、拡大中に再度指定しても無効）
        /// 縮小開始指定：zoptout:n（#nは移動倍率相対係数で指定、範囲 0.0～1.0（刻み幅0.000123）、省略時0.001234、縮小中に再度指定しても無効）
        /// 拡大停止指定：zstop:n（拡大中に指定すること）
        /// 縮小停止指定：zstop（縮小中に指定すること）
        /// </summary>
        public string Zoom { get; set; }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public VideoImageParameter()
        {
            // Empty strings and a null VidType make GetCommandString leave those parameters out,
            // so the default query is just "image.cgi?".
            SessionID = string.Empty;
            // VidType stays null until set, which means no v parameter is sent.
            VidType = null;
            // Pan, Tilt and Zoom are added to the query exactly as given, with no checks or
            // escaping.
            Pan = string.Empty;
            Tilt = string.Empty;
            Zoom = string.Empty;
        }
    }
}
