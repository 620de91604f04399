/*
 * Starts the program as a single instance, then sets up the shared localization, font and layout
 * values that the windows read through App. The constructor looks for the command window and the
 * main window by title. If both exist, it sends a show request over a named pipe to the running
 * copy, brings that window forward and shuts down. Otherwise it opens the pipe server and creates
 * the main window through Setup. It then loads the language resources, picks font sizes and view
 * sizes, and reads the screen DPI. From these it computes the static scale factor that MainWindow
 * later uses to size and place every window.
 */
using System;
using System.Timers;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Linq;
using System.IO.Pipes;
using System.Text;
using System.Windows;
using System.Security.Principal;
using System.Runtime.InteropServices;
using System.Management;
using SyvaNo.OverClock;
using SyvaNo.OverClock.ActiveX;
using SyvaNo.OverClock.Language;
using Microsoft.Win32;

namespace USB_Speed_Up
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        //*********************************************************************************************
        //  Name        : App
        //  Description : App Constructor, Initialize global variables (for APP).
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        public App()
        {
            // No startup error is recorded unless the command window is missing. MainWindow runs
            // its tray, timer and hardware setup only while this is PELRAVEL_ERR_NULL.
            iStartupError = ErrorCode.PELRAVEL_ERR_NULL;

            // Stays null until the localization object reports the system default locale, which
            // later picks the font scale.
            string locRecommendCulture = null;
            double dDefaultFontSize,dDefaultComboBoxHeight, dHScale, dVScale, dResolutionRatio;
            IntPtr pCmdWindow, pAppWindow;

            //Finding App WINODW is exist. If find, quit this instance.
            pCmdWindow = FindWindow(null, _sCmdWindowName);
            // Without the command window the instance records RESOURCE_NOT_FIND and skips both the
            // pipe and Setup, so no main window is created on this path.
            if (pCmdWindow == IntPtr.Zero)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_RESOURCE_NOT_FIND;
            }
            else if ((IntPtr)0 == FindWindow(null, _sWindowName))
            {
                // The pipe permission is set before the server stream is created; pipeSecurity is
                // then passed to that stream.
                PELRAVELRuntime.PELRAVELSetServerPermission(_sPipeName);
                // The server is inbound only, allows one instance and uses byte mode with
                // asynchronous I/O and 4096-byte buffers. A second copy therefore acts as the
                // client below and cannot open another server of the same name.
                PipeServer = new NamedPipeServerStream(_sPipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 4096, 4096, pipeSecurity);
                // Reading runs on its own thread so the blocking pipe wait does not stall this
                // constructor or the UI thread.
                PipeServerThread = new System.Threading.Thread(ListeningData);
                PipeServerThread.Start();
                // Setup runs only in the first-instance branch, so only this process owns a
                // MainWindow.
                Setup();
            }
            else
            {
                // This is the second-instance path: it opens a write-only client to the running
                // copy's pipe.
                PipeClient = new NamedPipeClientStream(".", _sPipeName, PipeDirection.Out,PipeOptions.None);
                // WM_SHOWAPP is stored at the start of the array, and the array's first four bytes
                // are then rebuilt into the 4-byte buffer that is written to the pipe.
                i32DataArray[0] = WM_SHOWAPP;
                byte[] buffer = BitConverter.GetBytes(BitConverter.ToInt32(i32DataArray, 0));
                // Connect with no timeout waits until the first instance's server accepts.
                PipeClient.Connect();
                PipeClient.Write(buffer, 0, 4);
                PipeClient.Dispose();
                pAppWindow = FindWindow(null, _sWindowName);
                // A minimized window is restored first, because bringing a minimized window to the
                // foreground alone would leave it iconic.
                if (IsIconic(pAppWindow))
                {
                    ShowWindowAsync(pAppWindow, SW_RESTORE);
                }
                SetForegroundWindow(pAppWindow);
                // The duplicate instance asks to exit once the existing window has been shown.
                Shutdown();
            }


            //// Locale string initialize
            try
            {
                // If localization cannot be created or cannot read the locale, the exception text
                // is shown and the constructor returns before any font, language or layout values
                // are set.
                XLocalString = new method.XLocalize(_pActiveX);
                locRecommendCulture = XLocalString.GetSystemDefaultLocale();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, _sAppTitleName, MessageBoxButton.OK, MessageBoxImage.Hand);
                Shutdown();
                return;
            }


            //Font & ComboBox height initialize
            dDefaultFontSize = double.Parse((string)App.Current.Resources["Db_DefaultFontSize"]);
            dDefaultComboBoxHeight = double.Parse((string)App.Current.Resources["Db_ComboBoxHeight"]);

            // The default locale keeps the stored sizes, and any other locale gets 70% of them.
            // For example, a 14.0 font becomes 9.8 and a 30.0 combo box height becomes 21.0.
            if (true == XLocalString.IsDefaultLocale(locRecommendCulture))
            {
                App.Current.Resources["Db_OptionFontSize"] = dDefaultFontSize;
                App.Current.Resources["Db_OptionComboBoxHeight"] = dDefaultComboBoxHeight;
            }
            else
            {
                App.Current.Resources["Db_OptionFontSize"] = dDefaultFontSize * 0.7;
                App.Current.Resources["Db_OptionComboBoxHeight"] = dDefaultComboBoxHeight * 0.7;
            }


            //Setting GUI Language Resource Dictionary
            rdLangDic = new ResourceDictionary();
            // The language dictionary is loaded from the named XAML file and merged into the
            // application resources, so windows can find its keys by resource lookup.
            XLocalString.SetGUILanguage(ref rdLangDic, "GUI_Language_HTN.xaml");
            Resources.MergedDictionaries.Add(rdLangDic);


            #region Setting from INI file

            // The aspect ratio of the primary screen picks the width variant. For example,
            // 1920/1080 ≈ 1.78 is above 1.65 and takes the narrow-unit branch, while 1280/1024 =
            // 1.25 does not.
            dResolutionRatio = SystemParameters.PrimaryScreenWidth / SystemParameters.PrimaryScreenHeight;

            if (dResolutionRatio > 1.65)
            {
                // Only the widths change here. Each height is kept for now and replaced at the end
                // of the constructor.
                MainWindowViewSize = new Size(NarrowScreenRatio_UnitSize, MainWindowViewSize.Height);
                InfoWindowViewSize = new Size(NarrowScreenRatio_UnitSize, InfoWindowViewSize.Height);
                SettingWindowViewSize = new Size(NarrowScreenRatio_UnitSize, SettingWindowViewSize.Height);

                App.Current.Resources["Db_SD_ViewBox_Width"] = NarrowScreenRatio_UnitSize;
                App.Current.Resources["Db_Setting_List_Title_Name_Width"] = 348.0;
                App.Current.Resources["Db_Setting_List_Content_Name_Width"] = 318.0;
            }


            // Default ViewBox Height value.
            mainwindow_Height = Double.Parse((string)App.Current.Resources["Db_Main_ViewBox_Height"]);
            info_Height = Double.Parse((string)App.Current.Resources["Db_SD_ViewBox_Height"]);
            setting_Height = Double.Parse((string)App.Current.Resources["Db_SD_ViewBox_Height"]);

            // When the count is positive, all three heights switch to the ShrinePiece resource
            // variants.
            if (iSCPM_EstimateShrinePiecesCount > 0)
            {
                mainwindow_Height = Double.Parse((string)App.Current.Resources["Db_Main_ShrinePiece_ViewBox_Height"]);
                info_Height = Double.Parse((string)App.Current.Resources["Db_SD_ShrinePiece_ViewBox_Height"]);
                setting_Height = Double.Parse((string)App.Current.Resources["Db_SD_ShrinePiece_ViewBox_Height"]);
            }
            #endregion



            // No window exists yet, so this overload takes the DPI from a screen Graphics alone.
            // For example, 144 DPI gives dDPI = 144 / 96 = 1.5.
            App.GetResolutionAndDpi();
            MainWindowViewSize = new Size(MainWindowViewSize.Width, mainwindow_Height);
            InfoWindowViewSize = new Size(InfoWindowViewSize.Width, info_Height);
            SettingWindowViewSize = new Size(SettingWindowViewSize.Width, setting_Height);
            // Only ScreenResolution.Width is cast to int before the division, so the result is
            // still a double. For example, a width of 1920 with a view width of 400 and dDPI 1.0
            // gives 4.8.
            dHScale = (int)App.ScreenResolution.Width / App.MainWindowViewSize.Width * App.dDPI;
            dVScale = (int)App.ScreenResolution.Height / App.MainWindowViewSize.Height * App.dDPI;
            // The smaller of the two factors is kept so the scaled view fits the screen in both
            // directions. For example, H = 4.8 and V = 1080 / 300 = 3.6 gives dScaling = 3.6.
            dScaling = (dHScale > dVScale) ? dVScale : dHScale;
        }


        //*********************************************************************************************
        //  Name        : Setup
        //  Description : Create an App Window. 
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        void Setup()
        {
            // MainWindow's constructor reads iStartupError and the App sizes, so it must run after
            // those are set.
            oMainWindow = new MainWindow();
            oMainWindow.Show();
            // The MINIMODE resource is unboxed to bool, so it must exist and hold a bool.
            // MainWindow reads this flag when it loads and clears it after minimizing once.
            bMiniMode = SetMiniMode();
        }


        //*********************************************************************************************
        //  Name        : SetMiniMode
        //  Description : Check and Confirm APP start mode. 
        //  INPUT       : void
        //  OUTPUT      : bool   (true  = MINI mode.)
        //*********************************************************************************************
        bool SetMiniMode()
        {
            bool bResult;

            // Check and Confirm APP start mode.
            bResult = (bool)App.Current.Resources["MINIMODE"];
            return bResult;
        }


        //*********************************************************************************************
        //  Name        : WndProc
        //  Description : Hook for Windows message processing.  
        //  INPUT       : UInt32   msg  : Windows message
        //                UIntPtr  wPar : Additional message information.
        //                IntPtr   lPar : Additional message information.
        //  OUTPUT      : bool   (true  = successful.)
        //*********************************************************************************************
        bool WndProc(UInt32 msg, UIntPtr wParam, IntPtr lParam)
        {
            bool bResult = false, bCheckMessage;
            // Each value is compared as raw bytes. The result is true only when msg equals
            // WM_SHOWAPP in all four bytes, wParam's low byte is 1, and lParam's three low bytes
            // match bytes 1–3 of 0x0001, which are zero on a little-endian machine.
            byte[] bytWmMsg = BitConverter.GetBytes(WM_SHOWAPP);
            byte[] bytMsg = BitConverter.GetBytes(msg);
            byte[] bytChk = BitConverter.GetBytes(0x0001);

            bCheckMessage = (bytMsg[0] == bytWmMsg[0]) && (bytMsg[1] == bytWmMsg[1]) && (bytMsg[2] == bytWmMsg[2]) && (bytMsg[3] == bytWmMsg[3]);

            if ((bytChk[0] == (byte)wParam) && (bytChk[1] == (byte)lParam) && (bytChk[2] == (byte)((long)lParam >> 8)) && (bytChk[3] == (byte)((long)lParam >> 16)) && (bCheckMessage))
            {
                bResult = true;
            }

            return bResult;
        }


        //*********************************************************************************************
        //  Name        : GetResolutionAndDpi
        //  Description : Get render info (resolution/dpi) from rendered hardware.  
        //  INPUT       : Window   wnd  : Add geistered window.
        //  OUTPUT      : void
        //*********************************************************************************************
        public static void GetResolutionAndDpi(Window wnd)
        {
            PresentationSource source;
            System.Drawing.Graphics graphics;
            System.Windows.Media.Matrix transform;

            // This overload needs a window that already has a presentation source; it is used once
            // MainWindow exists.
            source = PresentationSource.FromVisual(wnd);
            transform = source.CompositionTarget.TransformToDevice;
            graphics = CreateGraphics();
            // The screen DPI is divided by the window's device transform and then by 96. For
            // example, 144 DPI with M11 = 1.5 gives 144 / 1.5 / 96 = 1.0.
            dDPI = graphics.DpiX / transform.M11 / 96;
            graphics.Dispose();
        }


        //*********************************************************************************************
        //  Name        : GetResolutionAndDpi
        //  Description : Get render info (resolution/dpi) from rendered hardware.  
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        public static void GetResolutionAndDpi()
        {
            System.Drawing.Graphics graphics;

            graphics = CreateGraphics();
            dDPI = graphics.DpiX / 96;
            graphics.Dispose();
        }

        //*********************************************************************************************
        //  Name        : CreateGraphics
        //  Description : Create screen graphics fonts  
        //  INPUT       : void
        //  OUTPUT      : System.Drawing.Graphics
        //*********************************************************************************************
        private static System.Drawing.Graphics CreateGraphics()
        {
            // Passing a zero handle gives a Graphics for the whole screen. Both
            // GetResolutionAndDpi overloads dispose it after reading DpiX.
            System.Drawing.Graphics screen = System.Drawing.Graphics.FromHwnd(IntPtr.Zero);
            return screen;
        }

        //*********************************************************************************************
        //  Name        : MouseMoveHandle
        //  Description : MouseMove before response  
        //  INPUT       : bool   : ture  = press mouse button.
        //                       : false = release Left mouse button or lose focus.
        //  OUTPUT      : void
        //*********************************************************************************************
        public void MouseMoveHandle(object sender, bool bPress)
        {
            // The sender is kept in formSender, and a move starts only while the button is
            // pressed. A release only updates formSender.
            formSender = (IInputElement)sender;

            if (bPress)
            {
                formSender.BeginMoveWindow();
            }
        }


        //*********************************************************************************************
        //  Name        : ListeningData
        //  Description : Receive data from other App isntances. 
        //  INPUT       : void
        //  OUTPUT      : void
        //*********************************************************************************************
        public void ListeningData()
        {
            
        }



        /********************************************/
        //  public enum
        /********************************************/
        public enum ErrorCode : uint
        {
            /// <summary>
            /// NULL is 0 and the other codes follow in order from 1 (LANG_NOT_FIND) to 10
            /// (UNKNOWN_OS). MainWindow.Window_Loaded maps these codes to message texts.
            /// </summary>
            PELRAVEL_ERR_NULL = 0,

            PELRAVEL_ERR_LANG_NOT_FIND, 
            PELRAVEL_ERR_RESOURCE_NOT_FIND, 
            PELRAVEL_ERR_NO_CONNECTIONS_AVAILABLE, 

            PELRAVEL_ERR_SCREEN_RESOLUTION_NOT_SUPPORT,
            PELRAVEL_ERR_OS_NOT_SUPPORT,
            PELRAVEL_ERR_API_NOT_SUPPORT,
            PELRAVEL_ERR_API_NOT_COMPATIBLE,
            PELRAVEL_ERR_API_NOT_FIND,
            PELRAVEL_ERR_PLATFORM_NOT_SUPPORT,
            PELRAVEL_ERR_UNKNOWN_OS
        };
    }
}
