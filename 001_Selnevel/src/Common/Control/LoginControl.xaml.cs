/*
 * Runs a WPF login panel that collects host, port, SSL choice, user name, password and optional
 * proxy credentials, shown by Open and hidden by Close, and reports the outcome through the Closed
 * event with true for OK and false for Cancel. OK copies the field values into the read-only
 * properties only when the required fields are filled, while Cancel puts the last accepted values
 * back into the fields. Open picks one of two modes: proxy-auth mode, where host and port come
 * from the typed fields, and browser-hosted or audio mode, where they come from
 * BrowserInteropHelper.Source and the proxy values read as empty. Each password box is paired with
 * a TextBox that is shown while a kept password exists, and focus handlers swap the two. The panel
 * stays centered on the host ScrollViewer's viewport through ScrollChanged, SizeChanged and
 * IsVisibleChanged.
 */
namespace Selnevel.Common.Control
{
    using Microsoft.Win32;
    using System;
    using System.Security;
    using System.Text;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Interop;
    using System.Windows.Controls;
    using System.Diagnostics.CodeAnalysis;
    using Selnevel.Common.NetWork;

    /// <summary>
    /// Interaction logic for LoginControl.xaml
    /// </summary>
    [SuppressMessage("Microsoft.StyleCop.CSharp.MaintainabilityRules", "SA1124:DoNotUseRegions")]
    public partial class LoginControl : UserControl
    {
        #region Fields

        private System.Text.Encoding encoding = Encoding.GetEncoding("UTF-8");
        /// <summary>
        /// Backing values for HostName and PortNumber in proxy-auth mode, written by OK and, for
        /// locked fields, by Cancel; PortNumber reads "80" until one of them runs.
        /// </summary>
        private string hostName = string.Empty;
        private string portNumber = "80";

        /// <summary>
        /// isChangedPassword is set by the PasswordChanged handler while the password box has focus
        /// and is reset only by Open; passwordText holds the kept password while the box is cleared
        /// for fresh typing.
        /// </summary>
        private bool isChangedPassword = false;
        private string passwordText = string.Empty;

        /// <summary>
        /// Backing values for ProxyUserName and ProxyPassword, written only by the OK handler.
        /// </summary>
        private string proxyUserNamer = string.Empty;
        private string proxyPassword = string.Empty;

        /// <summary>
        /// Proxy counterparts of isChangedPassword and passwordText, used the same way by the proxy
        /// password handlers.
        /// </summary>
        private bool isChangedProxyPassword = false;
        private string proxyPasswordText = string.Empty;

        /// <summary>
        /// When true, Open switches to the non-proxy layout even if the control is not
        /// browser-hosted.
        /// </summary>
        private bool isAudioControl = false;
        private bool isWindowCentering = true;
        /// <summary>
        /// Used as a point, not as a border: Left and Top hold the viewport center in scroll
        /// content coordinates. It stays at zero until ScrollChanged first runs, so centering
        /// before then clamps the margin to 0,0.
        /// </summary>
        private Thickness currentViewCenterTick = new Thickness(0, 0, 0, 0);
        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the LoginControl class.
        /// </summary>
        public LoginControl()
        {
            this.InitializeComponent();
            // Starts in proxy-auth mode; Open may switch it to false, and nothing in this class
            // sets it back to true.
            this.IsProxyAuthVersion = true;
        }

        #endregion

        #region Events

        /// <summary>
        /// Closed window event handler.
        /// </summary>
        public event ClosedDelegate Closed;

        /// <summary>
        /// Window closed event handler delegate.
        /// </summary>
        /// <param name="isOK">If OK, true</param>
        /// <param name="e">Nothing</param>
        [SuppressMessage("Microsoft.MSInternal", "CA903:InternalNamespaceShouldNotContainPublicTypes", MessageId = "Selnevel.Common.Control.ClosedDelegate", Justification = "This rule is not applicable to .NET version 2.0 or later and is not applicable to a WPF library.")]
        public delegate void ClosedDelegate(bool isOK, EventArgs e);

        #endregion

        #region public Functions
        /// <summary>
        /// Gets a value indicating whether proxy authentication version.
        /// </summary>
        public bool IsProxyAuthVersion { get; private set; }

