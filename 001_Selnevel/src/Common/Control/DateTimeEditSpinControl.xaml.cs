/*
 * A spin-style date and time editor built from six text boxes for year, month, day, hour, minute
 * and second, with three layout flags choosing which boxes are visible. Spin buttons, arrow keys,
 * Enter and focus loss all pass through the same formatter methods. These wrap or clamp each
 * field, pad it to two digits, and pull the day back when a month or year change makes it too
 * long. A spin action first focuses a default box, because the focused box decides which field
 * moves. Text joins the raw box texts, DateTime parses them, and every box's text change is
 * re-raised as this control's TextChanged.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Selnevel.Common.Control {

	/// <summary>
	/// Interaction logic for DateTimeEditSpinControl.xaml
	/// </summary>
	public partial class DateTimeEditSpinControl : UserControl {

		#region definition

		#region literal
		/// <summary>
		/// Composite formats fed to string.Format in Text; the arguments there must follow year,
		/// month, day, hour, minute, second order to land in the right slots.
		/// </summary>
		private const string DATE_TIME_FORMAT_WITH_YEAR = "{0}/{1}/{2} {3}:{4}:{5}";
		private const string DATE_TIME_FORMAT = "{0}/{1} {2}:{3}:{4}";
		private const string DATE_TIME_FORMAT_ONLY_HOUR_MINUTE = "{0}:{1}";

		/// <summary>
		/// An instance field, so it holds the current year as of when each control is constructed;
		/// it is the initial Year text and the fallback whenever the year box is reset.
		/// </summary>
		private readonly string IDS_YEAR_DEFVAL = DateTime.Now.Year.ToString();
		
		private const int SPIN_UP = -1;
		private const int SPIN_DOWN = 1;
		private const int SPIN_RESET = 0;
		
		/// <summary>
		/// The year spin wraps between these two ends, FormatYearToString clamps to them, and
		/// MIN_YEAR is also the offset added to two-digit years.
		/// </summary>
		private const int MAX_YEAR = 9999;
		private const int MIN_YEAR = 2000;

		private const int MAX_MONTH = 12;
		
		private const int MAX_DAY_31 = 31;
		private const int MAX_DAY_30 = 30;
		/// <summary>
		/// The formatters start from the leap-year limit and drop to 28 only when a year is known
		/// to be non-leap.
		/// </summary>
		private const int MAX_DAY_FEBRUARY = 28;
		private const int MAX_DAY_FEBRUARY_LEAP_YEAR = 29;

		/// <summary>
		/// Exclusive upper bounds: FormatTimeToString subtracts one, giving 23 for hours and 59 for
		/// minutes and seconds.
		/// </summary>
		private const int MAX_HOUR = 24;
		private const int MAX_MINSEC = 60;

		private const int ZERO = 0;
		private const int ONE = 1;

		/// <summary>
		/// Reset texts: two zeros for time fields, and 01 for month and day, whose lowest valid
		/// value is one.
		/// </summary>
		private const string IDS_MINVAL = "00";
		private const string IDS_DATE_MINVAL = "01";

		#endregion literal

		#region field
		
		/// <summary>
		/// Layout flags read by SetControlStatus, SetFocus and Text; wherever both are checked,
		/// isShowYear takes precedence over isOnlyHourMinute.
		/// </summary>
		private bool isShowYear = false;
		private bool isShowHourMinute = true;
		private bool isOnlyHourMinute = false;
		
		#endregion field

		#region property

		/// <summary>
		/// 年
		/// </summary>
		public string Year {
			get {
				return Control_TextBox_Year.Text;
			}
			set {
				this.Control_TextBox_Year.Text = value;
			}
		}

		/// <summary>
		/// 月
		/// </summary>
		public string Month {
			get {
				return Control_TextBox_Month.Text;
			}
			set {
				this.Control_TextBox_Month.Text = value;
			}
		}

		/// <summary>
		/// 日
		/// </summary>
		public string Day {
			get {
				return Control_TextBox_Day.Text;
			}
			set {
				this.Control_TextBox_Day.Text = value;
			}
		}

		/// <summary>
		/// 時
		/// </summary>
		public string Hour {
			get {
				return Control_TextBox_Hour.Text;
			}
			set {
				this.Control_TextBox_Hour.Text = value;
			}
		}

		/// <summary>
		/// 分
		/// </summary>
		public string Minute {
			get {
				return Control_TextBox_Minute.Text;
			}
			set {
				this.Control_TextBox_Minute.Text = value;
			}
		}

		/// <summary>
		/// 秒
		/// </summary>
		public string Seconds {
			get {
				return Control_TextBox_Seconds.Text;
			}
			set {
				this.Control_TextBox_Seconds.Text = value;
			}
		}

		/// <summary>
		/// 文字
		/// </summary>
		public string Text {
			// Joins the box texts without validation, so an entry that has not been normalized yet
			// appears as typed. Year mode gives year/month/day hour:minute:second, hour-minute
			// mode gives hour:minute, and any other mode gives month/day hour:minute:second.
			get {

				string result = null;

				// 表示年月日時分秒
				if (isShowYear) {
					result = string.Format(DATE_TIME_FORMAT_WITH_YEAR, 
						Control_TextBox_Year.Text, 
						Control_TextBox_Month.Text,
						Control_TextBox_Day.Text, 
						Control_TextBox_Hour.Text, 
						Control_TextBox_Minute.Text, 
						Control_TextBox_Seconds.Text);

					return result;

				}

				//  表示時分
				if(isOnlyHourMinute) {

					result = string.Format(DATE_TIME_FORMAT_ONLY_HOUR_MINUTE,
						Control_TextBox_Hour.Text,
						Control_TextBox_Minute.Text);

					return result;
				}

				// 表示月日時分秒
				result = string.Format(DATE_TIME_FORMAT,
					Control_TextBox_Month.Text, 
					Control_TextBox_Day.Text, 
					Control_TextBox_Hour.Text, 
					Control_TextBox_Minute.Text, 
					Control_TextBox_Seconds.Text);

				return result;

			}
		}

		/// <summary>
		/// DateTime型を返す
		/// </summary>
		public DateTime DateTime {
			get {
				// Reads the year box even when it is collapsed, where it still holds the
				// construction-time year. Convert.ToInt32 throws FormatException on empty or
				// non-numeric text, and the DateTime constructor throws
				// ArgumentOutOfRangeException on out-of-range fields, so every box needs valid
				// contents first.
				return new DateTime(
					Convert.ToInt32(Year),
					Convert.ToInt32(Month), 
					Convert.ToInt32(Day), 
					Convert.ToInt32(Hour), 
					Convert.ToInt32(Minute), 
					Convert.ToInt32(Seconds)
					);
			}
		}

		/// <summary>
		/// 年月日の表示、非表示
		/// </summary>
		public bool IsShowYear {
			// Each flag setter re-applies visibility at once, so the layout always matches the
			// latest combination of the three flags.
			set {
				isShowYear = value;
				this.SetControlStatus();
			}
			get {
				return isShowYear;
			}
		}

		/// <summary>
		/// 時分の表示、非表示
		/// </summary>
		public bool IsShowHourMinute {
			set {
				isShowHourMinute = value;
				this.SetControlStatus();
			}
			get {
				return isShowHourMinute;
			}
		}

		/// <summary>
		/// 時分のみ表示
		/// </summary>
		public bool IsOnlyHourMinute {
			set {
				isOnlyHourMinute = value;
				this.SetControlStatus();
			}
			get {
				return isOnlyHourMinute;
			}
		}

		#endregion property

		#region method

		/// <summary>
		/// プロパティの変更に対応してコントロールの表示、非表示を設定します。
		/// </summary>
		private void SetControlStatus() {

			// 年月日を表示する場合
			if (isShowYear) {
				
				// 年月日
				Control_TextBox_Year.Visibility = Control_TextBox_Slash1.Visibility =
					Control_TextBox_Month.Visibility = Control_TextBox_Slash2.Visibility =
					Control_TextBox_Day.Visibility = Control_TextBox_Colon2.Visibility =
					Control_TextBox_Seconds.Visibility = Visibility.Visible;

			}

			// 時分のみ表示する場合
			else if(isOnlyHourMinute) {

				// 年月日
				Control_TextBox_Year.Visibility = Control_TextBox_Slash1.Visibility =
					Control_TextBox_Month.Visibility = Control_TextBox_Slash2.Visibility =
					Control_TextBox_Day.Visibility = Control_TextBox_Colon2.Visibility =
					Control_TextBox_Seconds.Visibility = Visibility.Collapsed;

			}

			// 月日時分秒
			else {
				// 年月日
				Control_TextBox_Year.Visibility = Control_TextBox_Slash1.Visibility =
					Visibility.Collapsed;

				// In this layout, month through seconds are shown and only the year and its
				// separator are collapsed.
				Control_TextBox_Month.Visibility = Control_TextBox_Slash2.Visibility =
					Control_TextBox_Day.Visibility = Control_TextBox_Colon2.Visibility =
					Control_TextBox_Seconds.Visibility = Visibility.Visible;
			}

			// 時分を表示しない
			if (!isShowHourMinute) {
				// Runs after the date layout is applied, so hiding hour and minute also collapses
				// the seconds and second colon that a branch above may just have made visible.
				Control_TextBox_Hour.Visibility = Control_TextBox_Colon1.Visibility =
					Control_TextBox_Minute.Visibility = Control_TextBox_Colon2.Visibility =
					Control_TextBox_Seconds.Visibility = Visibility.Collapsed;
			}
		}

		#endregion method

		#region constructor
		public DateTimeEditSpinControl() {

			// InitializeComponent creates the named boxes, so the year text can only be set after
			// it.
			this.InitializeComponent();

			this.Control_TextBox_Year.Text = IDS_YEAR_DEFVAL;
		}

		#endregion constructor

		#endregion definition

		#region event
		
		/// <summary>
		/// 値が変更された場合のイベント
		/// </summary>
		public event TextChangedEventHandler TextChanged;
		

		/// <summary>
		/// テキストボックスの値が変更された場合のイベントハンドラです。
		/// </summary>
		/// <param name="sender">イベント発行元</param>
		/// <param name="e">イベント情報</param>
		private void Control_TextBox_TextChanged(object sender, TextChangedEventArgs e) {

			// TextChangedイベントを発生させます。
			if (TextChanged != null) {
				// Re-raises a change in any box with this control as sender, passing the box's
				// event arguments through.
				TextChanged(this, e);
			}
		}

		/// <summary>
		/// スピンUPボタンをクリックした場合
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Control_RepeatButton_Up_Click(object sender, RoutedEventArgs e) {

			// 一度数値をチェックし、処理工程に処理します。
			SetFocus();
			// CheckValues tests all six boxes, collapsed ones included. If any box is not purely
			// numeric, only the focused box is reset to its default, and the click does not step
			// the value.
			if (!CheckValues()) {

				//年月日以外はキーボードの入力もしくはスピンによって0にする処理に任せ、年月日の場合はデフォルトの状態にするようにしました。
				if (this.Control_TextBox_Seconds.IsFocused) {
					this.Control_TextBox_Seconds.Text = IDS_MINVAL;
					return;
				} else if (this.Control_TextBox_Minute.IsFocused) {
					this.Control_TextBox_Minute.Text = IDS_MINVAL;
					return;
				} else if (this.Control_TextBox_Hour.IsFocused) {
					this.Control_TextBox_Hour.Text = IDS_MINVAL;
					return;
				} else if (this.Control_TextBox_Day.IsFocused) {
					this.Control_TextBox_Day.Text = IDS_DATE_MINVAL;
					return;
				} else if (this.Control_TextBox_Month.IsFocused) {
					this.Control_TextBox_Month.Text = IDS_DATE_MINVAL;
					return;
				} else {
					// The year is also the target whenever no other box reports focus.
					Control_TextBox_Year.Text = IDS_YEAR_DEFVAL;
					return;
				}				
			}

			// The focused box picks the field to step. When int.TryParse cannot read the text, the
			// text is left as it is and only selected.
			int temp = 0;
			if (this.Control_TextBox_Seconds.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Seconds.Text, out temp)) {
					this.Control_TextBox_Seconds.Text = FormatTimeToString(++temp, false);
				}

				this.Control_TextBox_Seconds.SelectAll();

			} else if (this.Control_TextBox_Minute.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Minute.Text, out temp)) {
					this.Control_TextBox_Minute.Text = FormatTimeToString(++temp, false);
				}

				this.Control_TextBox_Minute.SelectAll();

			} else if (this.Control_TextBox_Hour.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Hour.Text, out temp)) {
					this.Control_TextBox_Hour.Text = FormatTimeToString(++temp, true);
				}

				this.Control_TextBox_Hour.SelectAll();

			} else if (this.Control_TextBox_Day.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Day.Text, out temp)) {
					this.Control_TextBox_Day.Text = FormatDateToString(++temp, false);
				}

				this.Control_TextBox_Day.SelectAll();

			} else if (this.Control_TextBox_Month.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Month.Text, out temp)) {
					this.Control_TextBox_Month.Text = FormatDateToString(++temp, true);
				}

				this.Control_TextBox_Month.SelectAll();
			} else {
				if (int.TryParse(Control_TextBox_Year.Text, out temp)) {
					// Stepping up from 9999 wraps to 2000 before formatting.
					this.Control_TextBox_Year.Text = FormatYearToString((temp == MAX_YEAR) ? MIN_YEAR : temp + 1);
				}

				this.Control_TextBox_Year.SelectAll();
			}
		}

		/// <summary>
		/// スピンDOWNボタンをクリックした場合
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Control_RepeatButton_Down_Click(object sender, RoutedEventArgs e) {

			// 一度数値をチェックし、処理工程に処理します。
			SetFocus();
			// Mirrors the up handler with the same reset rules, but steps each field down by one.
			if (!CheckValues()) {

				//年月日以外はキーボードの入力もしくはスピンによって0にする処理に任せ、年月日の場合はデフォルトの状態にするようにしました。
				if (this.Control_TextBox_Seconds.IsFocused) {
					this.Control_TextBox_Seconds.Text = IDS_MINVAL;
					return;
				} else if (this.Control_TextBox_Minute.IsFocused) {
					this.Control_TextBox_Minute.Text = IDS_MINVAL;
					return;
				} else if (this.Control_TextBox_Hour.IsFocused) {
					this.Control_TextBox_Hour.Text = IDS_MINVAL;
					return;
				} else if (this.Control_TextBox_Day.IsFocused) {
					this.Control_TextBox_Day.Text = IDS_DATE_MINVAL;
					return;
				} else if (this.Control_TextBox_Month.IsFocused) {
					this.Control_TextBox_Month.Text = IDS_DATE_MINVAL;
					return;
				} else {
					Control_TextBox_Year.Text = IDS_YEAR_DEFVAL;
					return;
				}
			}

			int temp = 0;
			if (this.Control_TextBox_Seconds.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Seconds.Text, out temp)) {
					this.Control_TextBox_Seconds.Text = FormatTimeToString(--temp, false);
				}

				this.Control_TextBox_Seconds.SelectAll();
			} else if (this.Control_TextBox_Minute.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Minute.Text, out temp)) {
					this.Control_TextBox_Minute.Text = FormatTimeToString(--temp, false);
				}

				this.Control_TextBox_Minute.SelectAll();
			} else if (this.Control_TextBox_Hour.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Hour.Text, out temp)) {
					this.Control_TextBox_Hour.Text = FormatTimeToString(--temp, true);
				}

				this.Control_TextBox_Hour.SelectAll();
			} else if (this.Control_TextBox_Day.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Day.Text, out temp)) {
					this.Control_TextBox_Day.Text = FormatDateToString(--temp, false);
				}

				this.Control_TextBox_Day.SelectAll();
			} else if (this.Control_TextBox_Month.IsFocused) {
				if (int.TryParse(this.Control_TextBox_Month.Text, out temp)) {
					this.Control_TextBox_Month.Text = FormatDateToString(--temp, true);
				}

				this.Control_TextBox_Month.SelectAll();
			} else {
				if (int.TryParse(Control_TextBox_Year.Text, out temp)) {
					// Stepping down from 2000 wraps to 9999; anything below 2000 is raised to 2000
					// by FormatYearToString, so 2000 is the lowest value the spin reaches.
					this.Control_TextBox_Year.Text = FormatYearToString((temp == MIN_YEAR) ? MAX_YEAR : temp - 1);
				}

				this.Control_TextBox_Year.SelectAll();
			}
		}

		/// <summary>
		/// 入力値のチェックをします。
		/// </summary>
		/// <returns></returns>
		private bool CheckValues() {

			// True only when every box holds non-empty text made entirely of characters that
			// IsNumber accepts.
			if (IsNumber(Control_TextBox_Year.Text) && IsNumber(Control_TextBox_Month.Text) && IsNumber(Control_TextBox_Day.Text) &&
				IsNumber(Control_TextBox_Hour.Text) && IsNumber(Control_TextBox_Minute.Text) && IsNumber(Control_TextBox_Seconds.Text)) {
				return true;
			}

			return false;
		}

		/// <summary>
		/// 入力フォーカスを設定します。
		/// </summary>
		private void SetFocus() {

			// 何も入力状態になっていなければ入力状態にする。
			if ((!Control_TextBox_Year.IsFocused)
				&& (!Control_TextBox_Month.IsFocused)
				&& (!Control_TextBox_Day.IsFocused)
				&& (!Control_TextBox_Hour.IsFocused)
				&& (!Control_TextBox_Minute.IsFocused)
				&& (!Control_TextBox_Seconds.IsFocused)) {

				// Focuses the first visible field of the current layout, so a spin click with no
				// focused box steps that field.
				if(isShowYear) {
					Control_TextBox_Year.Focus();
				} else if(isOnlyHourMinute) {
					Control_TextBox_Hour.Focus();
				} else {
					Control_TextBox_Month.Focus();
				}
				
			}
		}

		/// <summary>
		/// 時分秒データをフォーマットしてStringを返す
		/// </summary>
		/// <param name="value"></param>
		/// <param name="isHour"></param>
		/// <returns></returns>
		private string FormatTimeToString(int value, bool isHour) {

			// 時スピン操作時、23を超えた場合は0に戻す
			if (isHour && value > (MAX_HOUR - 1)) {
				// Hours wrap from 24 to 0, and a negative hour becomes 23 below, skipping the
				// minute-second branch.
				value = 0;
			}

			// 時スピン操作時、0を下回った場合は23に変更する
			if (isHour && value < 0) {
				value = 23;
			} else {

				// 分秒スピン操作時、59を超えた場合は0に戻す
				if (value > (MAX_MINSEC - 1)) {
					// Minutes and seconds wrap, so 60 becomes 0 and -1 becomes 59; hours from 0 to
					// 23 also pass through this branch unchanged.
					value = 0;
				}

				// 分秒スピン操作時、0を下回った場合は59に変更する
				if (value < 0) {
					value = 59;
				}
			}

			// 月日時分秒データをデータ幅2とする文字列に編集します。
			if (value < 10) {
				// Pads one digit to two, so 7 becomes 07.
				return ZERO.ToString() + value.ToString();
			}

			return value.ToString();
		}

		/// <summary>
		/// 月日データをフォーマットしてStringを返す
		/// </summary>
		/// <param name="value">スピン操作の結果の数値</param>
		/// <param name="isMonth">月か日かを判断する。True:月、False:日</param>
		/// <returns></returns>
		private string FormatDateToString(int value, bool isMonth) {
			
			// 2月の最大日数（閏年）
			int max_day = MAX_DAY_FEBRUARY_LEAP_YEAR;

			// February allows 29 unless the year is shown and parses as a non-leap year, so with
			// the year hidden, day 29 stays selectable in February.
			if (isShowYear) {
				int year = 0;
				if (int.TryParse(this.Control_TextBox_Year.Text, out year) && !DateTime.IsLeapYear(year)) {
					max_day = MAX_DAY_FEBRUARY;		// 閏年ではない場合は28日までで管理します。
				}
			}

			// 月
			if (isMonth) {

				// Month wraps, so 13 becomes 1 and 0 becomes 12.
				if (value > MAX_MONTH) {
					value = 1;
				}

				if (value < 1) {
					value = MAX_MONTH;
				}

				// 2月に変更した場合に日が29日以上の場合は、閏年なら29日、閏年ではないなら28日に変更する
				// 4、6、9、11月の場合は30日以上にした場合に30日まで変更する
				// それ意外の月の場合は31日以上にした場合に31日まで変更する

				int day = 0;
				// Pulls the day down to the new month's length; for example, moving from month 3
				// with day 31 to month 4 sets the day to 30. A day that cannot be parsed is reset
				// to 01.
				if (int.TryParse(this.Control_TextBox_Day.Text, out day)) {
					if (value == 2) {
						if (day > max_day) {
							this.Control_TextBox_Day.Text = max_day.ToString();
						}
					} else if (value == 4 || value == 6 || value == 9 || value == 11) {
						if (day > MAX_DAY_30) {
							this.Control_TextBox_Day.Text = MAX_DAY_30.ToString();
						}
					} else {
						if (day > MAX_DAY_31) {
							this.Control_TextBox_Day.Text = MAX_DAY_31.ToString();
						}
					}


				} else {
					this.Control_TextBox_Day.Text = IDS_DATE_MINVAL;
				}
			}
			
			//　日
			else {

				// The month is compared as text, so the two-digit forms this method produces, such
				// as 02, choose the limit; any other text falls through to 31.
				int value_max_day = 0;

				// 2月を選択している場合
				if (Control_TextBox_Month.Text == "02") {
					value_max_day = max_day;
				}
				
				// 4、6、9、11月の場合は30日で制限を行う
				else if (Control_TextBox_Month.Text == "04" || Control_TextBox_Month.Text == "06" || Control_TextBox_Month.Text == "09" || Control_TextBox_Month.Text == "11") {
					value_max_day = MAX_DAY_30;
				}

				// それ以外の場合は31日で制限を行う
				else {
					value_max_day = MAX_DAY_31;
				}

				// The day wraps within the limit; with a 30-day month, 31 becomes 1 and 0 becomes
				// 30.
				if (value > value_max_day) {
					value = 1;
				}

				if (value < 1) {
					value = value_max_day;
				}
			}

			// 年月日時分秒データをデータ幅2とする文字列に編集します。
			if (value < 10) {
				return ZERO.ToString() + value.ToString();
			}

			return value.ToString();
		}

		/// <summary>
		/// 年データをフォーマットしてStringを返す
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private string FormatYearToString(int value) {

			int month = 0;
			int day = 0;

			// うるう年かどうかを判定する用の変数
			int max_day = MAX_DAY_FEBRUARY_LEAP_YEAR;

			// Two-digit entries become years from 2000 onward, so 25 becomes 2025. The result is
			// then clamped to 2000 through 9999, so 150 becomes 2000.
			if (value >= 0 && value < 100) {
				value += MIN_YEAR;
			}

			if (value < MIN_YEAR) {
				value = MIN_YEAR;
			}

			if (value > MAX_YEAR) {
				value = MAX_YEAR;
			}

			// The leap check uses the final year and trims February days; for example, with month
			// 2 and day 29, moving to the non-leap year 2001 sets the day to 28.
			if (DateTime.IsLeapYear(value) == false) {
				max_day = MAX_DAY_FEBRUARY;     //うるう年じゃない場合
			}

			//　月のテキストボックスの値が数値化の判定
			if (int.TryParse(this.Control_TextBox_Month.Text, out month)) {

				// 日のテキストボックスの値が数値化かの判定
				if (int.TryParse(this.Control_TextBox_Day.Text, out day)) {

					// 2月かどうかを判定し、日が上限を超えた場合は閏年なら29日に、閏年ではないなら28日にします。
					if (month == 2) {
						if (day > max_day) {
							this.Control_TextBox_Day.Text = max_day.ToString();
						}
					}

					// 4、6、9、11月かの判定し、日が30以上なら30日に制限をかける
					else if (month == 4 || month == 6 || month == 9 || month == 11) {

						// 制限を突っ切っていたら制限をかける
						if (day > MAX_DAY_30) {
							this.Control_TextBox_Day.Text = MAX_DAY_30.ToString();
						}

					}
					
					// それ以外の月である場合は31日に制限をかける
					else {

						// 制限を突っ切っていたら制限をかける
						if (day > MAX_DAY_31) {
							this.Control_TextBox_Day.Text = MAX_DAY_31.ToString();
						}
					}
					
				} else {
					this.Control_TextBox_Day.Text = IDS_DATE_MINVAL;
				}
			}	

			// Returned without padding, since the clamped year always has four digits.
			return value.ToString();
		}

		/// <summary>
		/// 入力状態になった場合の処理です。
		/// </summary>
		/// <param name="sender">イベントの発行元</param>
		/// <param name="e">対象となるイベントの情報</param>
		private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e) {
			// Selecting all on focus lets the next typed digit replace the field's whole value.
			this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 100, 20, 106));	// 紫
			(sender as TextBox).SelectAll();
		}

		/// <summary>
		/// テキストボックスのキーダウン時の処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TimePreviewKeyDown(object sender, KeyEventArgs e) {

			Key key;
			TextBox textbox;

			// While an IME is composing, Key reports ImeProcessed and the real key is in
			// ImeProcessedKey, so digits and arrows are recognised in both cases.
			if (e.Key == Key.ImeProcessed) {
				key = e.ImeProcessedKey;
			} else {
				key = e.Key;
			}

			switch (key) {

				// 上キーか下キーが押された場合
				case Key.Up:
				case Key.Down:
					// キーの応じた処理
					OnUpDownKeyPressed(sender, key);

					// Raising LostFocus here runs the box's lost-focus handling, which normalizes
					// the stepped value while the box keeps focus.
					textbox = sender as TextBox;
					if (textbox == null) {
						break;
					}

					// LostFocusイベントを発生させて、テキストボックスの値を修正する。
					textbox.RaiseEvent(new RoutedEventArgs(LostFocusEvent));

					// Restored because the lost-focus handling just raised sets the unfocused
					// border; the key is then marked handled so the TextBox does not process the
					// arrow itself.
					this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 100, 20, 106));	// 紫

					// テキストを全選択ON
					textbox.SelectAll();

					// イベントをそのまま渡さない
					e.Handled = true;
					break;

				// Enterキーが押された場合
				case Key.Return:
					// Enter normalizes the typed value in place, like an arrow key but without
					// stepping it.
					textbox = sender as TextBox;
					if (textbox == null) {
						break;
					}

					// LostFocusイベントを発生させて、テキストボックスの値を修正する。
					textbox.RaiseEvent(new RoutedEventArgs(LostFocusEvent));

					this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 100, 20, 106));	// 紫

					// テキストを全選択ON
					textbox.SelectAll();

					// イベントをそのまま渡さない
					e.Handled = true;
					break;

				// 数値入力等
				case Key.Back:
				// Editing, navigation and Shift keys pass to the TextBox. Every other key is
				// swallowed unless IsNumberKey accepts it with no Shift held, which rejects Shift
				// plus a digit key.
				case Key.Tab:
				case Key.Escape:
				case Key.End:
				case Key.Home:
				case Key.Left:
				case Key.Right:
				case Key.Insert:
				case Key.Delete:
				case Key.LeftShift:
				case Key.RightShift:
					break;

				// それ以外の場合
				default:

					// Shiftキーが押されているかを判定します。
					bool down = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);

					// 数値以外が入力された場合(Shift＋数値)
					if (!IsNumberKey(key) || down) {
						// イベントをキャンセルし、そのまま送らない
						e.Handled = true;
					}

					break;
			}
		}

		/// <summary>
		/// 上下キーが押された場合の処理です。
		/// </summary>
		/// <param name="sender">イベント発行元</param>
		/// <param name="key">押されたキー</param>
		private void OnUpDownKeyPressed(object sender, Key key) {

			// 1行テキストボックスかどうか
			TextBox textbox = sender as TextBox;

			// Unlike the spin buttons, this path checks only the box that received the key, and it
			// parses with TryParseDigits, so full-width digits step too. Non-numeric text becomes
			// 00 in any box; the LostFocus the caller raises next turns that into 2000 for the
			// year and 12 for the month, and wraps a day of 0 to the month's last day.
			if (textbox != null) {

				// 数値かどうかの判定
				if (IsNumber(textbox.Text)) {

					int temp = 0;
					TryParseDigits(
						textbox.Text, out temp);

					// 上キーの処理 + ボタンと同じ
					if (key == Key.Up) {

						// 年月
						if (textbox.Equals(this.Control_TextBox_Year)) {
							// Wraps from 9999 to 2000, as the spin button does.
							textbox.Text = FormatYearToString((temp == MAX_YEAR) ? MIN_YEAR : temp + 1);

						} else if (textbox.Equals(this.Control_TextBox_Month)) {
							textbox.Text = FormatDateToString(++temp, true);

						} else if (textbox.Equals(this.Control_TextBox_Day)) {
							textbox.Text = FormatDateToString(++temp, false);

						} else if (textbox.Equals(this.Control_TextBox_Hour)) {		// 時分秒
							textbox.Text = FormatTimeToString(++temp, true);

						} else {
							textbox.Text = FormatTimeToString(++temp, false);
						}

						// 下キーの処理 - ボタンと同じ
					} else if (key == Key.Down) {

						// 年月
						if (textbox.Equals(this.Control_TextBox_Year)) {
							textbox.Text = FormatYearToString((temp == MIN_YEAR) ? MAX_YEAR : temp - 1);

						} else if (textbox.Equals(this.Control_TextBox_Month)) {
							textbox.Text = FormatDateToString(--temp, true);

						} else if (textbox.Equals(this.Control_TextBox_Day)) {
							textbox.Text = FormatDateToString(--temp, false);

						} else if (textbox.Equals(this.Control_TextBox_Hour)) {		// 時分秒
							textbox.Text = FormatTimeToString(--temp, true);

						} else {
							textbox.Text = FormatTimeToString(--temp, false);
						}
					}
				} else {
					// 数値でない場合は「00」を設定する
					textbox.Text = IDS_MINVAL;
				}
			}
		}

		/// <summary>
		/// 入力フォーカスが外れた場合に値を修正し、先頭のゼロを補う処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TimeLostFocus(object sender, RoutedEventArgs e) {

			// Sets the unfocused border; when the key handler raises this event itself, it sets
			// the focused color back afterward.
			this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));	// 黒

			// 1行テキストボックスかどうか
			TextBox textbox = sender as TextBox;

			if (textbox != null) {
				// 数値かどうか
				int temp = 0;
				// Normalizes through the same formatters the spin uses, so time, month and day
				// values wrap while years clamp: minute 75 becomes 00, hour 7 becomes 07 and year
				// 25 becomes 2025. Full-width digits come back as ASCII digits.
				if (IsNumber(textbox.Text) && TryParseDigits(textbox.Text, out temp)) {

					// 年
					if (textbox.Equals(this.Control_TextBox_Year)) {
						textbox.Text = FormatYearToString(temp);

						// 月
					} else if (textbox.Equals(this.Control_TextBox_Month)) {
						textbox.Text = FormatDateToString(temp, true);

						// 日
					} else if (textbox.Equals(this.Control_TextBox_Day)) {
						textbox.Text = FormatDateToString(temp, false);

						// 時
					} else if (textbox.Equals(this.Control_TextBox_Hour)) {
						textbox.Text = FormatTimeToString(temp, true);

						// 分秒
					} else {
						textbox.Text = FormatTimeToString(temp, false);
					}
				} else {
					// Empty or unparsable text falls back to the field's default: the
					// construction-time year, 01 for month and day, or 00 for time fields.
					if (textbox.Equals(this.Control_TextBox_Year)) {
						textbox.Text = IDS_YEAR_DEFVAL;
					} else if (textbox.Equals(this.Control_TextBox_Month) || textbox.Equals(this.Control_TextBox_Day)) {
						textbox.Text = IDS_DATE_MINVAL;
					} else {
						textbox.Text = IDS_MINVAL;
					}
				}

			}
		}

		/// <summary>
		/// 数値キーが押されたか判定する。
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		public static bool IsNumberKey(Key key) {
			// Accepts only keys whose enum value lies from 34 to 43 or from 73 to 83, and rejects
			// every other key.
			int iKey = (int)key;
			if (iKey < 34 || (iKey > 43 && iKey < 73) || (iKey > 83)) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// 数値かどうかを判定する。
		/// </summary>
		/// <param name="strNum"></param>
		/// <returns></returns>
		public static bool IsNumber(string strNum) {

			// Null or empty text counts as not numeric, so an emptied box fails CheckValues and is
			// reset rather than stepped.
			if (!string.IsNullOrEmpty(strNum)) {
				for (int count = 0; count < strNum.Length; count++) {
					// Char.IsNumber also accepts non-ASCII digits and other numeric characters;
					// the arrow-key and focus-loss handlers read them with TryParseDigits.
					if (!Char.IsNumber(strNum, count)) {
						return false;
					}
				}
				return true;
			}

			return false;
		}

		/// <summary>
		/// 10進数字（全角を含む）の文字列を数値に変換する。
		/// </summary>
		private static bool TryParseDigits(string text, out int value) {
			// Builds the number one digit at a time from each character's numeric value, so
			// full-width digits read like ASCII ones. The guard returns false before value * 10 +
			// digit could pass int.MaxValue, so an over-long entry fails instead of overflowing.
			value = 0;
			foreach (char c in text) {
				int digit = (int)Char.GetNumericValue(c);
				if (!Char.IsDigit(c) || digit < 0 || value > (int.MaxValue - digit) / 10) {
					return false;
				}
				value = value * 10 + digit;
			}
			return true;
		}

		/// <summary>
		/// マウスがコントロールにエンターされた場合の処理です。
		/// </summary>
		/// <param name="sender">イベント発行元</param>
		/// <param name="e">対象となるイベント情報</param>
		private void OnMouseEnter(object sender, MouseEventArgs e) {

			// The hover border appears only while no box has focus and the control is enabled, so
			// it never replaces the focused or disabled color.
			if ((!this.Control_TextBox_Year.IsFocused)
				&& (!this.Control_TextBox_Month.IsFocused)
				&& (!this.Control_TextBox_Day.IsFocused)
				&& (!this.Control_TextBox_Hour.IsFocused)
				&& (!this.Control_TextBox_Minute.IsFocused)
				&& (!this.Control_TextBox_Seconds.IsFocused)
				&& this.IsEnabled) {
				this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 230, 230, 230));	// グレー
			}
		}

		/// <summary>
		/// マウスがコントロールからリーブした場合の処理です。
		/// </summary>
		/// <param name="sender">イベント発行元</param>
		/// <param name="e">対象となるイベント情報</param>
		private void OnMouseLeave(object sender, MouseEventArgs e) {

			// Uses the same guard as mouse entry, so leaving does not overwrite the focused or
			// disabled border.
			if ((!this.Control_TextBox_Year.IsFocused)
				&& (!this.Control_TextBox_Month.IsFocused)
				&& (!this.Control_TextBox_Day.IsFocused)
				&& (!this.Control_TextBox_Hour.IsFocused)
				&& (!this.Control_TextBox_Minute.IsFocused)
				&& (!this.Control_TextBox_Seconds.IsFocused)
				&& this.IsEnabled) {
				this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));	// 黒
			}
		}

		/// <summary>
		/// コントロールの有効フラグが変更された場合の処理です。
		/// </summary>
		/// <param name="sender">イベント発行元</param>
		/// <param name="e">対象となるイベント情報</param>
		private void LayoutRoot_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e) {

			// 有効 
			if (this.IsEnabled) {
				// Sets the border for the new enabled state; the hover and focus handlers change
				// it from here on.
				this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 122, 122, 122));	// 黒

				// 無効
			} else {
				this.LayoutRoot.BorderBrush = new SolidColorBrush(Color.FromArgb(255, 96, 96, 96));	// 灰色
			}

		}

		#endregion event

    }
}
