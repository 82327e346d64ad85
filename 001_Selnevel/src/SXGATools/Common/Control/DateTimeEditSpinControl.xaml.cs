/*
 * A WPF user control for entering a month, day, hour, minute and second in five text boxes, each
 * kept as two-digit text. Values change in three ways: spin-button clicks act on whichever box has
 * focus, Up and Down keys act on the box that sent them, and the lost-focus handler tidies typed
 * text. Every path goes through FormatTimeToString or FormatDateToString, which wrap values around
 * their range and pad them to two digits. Changing the month can also lower the day text to fit
 * that month. Key filtering lets only digit keys and editing keys through.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Selnevel.SXGATools.Common.Control
{
    /// <summary>
    /// Interaction logic for DateTimeEditSpinControl.xaml
    /// </summary>
    public partial class DateTimeEditSpinControl : UserControl
    {
        #region Const

        //Date time format : MM/dd hh:mm:ss
        private const string DATE_TIME_FORMAT = "{0}/{1} {2}:{3}:{4}";

        //Check spin control status (SPIN_UP means mouse clicked up button, SPIN_DOWN means mouse clicked down button, vice versa.)
        private const int SPIN_UP = -1;
        private const int SPIN_DOWN = 1;
        private const int SPIN_RESET = 0;

        //Date max
        private const int MAX_MONTH = 12;
        private const int MAX_DAY_31 = 31;
        private const int MAX_DAY_30 = 30;
        /// <summary>
        /// February is capped at 29 whatever the year, since the control holds no year.
        /// </summary>
        private const int MAX_DAY_FEBRUARY = 29;

        //Time max
        private const int MAX_HOUR = 24;
        /// <summary>
        /// These are counts, not top values: hours run 0 to 23 and minutes and seconds 0 to 59, so
        /// the code compares against one less.
        /// </summary>
        private const int MAX_MINSEC = 60;

        //Zero and one
        private const int ZERO = 0;
        private const int ONE = 1;

        //"00" and "01"
        private const string IDS_MINVAL = "00";
        /// <summary>
        /// Month and day start at 1, so their reset text is "01", while the time fields reset to
        /// "00".
        /// </summary>
        private const string IDS_DATE_MINVAL = "01";

        #endregion//Const

        #region Properties

        /// <summary>
        /// Gets\sets the month.
        /// </summary>
        public string Month
        {
            get
            {
                return this.txtMonth.Text;
            }
            set
            {
                // Sets the text as given, with no padding or range check; normalization happens
                // only in the spin, key and lost-focus handlers.
                this.txtMonth.Text = value;
            }
        }

        /// <summary>
        /// Gets\sets the day.
        /// </summary>
        public string Day
        {
            get
            {
                return this.txtDay.Text;
            }
            set
            {
                this.txtDay.Text = value;
            }
        }

        /// <summary>
        /// Gets\sets the hour.
        /// </summary>
        public string Hour
        {
            get
            {
                return this.txtHour.Text;
            }
            set
            {
                this.txtHour.Text = value;
            }
        }

        /// <summary>
        /// Gets\sets the minute.
        /// </summary>
        public string Minute
        {
            get
            {
                return this.txtMinute.Text;
            }
            set
            {
                this.txtMinute.Text = value;
            }
        }

        /// <summary>
        /// Gets\sets the seconds.
        /// </summary>
        public string Seconds
        {
            get
            {
                return this.txtSeconds.Text;
            }
            set
            {
                this.txtSeconds.Text = value;
            }
        }

        /// <summary>
        /// Gets the text.
        /// Here we must use MM/dd hh:mm:ss formt if you like.
        /// </summary>
        public string Text
        {
            get
            {
                // Joins the five raw texts without normalizing them, so month "04", day "30", hour
                // "09", minute "05", second "00" gives "04/30 09:05:00".
                return string.Format(DATE_TIME_FORMAT, this.txtMonth.Text, this.txtDay.Text, this.txtHour.Text, this.txtMinute.Text, this.txtSeconds.Text);
            }
        }

        #endregion//Properties

        /// <summary>
        /// Constructor.
        /// </summary>
        public DateTimeEditSpinControl()
        {
            // The five text boxes used by every member here exist only after this call.
            InitializeComponent();
        }

        #region Up\Down spin event function
        /// <summary>
        /// TimeContrl Up action
        /// </summary>
        /// <param name="sender">EventSource</param>
        /// <param name="e">Event args</param>
        private void Control_RepeatButton_Up_Click(object sender, RoutedEventArgs e)
        {
            // Steps the focused field up by one. If any of the five fields is not numeric, it does
            // not step; it resets the focused field to its minimum text.
            int v = 0;
            if (!CheckValues())
            {
                if (this.txtSeconds.IsFocused)
                {
                    this.txtSeconds.Text = IDS_MINVAL;
                    return;
                } 
                if (this.txtMinute.IsFocused)
                {
                    this.txtMinute.Text = IDS_MINVAL;
                    return;
                }
                if (this.txtHour.IsFocused)
                {
                    this.txtHour.Text = IDS_MINVAL;
                    return;
                }
                if (this.txtDay.IsFocused)
                {
                    this.txtDay.Text = IDS_DATE_MINVAL;
                    return;
                }
                // Reached when none of the other four boxes reports focus, so the month is the
                // fallback target.
                this.txtMonth.Text = IDS_DATE_MINVAL;
                return;
            }

            // Fields are tested in the order seconds, minute, hour, day, and the first focused one
            // is changed.
            if (this.txtSeconds.IsFocused)
            {
                if (int.TryParse(this.txtSeconds.Text, out v))
                {
                    // Wraps past the top: seconds "59" becomes 60, which FormatTimeToString turns
                    // into "00".
                    this.txtSeconds.Text = this.FormatTimeToString(++v, false);
                }
                // The whole field is selected after each click, even when int.TryParse rejected
                // the text and nothing changed.
                this.txtSeconds.SelectAll();
                return;
            }
            if (this.txtMinute.IsFocused)
            {
                if (int.TryParse(this.txtMinute.Text, out v))
                {
                    this.txtMinute.Text = this.FormatTimeToString(++v, false);
                }
                this.txtMinute.SelectAll();
                return;
            }
            if (this.txtHour.IsFocused)
            {
                if (int.TryParse(this.txtHour.Text, out v))
                {
                    // Hour "23" becomes 24 and wraps to "00".
                    this.txtHour.Text = this.FormatTimeToString(++v, true);
                }
                this.txtHour.SelectAll();
                return;
            }
            if (this.txtDay.IsFocused)
            {
                if (int.TryParse(this.txtDay.Text, out v))
                {
                    // The day range comes from the current month text, so in month "04" day "30"
                    // goes to 31 and wraps to "01".
                    this.txtDay.Text = this.FormatDateToString(++v, false);
                }
                this.txtDay.SelectAll();
                return;
            }
            if (int.TryParse(this.txtMonth.Text, out v))
            {
                // Besides returning the new month, this call may lower the day text to fit the new
                // month.
                this.txtMonth.Text = this.FormatDateToString(++v, true);
            }
            // Moves focus to the month box so it is the field that is focused and selected.
            this.txtMonth.Focus();
            this.txtMonth.SelectAll();
        }

        /// <summary>
        /// TimeControl Down Action
        /// </summary>
        /// <param name="sender">EventSource</param>
        /// <param name="e">Event args</param>
        private void Control_RepeatButton_Down_Click(object sender, RoutedEventArgs e)
        {
            // Works like the Up handler but subtracts one, and uses the same reset when a field is
            // not numeric.
            int v = 0;
            if (!CheckValues())
            {
                if (this.txtSeconds.IsFocused)
                {
                    this.txtSeconds.Text = IDS_MINVAL;
                    return;
                }
                if (this.txtMinute.IsFocused)
                {
                    this.txtMinute.Text = IDS_MINVAL;
                    return;
                }
                if (this.txtHour.IsFocused)
                {
                    this.txtHour.Text = IDS_MINVAL;
                    return;
                }
                if (this.txtDay.IsFocused)
                {
                    this.txtDay.Text = IDS_DATE_MINVAL;
                    return;
                }
                this.txtMonth.Text = IDS_DATE_MINVAL;
                return;
            }

            if (this.txtSeconds.IsFocused)
            {
                if (int.TryParse(this.txtSeconds.Text, out v))
                {
                    // Seconds "00" becomes -1 and wraps to "59".
                    this.txtSeconds.Text = this.FormatTimeToString(--v, false);
                }
                this.txtSeconds.SelectAll();
                return;
            }
            if (this.txtMinute.IsFocused)
            {
                if (int.TryParse(this.txtMinute.Text, out v))
                {
                    this.txtMinute.Text = this.FormatTimeToString(--v, false);
                }
                this.txtMinute.SelectAll();
                return;
            }
            if (this.txtHour.IsFocused)
            {
                if (int.TryParse(this.txtHour.Text, out v))
                {
                    // Hour "00" becomes -1 and wraps to "23".
                    this.txtHour.Text = this.FormatTimeToString(--v, true);
                }
                this.txtHour.SelectAll();
                return;
            }
            if (this.txtDay.IsFocused)
            {
                if (int.TryParse(this.txtDay.Text, out v))
                {
                    // Day "01" in month "04" becomes 0 and wraps to "30".
                    this.txtDay.Text = this.FormatDateToString(--v, false);
                }
                this.txtDay.SelectAll();
                return;
            }
            if (int.TryParse(this.txtMonth.Text, out v))
            {
                // Month "01" becomes 0 and wraps to 12; a day of "31" is kept because December has
                // 31 days.
                this.txtMonth.Text = this.FormatDateToString(--v, true);
            }
            this.txtMonth.Focus();
            this.txtMonth.SelectAll();
        }

        #endregion //Up_Down spin event function

        /// <summary>
        /// Check the values of the five parts. If is numberic, return true.Otherwise false.
        /// </summary>
        /// <returns>bool value</returns>
        private bool CheckValues()
        {
            // All five fields must pass; one empty or non-numeric field makes both spin handlers
            // reset instead of step.
            if (IsNumber(this.txtMonth.Text)
                && IsNumber(this.txtDay.Text)
                && IsNumber(this.txtHour.Text)
                && IsNumber(this.txtMinute.Text)
                && IsNumber(this.txtSeconds.Text))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Format the number to string representation(hour, min, seconds)
        /// </summary>
        /// <param name="value">Number to be formatted</param>
        /// <param name="isHour">Is the number "Hour"</param>
        /// <returns>The data string format.Such as 00,02.(the length = 2)</returns>
        private string FormatTimeToString(int value, bool isHour)
        {
            // Hours wrap within 0 to 23. The else below belongs to the second hour test, so an
            // hour that is 0 or more also goes through the minute and second checks. Those checks
            // change nothing because the value is already at most 23.
            if (isHour && (value > MAX_HOUR -1))
            {
                value = 0;
            }
            if (isHour && (value < ZERO))
            {
                value = MAX_HOUR -1;
            }
            else
            {
                // Minutes and seconds wrap within 0 to 59. Typed values beyond the range also wrap
                // to the start, so a typed "75" becomes "00", not "15".
                if (value > MAX_MINSEC -1)
                {
                    value = 0;
                }
                if (value < ZERO)
                {
                    value = MAX_MINSEC -1;
                }
            }
            // Values below 10 get a leading "0", so 7 becomes "07".
            if (value < 10)
            {
                return ZERO.ToString() + value.ToString();
            }
            else
            {
                return value.ToString();
            }
        }

        /// <summary>
        /// Format the number to string representation(month, day)
        /// </summary>
        /// <param name="value">Number to be formatted</param>
        /// <param name="isMonth">Is the number "Month"</param>
        /// <returns>The date string format.Such as 00,02.(the length = 2)</returns>
        private string FormatDateToString(int value, bool isMonth)
        {
            int maxDay = 0;
            // For a month the value wraps within 1 to 12; for a day the upper bound depends on the
            // current month text.
            if (isMonth)
            {
                if (value > MAX_MONTH)
                {
                    value = ONE;
                }
                if (value < ONE)
                {
                    value = MAX_MONTH;
                }
                int d = ZERO;
                // The day box is clamped to the new month's length. For example, day "31" with a
                // new month of 4 becomes "30". This writes txtDay.Text directly, before the caller
                // stores the month.
                if (int.TryParse(this.txtDay.Text, out d))
                {
                    if (value == 2)
                    {
                        if (d > MAX_DAY_FEBRUARY)
                        {
                            this.txtDay.Text = MAX_DAY_FEBRUARY.ToString();
                        }
                    }
                    else if (value == 4 || value == 6 || value == 9 || value == 11)
                    {
                        if (d > MAX_DAY_30)
                        {
                            this.txtDay.Text = MAX_DAY_30.ToString();
                        }
                    }
                    else
                    {
                        if (d > MAX_DAY_31)
                        {
                            this.txtDay.Text = MAX_DAY_31.ToString();
                        }
                    }
                }
                else
                {
                    // A day that int.TryParse cannot read is reset to "01" whenever the month
                    // changes.
                    this.txtDay.Text = IDS_DATE_MINVAL;
                }
            }
            else
            {
                // The month is matched by its exact text, so only padded text such as "04" selects
                // 30 days. Any other text, including "4", gives 31.
                if (this.txtMonth.Text == "02")
                {
                    maxDay = MAX_DAY_FEBRUARY;
                }
                else if (this.txtMonth.Text == "04" || this.txtMonth.Text == "06" || this.txtMonth.Text == "09" || this.txtMonth.Text == "11")
                {
                    maxDay = MAX_DAY_30;
                }
                else
                {
                    maxDay = MAX_DAY_31;
                }

                // Wraps at both ends: in a 30-day month, 31 becomes 1 and 0 becomes 30.
                if (value > maxDay)
                {
                    value = ONE;
                }
                if (value < ONE)
                {
                    value = maxDay;
                }
            }
            // Same two-digit padding as the time fields; the day values written above, such as
            // "29", are already two digits.
            if (value < 10)
            {
                return ZERO.ToString() + value.ToString();
            }
            else
            {
                return value.ToString();
            }
        }

        #region Event handlers

        /// <summary>
        /// OnGotKeyboardFocus event function
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event args</param>
        private void OnGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Selecting all on focus lets typed digits replace the value. The cast result is used
            // directly, so the sender must be a TextBox.
            TextBox txtBox = sender as TextBox;
            txtBox.SelectAll();
        }

        /// <summary>
        /// TimePreviewKeyDown Event.
        /// Check the key : enter, number, up, down and so on.
        /// If the key down is right, accept it.
        /// If the key down is wrong, eat it.
        /// </summary>
        /// <param name="sender">Event source</param>
        /// <param name="e">Event args</param>
        private void TimePreviewKeyDown(object sender, KeyEventArgs e)
        {
            Key key;
            // When an input method handles the key, the real key is in ImeProcessedKey, so digits
            // typed with an IME on are still recognized.
            if (e.Key == Key.ImeProcessed)
            {
                key = e.ImeProcessedKey;
            }
            else
            {
                key = e.Key;
            }
            switch (key)
            {
                case Key.Up:
                case Key.Down:
                    // Steps the sending box first, then runs the LostFocus handlers on the new
                    // text.
                    OnUpDownKeyPressed(sender, key);
                    TextBox txtBoxUpDown = sender as TextBox;
                    if (txtBoxUpDown != null)
                    {
                        // Raising LostFocusEvent runs the LostFocus handlers without moving focus.
                        // Setting e.Handled keeps the arrow key from reaching the TextBox.
                        txtBoxUpDown.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
                        txtBoxUpDown.SelectAll();
                        e.Handled = true;
                    }
                    break;
                case Key.Enter:
                    TextBox txtBoxEnter = sender as TextBox;
                    if (txtBoxEnter != null)
                    {
                        // Enter applies the same LostFocus handling to the typed text and keeps
                        // focus in the box.
                        txtBoxEnter.RaiseEvent(new RoutedEventArgs(TextBox.LostFocusEvent));
                        txtBoxEnter.SelectAll();
                        e.Handled = true;
                    }
                    break;
                // Editing and navigation keys pass through unchanged, so the user can delete, move
                // the caret and Tab away.
                case Key.Back:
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
                default:
                    // Shift with a top-row digit key types a symbol, not a digit, so shifted digit
                    // keys are blocked along with every non-digit key.
                    bool isShift = Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift);
                    if (!IsNumberKey(key) || (isShift && IsNumberKey(key)))
                    {
                        e.Handled = true;
                    }
                    break;
            }
        }

        /// <summary>
        /// While sender pressed up or down, minus or plus it.
        /// </summary>
        /// <param name="sender">EventSource</param>
        /// <param name="key">Key pressed</param>
        private void OnUpDownKeyPressed(object sender, Key key)
        {
            // Unlike the spin buttons, this checks only the sending box, not all five fields.
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
            {
                // IsNumber also accepts number characters that are not decimal digits. For those,
                // TryParseDigits leaves v at 0, so Up gives 1 and Down gives 0 before wrapping.
                if (IsNumber(txtBox.Text))
                {
                    int v = 0;
                    // IsNumber has already passed, so the result of TryParseDigits is not checked here.
                    TryParseDigits(txtBox.Text, out v);
                    // Any box that is not month, day or hour falls into the minute/second branch.
                    if (key == Key.Up)
                    {
                        if (txtBox.Equals(this.txtMonth))
                        {
                            txtBox.Text = FormatDateToString(++v, true);
                        }
                        else if (txtBox.Equals(this.txtDay))
                        {
                            txtBox.Text = FormatDateToString(++v, false);
                        }
                        else if (txtBox.Equals(this.txtHour))
                        {
                            txtBox.Text = FormatTimeToString(++v, true);
                        }
                        else
                        {
                            txtBox.Text = FormatTimeToString(++v, false);
                        }
                    }
                    else if (key == Key.Down)
                    {
                        if (txtBox.Equals(this.txtMonth))
                        {
                            txtBox.Text = FormatDateToString(--v, true);
                        }
                        else if (txtBox.Equals(this.txtDay))
                        {
                            txtBox.Text = FormatDateToString(--v, false);
                        }
                        else if (txtBox.Equals(this.txtHour))
                        {
                            txtBox.Text = FormatTimeToString(--v, true);
                        }
                        else
                        {
                            txtBox.Text = FormatTimeToString(--v, false);
                        }
                    }
                    return;
                }
                // Non-numeric text is reset to "00" here, even in the month or day box.
                txtBox.Text = IDS_MINVAL;
            }
        }

        /// <summary>
        /// Auto adapt to '99' mode.
        /// Example, enter '9', auto plus zero. final result is 09
        /// </summary>
        /// <param name="sender">EventSource</param>
        /// <param name="e">EventArgs</param>
        private void TimeLostFocus(object sender, RoutedEventArgs e)
        {
            // Normalizes the sender's text: "9" in the minute box becomes "09", and a month of
            // "13" wraps to "01".
            TextBox txtBox = sender as TextBox;
            if (txtBox != null)
            {
                if (IsNumber(txtBox.Text))
                {
                    int v = 0;
                    // Text that IsNumber accepts but TryParseDigits rejects, such as a value too
                    // large for an int, leaves v at 0. A minute then becomes "00" and a month
                    // wraps to "12".
                    TryParseDigits(txtBox.Text, out v);
                    if (txtBox.Equals(this.txtMonth))
                    {
                        // This call may also lower the day text to fit the month.
                        txtBox.Text = FormatDateToString(v, true);
                    }
                    else if (txtBox.Equals(this.txtDay))
                    {
                        txtBox.Text = FormatDateToString(v, false);
                    }
                    else if (txtBox.Equals(this.txtHour))
                    {
                        txtBox.Text = FormatTimeToString(v, true);
                    }
                    else
                    {
                        txtBox.Text = FormatTimeToString(v, false);
                    }
                    return;
                }
                // Non-numeric or empty text resets month and day to "01" and the time fields to
                // "00".
                if (txtBox.Equals(this.txtMonth) || txtBox.Equals(this.txtDay))
                {
                    txtBox.Text = IDS_DATE_MINVAL;
                    return;
                }
                txtBox.Text = IDS_MINVAL;
            }
        }
        #endregion //Event handler

        /// <summary>
        /// Specify the key is number.
        /// </summary>
        /// <param name="key">Key</param>
        /// <returns></returns>
        public static bool IsNumberKey(Key key)
        {
            // Accepts the top-row keys D0 to D9 and the enum range ending at Key.NumPad9, which
            // takes in the numeric keypad digits.
            if (!((key >= Key.D0 && key <= Key.D9) || (key >= Key.Sleep && key <= Key.NumPad9)))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Parse a string of decimal digits of any script, such as full-width digits.
        /// </summary>
        /// <param name="text">The string</param>
        /// <param name="value">Parsed value, or 0 when parsing fails</param>
        /// <returns>True if every character is a decimal digit and the value fits in an int</returns>
        private static bool TryParseDigits(string text, out int value)
        {
            // The running value is kept in a long so that one more digit cannot overflow before
            // the int.MaxValue check.
            long result = 0;
            value = 0;
            if (string.IsNullOrEmpty(text))
            {
                return false;
            }
            foreach (char c in text)
            {
                // Char.IsDigit accepts decimal digits of any script; Char.GetNumericValue below
                // gives their value, so full-width "12" yields 12.
                if (!Char.IsDigit(c))
                {
                    return false;
                }
                // Leading zeros add nothing, so "09" parses to 9.
                result = result * 10 + (long)Char.GetNumericValue(c);
                // Stops as soon as the value exceeds int.MaxValue, so "2147483648" returns false
                // and value stays 0.
                if (result > int.MaxValue)
                {
                    return false;
                }
            }
            // value is assigned only here, so every failing path leaves it at 0.
            value = (int)result;
            return true;
        }

        /// <summary>
        /// Identify a string is number.
        /// </summary>
        /// <param name="strNum">The string</param>
        /// <returns></returns>
        public static bool IsNumber(string strNum)
        {
            // Null and empty strings are not numbers, which makes empty fields fail CheckValues.
            if (!string.IsNullOrEmpty(strNum))
            {
                for (int i = 0; i < strNum.Length; i++)
                {
                    // Char.IsNumber is wider than Char.IsDigit, so this accepts some characters
                    // that TryParseDigits rejects.
                    if (!Char.IsNumber(strNum, i))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        } 
    }
}
