/*
 * Sends a -set command over HTTP, either on a BackgroundWorker that reports through delegates or
 * synchronously on the calling thread. Both paths build the same query string in GetCommandString,
 * open the request with the inherited Connect, read the whole body with ReadAllString and then
 * call Disconnect. The asynchronous path reports through Cancelled, Except or AdminSetCompleted
 * from the worker's completion event. The synchronous path reports only through its return value.
 * Only one worker runs at a time per instance, because the base class holds a single request,
 * response and stream.
 */
using System;
using System.ComponentModel;
using Selnevel.Common.NetWork;

namespace Selnevel.Common.NetWork.AdminSet
{
	/// <summary>
	/// -set通信制御クラス。
	/// </summary>
	public class AdminSet : HttpProtocol
	{
		/// <summary>
		/// -set通信完了時のイベントハンドラ。
		/// </summary>
		public delegate void AdminSetCompletedDelegate(AdminSetParameter param, string outputString);
		/// <summary>
		/// Called with the parameter and the response text on success, and with two nulls when the
		/// worker produced no result, as when Connect returned false.
		/// </summary>
		public AdminSetCompletedDelegate AdminSetCompleted = null;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		/// <param name="connectionData"></param>
		public AdminSet(ConnectionData connectionData)
			: base(connectionData)
		{
		}

		/// <summary>
		/// -set通信を開始します。
		/// </summary>
		/// <param name="adminSetParam"></param>
		/// <returns></returns>
		public bool StartAdminSet(AdminSetParameter adminSetParam)
		{
			return this.StartAdminSet(adminSetParam, null);
		}

		/// <summary>
		/// -set通信を開始します。
		/// </summary>
		/// <param name="adminSetParam"></param>
		/// <param name="requestSetting"></param>
		/// <returns></returns>
		public bool StartAdminSet(AdminSetParameter adminSetParam, RequestSettings requestSetting)
		{
			// Refuses a second request while a worker is running, since a second run would
			// overwrite the single request, response and stream held by the base class.
			if (backgroundWorker != null && backgroundWorker.IsBusy)
			{
				return false;
			}
			if (adminSetParam == null)
			{
				return false;
			}

			//-set通信開始
			backgroundWorker = new BackgroundWorker();
			backgroundWorker.WorkerSupportsCancellation = true;

			//-set処理 開始
			backgroundWorker.DoWork += new DoWorkEventHandler(AdminSetWorker);
			//-set処理 完了
			backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AdminSetWorkerCompleted);

			//パラメータをセット
			backgroundWorker.RunWorkerAsync(new object[] { adminSetParam, requestSetting });

			// True only means the worker was started; the outcome arrives later through the
			// delegates.
			return true;
		}

		/// <summary>
		/// -set処理 開始時のハンドラ。
		/// バックグラウンドスレッドで処理されます。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void AdminSetWorker(object sender, DoWorkEventArgs args)
		{
			// StartAdminSet packs the array as parameter then settings, and the settings element
			// may be null.
			object[] args2 = args.Argument as object[];
			AdminSetParameter param = args2[0] as AdminSetParameter;
			RequestSettings reqSetting = args2[1] as RequestSettings;
			BackgroundWorker worker = (BackgroundWorker)sender;

			try
			{
				// Null settings are replaced by default RequestSettings, so Connect's null check
				// does not reject the call here.
				if (Connect(GetCommandString(param), (reqSetting == null) ? new RequestSettings() : reqSetting))
				{
					//受信
					string responseString = ReadAllString();

					// Result stays null when Connect returns false, and the completion handler
					// turns that into AdminSetCompleted(null, null).
					args.Result = new object[] { param, responseString };
				}
			}
			catch (Exception ex)
			{
				//中止した場合
				if (worker.CancellationPending)
				{
					// Cancel aborts the request under the worker, so an exception after
					// cancellation is swallowed here and the finally block marks the run
					// cancelled.
					return;
				}
				throw ex;
			}
			finally
			{
				//切断
				Disconnect();

				// Cancellation can also arrive after a successful read; setting Cancel then makes
				// the completion handler report Cancelled instead of the result.
				if (worker.CancellationPending)
				{
					args.Cancel = true;
				}
			}
		}

		/// <summary>
		/// -set処理 完了時のハンドラ。
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="args"></param>
		private void AdminSetWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
		{
			//中止された時
			if (args.Cancelled)
			{
				if (Cancelled != null)
				{
					Cancelled();
				}
				return;
			}

			//例外が発生した時
			if (args.Error != null)
			{
				if (Except != null)
				{
					Except(args.Error);
				}
				return;
			}

			if (AdminSetCompleted != null)
			{
				// Checks for the shape AdminSetWorker stores: a two-element array holding the
				// parameter and the response.
				if (args.Result != null && args.Result is object[] && (((object[])args.Result).Length == 2))
				{
					object[] resArray = (object[])args.Result;
					AdminSetCompleted(resArray[0] as AdminSetParameter, resArray[1] as string);
				}
				else
				{
					AdminSetCompleted(null, null);
				}
			}
		}