        /// <summary>
        /// Gets host name.
        /// </summary>
        public string HostName 
        {
            get
            {
                // In proxy-auth mode returns the value stored by OK or Cancel (bracketed when it
                // held a colon); otherwise returns the host part of the URI the application was
                // loaded from.
                if (this.IsProxyAuthVersion == true)
                {
                    return this.hostName;
                }
                else
                {
                    return BrowserInteropHelper.Source.Host;
                }
            }

            private set
            {
                this.hostName = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether use SSL.
        /// </summary>
        public bool IsUseSSL 
        {
            get
            {
                // Reads the checkbox directly, so the value reflects the current tick rather than
                // the state at the last OK.
                return (bool)this.Control_CheckBox_IsUseSSL.IsChecked;
            }
        }

        /// <summary>
        /// Gets port number.
        /// </summary>
        public string PortNumber 
        {
            get 
            {
                if (this.IsProxyAuthVersion == true)
                {
                    return this.portNumber;
                }
                else
                {
                    // Uri.Port gives the scheme's default port when the source URI names none, for
                    // example 443 for https.
                    return BrowserInteropHelper.Source.Port.ToString();
                }
            }

            private set
            {
                this.portNumber = value;
            }
        }

        /// <summary>
        /// Gets user name.
        /// </summary>
        public string UserName { get; private set; }

        /// <summary>
        /// Gets password.
        /// </summary>
        public string Password { get; private set; }

        /// <summary>
        /// Gets proxy user name.
        /// </summary>
        public string ProxyUserName
        {
            get
            {
                // Outside proxy-auth mode callers see no proxy user, even if the proxy field holds
                // text.
                if (this.IsProxyAuthVersion == true)
                {
                    return this.proxyUserNamer;
                }
                else
                {
                    return string.Empty;
                }
            }

            private set
            {
                this.proxyUserNamer = value;
            }
        }

        /// <summary>
        /// Gets proxy password.
        /// </summary>
        public string ProxyPassword
        {
            get
            {
                // Same rule as ProxyUserName: empty outside proxy-auth mode.
                if (this.IsProxyAuthVersion == true)
                {
                    return this.proxyPassword;
                }
                else
                {
                    return string.Empty;
                }
            }

            private set
            {
                this.proxyPassword = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether it is audio control.
        /// </summary>
        public bool IsAudioControl
        {
            get
            {
                return this.isAudioControl;
            }

            set
            {
                this.isAudioControl = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to center window or not
        /// </summary>
        public bool IsWindowCentering { get => isWindowCentering; set => isWindowCentering = value; }

        #endregion

        #region Function
        /// <summary>
        /// Login control open.
        /// </summary>
        public void Open()
        {
            this.Open(null);
        }

        /// <summary>
        /// Login control open.
        /// </summary>
        /// <param name="isFailedAuthAdminTool">Is failed authentication retry.</param>
        public void Open(bool? isFailedAuthAdminTool)
        {
            // A new session starts with the password counted as unedited, so leaving the box
            // without typing restores the kept password.
            this.isChangedPassword = false;
            // When the password box already holds a password from an earlier session, the TextBox
            // is shown over it instead. The real password stays in the PasswordBox, and focusing
            // the TextBox hands control back to it.
            if (string.IsNullOrEmpty(Control_PasswordBox_Password.Password))
            {
                this.Control_PasswordBox_Password.Visibility = Visibility.Visible;
                this.Control_TextBox_Password.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Control_PasswordBox_Password.Visibility = Visibility.Hidden;
                this.Control_TextBox_Password.Visibility = Visibility.Visible;
            }

            // Same visibility choice for the proxy password pair.
            this.isChangedProxyPassword = false;
            if (string.IsNullOrEmpty(Control_PasswordBox_ProxyPassword.Password))
            {
                this.Control_PasswordBox_ProxyPassword.Visibility = Visibility.Visible;
                this.Control_TextBox_ProxyPassword.Visibility = Visibility.Hidden;
            }
            else
            {
                this.Control_PasswordBox_ProxyPassword.Visibility = Visibility.Hidden;
                this.Control_TextBox_ProxyPassword.Visibility = Visibility.Visible;
            }
            // Connection settings are read fresh on each Open; for the China destination the SSL
            // checkbox is hidden. It becomes Hidden, not Collapsed, so the later checks against
            // Collapsed still update its IsChecked.
            ConnectionData connectionData = new ConnectionData();
            if (connectionData.ModelDestination == ConnectionData.Destination.China)
            {
                this.Control_CheckBox_IsUseSSL.Visibility = Visibility.Hidden;
            }
            // Any non-null argument, true or false, clears both passwords so a retry needs them
            // typed again.
            if (isFailedAuthAdminTool != null)
            {
                this.Control_PasswordBox_Password.Password = string.Empty;
                this.Control_PasswordBox_ProxyPassword.Password = string.Empty;
            }
            // Non-proxy mode is chosen when the control is flagged as audio or the application has
            // a source URI with a non-empty scheme-and-authority part.
            if ((this.isAudioControl == true) || ((BrowserInteropHelper.Source != null) && (string.IsNullOrEmpty(BrowserInteropHelper.Source.GetLeftPart(UriPartial.Authority)) == false)))
            {
                #region Video or Audio Control
                // Hides the host, port and proxy areas, since host and port then come from the
                // source URI, and ticks SSL when that URI's scheme is https.
                this.IsProxyAuthVersion = false;
                this.Control_TextBlock_Title.Visibility = Visibility.Visible;
                this.Control_TextBlock_ProxyTitle.Visibility = Visibility.Hidden;
                this.Control_Grid_ConnectionDestination.Visibility = Visibility.Hidden;
                this.Control_StackPanel_ProxyAuth.Visibility = Visibility.Hidden;
                if (Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
                this.Control_CheckBox_IsUseSSL.IsChecked = BrowserInteropHelper.Source.Scheme == "https";
                #endregion
            }
            else if ((isFailedAuthAdminTool != null) && (isFailedAuthAdminTool == true) && (connectionData != null))
            {
                #region Admin tool
                // Reached only when the argument is true and the control is not in the browser or
                // audio mode. Splitting on ':' tells the forms apart: "server" gives 1 part,
                // "server:8080" gives 2, and a bracketed IPv6 host such as "[1::2]:8443" gives
                // "[1", "", "2]", "8443", which is 4 parts.
                string[] hostParts = connectionData.HostName.Split(':');
                if (hostParts != null)
                {
                    // Bracketed host with no port, such as "[1::2]": the brackets are trimmed and
                    // "1::2" is shown.
                    if (hostParts[0].StartsWith("[") && hostParts[hostParts.Length - 1].EndsWith("]"))
                    {
                        Control_TextBox_HostName.Text = connectionData.HostName.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                    }
                    else
                    {
                        // Otherwise everything from the last colon is dropped: "server:8080" shows
                        // "server", and "[1::2]:8443" becomes "[1::2]" and then "1::2" after
                        // trimming.
                        var removeIndex = connectionData.HostName.LastIndexOf(':');
                        if (removeIndex >= 0)
                        {
                            Control_TextBox_HostName.Text = connectionData.HostName.Remove(removeIndex).TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
                        }
                        else
                        {
                            Control_TextBox_HostName.Text = connectionData.HostName;
                        }
                    }

                    // The argument is true on this path, so a non-empty host box is locked against
                    // editing.
                    if (string.IsNullOrEmpty(Control_TextBox_HostName.Text) == false)
                    {
                        Control_TextBox_HostName.IsEnabled = !(bool)isFailedAuthAdminTool;
                    }

                    // The default port follows the stored connection type: "80" for NonSSL and
                    // "443" otherwise. portNo keeps that default for the comparison below.
                    var portNo = Control_CommonControl_PortNumber.Text =
                        connectionData.ConnectType == ConnectionData.ConnectionType.NonSSL ? "80" : "443";
                    // An explicit port replaces the default only when it differs. "[1::2]:8443" (4
                    // parts, second-to-last "2]") shows 8443, "server:8080" (2 parts) shows 8080,
                    // and "server:443" under SSL keeps the default.
                    if ((hostParts.Length >= 4 && hostParts.Length <= 9 && hostParts[0].StartsWith("[") && hostParts[hostParts.Length - 2].EndsWith("]") && hostParts[hostParts.Length - 1].CompareTo(portNo) != 0)
                        || hostParts.Length == 2 && hostParts[1].CompareTo(portNo) != 0)
                    {
                        Control_CommonControl_PortNumber.Text = hostParts[hostParts.Length - 1];
                    }
                }

                // Locks the port box, because the argument is true here.
                Control_CommonControl_PortNumber.IsEnabled = !(bool)isFailedAuthAdminTool;
                if (Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
                {
                    // The port is saved and put back around the IsChecked change, because a change
                    // handler such as Control_CheckBox_IsUseSSL_Checked resets it to 443 or 80.
                    // Without this, a custom port like 8443 would be lost.
                    var portText = Control_CommonControl_PortNumber.Text;
                    Control_CheckBox_IsUseSSL.IsChecked = connectionData.ConnectType == ConnectionData.ConnectionType.SSL;
                    Control_CommonControl_PortNumber.Text = portText;
                    Control_CheckBox_IsUseSSL.IsEnabled = !(bool)isFailedAuthAdminTool;
                }
                #endregion
            }

            // Showing the control raises IsVisibleChanged, whose handler recenters it on the
            // viewport.
            this.Visibility = Visibility.Visible;

            // Focus goes to the host box when it can be edited; otherwise, in browser mode or on a
            // locked retry, it goes to the user name.
            if (this.IsProxyAuthVersion == true && this.Control_TextBox_HostName.IsEnabled == true)
            {
                this.Control_TextBox_HostName.Focus();
                this.Control_TextBox_HostName.SelectAll();
            }
            else
            {
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();
            }
        }

        /// <summary>
        /// Login control close.
        /// </summary>
        public void Close()
        {
            // Only hides the control. Closed is raised by the OK and Cancel handlers, not here.
            this.Visibility = Visibility.Hidden;
        }
        #endregion

        #region EventHandler
        /// <summary>
        /// Host name text box preview key down events.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event Date</param>
        private void Control_TextBox_HostName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves on to the port box, or skips it when it is locked. Marking the key as
            // handled stops it from reaching the box or a default button.
            if (e.Key == Key.Return)
            {
                if (this.Control_CommonControl_PortNumber.IsEnabled == true)
                {
                    this.Control_CommonControl_PortNumber.Focus();
                    this.Control_CommonControl_PortNumber.SelectAll();
                }
                else
                {
                    this.Control_TextBox_UserName.Focus();
                    this.Control_TextBox_UserName.SelectAll();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Check box ssl change event.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_CheckBox_IsUseSSL_Checked(object sender, RoutedEventArgs e)
        {
            // Any change of the tick resets the port to that scheme's default, replacing a custom
            // port the user typed.
            this.Control_CommonControl_PortNumber.Text = this.Control_CheckBox_IsUseSSL.IsChecked == true ? "443" : "80";
        }

        /// <summary>
        /// Port number text box preview key down event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_CommonControl_PortNumber_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                this.Control_TextBox_UserName.Focus();
                this.Control_TextBox_UserName.SelectAll();

                e.Handled = true;
            }
        }

        /// <summary>
        /// User name text box preview key down event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_TextBox_UserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // When the TextBox is visible, focusing it runs its GotFocus handler, which moves
                // focus into the real password box.
                if (this.Control_TextBox_Password.Visibility == Visibility.Visible)
                {
                    this.Control_TextBox_Password.Focus();
                }
                else
                {
                    this.Control_PasswordBox_Password.Focus();
                    this.Control_PasswordBox_Password.SelectAll();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Password text box preview key down event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_Password_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter moves on to the proxy fields only when proxy auth is toggled on in
                // proxy-auth mode; otherwise it submits through the OK handler, which does not use
                // its arguments.
                if ((this.IsProxyAuthVersion == true) && (this.Control_ToggleButton_ProxyAuth.IsChecked == true))
                {
                    this.Control_TextBox_ProxyUserName.Focus();
                    this.Control_TextBox_ProxyUserName.SelectAll();
                }
                else
                {
                    this.Control_Button_OK_Click(null, null);
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Proxy user name text box preview key down event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_TextBox_ProxyUserName_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Same hand-over as for the main password: a visible TextBox passes focus to the
                // real proxy password box.
                if (this.Control_TextBox_ProxyPassword.Visibility == Visibility.Visible)
                {
                    this.Control_TextBox_ProxyPassword.Focus();
                }
                else
                {
                    this.Control_PasswordBox_ProxyPassword.Focus();
                    this.Control_PasswordBox_ProxyPassword.SelectAll();
                }

                e.Handled = true;
            }
        }

        /// <summary>
        /// Proxy password text box preview key down event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_ProxyPassword_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // The last field submits directly.
                this.Control_Button_OK_Click(null, null);

                e.Handled = true;
            }
        }

        /// <summary>
        /// Button ok click event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_Button_OK_Click(object sender, RoutedEventArgs e)
        {
            // Rules for accepting: in proxy-auth mode, host and port must be non-empty; the user
            // name must be non-empty; and the password must be non-empty unless the TextBox is
            // visible, which means a kept password sits in the PasswordBox.
            if ((this.IsProxyAuthVersion == false) || ((this.IsProxyAuthVersion == true)
                && (string.IsNullOrEmpty(this.Control_TextBox_HostName.Text) == false)
                && (string.IsNullOrEmpty(this.Control_CommonControl_PortNumber.Text) == false)))
            {
                if (string.IsNullOrEmpty(this.Control_TextBox_UserName.Text) == false)
                {
                    if ((this.Control_TextBox_Password.Visibility == Visibility.Visible)
                        || ((this.Control_TextBox_Password.Visibility != Visibility.Visible)
                        && (string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password) == false)))
                    {
                        string host = this.Control_TextBox_HostName.Text;
                        // A host containing a colon is taken as IPv6 and bracketed, as URI syntax
                        // needs: "1::2" becomes "[1::2]", while "server" is stored unchanged.
                        if (host.IndexOf(":") != -1)
                        {
                            host = "[" + host + "]";
                        }

                        // The properties are written only here. In non-proxy mode the values are
                        // still stored, but the host, port and proxy getters ignore them.
                        this.HostName = host;
                        this.PortNumber = this.Control_CommonControl_PortNumber.Text;
                        this.UserName = this.Control_TextBox_UserName.Text;
                        this.Password = this.Control_PasswordBox_Password.Password;
                        this.ProxyUserName = this.Control_TextBox_ProxyUserName.Text;
                        this.ProxyPassword = this.Control_PasswordBox_ProxyPassword.Password;

                        // The control is hidden before Closed is raised, so a handler sees it
                        // hidden and may call Open again.
                        this.Close();
                        if (null != this.Closed)
                        {
                            this.Closed(true, new EventArgs());
                        }

                        return;
                    }
                }
            }

            // On failure, focus goes to the first empty field in the order host, port, user name,
            // password. Host and port take focus only in proxy-auth mode.
            if(string.IsNullOrEmpty(this.Control_TextBox_HostName.Text) == true)
            {
                if (this.IsProxyAuthVersion == true)
                {
                    this.Control_TextBox_HostName.Focus();
                    this.Control_TextBox_HostName.SelectAll();
                }
            }
            else
            {
                if(string.IsNullOrEmpty(this.Control_CommonControl_PortNumber.Text) == true)
                {
                    if (this.IsProxyAuthVersion == true)
                    {
                        this.Control_CommonControl_PortNumber.Focus();
                        this.Control_CommonControl_PortNumber.SelectAll();
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(this.Control_TextBox_UserName.Text) == true)
                    {
                        this.Control_TextBox_UserName.Focus();
                        this.Control_TextBox_UserName.SelectAll();
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password) == true)
                        {
                            this.Control_PasswordBox_Password.Focus();
                            this.Control_PasswordBox_Password.SelectAll();
                        }
                    }
                }   
            }
        }

        /// <summary>
        /// Button cancel click event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_Button_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Locked fields (the admin retry case) are copied into the backing values, so the
            // restore below keeps the locked host and port instead of reverting them. The host is
            // bracketed the same way as in OK.
            if (this.Control_TextBox_HostName.IsEnabled == false)
            {
                string host = this.Control_TextBox_HostName.Text;
                if (host.IndexOf(":") != -1)
                {
                    host = "[" + host + "]";
                }

                this.hostName = host;
            }

            if (this.Control_CommonControl_PortNumber.IsEnabled == false)
            {
                this.portNumber = this.Control_CommonControl_PortNumber.Text;
            }

            // HostName keeps IPv6 hosts bracketed, so the brackets are removed again for display,
            // for example "[1::2]" shows as "1::2".
            if (this.HostName.StartsWith("[") && this.HostName.EndsWith("]"))
            {
                this.Control_TextBox_HostName.Text = this.HostName.TrimStart(new char[] { '[' }).TrimEnd(new char[] { ']' });
            }
            else
            {
                this.Control_TextBox_HostName.Text = this.HostName;
            }
             
            if (this.Control_CheckBox_IsUseSSL.Visibility != Visibility.Collapsed)
                this.Control_CheckBox_IsUseSSL.IsChecked = this.IsUseSSL;
            // The remaining fields return to the last accepted values, or in non-proxy mode to the
            // values from the source URI. UserName and Password are null until an OK has
            // succeeded.
            this.Control_CommonControl_PortNumber.Text = this.PortNumber;
            this.Control_TextBox_UserName.Text = this.UserName;
            this.Control_PasswordBox_Password.Password = this.Password;

            this.Control_TextBox_ProxyUserName.Text = this.ProxyUserName;
            this.Control_PasswordBox_ProxyPassword.Password = this.ProxyPassword;

            // Hides the control, then reports cancellation with false.
            this.Close();
            if (null != this.Closed)
            {
                this.Closed(false, new EventArgs());
            }
        }

        /// <summary>
        /// Login control size change event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_UserControl_LoginControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (IsWindowCentering && Visibility == Visibility.Visible)
            {
                // The margin places the control's center on the viewport center, which assumes the
                // control is laid out from the parent's top-left corner. With center (500,400) and
                // a 300x200 control, the margin is (350,300); negative results are clamped to 0.
                double left = Math.Max(currentViewCenterTick.Left - ActualWidth / 2, 0);
                double top = Math.Max(currentViewCenterTick.Top - ActualHeight / 2, 0);
                Margin = new Thickness(left, top, 0, 0);
            }
        }

        /// <summary>
        /// Login control Visibility change event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_UserControl_LoginControl_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Runs the same centering as the size handler when the control becomes visible. The
            // Visibility check skips the event raised on hiding.
            if (IsWindowCentering && Visibility == Visibility.Visible)
            {
                double left = Math.Max(currentViewCenterTick.Left - ActualWidth / 2, 0);
                double top = Math.Max(currentViewCenterTick.Top - ActualHeight / 2, 0);
                Margin = new Thickness(left, top, 0, 0);
            }
        }

