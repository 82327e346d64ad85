/*
 * Provides a collapsible panel base for settings and status screen components. When Initialized
 * fires, it moves whatever content a derived control declared into an inner panel below a thin
 * border line, and puts a title toggle button above that panel. Checking or unchecking the toggle
 * shows or collapses the inner panel. Two dependency properties call the derived SetControlStatus,
 * but only once the control is initialized. Combo box drop-down changes in derived controls are
 * forwarded through a public delegate.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Selnevel.Common.Control
{
    /// <summary>
    /// 設定画面、ステータス画面のコンポーネント基底クラス
    /// </summary>
    public abstract class AdminControlBase : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Brush applied as the whole control's background in the constructor; the field is not
        /// static, so each instance creates its own.
        /// </summary>
        private readonly System.Windows.Media.SolidColorBrush BACKGROUND_COLOR =
                                          new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color() { A = 255, R = 0x32, G = 0x32, B = 0x32 }); // #FF323232

        /// <summary>
        /// Only the left and top edges get a half-unit line; the right and bottom thicknesses stay
        /// zero.
        /// </summary>
        private readonly System.Windows.Thickness BORDER_THICKNESS = new System.Windows.Thickness(0.5, 0.5, 0, 0);
        private readonly System.Windows.Media.SolidColorBrush BORDER_COLOR = 
                                          new System.Windows.Media.SolidColorBrush(new System.Windows.Media.Color() { A = 255, R = 0x79, G = 0x79, B = 0x79 }); // #FF797979 
        private const int FONT_SIZE = 12;

        /// <summary>
        /// コンボボックスのドロップダウンの状態を変更するデリゲート
        /// </summary>
        /// <param name="isOpen"></param>
        /// <remarks>ドロップダウンが開いているときはtrue</remarks>
        public delegate void ChangeComboBoxDropDownStateDelegate(bool isOpen);
        /// <summary>
        /// Left null by this class; Control_ComboBox_DropDownOpenedClosed calls it only when
        /// something has been assigned.
        /// </summary>
        public ChangeComboBoxDropDownStateDelegate ChangeComboBoxDropDownState;

        /// <summary>
        /// Placed first in the composed layout; its IsChecked value drives the contents panel's
        /// visibility and backs IsOpenControl.
        /// </summary>
        protected System.Windows.Controls.Primitives.ToggleButton Control_ToggleButton_Title = new System.Windows.Controls.Primitives.ToggleButton();
        /// <summary>
        /// Holds the border line followed by the derived control's original content, and is shown
        /// only while the title toggle is checked.
        /// </summary>
        private System.Windows.Controls.StackPanel Control_StackPanel_Contents = new System.Windows.Controls.StackPanel();

        public AdminControlBase()
        {
            // リソースの設定
            this.Resources = new ResourceDictionary();
            // The dictionary has to be loaded before the FindResource calls below, which read the
            // width and toggle style keys from it and throw if a key is not found.
            this.Resources.Source = new Uri(@"pack://application:,,,/CommonUI;component/CommonUI.xaml");

            // 背景色を黒色にする
            this.Background = this.BACKGROUND_COLOR;

            // コントロール共通の横幅を設定
            this.Width = (double)FindResource("CMN_Width_AdminControl");

            this.FontSize = FONT_SIZE;

            // Layout composition waits for Initialized so that content set from a derived
            // control's XAML already exists and can be moved.
            this.Initialized += UserControl_Initialized;

            // ----------------------------------------
            // ToggleButton
            // ----------------------------------------
            // ToggleButtonの「Control_ToggleButton_Title」の設定詳細
            //   Content          : 下記にセットする。
            //   Style            : ToggleButton_Detailスタイルを適用する  
            //   IsEnabled        : IsEnabledと連動
            //   IsChecked        : Control_StackPanel_ContentsのVisibilityをToggleで連動
            //   IsTabStop        : タブストップしない
            Control_ToggleButton_Title.Style = (Style)FindResource("ToggleButton_Detail");
            // Checked and Unchecked share one handler, which reads IsChecked itself, so a single
            // method covers both opening and closing.
            Control_ToggleButton_Title.Checked += Control_ToggleButton_Title_Checked;
            Control_ToggleButton_Title.Unchecked += Control_ToggleButton_Title_Checked;
            Control_ToggleButton_Title.IsTabStop = false;

            // ----------------------------------------
            // StackPanel
            // ----------------------------------------
            // StackPanelにBorderをいれて、下記に極太ラインを引く
            Control_StackPanel_Contents.Children.Add(new Border() { BorderThickness = BORDER_THICKNESS, BorderBrush = this.BORDER_COLOR });

            // 未設定時の初期値は下記。
            IsCheckedControlRight = true;
            // Changing from the default false to true fires the change callbacks, but
            // IsInitialized is still false inside the constructor, so they skip SetControlStatus
            // here.
            IsEnabledControl = true;
        }

        /// <summary>
        /// 継承先のサブビューで編集する部分です。
        /// </summary>
        protected abstract void SetControlStatus();
        #region プロパティ

        /// <summary>
        /// Reads and writes the title toggle's checked state; writing it fires Checked or
        /// Unchecked, which shows or collapses the contents panel.
        /// </summary>
        public bool IsOpenControl
        {
            /* ステータス画面にて、主照明、HDV6G/12G、オート設定、を常に表示状態とするためIsOpenControlを追加 **/
            get { return this.Control_ToggleButton_Title.IsChecked.Value; }
            set { this.Control_ToggleButton_Title.IsChecked = value; }
        }

        public static readonly DependencyProperty IsCheckedControlRightProperty =
            DependencyProperty.Register("IsCheckedControlRight", typeof(bool), typeof(AdminControlBase), new PropertyMetadata(OnIsCheckedControlRightChanged));

        public bool IsCheckedControlRight
        {
            get
            {
                return (bool)this.GetValue(IsCheckedControlRightProperty);
            }
            set
            {
                this.SetValue(IsCheckedControlRightProperty, value);
            }
        }

        /// <summary>
        /// IsCheckedControlRightが更新されたらSetControlStatusを実行します。
        /// </summary>
        /// <param name="d">AdminControlBase派生型</param>
        /// <param name="e">伝播イベントデータ</param>
        private static void OnIsCheckedControlRightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Before Initialized has fired, the toggle and contents panel are not yet composed
            // into the layout, so the status update is skipped.
            var control = d as AdminControlBase;
            if (control != null && control.IsInitialized)
            {
                control.SetControlStatus();
            }
        }

        public static readonly DependencyProperty IsEnabledControlProperty =
            DependencyProperty.Register("IsEnabledControl", typeof(bool), typeof(AdminControlBase), new PropertyMetadata(OnIsEnabledControlChanged));

        public bool IsEnabledControl
        {
            get
            {
                return (bool)this.GetValue(IsEnabledControlProperty);
            }
            set
            {
                this.SetValue(IsEnabledControlProperty, value);
            }
        }

        /// <summary>
        /// IsEnabledControlが更新されたらSetControlStatusを実行します。
        /// </summary>
        /// <param name="d">AdminControlBase派生型</param>
        /// <param name="e">伝播イベントデータ</param>
        private static void OnIsEnabledControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = d as AdminControlBase;
            if (control != null && control.IsInitialized)
            {
                control.SetControlStatus();
            }
        }
        #endregion

        /// <summary>
        /// Virtual so derived controls can extend it; an override that does not call the base skips
        /// the whole layout composition.
        /// </summary>
        protected virtual void UserControl_Initialized(object sender, EventArgs e)
        {
            if (this.Content != null)
            {
                // The declared content is detached from this control before being added to the
                // contents panel, because an element cannot have two parents; it ends up below the
                // border line added in the constructor.
                System.Windows.UIElement element = this.Content as System.Windows.UIElement;
                this.Content = null;
                Control_StackPanel_Contents.Children.Add(element);
            }

            // The new outer StackPanel stacks the title toggle above the contents panel.
            this.Content = new System.Windows.Controls.StackPanel();
            ((System.Windows.Controls.StackPanel)this.Content).Children.Add(Control_ToggleButton_Title);
            ((System.Windows.Controls.StackPanel)this.Content).Children.Add(Control_StackPanel_Contents);

            // No Checked or Unchecked event has fired yet, so this call with null arguments brings
            // the panel's visibility in line with the toggle's initial state; the handler ignores
            // both arguments.
            Control_ToggleButton_Title_Checked(null, null);
        }

        /// <summary>
        /// Control_StackPanel_ContentsのVisibilityをControl_ToggleButton_Titleに合わせて変更
        /// </summary>
        /// <param name="sender">ToggleButton(Control_ToggleButton_Title)</param>
        /// <param name="e">ルーティングされたイベントデータ</param>
        private void Control_ToggleButton_Title_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // A null IsChecked (indeterminate) is treated like unchecked and collapses the panel.
            Control_StackPanel_Contents.Visibility = Control_ToggleButton_Title.IsChecked == true ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// 継承先のコンボボックスのドロップダウン状態の変更を通知する
        /// </summary>
        /// <param name="sender">イベントソース</param>
        /// <param name="e">
        /// ルーティングされたイベントデータ
        /// Please use sender as 'System.Windows.Controls.ComboBox'
        /// </param>
        /// <remarks>ドロップダウン関連のイベントを拾えなかったらここにイベントを作る</remarks>
        /// <remarks>AdminControlBase類の継承先のコンボボックスはこの設計に則ります</remarks>
        protected void Control_ComboBox_DropDownOpenedClosed(object sender, EventArgs e)
        {
            // Derived classes wire both DropDownOpened and DropDownClosed here; senders that are
            // not combo boxes, or an unassigned delegate, are ignored, and otherwise
            // IsDropDownOpen is forwarded, true after opening and false after closing.
            var control = sender as System.Windows.Controls.ComboBox;

            if (control != null && ChangeComboBoxDropDownState != null)
            {
                ChangeComboBoxDropDownState(control.IsDropDownOpen);
            }
        }
    }
}
