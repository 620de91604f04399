/*
 * Shows each attached USB storage device as a row with its live read and write speed, redrawn once
 * per second from a timer. The window owns a tray icon, the speed-up checkbox and three companion
 * windows (info, setting, message). The companions are resized, positioned, shown and hidden
 * together with the main window. A timer thread refreshes the device data and then hands the list
 * update to the UI thread. There, a cached list and the canvas children are kept in the same
 * order, so index i in one matches index i in the other. A window-message hook restores the window
 * when a second instance sends WM_SHOWAPP.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Timers;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.ComponentModel;
using System.Windows.Threading;
using System.Windows.Interop;
using SyvaNo.OverClock;
using SyvaNo.OverClock.ActiveX;
using Microsoft.Win32;

namespace USB_Speed_Up
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Every close path (tray Exit, Close button, startup error, Closed) disposes the tray icon
        /// so it leaves the notification area.
        /// </summary>
        public System.Windows.Forms.NotifyIcon notifyIcon;
        /// <summary>
        /// Used to marshal the timer callback onto the window's dispatcher, because the canvas can
        /// only be changed on the UI thread.
        /// </summary>
        private delegate void TimerDispatcherDelegate();
        /// <summary>
        /// This static lock serializes UpdateUSBDeviceList, which is the only code that changes
        /// tempUSBStorageInfo and the canvas rows.
        /// </summary>
        private static object locker = new object();
        /// <summary>
        /// Stays false while the constructor sets the checkbox from the current state, so the
        /// Checked and Unchecked handlers do not call SetOptimize during setup.
        /// </summary>
        private bool bInit = false;

        /// <summary>
        /// The companion windows are created with the main window and only hidden and shown
        /// afterwards. Their bInfo/bSetting/bMsg flags record whether the user opened them, so that
        /// restore can show them again.
        /// </summary>
        public SettingWindow setting = new SettingWindow();
        public InfoWindow info = new InfoWindow();
        public MsgWindow Msg = new MsgWindow();

        /// <summary>
        /// This is a cached copy of the device list. Entry i always describes the row at
        /// Cv_Application_Childs.Children[i].
        /// </summary>
        private List<Storage_info> tempUSBStorageInfo = new List<Storage_info>();
        private System.Timers.Timer AppTimer;
        //*********************************************************************************************
        //** Method
        //****************/
        //*********************************************************************************************
        #region Method
        //*********************************************************************************************
        //  Name        : MainWindow(public Constructor)
        //  Description : MainWindow Constructor, Initialize MainWindow 
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        public MainWindow()
        {
            InitializeComponent();
            this.Title = App.sAppTitleName;

            // The tray icon, display handler, message hook, timer and gadget setup are made only
            // when startup recorded no error. Otherwise Window_Loaded reports the error and closes
            // the window.
            if ((App.ErrorCode.PELRAVEL_ERR_NOTHING == App.iStartupError))
            {
                // The handler is static, so it is removed again in Window_Closed.
                SystemEvents.DisplaySettingsChanged += new EventHandler(SystemEvents_DisplaySettingsChanged);

                notifyIcon = new System.Windows.Forms.NotifyIcon();
                notifyIcon.BalloonTipText = App.sAppTitleName;
                notifyIcon.Text = App.sAppTitleName;

                // The icon path comes from a resource string and must be a pack URI that
                // GetResourceStream can resolve.
                System.IO.Stream iconStream = Application.GetResourceStream(new Uri(((string)FindResource("Str_Icon_Path")))).Stream;
                notifyIcon.Icon = new System.Drawing.Icon(iconStream);

                System.Windows.Forms.ContextMenu cm;
                cm = new System.Windows.Forms.ContextMenu();

                System.Windows.Forms.MenuItem menuItemExit = new System.Windows.Forms.MenuItem();
                // The menu Index values 0 and 1 are how notifyIconMenuItem_Click tells Exit from
                // Show, so they must not change.
                menuItemExit.Index = 0;
                menuItemExit.Text = (string)FindResource("Str_ti_Exit");
                menuItemExit.Click += new System.EventHandler(this.notifyIconMenuItem_Click);
                cm.MenuItems.Add(menuItemExit);

                System.Windows.Forms.MenuItem menuItemShow = new System.Windows.Forms.MenuItem();
                menuItemShow.Index = 1;
                menuItemShow.Text = (string)FindResource("Str_ti_Show");
                menuItemShow.Click += new System.EventHandler(this.notifyIconMenuItem_Click);
                cm.MenuItems.Add(menuItemShow);

                notifyIcon.ContextMenu = cm;
                notifyIcon.Visible = true;
                // A balloon tip shows only once the icon is visible.
                notifyIcon.ShowBalloonTip(1000);
                notifyIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDouble_Click);
                // The message hook can be added only once the window has an HWND, which first
                // exists at SourceInitialized.
                SourceInitialized += MainWindow_SourceInitialized;

                // System.Timers.Timer raises Elapsed on a thread-pool thread every 1000 ms. The
                // interval is set a second time below to the same value.
                AppTimer = new System.Timers.Timer(1000.0);
                AppTimer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
                this.AppTimer.Interval = 1000;
                AppTimer.Enabled = true;

                // Prepare operation on gadget. 
                if (!App.ActiveXObj.SYSTEM.Monitor)
                {
                    // Monitoring is switched on if it is off. The Exit and Closed paths switch it
                    // off again only when optimization is not enabled.
                    App.ActiveXObj.SYSTEM.SetMonitor(true);
                }

                // The checkbox mirrors the current optimization state. Because bInit is still
                // false, the resulting Checked or Unchecked event changes nothing.
                if (App.ActiveXObj.USB.Optimize)
                {
                    ch_Speed_Up_Control.IsChecked = true;
                }
                else
                {
                    ch_Speed_Up_Control.IsChecked = false;
                }


                // From here on, checkbox changes made by the user reach SetOptimize.
                bInit = true;
            }

        }
        //*********************************************************************************************
        //  Name        : MainWindow_SourceInitialized(Event Handler)
        //  Description : Hook of windows message. 
        //  INPUT       : object sender : 
        //              : EventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        #region MainWindow_SourceInitialized

        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            // A resolution or DPI change recomputes the scale and moves all three windows.
            DisplayChangeUpdateUISize();
        }

        private void OnTimedEvent(Object sender, EventArgs e)
        {

            // Storage data is refreshed on the timer thread. Dispatcher.Invoke then waits until
            // the UI thread has rebuilt the rows, so runs do not overlap through this path.
            App.ActiveXObj.USB.Update(SyvaNo.OverClock.ActiveX.method.XUSB.UpdateType.UPDATE_TYPE_STORAGE);
            this.Dispatcher.Invoke(DispatcherPriority.Normal, new TimerDispatcherDelegate(this.UpdateUSBDeviceList));
        }

        /// <summary>
        /// The update works in three passes. First it removes rows whose disk_index is gone, then
        /// it updates or appends rows, then it lays out all rows. For example, cached [A, B] and
        /// current [B, C] gives: A removed, B's speeds updated, C appended, rows at top 0 and 46,
        /// and canvas height 92.
        /// </summary>
        private void UpdateUSBDeviceList()
        {
            lock (locker)
            {
                for (int i = 0; i < tempUSBStorageInfo.Count(); i++)
                {
                    bool bFind = false;
                    for (int j = 0; j < App.ActiveXObj.USB.Storages.Count(); j++)
                    {
                        if (App.ActiveXObj.USB.Storages.ElementAt(j).disk_index == tempUSBStorageInfo.ElementAt(i).disk_index)
                        {
                            bFind = true;
                        }
                    }

                    if (!bFind)
                    {
                        tempUSBStorageInfo.RemoveAt(i);
                        // The canvas row is removed at the same index so the list and the canvas
                        // stay in step.
                        Cv_Application_Childs.Children.RemoveAt(i);
                        // The next row has moved up to i: look at it again.
                        i--;
                    }
                }

                // Matching is by disk_index. Each cached entry with the same disk_index takes the
                // new read and write values; a device with no match becomes a new row.
                for (int i = 0; i < App.ActiveXObj.USB.Storages.Count(); i++)
                {
                    bool bFind = false;
                    for (int j = 0; j < tempUSBStorageInfo.Count(); j++)
                    {
                        if (App.ActiveXObj.USB.Storages.ElementAt(i).disk_index == tempUSBStorageInfo.ElementAt(j).disk_index)
                        {
                            tempUSBStorageInfo.ElementAt(j).read = (App.ActiveXObj.USB.Storages.ElementAt(i).read);
                            tempUSBStorageInfo.ElementAt(j).write = (App.ActiveXObj.USB.Storages.ElementAt(i).write);
                            bFind = true;
                        }
                    }
                    if (!bFind)
                    {
                        // Add a new Storage Device.
                        tempUSBStorageInfo.Add(App.ActiveXObj.USB.Storages.ElementAt(i));
                        // A new row shows only the device name here. Its speeds are filled in by
                        // the layout pass below.
                        UC_List_USB_Device device = new UC_List_USB_Device();
                        device.tk_Device_Name.Text = App.ActiveXObj.USB.Storages.ElementAt(i).name;
                        Cv_Application_Childs.Children.Add(device);
                    }
                }

                // The layout pass casts every canvas child to UC_List_USB_Device and uses
                // tempUSBStorageInfo at the same index, which relies on both collections having
                // the same count and order.
                for (int i = 0; i < Cv_Application_Childs.Children.Count; i++)
                {
                    ((UC_List_USB_Device)Cv_Application_Childs.Children[i]).tk_Device_Read_Speed.Text = UnitConvert(tempUSBStorageInfo.ElementAt(i).read);
                    ((UC_List_USB_Device)Cv_Application_Childs.Children[i]).tk_Device_Write_Speed.Text = UnitConvert(tempUSBStorageInfo.ElementAt(i).write);
                    ((UC_List_USB_Device)Cv_Application_Childs.Children[i]).Margin = new Thickness(0, 46 * i, 0, 0);
                    ((UC_List_USB_Device)Cv_Application_Childs.Children[i]).Visibility = System.Windows.Visibility.Visible;
                }

                // The canvas grows with the rows, for example 3 rows give a height of 138. With no
                // devices the height is 0.
                Cv_Application_Childs.Height = Cv_Application_Childs.Children.Count * 46;
            }

        }

        /// <summary>
        /// Uses decimal units (1000, not 1024). The range checks use integer division, and the
        /// shown value uses double division. For example, 1,500,000 gives 1500 KB (not below 1000)
        /// and then 1 MB (below 1000), so "1.5 MB/s". A value of 999 gives "999.0 B/s".
        /// </summary>
        private string UnitConvert(ulong _uBytes)
        {
            string sResult;

            if (_uBytes < 1000)
            {
                sResult = string.Format("{0:0.0} B/s", _uBytes);
            }
            else if (_uBytes / 1000 < 1000)
            {
                sResult = string.Format("{0:0.0} KB/s", _uBytes / (double)1000);
            }
            else if (_uBytes / 1000000 < 1000)
            {
                sResult = string.Format("{0:0.0} MB/s", _uBytes / (double)1000000);
            }
            else if (_uBytes / 1000000000 < 1000)
            {
                sResult = string.Format("{0:0.0} GB/s", _uBytes / (double)1000000000);
            }
            else
            {
                sResult = string.Format("{0:0.0} TB/s", _uBytes / (double)1000000000000);
            }

            return sResult;
        }

        private void MainWindow_SourceInitialized(object sender, EventArgs e)
        {
            System.Windows.Interop.WindowInteropHelper helper = new System.Windows.Interop.WindowInteropHelper((Window)sender);


            System.Windows.Interop.HwndSource source = System.Windows.Interop.HwndSource.FromHwnd(helper.Handle);
            // WndProc sees every message sent to the main window's HWND.
            source.AddHook(WndProc);
        }
        #endregion



        //*********************************************************************************************
        //  Name        : WndProc(Event Handler)
        //  Description : Hook of windows message. 
        //  INPUT       : IntPtr hwnd    :
        //              : Int32  msg     : Message windows id.
        //              : IntPtr wParam  : Addition message information.
        //              : IntPtr lParam  : Addition message information.
        //              : ref bool handled  :
        //  OUTPUT      : IntPtr
        //*********************************************************************************************
        #region Protected Function
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_SHOWAPP is acted on only while the window is minimized. The hook always returns
            // zero and never sets handled, so the message also reaches normal processing.
            if (msg == App.WM_SHOWAPP)
            {
                if (this.WindowState == System.Windows.WindowState.Minimized)
                {
                    this.Show();
                    this.WindowState = System.Windows.WindowState.Normal;
                    // A companion is shown again only if its flag says the user had it open.
                    // Topmost is set either way.
                    if (info.bInfo)
                    {
                        info.Show();
                    }
                    info.Topmost = true;

                    if (setting.bSetting)
                    {
                        setting.Show();
                    }
                    setting.Topmost = true;
                }
            }
            return IntPtr.Zero;
        }
        #endregion



        //*********************************************************************************************
        //  Name        : notifyIconMenuItem_Click(Event Handler)
        //  Description : Operate when user select "Exit" or "Show" tray menu item. 
        //  INPUT       : object sender : 
        //              : EventArgs e   : 
        //  OUTPUT      : void
        //*********************************************************************************************
        private void notifyIconMenuItem_Click(object sender, EventArgs e)
        {
            System.Windows.Forms.MenuItem menuItem = (System.Windows.Forms.MenuItem)sender;

            // Index 0 is Exit. Monitoring is switched off only when optimization is off, so an
            // enabled speed-up keeps monitoring running after the program exits.
            if (0 == menuItem.Index)
            {
                if (!App.ActiveXObj.USB.Optimize)
                {
                    App.ActiveXObj.SYSTEM.SetMonitor(false);
                }

                if (notifyIcon != null) notifyIcon.Dispose();

                // The companions are closed first, and Close then raises Window_Closed for the
                // rest of the teardown.
                info.Close();
                setting.Close();
                Msg.Close();
                Close();
            }
            else if (1 == menuItem.Index)
            {
                // Index 0 is Exit and index 1 is Show. Show restores the window and, like the
                // WM_SHOWAPP hook, brings back only the companions whose flags are set.
                this.Show();
                this.WindowState = System.Windows.WindowState.Normal;
                if (info.bInfo)
                {
                    info.Show();
                }
                info.Topmost = true;

                if (setting.bSetting)
                {
                    setting.Show();
                }
                setting.Topmost = true;

            }
        }


        //*********************************************************************************************
        //  Name        : notifyIcon_MouseDouble_Click(Event Handler)
        //  Description : Restore and move to top of screen. 
        //  INPUT       : object sender                       : 
        //              : System.EventArgs e                  : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        #region Tray Icon Event handler
        private void notifyIcon_MouseDouble_Click(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only a left double-click restores the window. Setting Normal from Minimized raises
            // Window_StateChanged, which also shows the flagged companions.
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                this.Show();
                this.WindowState = System.Windows.WindowState.Normal;
            }
        }
        #endregion

        //*********************************************************************************************
        //  Name        : System Event handler
        //  Description : User operate system
        //  INPUT       : object sender : 
        //              : StateChangedEventArgs e : RoutedEventArgs(from MSDN)
        //  OUTPUT. : void
        //*********************************************************************************************
        #region System event handler
        //*********************************************************************************************
        //  Name        : Window_MouseLeftButtonDown(Event Handler)
        //  Description : Move Main windows position. 
        //  INPUT       : object sender                       : 
        //              : System.Windows.RoutedEventArgs e    : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is valid only while the left button is down, which holds in this
            // MouseLeftButtonDown handler.
            this.DragMove();
        }

        #endregion
        #endregion


        //*********************************************************************************************
        //** Event
        //****************/
        //*********************************************************************************************
        #region Event
        #region Window define event
        #region Window Option Bar & Information Click
        //*********************************************************************************************
        //  Name        : bt_About_Click(Event Handler)
        //  Description : Operate when user select "ABOUT" button. 
        //  INPUT       : object sender : 
        //              : RoutedEventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void bt_About_Click(object sender, RoutedEventArgs e)
        {
            // The button toggles the info window. The bInfo flag tracks the user's choice so that
            // minimize and restore keep it.
            if (!info.bInfo)
            {
                info.Show();
                info.bInfo = true;
                info.Topmost = true;
            }
            else
            {
                info.Hide();
                info.bInfo = false;
            }
        }
        //*********************************************************************************************
        //  Name        : bt_Minimize_Click(Event Handler)
        //  Description : Operate when user select "Minimize" button. 
        //  INPUT       : object sender : 
        //              : RoutedEventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void bt_Minimize_Click(object sender, RoutedEventArgs e)
        {
            // Minimizing raises Window_StateChanged, which hides the main window and every open
            // companion, leaving only the tray icon.
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        //*********************************************************************************************
        //  Name        : bt_Close_Click(Event Handler)
        //  Description : Operate when user select "Close" button. 
        //  INPUT       : object sender : 
        //              : RoutedEventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void bt_Close_Click(object sender, RoutedEventArgs e)
        {
            // This uses the same teardown as tray Exit but skips the monitor check here;
            // Window_Closed, raised by Close, applies it.
            if (notifyIcon != null) notifyIcon.Dispose();

            info.Close();
            setting.Close();
            Msg.Close();
            Close();
        }
        #endregion


        //*********************************************************************************************
        //  Name        : Window_Loaded(Event Handler)
        //  Description : Adjust window size and report startup errors. 
        //  INPUT       : object sender : 
        //              : RoutedEventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The size and position are computed before any error is reported, so even an error
            // run lays out its window.
            DisplayChangeUpdateUISize();

            // Process for startup error.
            if ((App.ErrorCode.PELRAVEL_ERR_NOTHING != App.iStartupError))
            {
                // The language error uses fixed English text instead of a resource lookup like the
                // other branches. An error code that matches no branch shows no message but still
                // closes the window.
                if (App.ErrorCode.PELRAVEL_ERR_LANG_NOT_FIND == App.iStartupError)
                {
                    MessageBox.Show("The language resource not find.", App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_RESOURCE_NOT_FIND == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_Resource_not_find")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_SCREEN_RESOLUTION_NOT_SUPPORT == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_Screen_resolution_not_support")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_OS_NOT_SUPPORT == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_OS_not_support")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_API_NOT_SUPPORT == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_API_not_support")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_API_NOT_COMPATIBLE == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_API_not_compatible")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_API_NOT_FIND == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_API_not_find")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_PLATFORM_NOT_SUPPORT == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_Platform_not_support")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_UNKNOWN_OS == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_Unknown_OS")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                else if (App.ErrorCode.PELRAVEL_ERR_NO_CONNECTIONS_AVAILABLE == App.iStartupError)
                {
                    MessageBox.Show(((string)FindResource("Str_msg_No_connections_available")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // After any startup error the window tears itself down the same way the Close
                // button does.
                if (notifyIcon != null) notifyIcon.Dispose();

                info.Close();
                setting.Close();
                Msg.Close();

                Close();
            }
            else
            {
                // Mini mode minimizes the window once, at first load, and then clears the flag so
                // later loads show the window normally.
                if (App.bMiniMode)
                {
                    this.WindowState = System.Windows.WindowState.Minimized;
                    App.bMiniMode = false;
                }
            }
        }

        #endregion


        //*********************************************************************************************
        //  Name        : Window_Activated , Window_StateChanged (Event Handler)
        //  Description : While situation occur , it will be exec.
        //  INPUT       : object sender : 
        //              : System.EventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        #region Window auto show/hide setting window & Info window
        private void Window_Activated(object sender, EventArgs e)
        {
            // Each activation calls Show so a hidden main window becomes visible again.
            this.Show();
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            // Minimizing hides the main window too, so the program is reachable only through the
            // tray icon or WM_SHOWAPP.
            if (this.WindowState == System.Windows.WindowState.Minimized)
            {
                this.Hide();
                if (info.bInfo)
                {
                    info.Hide();
                }
                if (setting.bSetting)
                {
                    setting.Hide();
                }
                // The message window follows the same rule through its bMsg flag, which MsgWindow
                // clears when its close button hides it.
                if (Msg.bMsg)
                {
                    Msg.Hide();
                }
            }
            else
            {
                // On any non-minimized state, the main window and each flagged companion are shown
                // and made topmost.
                this.Show();
                if (info.bInfo)
                {
                    info.Show();
                    info.Topmost = true;
                }
                if (setting.bSetting)
                {
                    setting.Show();
                    setting.Topmost = true;
                }
                if (Msg.bMsg)
                {
                    Msg.Show();
                    Msg.Topmost = true;
                }
            }
        }
        #endregion


        //*********************************************************************************************
        //  Name        : bt_Set_Click(Event Handler)
        //  Description : Operate when user select "Setting" button. 
        //  INPUT       : object sender : 
        //              : System.EventArgs e   : RoutedEventArgs(from MSDN)
        //  OUTPUT      : void
        //*********************************************************************************************
        private void bt_Set_Click(object sender, RoutedEventArgs e)
        {
            // Like the About button, this toggles the setting window and records the choice in
            // bSetting.
            if (!setting.bSetting)
            {
                setting.Show();
                setting.bSetting = true;
                setting.Topmost = true;
            }
            else
            {
                setting.Hide();
                setting.bSetting = false;
            }
        }
        #endregion

        //*********************************************************************************************
        //  Name        : DisplayChangeUpdateUISize
        //  Description : When occurring display change, adjust system windows response/form and re-position. 
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        private void DisplayChangeUpdateUISize()
        {
            // The DPI is re-read from this window, but dScaling is kept from startup. Only the
            // window sizes follow it, while the positions use the new dDPI.
            App.GetResolutionAndDpi(this);

            // Update MainWindow scaling.
            MainViewBox.Width = App.MainWindowViewSize.Width * App.dScaling;
            MainViewBox.Height = App.MainWindowViewSize.Height * App.dScaling;

            // Set Main Window position.
            Left = (System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width / App.dDPI) - MainViewBox.Width;
            Top = (System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height / App.dDPI) - MainViewBox.Height;

            // Update InfoWindow scaling.
            info.InfoViewBox.Width = App.InfoWindowViewSize.Width * App.dScaling;
            info.InfoViewBox.Height = App.InfoWindowViewSize.Height * App.dScaling;

            // The companions are centred over the main window. For example, a main width of 400
            // and an info width of 300 put info.Left 50 units to the right of Left.
            info.Left = Left + ((MainViewBox.Width - info.InfoViewBox.Width) / 2.0);
            info.Top = Top + ((MainViewBox.Height - info.InfoViewBox.Height) / 2.0);

            // Update SettingWindow scaling.
            setting.SettingViewBox.Width = App.SettingWindowViewSize.Width * App.dScaling;
            setting.SettingViewBox.Height = App.SettingWindowViewSize.Height * App.dScaling;

            setting.Left = Left + ((MainViewBox.Width - setting.SettingViewBox.Width) / 2.0);
            setting.Top = Top + ((MainViewBox.Height - setting.SettingViewBox.Height) / 2.0);
        }

        /// <summary>
        /// After asking for optimization, the result is read back. If it did not take effect, the
        /// box is unchecked, and that raises Unchecked, which (bInit being true) calls
        /// SetOptimize(false).
        /// </summary>
        private void ch_Speed_Up_Control_Checked(object sender, RoutedEventArgs e)
        {
            if (bInit)
            {
                App.ActiveXObj.USB.SetOptimize(true);
                if (!App.ActiveXObj.USB.Optimize)
                {
                    System.Windows.MessageBox.Show(((string)FindResource("Str_msg_usb_speed_up_enable_failed")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ch_Speed_Up_Control.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// This mirrors the Checked handler. If the disable does not take effect, rechecking the
        /// box raises Checked, which calls SetOptimize(true) again.
        /// </summary>
        private void ch_Speed_Up_Control_Unchecked(object sender, RoutedEventArgs e)
        {
            if (bInit)
            {
                App.ActiveXObj.USB.SetOptimize(false);
                if (App.ActiveXObj.USB.Optimize)
                {
                    System.Windows.MessageBox.Show(((string)FindResource("Str_msg_usb_speed_up_disable_failed")), App.sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    ch_Speed_Up_Control.IsChecked = true;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // This applies the same monitor rule as the tray Exit item. ActiveXObj is null when a
            // startup error stopped before the service check.
            if (App.ActiveXObj != null && !App.ActiveXObj.USB.Optimize)
            {
                App.ActiveXObj.SYSTEM.SetMonitor(false);
            }

            if (notifyIcon != null) notifyIcon.Dispose();
            // The polling timer and the static display handler would keep running and keep this
            // window referenced.
            if (AppTimer != null) AppTimer.Dispose();
            SystemEvents.DisplaySettingsChanged -= SystemEvents_DisplaySettingsChanged;

            // Closing the companions here also covers close paths that do not go through the tray
            // menu or the Close button.
            info.Close();
            setting.Close();
            Msg.Close();
            Close();
        }
    }


}