        /// <summary>
        /// Handle Parent's ScrollChanged event raised when the current view has changed
        /// </summary>
        /// <param name="sender">The parent ScrollViewer which hosts this control (should not be null)</param>
        /// <param name="e">ScrollChangedEventArgs</param>
        public void ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Public so the host can subscribe it to its ScrollViewer's ScrollChanged event; any
            // other sender is ignored.
            if (sender == null || !(sender is ScrollViewer))
            {
                return;
            }
            var viewer = (ScrollViewer)sender;
            // The center is measured in content coordinates: with HorizontalOffset 100 and
            // ViewportWidth 800, Left is 500. It is stored even while the control is hidden or
            // centering is off, so the next show uses the latest viewport.
            currentViewCenterTick = new Thickness(viewer.HorizontalOffset + viewer.ViewportWidth / 2,
                                                  viewer.VerticalOffset + viewer.ViewportHeight / 2, 0, 0);

            if (IsWindowCentering && Visibility == Visibility.Visible)
            {
                double left = Math.Max(currentViewCenterTick.Left - ActualWidth / 2, 0);
                double top = Math.Max(currentViewCenterTick.Top - ActualHeight / 2, 0);
                Margin = new Thickness(left, top, 0, 0);
            }
        }

        /// <summary>
        /// Proxt auth toggle button change event.
        /// </summary>
        /// <param name="sender">Object that caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_ToggleButton_ProxyAuth_Checked(object sender, RoutedEventArgs e)
        {
            // The proxy panel follows the toggle state. Hidden keeps its layout space, so the
            // panel does not resize when toggled.
            if (this.Control_ToggleButton_ProxyAuth.IsChecked == true)
            {
                this.Control_StackPanel_ProxyAuthContents.Visibility = Visibility.Visible;
            }
            else
            {
                this.Control_StackPanel_ProxyAuthContents.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Password text box GotFocus event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_TextBox_Password_GotFocus(object sender, RoutedEventArgs e)
        {
            // The kept password is stashed and the box cleared before the box takes focus. The
            // PasswordBox is made visible first because a hidden element cannot take focus, and
            // its GotFocus then subscribes PasswordChanged, so this clearing is not counted as an
            // edit.
            this.passwordText = this.Control_PasswordBox_Password.Password;
            this.Control_PasswordBox_Password.Password = string.Empty;
            this.Control_PasswordBox_Password.Visibility = Visibility.Visible;
            this.Control_PasswordBox_Password.Focus();
            this.Control_TextBox_Password.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Password box GotFocus event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_Password_GotFocus(object sender, RoutedEventArgs e)
        {
            // Editing is tracked only while the box has focus, so changes made in code, such as
            // clearing or restoring it, do not set isChangedPassword.
            this.Control_PasswordBox_Password.PasswordChanged += new RoutedEventHandler(this.Control_PasswordBox_Password_PasswordChanged);
        }

        /// <summary>
        /// Password box LostFocus event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_Password_LostFocus(object sender, RoutedEventArgs e)
        {
            // Removal matches the handler added on focus, because delegates with the same target
            // and method compare equal.
            this.Control_PasswordBox_Password.PasswordChanged -= new RoutedEventHandler(this.Control_PasswordBox_Password_PasswordChanged);
            // When nothing was typed, the stashed password is put back and, if it is non-empty,
            // the TextBox is shown over it again. After a real edit the typed value stays.
            if (this.isChangedPassword == false)
            {
                this.Control_PasswordBox_Password.Password = this.passwordText;
                if (string.IsNullOrEmpty(this.Control_PasswordBox_Password.Password) == false)
                {
                    this.Control_PasswordBox_Password.Visibility = Visibility.Hidden;
                    this.Control_TextBox_Password.Visibility = Visibility.Visible;
                }
            }

            // The stash is emptied on every focus loss.
            this.passwordText = string.Empty;
        }

        /// <summary>
        /// Password box password changed event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Raised only while subscribed, that is, while the box has focus.
            this.isChangedPassword = true;
        }

        /// <summary>
        /// Proxy password text box GotFocus event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_TextBox_ProxyPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Proxy counterpart of the password hand-over: stash, clear, show and focus the real
            // box, then hide the TextBox.
            this.proxyPasswordText = this.Control_PasswordBox_ProxyPassword.Password;
            this.Control_PasswordBox_ProxyPassword.Password = string.Empty;
            this.Control_PasswordBox_ProxyPassword.Visibility = Visibility.Visible;
            this.Control_PasswordBox_ProxyPassword.Focus();
            this.Control_TextBox_ProxyPassword.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Proxy password box GotFocus event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_ProxyPassword_GotFocus(object sender, RoutedEventArgs e)
        {
            // Tracks proxy password edits only while the box has focus.
            this.Control_PasswordBox_ProxyPassword.PasswordChanged += new RoutedEventHandler(this.Control_PasswordBox_ProxyPassword_PasswordChanged);
        }

        /// <summary>
        /// Proxy password box LostFocus event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_ProxyPassword_LostFocus(object sender, RoutedEventArgs e)
        {
            // Unsubscribes, then restores the stashed proxy password when nothing was typed,
            // showing the TextBox again when it is non-empty.
            this.Control_PasswordBox_ProxyPassword.PasswordChanged -= new RoutedEventHandler(this.Control_PasswordBox_ProxyPassword_PasswordChanged);
            if (this.isChangedProxyPassword == false)
            {
                this.Control_PasswordBox_ProxyPassword.Password = this.proxyPasswordText;
                if (string.IsNullOrEmpty(this.Control_PasswordBox_ProxyPassword.Password) == false)
                {
                    this.Control_PasswordBox_ProxyPassword.Visibility = Visibility.Hidden;
                    this.Control_TextBox_ProxyPassword.Visibility = Visibility.Visible;
                }
            }

            // The proxy stash is emptied on every focus loss.
            this.proxyPasswordText = string.Empty;
        }

        /// <summary>
        /// Proxy password box password changed event handler.
        /// </summary>
        /// <param name="sender">Object tat caused the event occurs</param>
        /// <param name="e">Event data</param>
        private void Control_PasswordBox_ProxyPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Marks the proxy password as edited, so LostFocus keeps the typed value.
            this.isChangedProxyPassword = true;
        }
        #endregion
    }
}
