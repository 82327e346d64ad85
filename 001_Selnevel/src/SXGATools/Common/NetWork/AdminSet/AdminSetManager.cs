/*
 * Runs admin-setting transactions against a camera through an AdminSet object. Open, Save and
 * Close send fixed parameter templates, while Set, Get and Exist build a parameter from the
 * caller's items. Each public call either starts an asynchronous request or runs one
 * synchronously, and returns whether it began. AdminSet later hands the sent parameter and the
 * response text to AdminCompleted, which parses the Status, ServerError and reboot values into a
 * Code. It then routes the Code to one completion delegate, chosen by value equality with the
 * templates or by the parameter's Set, Get or Exist shape. Transport exceptions go through
 * AdminException instead, and with manual authentication every outgoing RequestSettings gets the
 * methods that AdminSet last reported.
 */
namespace Selnevel.Common.NetWork.AdminSet {
    using System;
    using System.Net;
    using System.Web;
    using System.Net.Cache;
	using System.Threading;

    /// <summary>
    /// カメラに管理設定を行うクラスです。
    /// </summary>
    public class AdminSetManager {
        #region 静的メンバ
        #region プロパティ
        /// <summary>
        /// トランザクションOpenのパラメータを取得します。
        /// </summary>
        private static AdminSetParameter OpenParam {
            // A new instance is built on every read, so nothing shared can be altered.
            // AdminCompleted recognises an Open result by field-by-field equality with this
            // template, and Pt 1 is what separates it from Save (4) and Close (5).
            get {
                AdminSetParameter param = new AdminSetParameter();
                param.Em = 2;
                param.Pt = 1;
                // Lg takes part in equality, so a sent parameter matches this template only when
                // both were built under the same UI language.
                param.Lg = GetCurrentLanguage();
                return param;
            }
        }

        /// <summary>
        /// トランザクションSave全体をRollback有りAdminSetCommit、Rollbackの条件としてすべての管理要素のエラーとする設定のパラメータを取得します。
        /// </summary>
        private static AdminSetParameter SaveParam {
            // Same shape as OpenParam but with Pt 4. In AdminCompleted, a match with this template
            // is also what allows a RetReboot result and keeps a normal result through an abort.
            get {
                AdminSetParameter param = new AdminSetParameter();
                param.Em = 2;
                param.Pt = 4;
                param.Lg = GetCurrentLanguage();
                return param;
            }
        }

        /// <summary>
        /// トランザクションCloseのパラメータを取得します。
        /// </summary>
        private static AdminSetParameter CloseParam {
            // Pt 5 marks the Close template. Like the other templates, it is rebuilt on each read.
            get {
                AdminSetParameter param = new AdminSetParameter();
                param.Em = 2;
                param.Pt = 5;
                param.Lg = GetCurrentLanguage();
                return param;
            }
        }
        #endregion プロパティ
        #region メソッド
        /// <summary>
        /// 現在のスレッドに関連付けられているカルチャ情報から言語を取得します。
        /// </summary>
        /// <returns>言語</returns>
        private static AdminSetParameter.LanguageType GetCurrentLanguage() {
            try {
                // The two-letter ISO name of the UI culture is parsed as a LanguageType member
                // name, so "ja" gives LanguageType.ja.
                string language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                return (AdminSetParameter.LanguageType)Enum.Parse(typeof(AdminSetParameter.LanguageType), language);
            }
            catch {
                // A language with no matching member, such as "ko", makes Enum.Parse throw, and
                // the result falls back to en.
                return AdminSetParameter.LanguageType.en;
            }
        }
        #endregion メソッド
        #endregion 静的メンバ

        #region デリゲート
        /// <summary>
        /// 処理完了を知らせるデリゲートを定義します。
        /// </summary>
        /// <param name="code">コード</param>
        public delegate void AdminTransactionCompletedDelegate(Code code);

        /// <summary>
        /// 処理完了を知らせるデリゲートを定義します。
        /// </summary>
        /// <param name="code">コード</param>
        /// <param name="items">取得の場合は取得した項目のセット、なければnull</param>
        /// <param name="values">取得の場合は取得した値のセット、なければnull</param>
        public delegate void AdminGetSetCompletedDelegate(Code code, string[] items, string[] values);
        #endregion デリゲート

        #region イベント
        /// <summary>
        /// AdminSetトランザクションOpen完了時に取得する情報を通知するイベントを公開します。
        /// </summary>
        public AdminTransactionCompletedDelegate OpenCompleted;

        /// <summary>
        /// AdminSetトランザクションSave完了時に取得する情報を通知するイベントを公開します。
        /// </summary>
        public AdminTransactionCompletedDelegate SaveCompleted;

        /// <summary>
        /// AdminSetトランザクションClose完了時に取得する情報を通知するイベントを公開します。
        /// </summary>
        public AdminTransactionCompletedDelegate CloseCompleted;

