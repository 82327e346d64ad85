/*
 * Runs pseudo.cgi on a background worker and reduces the camera's reply to a short status code.
 * StartPseudo hands the parameter and the optional settings to PseudoWorker. PseudoWorker builds
 * the query with GetCommandString, connects, and keeps the last non-empty response line as the
 * worker result. PseudoWorkerCompleted then raises Cancelled, Except, or PseudoCompleted with
 * "100", "200", "201", "300", or an empty string. StopPseudoParam requests cancellation of the
 * current run. Each run ends with Disconnect, whether it succeeds, fails or is cancelled.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Selnevel.Common.NetWork.WVHttp
{
    /// <summary>
    /// Pseudo.CGIのプロトコルを管理する定義
    /// </summary>
    public class Pseudo : HttpProtocol
    {
        #region デリゲート

        /// <summary>
        /// Pseudo.cgi完了デリゲート
        /// </summary>
        /// <param name="responseValue">応答値</param>
        public delegate void PseudoCompletedDelegate(string responseValue);

        #endregion

        #region イベント

        /// <summary>
        /// Pseudo.cgi完了イベント　
        /// </summary>
        public PseudoCompletedDelegate PseudoCompleted = null;

        #endregion

        #region メソッド

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="connectionData">コネクションデータ</param>
        public Pseudo(ConnectionData connectionData)
            : base(connectionData)
        {
        }

        /// <summary>
        /// 非同期通信を開始する
        /// （バックグラウンドでpseudo.cgiを実行する）
        /// </summary>
        /// <param name="pseudoParam">Pseudo.cgiパラメータ</param>
        /// <returns>true:Pseudo.cgi成功/false:Pseudo.cgi失敗</returns>
        public bool StartPseudo(PseudoParameter pseudoParam)
        {
            // A null settings argument makes the worker connect with a new RequestSettings and its
            // defaults.
            return StartPseudo(pseudoParam, null);
        }

        /// <summary>
        /// 非同期通信を開始する
        /// （バックグラウンドでpseudo.cgiを実行する）
        /// </summary>
        /// <param name="pseudoParam">Pseudo.cgiパラメータ</param>
        /// <param name="requestSetting">リクエスト接続設定</param>
        /// <returns>true:Pseudo.cgi成功/false:Pseudo.cgi失敗</returns>
        public bool StartPseudo(PseudoParameter pseudoParam, RequestSettings requestSetting)
        {
            //すでにバックグラウンド処理中だった場合、何もしない
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                // Returns false without starting anything if a run is already in progress or the
                // parameter is null.
                return false;
            }

            if (pseudoParam == null)
            {
                return false;
            }

            backgroundWorker = new BackgroundWorker();
            backgroundWorker.WorkerSupportsCancellation = true;
            backgroundWorker.DoWork += new DoWorkEventHandler(PseudoWorker);
            backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(PseudoWorkerCompleted);
            // The argument array order must match the indexes that PseudoWorker reads back. A true
            // return only means the worker started.
            backgroundWorker.RunWorkerAsync(new object[] { pseudoParam, requestSetting });
            return true;
        }

        /// <summary>
        /// Pseudo.cgiを停止する
        /// </summary>
        public void StopPseudoParam()
        {
            if (backgroundWorker != null && backgroundWorker.IsBusy)
            {
                // This only requests cancellation. The worker notices it at the next response
                // line, or when an exception occurs, and the finally block still disconnects.
                backgroundWorker.CancelAsync();
            }
        }

        #endregion

        #region ハンドラ

        /// <summary>
        /// Pseudo.cgiをバックグラウンドで実行する
        /// </summary>
        /// <param name="sender">イベントを発生したオブジェクト</param>
        /// <param name="args">イベントのデータ</param>
        private void PseudoWorker(object sender, DoWorkEventArgs args)
        {
            // objArgs[1] may be null. In that case defaults are used when connecting.
            object[] objArgs = args.Argument as object[];
            PseudoParameter pseudoParam = objArgs[0] as PseudoParameter;
            RequestSettings requestSetting = objArgs[1] as RequestSettings;
            BackgroundWorker parentHandle = sender as BackgroundWorker;

            try
            {
                //コネクト
                if (Connect(GetCommandString(pseudoParam), (requestSetting == null) ? new RequestSettings() : requestSetting))
                {
                    //リードライン
                    string responseLine = string.Empty;
                    string returnString = string.Empty;
                    // Lines are read until the first empty line. Only the last non-empty line is
                    // kept. For example, the lines "a", "b" and "" leave returnString as "b".
                    while (string.Empty != (responseLine = ReadLine()))
                    {
                        if (parentHandle.CancellationPending)
                        {
                            args.Cancel = true;
                            break;
                        }
                        if (!string.IsNullOrEmpty(responseLine))
                        {
                            returnString = responseLine;
                        }
                    }

                    // The result is set only when Connect succeeds. Otherwise it stays null, and
                    // the completion handler passes an empty string.
                    args.Result = returnString;
                }
            }
            catch (Exception ex)
            {
                // An exception raised while a cancel is pending is reported as a cancellation, not
                // as an error.
                if (parentHandle.CancellationPending)
                {
                    args.Cancel = true;
                }
                else
                {
                    throw ex;
                }
            }
            finally
            {
                //"cancleAsync"で処理を中断しても、ネットワークストリームは開いたままになるため、
                //必ずコネクションを閉じること
                Disconnect();
            }
        }

        /// <summary>
        /// Pseudo.cgi完了時ハンドラ
        /// </summary>
        /// <param name="sender">非同期処理クラス</param>
        /// <param name="args">完了時引数</param>
        private void PseudoWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Cancellation is checked first, then error. A cancelled run therefore never reaches
            // PseudoCompleted, even though a result was stored.
            if (args.Cancelled)
            {
                if (Cancelled != null)
                {
                    Cancelled();
                }
                return;
            }
            if (args.Error != null)
            {
                if (Except != null)
                {
                    Except(args.Error);
                }
                return;
            }
            //通信成功時
            if (PseudoCompleted != null)
            {
                // A non-string result, such as the null left when Connect fails without throwing,
                // produces an empty string.
                string resultString = string.Empty;
                if (args.Result is string)
                {
                    // The codes are tested by substring in the order 100, 200, 201. For example, a
                    // line containing both "200" and "100" maps to "100". Any string without these
                    // substrings maps to "300".
                    if (((string)args.Result).Contains("100"))
                    {
                        resultString = "100";

                    }
                    else if (((string)args.Result).Contains("200"))
                    {
                        resultString = "200";
                    }
                    else if (((string)args.Result).Contains("201"))
                    {
                        resultString = "201";
                    }
                    else
                    {
                        resultString = "300";
                    }
                    
                }
                PseudoCompleted(resultString);
            }
        }

        /// <summary>
        /// カメラから情報取得ためのコマンドストリングを作成する
        /// </summary>
        /// <param name="pseudoParam">pseudoパラメータ</param>
        /// <returns>カメラから情報取得ためのコマンドストリング</returns>
        private string GetCommandString(PseudoParameter pseudoParam)
        {
            // Fields are appended in a fixed order, session first. Every later field carries its
            // own '&' prefix.
            string commandString = "-wvhttp-01-/pseudo.cgi?";
            if (pseudoParam != null)
            {
                if (!string.IsNullOrEmpty(pseudoParam.SessionID))
                {
                    commandString += "s=" + pseudoParam.SessionID;
                }

                // Comparing the names means the type is sent only when PseType is va. The result
                // is "&type=va".
                if (pseudoParam.PseType.ToString() == PseudoParameter.PseudoType.va.ToString())
                {
                    commandString += "&type=" + pseudoParam.PseType.ToString();
                }
                //Dmodeパラメータ作成
                string modeParam = string.Empty;
                // Start adds "&mode=2" and end adds "&mode=4". Any other value of PseMode,
                // including the zero default, adds no mode field.
                switch (pseudoParam.PseMode)
                {
                    case PseudoParameter.PseudoMode.start:
                        modeParam = "&mode=2";
                        break;
                    case PseudoParameter.PseudoMode.end:
                        modeParam = "&mode=4";
                        break;
                }
                if (!string.IsNullOrEmpty(modeParam))
                {
                    commandString += modeParam;
                }
                //優先度(0～7)
                if (pseudoParam.Priority >= 0)
                {
                    // A negative value leaves a field out; zero is sent. Fields never set
                    // therefore go out as 0. This applies to each vi field through vi23.
                    commandString += "&vi06=" + pseudoParam.Priority;
                }
                //領域カバー率下限 (0～99)
                if (pseudoParam.RegionCoveredMin >= 0)
                {
                    commandString += "&vi10=" + pseudoParam.RegionCoveredMin;
                }
                //領域カバー率上限 (0～99)
                if (pseudoParam.RegionCoveredMax >= 0)
                {
                    commandString += "&vi11=" + pseudoParam.RegionCoveredMax;
                }
                //物体カバー率下限 (0～99)
                if (pseudoParam.ObjectCoveredMin >= 0)
                {
                    commandString += "&vi12=" + pseudoParam.ObjectCoveredMin;
                }
                //物体カバー率上限 (0～99)
                if (pseudoParam.ObjectCoveredMax >= 0)
                {
                    commandString += "&vi13=" + pseudoParam.ObjectCoveredMax;
                }
                //大きさ下限 (0～99)
                if (pseudoParam.SizeMin >= 0)
                {
                    commandString += "&vi14=" + pseudoParam.SizeMin;
                }
                //大きさ上限 (0～99)
                if (pseudoParam.SizeMax >= 0)
                {
                    commandString += "&vi15=" + pseudoParam.SizeMax;
                }
                //歳下限 (0～99)
                if (pseudoParam.AgeMin >= 0)
                {
                    commandString += "&vi16=" + pseudoParam.AgeMin;
                }
                //歳上限 (0～99)
                if (pseudoParam.AgeMax >= 0)
                {
                    commandString += "&vi17=" + pseudoParam.AgeMax;
                }
                //積算浪潤下限 (0～99)
                if (pseudoParam.HitcountRatioMin >= 0)
                {
                    commandString += "&vi18=" + pseudoParam.HitcountRatioMin;
                }
                //積算浪潤上限 (0～99)
                if (pseudoParam.HitcountRatioMax >= 0)
                {
                    commandString += "&vi19=" + pseudoParam.HitcountRatioMax;
                }
                //最大接触域大きさ下限 (0～99)
                if (pseudoParam.OverRapSizeMin >= 0)
                {
                    commandString += "&vi22=" + pseudoParam.OverRapSizeMin;
                }
                //最大接触域大きさ上限 (0～99)
                if (pseudoParam.OverRapSizeMax >= 0)
                {
                    commandString += "&vi23=" + pseudoParam.OverRapSizeMax;
                }
                //閉領域挿入矩形座標配列 多角形領域 (0～11,235)
                commandString += "&vi32=";
                // "&vi32=" is always written. A null PolyXy leaves its value empty.
                if (pseudoParam.PolyXy != null)
                {
                    // Values are joined in pairs: each even index is followed by ':' and each odd
                    // index by ','. The last value has no separator. For example, {1, 2, 3, 4}
                    // becomes "1:2,3:4".
                    for (int i = 0; i < pseudoParam.PolyXy.Length; i++)
                    {
                        if (i == pseudoParam.PolyXy.Length - 1)
                        {
                            commandString += pseudoParam.PolyXy.GetValue(i);
                        }
                        else if ((i % 2) == 0)
                        {
                            commandString += pseudoParam.PolyXy.GetValue(i) + ":";
                        }
                        else
                        {
                            commandString += pseudoParam.PolyXy.GetValue(i) + ",";
                        }
                    }
                }

                //4.0対応
                if (PseudoParameter.isSupportNewParam)
                {
                    // vi50 is sent only when the shared static flag is on and Fopft is not
                    // negative.
                    if (pseudoParam.Fopft >= 0)
                    {
                        commandString += "&vi50=" + pseudoParam.Fopft;
                    }
                }
            }
            return commandString;
        }
        #endregion

    }
}