		/// <summary>
		/// -set処理を同期で実行します。
		/// </summary>
		/// <param name="adminSetParam"></param>
		/// <returns></returns>
		public bool DoAdminSetSync(AdminSetParameter adminSetParam)
		{
			return this.DoAdminSetSync(adminSetParam, null);
		}

		/// <summary>
		/// -set処理を同期で実行します。
		/// </summary>
		/// <param name="adminSetParam"></param>
		/// <param name="requestSetting"></param>
		/// <returns></returns>
		public bool DoAdminSetSync(AdminSetParameter adminSetParam, RequestSettings requestSetting)
		{
			string response;
			return DoAdminSetSync(adminSetParam, requestSetting, out response);
		}

		/// <summary>
		/// -set処理を同期で実行し、応答の文字列を返します（失敗時はnull）。
		/// </summary>
		public string DoAdminSetSyncStr(AdminSetParameter adminSetParam)
		{
			string response;
			// A call that returns true but whose Connect returned false also yields null, because
			// response was never assigned.
			return DoAdminSetSync(adminSetParam, null, out response) ? response : null;
		}

		/// <summary>
		/// Exceptions are swallowed and reported as false, and true is returned even when Connect
		/// returned false and nothing was read.
		/// </summary>
		private bool DoAdminSetSync(AdminSetParameter adminSetParam, RequestSettings requestSetting, out string response)
		{
			response = null;
			if (adminSetParam == null)
			{
				return false;
			}

			try
			{
				if (Connect(GetCommandString(adminSetParam), (requestSetting == null) ? new RequestSettings() : requestSetting))
				{
					//受信
					response = ReadAllString();
				}
			}
			catch
			{
				return false;
			}
			finally
			{
				//切断
				Disconnect();
			}

			return true;
		}

		/// <summary>
		/// -setコマンド文字列を取得。
		/// </summary>
		/// <param name="adminSetParam"></param>
		/// <returns></returns>
		private string GetCommandString(AdminSetParameter adminSetParam)
		{
			// Fields are appended in a fixed order (pt, pa, el, tl, id, em, lg, then each Settings
			// entry), and isFst keeps the first one from getting a leading &. For example, Pt 5,
			// El "a", nothing else set and Settings {"x=1"} give admin/-set-?pt=5&el=a&x=1. With
			// nothing set, the string ends at the "?". Values are appended without URL encoding.
			string cmdStr = "admin/-set-?";
			bool isFst = true;

			if (adminSetParam != null)
			{
				// For the numeric fields, -1 or less means the field is left out.
				if (adminSetParam.Pt > -1)
				{
					cmdStr += "pt=" + adminSetParam.Pt.ToString();
					isFst = false;
				}
				if (adminSetParam.Pa != AdminSetParameter.TransactionAttributeType.none)
				{
					if (!isFst)
					{
						cmdStr += "&";
					}
					isFst = false;
					// Enum values are written as their member names through ToString.
					cmdStr += "pa=" + adminSetParam.Pa.ToString();
				}
				if (!string.IsNullOrEmpty(adminSetParam.El))
				{
					if (!isFst)
					{
						cmdStr += "&";
					}
					isFst = false;
					cmdStr += "el=" + adminSetParam.El;
				}
				if (!string.IsNullOrEmpty(adminSetParam.Tl))
				{
					if (!isFst)
					{
						cmdStr += "&";
					}
					isFst = false;
					cmdStr += "tl=" + adminSetParam.Tl;
				}
				if (!string.IsNullOrEmpty(adminSetParam.Id))
				{
					if (!isFst)
					{
						cmdStr += "&";
					}
					isFst = false;
					cmdStr += "id=" + adminSetParam.Id;
				}
				if (adminSetParam.Em > -1)
				{
					if (!isFst)
					{
						cmdStr += "&";
					}
					isFst = false;
					cmdStr += "em=" + adminSetParam.Em.ToString();
				}
				if (adminSetParam.Lg != AdminSetParameter.LanguageType.none)
				{
					if (!isFst)
					{
						cmdStr += "&";
					}
					isFst = false;
					cmdStr += "lg=" + adminSetParam.Lg.ToString();
				}
				if (adminSetParam.Settings.Length > 0) {
					foreach(string str in adminSetParam.Settings) {
						if (!isFst) {
							cmdStr += "&";
						}
						isFst = false;
						// Each entry is appended verbatim; this code adds no key and no "=".
						cmdStr += str;
					}
				}
			}
			return cmdStr;
		}
	}
}