        /// <summary>
        /// AdminSet完了時に取得する情報を通知するイベントを公開します。
        /// </summary>
        public AdminGetSetCompletedDelegate SetCompleted;

        /// <summary>
        /// AdminSet完了時に取得する情報を通知するイベントを公開します。
        /// </summary>
        public AdminGetSetCompletedDelegate GetCompleted;

        /// <summary>
        /// AdminSet完了時に取得する情報を通知するイベントを公開します。
        /// </summary>
        public AdminGetSetCompletedDelegate ExistCompleted;

		/// <summary>
		/// 例外発生時に取得する情報を通知するイベントを公開します。
		/// </summary>
		public AdminTransactionCompletedDelegate Except;
		/// <summary>
		/// 例外発生時に取得する情報を通知するイベントを公開します。
		/// </summary>
		public AdminTransactionCompletedDelegate OpenExcept;
		#endregion イベント

		/// <summary>
		/// 接続データ
		/// </summary>
		private ConnectionData connectionData;
		/// <summary>
		/// AdminSet通信
		/// </summary>
		protected AdminSet adminSet;
		/// <summary>
		/// 中断要求があったかどうか
		/// </summary>
		private bool isAbort;

		/// <summary>
		/// カメラアクセス用の認証方式
		/// </summary>
		private RequestSettings.AuthenticMethodType cameraAuthenticMethod;
		/// <summary>
		/// プロクシアクセス用の認証方式
		/// </summary>
		private RequestSettings.AuthenticMethodType proxyAuthenticMethod;

		#region プロパティ
		/// <summary>
		/// 手動で認証を行うかどうか
		/// </summary>
		private bool isManualAuthenticate {
			get {
				// True when either stored method differs from NotUse. Every request method checks
				// this before copying the stored methods into its RequestSettings.
				return ((cameraAuthenticMethod != RequestSettings.AuthenticMethodType.NotUse) || (proxyAuthenticMethod != RequestSettings.AuthenticMethodType.NotUse));
			}
		}
		#endregion プロパティ

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="data">接続データ</param>
		public AdminSetManager(ConnectionData data) {
			// A new ConnectionData is built from the argument, and that object is the one handed
			// to AdminSet.
			connectionData = new ConnectionData(data);
			adminSet = new AdminSet(connectionData);
			// The handlers are attached before any request can start, so results and exceptions
			// that AdminSet raises for any later call reach this instance.
			adminSet.AdminSetCompleted += AdminCompleted;
			adminSet.Except += AdminException;
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="connectData">接続データ</param>
		/// <param name="isManualAuthenticate">手動で認証を行うかどうか</param>
		public AdminSetManager(ConnectionData connectData, bool isManualAuthenticate)
			: this(connectData) {
			// Only with true are both methods seeded with Unknown and the change callbacks wired.
			// Otherwise the fields keep their default values and AdminSet gets no callbacks from
			// this class.
			if (isManualAuthenticate) {
				cameraAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
				proxyAuthenticMethod = RequestSettings.AuthenticMethodType.Unknown;
				// AdminSet reports the methods it settles on through these callbacks, and the next
				// request built here sends them along.
				adminSet.CameraAuthenticMethodChanged = CameraAuthenticMethodChanged;
				adminSet.ProxyAuthenticMethodChanged = ProxyAuthenticMethodChanged;
			}
		}

		/// <summary>
		/// カメラアクセス用の認証方式の変更通知を受け取ります。
		/// </summary>
		/// <param name="authorizationType">認証方式</param>
		private void CameraAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType) {
			// Only overwrites the stored camera method. The new value is used when the next
			// request is prepared.
			cameraAuthenticMethod = authorizationType;
		}

		/// <summary>
		/// プロクシアクセス用の認証方式の変更通知を受け取ります。
		/// </summary>
		/// <param name="authorizationType">認証方式</param>
		private void ProxyAuthenticMethodChanged(RequestSettings.AuthenticMethodType authorizationType) {
			// Only overwrites the stored proxy method. The new value is used when the next request
			// is prepared.
			proxyAuthenticMethod = authorizationType;
		}

		/// <summary>
		/// 管理遠隔操作を中断します。
		/// </summary>
		public void Abort() {
			// Besides cancelling, the flag is set so that the next result handled in
			// AdminCompleted is reported as RetAbort, unless it is a Save that ended normally.
			if (adminSet != null) {
				this.adminSet.Cancel();
				isAbort = true;
			}
		}

        /// <summary>
        /// AdminSet転送を開始します(Openトランザクション)。
        /// </summary>
        /// <returns>処理開始の成否</returns>
        public bool Open() {
            // Passing null lets the overload create a RequestSettings only when manual
            // authentication needs one.
            return Open((RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(Openトランザクション)。
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Open(RequestSettings requestSetting) {
			// With manual authentication, a RequestSettings is created when none is given. A given
			// one is changed in place, with its two authentication properties overwritten by the
			// stored methods. The same block appears in each request method below.
			if (isManualAuthenticate) {
				if (requestSetting == null) {
					requestSetting = new RequestSettings();
				}
				requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
				requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
			}
            // Returns only whether the request started. The outcome arrives later through
            // AdminCompleted and OpenCompleted, or through AdminException and Except.
            return adminSet.StartAdminSet(OpenParam, requestSetting);
        }

        /// <summary>
        /// AdminSet転送を開始します(Closeトランザクション)。
        /// </summary>
        /// <returns>処理開始の成否</returns>
        public bool Close() {
            return Close((RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(Closeトランザクション)。
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Close(RequestSettings requestSetting) {
			// Same authentication handling as Open.
			if (isManualAuthenticate) {
				if (requestSetting == null) {
					requestSetting = new RequestSettings();
				}
				requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
				requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
			}
            // The result reaches CloseCompleted through the CloseParam match in AdminCompleted.
            return adminSet.StartAdminSet(CloseParam, requestSetting);
        }
        /// <summary>
        /// AdminSet転送を開始します(Closeトランザクション)。
        /// </summary>
        /// <param name="isSync">同期処理・非同期処理の区別(true:同期処理、false:非同期処理)</param>
        /// <returns>処理開始の成否</returns>
        public bool Close(bool isSync) {
            return Close(isSync, (RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(Closeトランザクション)。
        /// </summary>
        /// <param name="isSync">同期処理・非同期処理の区別(true:同期処理、false:非同期処理)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Close(bool isSync, RequestSettings requestSetting) {
            // True runs the Close on the calling thread through DoAdminSetSync and returns its
            // result. False goes through the asynchronous overload, which repeats the
            // authentication block itself.
            if (isSync == true) {		//同期処理
				if (isManualAuthenticate) {
					if (requestSetting == null) {
						requestSetting = new RequestSettings();
					}
					requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
					requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
				}
				return adminSet.DoAdminSetSync(CloseParam, requestSetting);
            }
            else {			//非同期処理
                // Close(requestSetting) also starts an asynchronous request, so false leads to
                // the same call.
                return Close(requestSetting);
            }
        }

        /// <summary>
        /// AdminSet転送を開始します(Saveトランザクション)。
        /// </summary>
        /// <returns>処理開始の成否</returns>
        public bool Save() {
            return Save((RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(Saveトランザクション)。
        /// </summary>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Save(RequestSettings requestSetting) {
			if (isManualAuthenticate) {
				if (requestSetting == null) {
					requestSetting = new RequestSettings();
				}
				requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
				requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
			}
            // A Save result is the only kind that can become RetReboot, which happens when the
            // response carries reboot=1.
            return adminSet.StartAdminSet(SaveParam, requestSetting);
        }
        /// <summary>
        /// AdminSet転送を開始します(Saveトランザクション)。
        /// </summary>
        /// <param name="isSync">同期処理・非同期処理の区別(true:同期処理、false:非同期処理)</param>
        /// <returns>処理開始の成否</returns>
        public bool Save(bool isSync) {
            return Save(isSync, (RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(Saveトランザクション)。
        /// </summary>
        /// <param name="isSync">同期処理・非同期処理の区別(true:同期処理、false:非同期処理)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Save(bool isSync, RequestSettings requestSetting) {
			// True runs the Save on the calling thread and returns DoAdminSetSync's result. False
			// defers to the asynchronous overload.
			if (isSync == true) {		//同期処理
				if (isManualAuthenticate) {
					if (requestSetting == null) {
						requestSetting = new RequestSettings();
					}
					requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
					requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
				}
				return adminSet.DoAdminSetSync(SaveParam, requestSetting);
			} else {		//非同期処理
				return Save(requestSetting);
			}
        }

        /// <summary>
        /// AdminSet転送を開始します(条件AdminSetトランザクション)。
        /// </summary>
        /// <param name="items">設定項目(name)</param>
        /// <param name="values">設定値(value)</param>
        /// <returns>処理開始の成否</returns>
        public bool Set(string[] items, string[] values) {
            return Set(items, values, (RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(条件AdminSetトランザクション)。
        /// </summary>
        /// <param name="items">設定項目(name)</param>
        /// <param name="values">設定値(value)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Set(string[] items, string[] values, RequestSettings requestSetting) {
            return Set(false, items, values, requestSetting);
        }

        /// <summary>
        /// AdminSet転送を開始します(条件AdminSetトランザクション)。
        /// </summary>
        /// <param name="isSync">同期処理・非同期処理の区別(true:同期処理、false:非同期処理)</param>
        /// <param name="items">設定項目(name)</param>
        /// <param name="values">設定値(value)</param>
        /// <returns>処理開始の成否</returns>
        public bool Set(bool isSync, string[] items, string[] values) {
            return Set(isSync, items, values, (RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(条件AdminSetトランザクション)。
        /// </summary>
        /// <param name="isSync">同期処理・非同期処理の区別(true:同期処理、false:非同期処理)</param>
        /// <param name="items">設定項目(name)</param>
        /// <param name="values">設定値(value)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Set(bool isSync, string[] items, string[] values, RequestSettings requestSetting) {
            // Both arrays are required and pair up index by index. A null array or a length
            // mismatch throws ApplicationException before any request is made. Empty arrays pass,
            // but they leave Settings empty, so IsSetParam is false and no completion delegate is
            // selected.
            if (items == null || values == null || items.Length != values.Length) {
                throw new ApplicationException();
            }
			if (isManualAuthenticate) {
				if (requestSetting == null) {
					requestSetting = new RequestSettings();
				}
				requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
				requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
			}

            // Pt stays at the constructor's -1, so this parameter never equals the Open, Save or
            // Close templates and is routed by IsSetParam instead.
            AdminSetParameter param = new AdminSetParameter();
            param.Em = 2;
            param.Lg = GetCurrentLanguage();
            //アイテムと値を代入
            param.Settings = new string[items.Length];
            for (int i = 0; i < items.Length; i++) {
                // Each entry becomes name=encoded value: item "A" with value "x y" gives "A=x+y".
                // Because the value is URL-encoded, any '=' inside it becomes %3d, and
                // AdminCompleted can split on the first '='. Item names are not encoded.
                param.Settings[i] = items[i] + "=" + HttpUtility.UrlEncode(values[i]);
            }

            // Synchronous mode returns DoAdminSetSync's result directly. Asynchronous mode returns
            // whether StartAdminSet began.
            if (isSync == true) {		//同期処理
                return adminSet.DoAdminSetSync(param, requestSetting);
            }
            else {						//非同期処理
                if (adminSet.StartAdminSet(param, requestSetting)) {
                    return true;
                }
                else {
                    return false;
                }
            }
        }

        /// <summary>
        /// AdminSet転送を開始します(getコマンド送信)。
        /// </summary>
        /// <param name="items">設定項目(name)</param>
        /// <returns>処理開始の成否</returns>
        public bool Get(string[] items) {
            return Get(items, (RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(getコマンド送信)。
        /// </summary>
        /// <param name="items">設定項目(name)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Get(string[] items, RequestSettings requestSetting) {
            // Same authentication handling as the other requests.
            if (isManualAuthenticate) {
                if (requestSetting == null) {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            AdminSetParameter param = new AdminSetParameter();
            param.Em = 2;
            // Items travel as one comma-separated El, so {"A","B"} gives "A,B". AdminCompleted
            // splits El back on commas. Tl stays empty, which is what makes IsGetParam true.
            param.El = string.Join(",", items);
            param.Lg = GetCurrentLanguage();
            if (adminSet.StartAdminSet(param, requestSetting)) {
                return true;
            }
            else {
                return false;
            }

        }

        /// <summary>
        /// AdminSet転送を開始します(existコマンド送信)。
        /// </summary>
        /// <param name="items">設定項目(name)</param>
        /// <returns>処理開始の成否</returns>
        public bool Exist(string[] items) {
            return Exist(items, (RequestSettings)null);
        }
        /// <summary>
        /// AdminSet転送を開始します(existコマンド送信)。
        /// </summary>
        /// <param name="items">設定項目(name)</param>
        /// <param name="requestSetting">リクエスト設定</param>
        /// <returns>処理開始の成否</returns>
        public bool Exist(string[] items, RequestSettings requestSetting) {
            if (isManualAuthenticate) {
                if (requestSetting == null) {
                    requestSetting = new RequestSettings();
                }
                requestSetting.AuthenticMethodForCamera = this.cameraAuthenticMethod;
                requestSetting.AuthenticMethodForProxy = this.proxyAuthenticMethod;
            }

            AdminSetParameter param = new AdminSetParameter();
            param.Em = 2;
            param.El = string.Join(",", items);
            // Giving Tl the same list makes IsExistParam true and IsGetParam false, which is how
            // the completion is routed to ExistCompleted.
            param.Tl = string.Join(",", items);
            param.Lg = GetCurrentLanguage();
            if (adminSet.StartAdminSet(param, requestSetting)) {
                return true;
            }
            else {
                return false;
            }

        }

		/// <summary>
		/// AdminSet calls this with the parameter that was sent and the response text. It reduces
		/// the response to a Code, applies a pending abort, and then tries the tests in order:
		/// Open, Save and Close templates, then the Set, Get and Exist shapes. A test whose
		/// delegate is null falls through to the next test, and when none matches, no delegate is
		/// called.
		/// </summary>
		private void AdminCompleted(AdminSetParameter param, string output) {
			int statusCode;
			// Error remains the result if the status handling below assigns nothing.
			Code code = Code.Error;
			//処理状況の取得
			GetCommandResultErrorType result = GetCommandResult(output, out statusCode);
			//処理結果の取得
			switch (result) {
				//エラーなし
				case GetCommandResultErrorType.None:
					// With result None, statusCode is 0, 2, or 1 with a ServerError other than 5.
					// These map to RetNrml or RetReboot, to ErrSetting, and to ErrServer
					// respectively.
					if (statusCode == (int)GetCommandResultErrorType.None) {
						//正常終了
						if (param.Equals(SaveParam) && GetRebootStatus(output) == 1) {
							//保守サービスのリブートが発生したとき
							code = Code.RetReboot;
						}
						else {
							code = Code.RetNrml;
						}
					}
					else if (statusCode == (int)GetCommandResultErrorType.ServerError) {
						//サーバーエラー
						code = Code.ErrServer;
					}
					else if (statusCode == (int)GetCommandResultErrorType.SettingError) {
						//設定処理で発生したエラー
						code = Code.ErrSetting;
					}

					break;

				//ステータスコード取得ができない
				case GetCommandResultErrorType.NoStatusError:
					// Reached for empty output, or for a Status that is missing, unparsable or
					// outside 0 to 2.
					code = Code.ErrGetStatus;
					break;

				//競合エラー
				case GetCommandResultErrorType.ConflictError:
					// Reached for Status 1 together with ServerError=5.
					code = Code.ErrConflict;
					break;

				//上記に該当しないエラー
				default:
					code = Code.Error;
					break;
			}

			if (isAbort) {
				// An abort does not hide a Save that finished normally. The flag is spent by this
				// result in both cases.
				if (!param.Equals(SaveParam) || code != Code.RetNrml) {
					code = Code.RetAbort;
				}
				isAbort = false;
			}

			// The templates are compared through IEquatable<AdminSetParameter>.Equals, which
			// compares fields, because each template property returns a fresh instance.
			if (param.Equals(OpenParam) && OpenCompleted != null) {
				OpenCompleted(code);
			}
			else if (param.Equals(SaveParam) && SaveCompleted != null) {
				SaveCompleted(code);
			}
			else if (param.Equals(CloseParam) && CloseCompleted != null) {
				CloseCompleted(code);
			} else if (param.IsSetParam && SetCompleted != null) {
				// The sent name=value entries are split at the first '=' and the value is
				// URL-decoded, so "A=x+y" gives "A" and "x y". The delegate therefore receives the
				// values that were sent, not values read from the response.
				string[] settings = param.Settings;
				string[] items = new string[settings.Length];
				string[] values = new string[settings.Length];
				for (int i = 0; i < settings.Length; i++) {
					int index = settings[i].IndexOf('=');
					items[i] = settings[i].Remove(index);
					values[i] = HttpUtility.UrlDecode(settings[i].Remove(0, index + 1));
				}
				SetCompleted(code, items, values);
			} else if (param.IsGetParam && GetCompleted != null) {
				// Each value is looked up as a Val<item>= line in the response. An item with no
				// such line gets null.
				string[] items = param.El.Split(',');
				string[] values = new string[items.Length];
				for (int i = 0; i < items.Length; i++) {
					// 取得開始時に、エラーがあるかどうかチェックしているので、値の取得時エラーは気にしない。
					GetStringValue(output, items[i], out values[i]);
				}
				GetCompleted(code, items, values);
			} else if (param.IsExistParam && ExistCompleted != null) {
				string[] items = param.El.Split(',');
				string[] results = new string[items.Length];
				// Each item is classified from its Val and Typ lines and passed on as the
				// ExistCode name, such as "Constant" or "UnknownElement".
				for (int i = 0; i < items.Length; i++) {
					AdminSetManager.ExistCode exist;
					// 取得開始時に、エラーがあるかどうかチェックしているので、値の取得時エラーは気にしない。
					GetExistCode(output, items[i], out exist);
					results[i] = exist.ToString();
				}
				// A server-error status still delivers the per-item results, but with RetNrml.
				// ErrConflict, ErrGetStatus and the other codes pass through unchanged.
				if (code == Code.ErrServer) {
					code = Code.RetNrml;
				}
				ExistCompleted(code, items, results);
			}
		}

		/// <summary>
		/// 例外発生イベントの処理を行います。
		/// </summary>
		/// <param name="exception">発生事象</param>
		public void AdminException(Exception exception) {
			// With no Except handler attached, the exception is dropped.
			if (Except == null)
				return;
			Code code = Code.Error;
			// Only a WebException that carries an HttpWebResponse is refined: 401 and 407 become
			// ErrAuth, 403 becomes ErrForbidden, and 404 becomes NotFound. Other statuses and
			// exceptions without a response stay Error.
			WebException wex = exception as WebException;
			if (wex != null) {
				HttpWebResponse response = wex.Response as HttpWebResponse;
				if (response != null) {
					switch (response.StatusCode) {
						case HttpStatusCode.Unauthorized:
						case HttpStatusCode.ProxyAuthenticationRequired:
							//認証エラー
							code = Code.ErrAuth;
							break;
						case HttpStatusCode.Forbidden:
							//ディレクトリエラー
							code = Code.ErrForbidden;
							break;
						case HttpStatusCode.NotFound:
							//URIが見つからない
							code = Code.NotFound;
							break;
					}
				}
			}
			Except(code);
		}

        /// <summary>
        /// getコマンド結果を取得します。
        /// </summary>
        /// <param name="output">完了時出力</param>
        /// <returns>処理結果</returns>
        private GetCommandResultErrorType GetCommandResult(string output, out int statusCode) {
            // int.MinValue is left only for empty output, where no status is read at all.
            statusCode = int.MinValue;

            //ステータスが取得不可
            if (string.IsNullOrEmpty(output) == true) {
				return GetCommandResultErrorType.NoStatusError;
			}

            GetCommandResultErrorType result = GetCommandResultErrorType.None;

            //処理状況の取得
            statusCode = GetStatus(output);

            //処理結果の取得
            switch (statusCode) {
				//エラー
				case (int)GetCommandResultErrorType.ServerError:
					//競合エラーか
					if (GetServerError(output) == 5) {
						result = GetCommandResultErrorType.ConflictError;
					}

					break;

				//正常終了,設定処理エラー
				case (int)GetCommandResultErrorType.None:
				// Status 0 and 2 both leave result None. AdminCompleted tells them apart by
				// statusCode.
				case (int)GetCommandResultErrorType.SettingError:
					break;

				//ステータスコードが不正
				default:
					result = GetCommandResultErrorType.NoStatusError;
					break;
			}

            return result;
        }

        /// <summary>
        /// 出力された値を取得します。
        /// </summary>
        /// <param name="output">取得した出力</param>
        /// <param name="name">属性名</param>
        /// <param name="value">属性値</param>
        /// <returns>属性値が取得できたかどうか</returns>
        private bool GetIntValue(string output, string name, out int value) {
            // -1 is what callers receive whenever the value cannot be found or parsed.
            value = -1;

            try {
                // The whole output is URL-decoded before searching. GetStringValue instead decodes
                // only the extracted value.
                output = HttpUtility.UrlDecode(output);
                // The first occurrence of name= in the text is the one used.
                int posi = output.IndexOf(name + "=");

                if (posi >= 0) {
                    string temp = output.Substring(posi + (name + "=").Length);
                    // The value ends at the first newline or colon, so "Status=0\nX=1" yields "0".
                    // An empty remainder leaves no entry to index, and that error or a failed
                    // int.Parse lands in the catch, which returns false with value still -1.
                    temp = temp.Split(new string[] { "\n", ":" }, StringSplitOptions.RemoveEmptyEntries)[0];
                    value = int.Parse(temp);
                    return true;
                }
            }
            catch {
            }

            return false;
        }

        /// <summary>
        /// 出力された値を取得します。
        /// </summary>
        /// <param name="output">取得した出力</param>
        /// <param name="name">属性名</param>
        /// <param name="value">属性値</param>
        /// <returns>属性値が取得できたかどうか</returns>
        protected bool GetStringValue(string output, string name, out string value) {
            // Returns false with null when output is null or has no Val<name>= line.
            value = null;

            try {
                // The key is Val plus the name, so name "Abc" searches for "ValAbc=".
                int posi = output.IndexOf("Val" + name + "=");

                if (posi >= 0) {
                    string temp = output.Substring(posi + ("Val" + name + "=").Length);
                    int len = temp.IndexOf("\n");
                    // The text runs to the next newline, or to the end when it is the last line.
                    temp = len < 0 ? temp : temp.Remove(len);

                    // Only the value is URL-decoded, so "x%20y" becomes "x y".
                    value = HttpUtility.UrlDecode(string.Copy(temp));
                    return true;
                }
            }
            catch {
            }

            return false;
        }

        /// <summary>
        /// 出力された値を取得します。
        /// </summary>
        /// <param name="output">取得した出力</param>
        /// <param name="name">属性名</param>
        /// <param name="type">属性値</param>
        /// <returns>属性値が取得できたかどうか</returns>
        private bool GetStringType(string output, string name, out string type) {
            // Same search as GetStringValue but with the Typ prefix. The type text is returned
            // without URL decoding.
            type = null;

            try {
                int posi = output.IndexOf("Typ" + name + "=");

                if (posi >= 0) {
                    string temp = output.Substring(posi + ("Typ" + name + "=").Length);
                    int len = temp.IndexOf("\n");
                    temp = len < 0 ? temp : temp.Remove(len);

                    type = string.Copy(temp);
                    return true;
                }
            } catch {
            }

            return false;
        }

        /// <summary>
        /// AdminSetレスポンスのステータスを取得します。
        /// </summary>
        /// <param name="output">出力事象</param>
        /// <returns>ステータスコード</returns>
        private int GetStatus(string output) {
            int status;
            // The success flag is ignored, so a missing or bad Status comes back as -1.
            GetIntValue(output, "Status", out status);
            return status;
        }

        /// <summary>
        /// AdminSetレスポンスのエラーコードを取得します。
        /// </summary>
        /// <param name="output">出力事象</param>
        /// <returns>ステータスコード</returns>
        private int GetServerError(string output) {
            int serverError;
            // A missing or bad ServerError comes back as -1. GetCommandResult treats only 5 as a
            // conflict.
            GetIntValue(output, "ServerError", out serverError);
            return serverError;
        }

        /// <summary>
        /// AdminSetレスポンスのリブートステータスを取得します。
        /// </summary>
        /// <param name="output">出力事象</param>
        /// <returns>ステータスコード</returns>
        private int GetRebootStatus(string output) {
            int status;
            // AdminCompleted treats a value of 1 as a reboot, and only for a Save.
            GetIntValue(output, "reboot", out status);
            return status;
        }


        /// <summary>
        /// AdminSetレスポンスの存在コードを取得します。
        /// </summary>
        /// <param name="output">出力事象</param>
        /// <param name="name">ノード名</param>
        /// <param name="existCode">存在コード</param>
        /// <returns>結果</returns>
        private bool GetExistCode(string output, string name, out ExistCode existCode) {
            // The code is set in steps: UnknownElement until a value line is found, UnknownGetTyp
            // until a type line is found, then Constant or Variable.
            existCode = ExistCode.UnknownElement;

            //ValXXXを捜して、なかったらValXXX-0を捜す
            string value;
            // The name with -0 is tried second, so "Abc" is followed by "Abc-0". The value lookup
            // and the type lookup each fall back independently.
            if (!GetStringValue(output, name, out value)) {
                if (!GetStringValue(output, name + "-0", out value)) {
                    return false;
                }
            }

            existCode = ExistCode.UnknownGetTyp;

            string type;
            if (!GetStringType(output, name, out type)) {
                if (!GetStringType(output, name + "-0", out type)) {
                    return false;
                }
            }

            // Only the exact text "const" gives Constant. Any other type text gives Variable.
            existCode = (type == "const") ? ExistCode.Constant : ExistCode.Variable;

            return true;
        }

        /// <summary>
        /// コードです。
        /// </summary>
        public enum Code {
            /// <summary>
            /// 正常終了
            /// </summary>
            RetNrml = 0,
            /// <summary>
            /// Ok is an alias sharing the value 0 with RetNrml.
            /// </summary>
            Ok = RetNrml,
            /// <summary>
            /// エラー (-1:デフォルト)
            /// </summary>
            Error = -1,
			/// <summary>
			/// 認証エラー
			/// </summary>
			ErrAuth = -2,
			/// <summary>
			/// NotFound応答
			/// </summary>
			NotFound = -3,
            /// <summary>
            /// Get時要求属性値取得エラー
            /// </summary>
            ErrGetVal = -4,
            /// <summary>
            /// get応答コード取得エラー
            /// </summary>
            ErrGetStatus = -5,
            /// <summary>
            /// Set処理内エラー
            /// </summary>
            ErrSetting = -6,
            /// <summary>
            /// サーバ内エラー
            /// </summary>
            ErrServer = -7,
            /// <summary>
            /// TransactionID競合
            /// </summary>
            ErrConflict = -8,
            /// <summary>
            /// 通信切断
            /// </summary>
            ErrConnectR = -9,
			/// <summary>
			/// ディレクトリエラー
			/// </summary>
			ErrForbidden = -11,
			/// <summary>
			/// その他エラー
			/// </summary>
			ErrOther = -100,
            /// <summary>
            /// リブートあり 
            /// </summary>
            RetReboot = 1,
            /// <summary>
            /// ユーザによる中断 
            /// </summary>
            RetAbort = 2,

        }

        /// <summary>
        /// 情報設定ノードの存在コードです。
        /// </summary>
        public enum ExistCode {
            UnknownElement = -1,  //!< 不正なノード名
            Constant = 0,         //!< 恒久型ノード
            Variable = 1,         //!< 可変型ノード
            UnknownGetTyp = 2,    //!< 情報設定要素から判定不能な値
        }

        /// <summary>
        /// Setの結果を表す列挙型です。
        /// </summary>
        private enum GetCommandResultErrorType {
            /// <summary>
            /// The non-negative members match Status values read from the response, and casts
            /// compare them with statusCode. The negative members are produced only inside this
            /// class.
            /// </summary>
            None = 0,
            NoStatusError = -1,
            ConflictError = -2,
            ServerError = 1,
            SettingError = 2,
        }
    }

    /// <summary>
    /// 送信要求時に使用するパラメータです。
    /// </summary>
    public class AdminSetParameter : System.IEquatable<AdminSetParameter> {

        /// <summary>
        /// 言語列挙型です。
        /// </summary>
        public enum LanguageType {
            /// <summary>
            /// Member names must equal two-letter ISO language names exactly, because
            /// GetCurrentLanguage parses them by name. The constructor default is none.
            /// </summary>
            none, en, ja, fr, it, de, es, zh
        }

        /// <summary>
        /// オペレーション属性を表す列挙型です。
        /// </summary>
        public enum TransactionAttributeType {
            none, h, p, s
        }

        /// <summary>
        /// Transctionをopenで実行するかclose、saveで実行するかを表します。
        /// </summary>
        public int Pt {
            get;
            set;
        }

        /// <summary>
        /// オペレーション属性を示すTransactionタグのa属性の値v文字列です。
        /// </summary>
        public TransactionAttributeType Pa {
            get;
            set;
        }

        /// <summary>
        /// 取得する項目を取得します(getの場合)。
        /// </summary>
        public string El {
            get;
            set;
        }

        /// <summary>
        /// 取得する型のセンテンスを取得します(existの場合)。
        /// </summary>
        public string Tl {
            get;
            set;
        }

        /// <summary>
        /// カメラの機器ID(単一指定)を取得します(entryの場合)。
        /// </summary>
        public string Id {
            get;
            set;
        }

        /// <summary>
        /// 出力形式指定を取得します。
        /// </summary>
        public int Em {
            get;
            set;
        }

        /// <summary>
        /// 設定を反映させる言語を取得します。
        /// </summary>
        public LanguageType Lg {
            get;
            set;
        }

        /// <summary>
        /// 設定項目を取得します(setの場合)。
        /// </summary>
        public string[] Settings {
            get;
            set;
        }

        /// <summary>
        /// AdminSetトランザクションのSet要求であるかどうかを取得します。
        /// </summary>
        public bool IsSetParam {
            get {
                // True only for a non-empty array, so the constructor's empty Settings leaves it
                // false.
                return (Settings != null && Settings.Length > 0);
            }
        }

        /// <summary>
        /// AdminSetトランザクションのGet要求であるかどうかを取得します。
        /// </summary>
        public bool IsGetParam {
            get {
                // Get and Exist are told apart by Tl: Get has El and no Tl, while Exist has both.
                return (!string.IsNullOrEmpty(El) && string.IsNullOrEmpty(Tl));
            }
        }

        /// <summary>
        /// AdminSetトランザクションのExist要求であるかどうかを取得します。
        /// </summary>
        public bool IsExistParam {
            get {
                return (!string.IsNullOrEmpty(El) && !string.IsNullOrEmpty(Tl));
            }
        }

        /// <summary>
        /// These defaults make all three Is...Param checks false and leave Pt at -1, until a
        /// request fills the fields in.
        /// </summary>
        public AdminSetParameter() {
            Pt = -1;
            Pa = TransactionAttributeType.none;
            El = string.Empty;
            Tl = string.Empty;
            Id = string.Empty;
            Em = -1;
            Lg = LanguageType.none;
            Settings = new string[] { };
        }

        #region IEquatable<AdminSetParameter> メンバ

        /// <summary>
        /// このインスタンスの値と指定された AdminSetParameter の値が等しいかどうかを示す値を返します。
        /// </summary>
        /// <param name="other">このインスタンスと比較する AdminSetParameter。</param>
        /// <returns>パラメータ other の値がこのインスタンスの値と等しい場合は true。それ以外の場合は false。</returns>
        public bool Equals(AdminSetParameter other) {
            if (other == null) {
                return false;
            }

            // Settings are compared by their comma-joined text, so the same entries in the same
            // order compare equal. Both null counts as equal, and only one null counts as unequal.
            if (this.Settings != null && other.Settings != null) {
                if (string.Join(",", this.Settings) != string.Join(",", other.Settings)) {
                    return false;
                }
            }
            else if ((this.Settings != null) || (other.Settings != null)) {
                return false;
            }

            // Every other property must match as well, including Lg and Em.
            return this.Pt == other.Pt && this.Pa == other.Pa && this.El == other.El
                && this.Tl == other.Tl && this.Id == other.Id && this.Em == other.Em
                && this.Lg == other.Lg;
        }

        #endregion
    }
}
