/*
 * Starts the application as a single instance, then runs a chain of startup checks in
 * Application_Startup; each failed check records an error in iStartupError and returns at once.
 * The order is: claim the named mutex, merge the language, image and custom resource dictionaries,
 * check the screen width, classify the OS through GetOSVersion, match board data from
 * GetSMBIOSData against the model lists, read command-line switches, and finally create the shared
 * ActiveXObj and test its support level. The results sit in static fields that other windows read.
 * GetResolutionAndDpi fills dDPI and dScaling later, once a visual is on screen.
 */
using System;
using System.IO;
using System.Windows;
using System.Reflection;
using System.Windows.Media;
using System.Windows.Threading;
using System.Management;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Collections.Generic;
using SyvaNo.OverClock.ActiveX;
using method = SyvaNo.OverClock.ActiveX.method;

namespace USB_Speed_Up
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Mirrors the Win32 version structure filled by GetVersionEx, so field order and sizes
        /// must stay as they are. Of its results only wProductType is read, to tell workstation
        /// builds from server builds.
        /// </summary>
        private struct OSVERSIONINFOEX
        {
            public int dwOSVersionInfoSize;
            public int dwMajorVersion;
            public int dwMinorVersion;
            public int dwBuildNumber;
            public int dwPlatformId;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
            public string szCSDVersion;
            public short wServicePackMajor;
            public short wServicePackMinor;
            public short wSuiteMask;
            public byte wProductType;
            public byte wReserved;
        }

        /// <summary>
        /// Values of the structure's product-type byte. Only VER_NT_WORKSTATION is ever compared,
        /// so server and domain-controller systems match no branch in GetOSVersion.
        /// </summary>
        private enum OperatingSystemProductType : byte
        {
            VER_NT_WORKSTATION = 1,
            VER_NT_DOMAIN_CONTROLLER = 2,
            VER_NT_SERVER = 3
        }

        /// <summary>
        /// Numbered in release order, with each 64-bit code one above its 32-bit code, so
        /// Application_Startup can accept a supported range with two integer comparisons.
        /// </summary>
        public enum OperatingSystemCode
        {
            UNKNOWN = -1,
            WIN_2000 = 4,
            WIN_XP = 5,
            WIN_XP_64 = 6,
            WIN_VISTA = 7,
            WIN_VISTA_64 = 8,
            WIN_7 = 9,
            WIN_7_64 = 10,
            WIN_8 = 11,
            WIN_8_64 = 12,
            WIN_81 = 13,
            WIN_81_64 = 14,
            WIN_10 = 15,
            WIN_10_64 = 16,
        }

        /// <summary>
        /// Written to iStartupError by the startup checks; the zero value means every check so far
        /// has passed.
        /// </summary>
        public enum ErrorCode : uint
        {
            PELRAVEL_ERR_NOTHING = 0,
            PELRAVEL_ERR_LANG_NOT_FIND = 1,
            PELRAVEL_ERR_RESOURCE_NOT_FIND = 2,
            PELRAVEL_ERR_SCREEN_RESOLUTION_NOT_SUPPORT = 3,
            PELRAVEL_ERR_OS_NOT_SUPPORT = 4,
            PELRAVEL_ERR_API_NOT_SUPPORT = 5,
            PELRAVEL_ERR_API_NOT_COMPATIBLE = 6,
            PELRAVEL_ERR_API_NOT_FIND = 7,
            PELRAVEL_ERR_PLATFORM_NOT_SUPPORT = 8,
            PELRAVEL_ERR_UNKNOWN_OS = 9,
            PELRAVEL_ERR_NO_CONNECTIONS_AVAILABLE = 10,
        }

        /// <summary>
        /// Window handle value that makes PostMessage deliver to every top-level window, which is
        /// how a second instance reaches the first.
        /// </summary>
        public const int HWND_BROADCAST = 0xffff;
        
        public static string sStyleKind = "Gaming";
        /// <summary>
        /// Stays at the zero value unless a startup check fails. Each failing check returns at
        /// once, so this holds only the first failure.
        /// </summary>
        public static ErrorCode iStartupError = ErrorCode.PELRAVEL_ERR_NOTHING;
        public static bool bMiniMode = false;
        private static string sManufacturer = "";
        private static string sMBModel = "";
        private static string sSystemModel = "";
        /// <summary>
        /// Matched by substring against sMBModel and sSystemModel, so an entry found anywhere
        /// inside the model string counts as a match.
        /// </summary>
        private static List<String> SupportModels = new List<String>();
        private static List<String> SupportSystemModels = new List<String>();

        /// <summary>
        /// Read once when the class is initialized; GetResolutionAndDpi compares it with the width
        /// read at call time.
        /// </summary>
        public static int iPrimaryScreenWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width;
        public static int iPrimaryScreenWorkingAreaHeight = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Height;
        /// <summary>
        /// Both stay 1 until GetResolutionAndDpi runs.
        /// </summary>
        public static double dDPI = 1;
        public static double dScaling = 1;
        public readonly static System.Windows.Size MainWindowViewSize = new System.Windows.Size(1100, 900);
        public readonly static System.Windows.Size InfoWindowViewSize = new System.Windows.Size(900, 380);
        public readonly static System.Windows.Size SettingWindowViewSize = new System.Windows.Size(900, 380);
        public readonly static string sAppStartupPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public readonly static string sSystemTempPath = Path.GetTempPath();
        /// <summary>
        /// Takes the first AssemblyTitleAttribute of the entry assembly. The title also names the
        /// single-instance mutex, so builds with different titles do not block each other.
        /// </summary>
        public readonly static string sAppTitleName = ((AssemblyTitleAttribute)(Assembly.GetEntryAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), true)[0])).Title;
        public readonly static string sAppVersion = Assembly.GetEntryAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetEntryAssembly().GetName().Version.Minor.ToString() + "." + Assembly.GetEntryAssembly().GetName().Version.Build.ToString() + "." + Assembly.GetEntryAssembly().GetName().Version.Revision.ToString().PadLeft(2, '0');
        /// <summary>
        /// Stays 0 if GetOSVersion matches no branch, which the range check below rejects.
        /// </summary>
        private static OperatingSystemCode iOsVersion = (OperatingSystemCode)0;
        private static string sOsVersion = "";
        public static bool IsX64 = false;
        /// <summary>
        /// The numeric language ID is used directly as the file name of the language and custom
        /// dictionaries, so ID 1033 selects "1033.xaml".
        /// </summary>
        private static readonly ushort usSystemDefaultLangID = GetSystemDefaultLangID();
        /// <summary>
        /// RegisterWindowMessage returns the same number for the same string in every process, so
        /// the running instance and a second one agree on this message ID.
        /// </summary>
        public static readonly int WM_SHOWAPP = RegisterWindowMessage("WM_SHOWAPP_USB_SPEED_UP");
        [DllImport("kernel32")]
        private static extern ushort GetSystemDefaultLangID();
        [DllImport("kernel32.dll")]
        private static extern bool GetVersionEx(ref OSVERSIONINFOEX osVersionInfo);
        [DllImport("user32")]
        public static extern Int32 RegisterWindowMessage(string message);
        [DllImport("user32")]
        public static extern bool PostMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);
        /// <summary>
        /// Holds the named mutex for as long as this App object lives, which keeps the name claimed
        /// while this instance runs.
        /// </summary>
        private Mutex _mutex;

        /// <summary>
        /// Created only after every earlier startup check passes, so it stays null when startup
        /// stops early; Application_Exit checks for that before releasing it.
        /// </summary>
        public static ActiveXObject ActiveXObj;

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            try
            {
                // OpenExisting succeeds only when another instance already holds a mutex with this
                // title. In that case WM_SHOWAPP is broadcast to the running instance's windows
                // and this process exits.
                _mutex = Mutex.OpenExisting(sAppTitleName);
                App.PostMessage((IntPtr)HWND_BROADCAST, WM_SHOWAPP, IntPtr.Zero, IntPtr.Zero);

                Environment.Exit(0);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                // Passing true makes this instance the initial owner of the new mutex.
                _mutex = new Mutex(true, sAppTitleName);
            }

            ResourceDictionary LangsRD = new ResourceDictionary();
            // Lookup order is: a file named by the language ID next to the executable, then that
            // name among the application resources, then the 1033 file next to the executable,
            // then the 1033 resource. Only when all four fail does startup stop with the language
            // error. For ID 1041 the first try is "<startup folder>\Resources\Langs\1041.xaml".
            if (File.Exists(string.Format("{0}\\Resources\\Langs\\{1}.xaml", sAppStartupPath, usSystemDefaultLangID)))
            {
                LangsRD.Source = new Uri(string.Format("{0}\\Resources\\Langs\\{1}.xaml", sAppStartupPath, usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
            }
            else
            {
                try
                {
                    // Assigning Source loads the dictionary at once, so a missing resource throws
                    // here and sends control to the fallback.
                    LangsRD.Source = new Uri(string.Format("Resources/Langs/{0}.xaml", usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
                }
                catch (Exception)
                {
                    if (File.Exists(string.Format("{0}\\Resources\\Langs\\1033.xaml", sAppStartupPath)))
                    {
                        LangsRD.Source = new Uri(string.Format("{0}\\Resources\\Langs\\1033.xaml", sAppStartupPath), UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        try
                        {
                            LangsRD.Source = new Uri("Resources/Langs/1033.xaml", UriKind.RelativeOrAbsolute);
                        }
                        catch (Exception)
                        {
                            iStartupError = ErrorCode.PELRAVEL_ERR_LANG_NOT_FIND;
                            return;
                        }
                    }
                }
            }

            if (LangsRD.Source != null)
            {
                Resources.MergedDictionaries.Add(LangsRD);
            }

            ResourceDictionary GamingImageRD = new ResourceDictionary();
            try
            {
                // A width of at most 1920 picks the 1080p image set and anything wider picks the
                // 2160p set; a 2560-pixel screen takes the 2160p set.
                if (iPrimaryScreenWidth <= 1920)
                {
                    GamingImageRD.Source = new Uri("Resources/Img/1080p/GamingImage.xaml", UriKind.RelativeOrAbsolute);
                }
                else
                {
                    GamingImageRD.Source = new Uri("Resources/Img/2160p/GamingImage.xaml", UriKind.RelativeOrAbsolute);
                }

            }
            catch (Exception)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_RESOURCE_NOT_FIND;
                return;
            }

            if (GamingImageRD.Source != null)
            {
                Resources.MergedDictionaries.Add(GamingImageRD);
            }


            ResourceDictionary Info = new ResourceDictionary();
            
            // Uses the same four-step lookup as the language dictionary, but a failure here is not
            // an error: Source stays null and the dictionary is simply not merged.
            if (File.Exists(string.Format("{0}\\Resources\\Custom\\{1}.xaml", sAppStartupPath, usSystemDefaultLangID)))
            {
                Info.Source = new Uri(string.Format("{0}\\Resources\\Custom\\{1}.xaml", sAppStartupPath, usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
            }
            else
            {
                try
                {
                    Info.Source = new Uri(string.Format("Resources/Custom/{0}.xaml", usSystemDefaultLangID), UriKind.RelativeOrAbsolute);
                }
                catch (Exception)
                {
                    if (File.Exists(string.Format("{0}\\Resources\\Custom\\1033.xaml", sAppStartupPath)))
                    {
                        Info.Source = new Uri(string.Format("{0}\\Resources\\Custom\\1033.xaml", sAppStartupPath), UriKind.RelativeOrAbsolute);
                    }
                    else
                    {
                        try
                        {
                            Info.Source = new Uri(string.Format("Resources/Custom/1033.xaml"), UriKind.RelativeOrAbsolute);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            if (Info.Source != null)
            {
                Resources.MergedDictionaries.Add(Info);
            }

            // Checked after the dictionaries are merged, so the language strings are already in
            // the application resources when this error is recorded.
            if (iPrimaryScreenWidth < 768)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_SCREEN_RESOLUTION_NOT_SUPPORT;
                return;
            }

            // GetOSVersion reports failure only through iStartupError, so the check right after it
            // is what stops startup.
            GetOSVersion();
            if(iStartupError != ErrorCode.PELRAVEL_ERR_NOTHING)
            {
                return;
            }

            // Accepts codes 9 through 16, Windows 7 up to 64-bit Windows 10. For example, 64-bit
            // Vista (8) is rejected.
            if ((int)iOsVersion < (int)OperatingSystemCode.WIN_7 || (int)iOsVersion > (int)OperatingSystemCode.WIN_10_64)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_OS_NOT_SUPPORT;
                return;
            }


            GetSMBIOSData();
            bool flag = false;

            int i, j;
            // The manufacturer string picks which model and list are compared: the first
            // manufacturer uses the board model built by GetSMBIOSData, and the second uses the
            // system model. Any other manufacturer leaves flag false. The loops do not stop at the
            // first hit, but flag only ever turns true.
            if (sManufacturer.Equals("PELRAVEL", StringComparison.InvariantCultureIgnoreCase))
            {
                if(sMBModel != "")
                {
                    for (i = 0; i < SupportModels.Count; ++i)
                    {
                        if (sMBModel.IndexOf(SupportModels[i], StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            flag = true;
                        }
                    }
                }
            }
            else if (sManufacturer.Equals("SYVANO INTERNATIONAL CO., LTD", StringComparison.InvariantCultureIgnoreCase))
            {
                if (sSystemModel != "")
                {
                    for (j = 0; j < SupportSystemModels.Count; ++j)
                    {
                        if (sSystemModel.IndexOf(SupportSystemModels[j], StringComparison.InvariantCultureIgnoreCase) >= 0)
                        {
                            flag = true;
                        }
                    }
                }
                
            }

            if(flag == false)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_PLATFORM_NOT_SUPPORT;
                return;
            }

            // Switches are matched exactly and case-sensitively, and unknown arguments are
            // ignored. "/mini" is the argument SettingWindow registers for starting with Windows.
            for (int i1 = 0; i1 != e.Args.Length; ++i1)
            {
                switch (e.Args[i1])
                {
                    case "/mini":
                        bMiniMode = true;
                        break;
                }
            }

            ActiveXObj = new ActiveXObject();

            method.XVersion.SupportType bSupport = ActiveXObj.IsSupport;

            // Only these three support results stop startup. Any other value leaves iStartupError
            // at the zero value, and startup completes with ActiveXObj ready.
            if(bSupport == method.XVersion.SupportType.NOT_MEET)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_API_NOT_FIND;
                return;
            }
            else if(bSupport == method.XVersion.SupportType.LOWER)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_API_NOT_SUPPORT;
                return;
            }
            else if (bSupport == method.XVersion.SupportType.HIGHER)
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_API_NOT_COMPATIBLE;
                return;
            }
        }
        
        /// <summary>
        /// Takes the major and minor numbers from Environment.OSVersion and uses GetVersionEx only
        /// for its success and the product type. A failed call is the only case that sets an error
        /// here; versions that match no branch leave iOsVersion unchanged.
        /// </summary>
        private void GetOSVersion()
        {
            OSVERSIONINFOEX osVersionInfo = new OSVERSIONINFOEX();
            OperatingSystem os = Environment.OSVersion;
            // GetVersionEx reads this size to learn which structure layout it was given, so it
            // must be set before the call.
            osVersionInfo.dwOSVersionInfoSize = Marshal.SizeOf(typeof(OSVERSIONINFOEX));

            if (!GetVersionEx(ref osVersionInfo))
            {
                iStartupError = ErrorCode.PELRAVEL_ERR_UNKNOWN_OS;
                sOsVersion = "Unknown";
            }
            else if (os.Version.Major == 5)
            {
                if (os.Version.Minor == 0)
                {
                    iOsVersion = OperatingSystemCode.WIN_2000;
                    sOsVersion = "Windows 2000";
                }
                else if (os.Version.Minor == 1)
                {
                    iOsVersion = OperatingSystemCode.WIN_XP;
                    sOsVersion = "Windows XP";
                }
                else if (os.Version.Minor == 2 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    iOsVersion = OperatingSystemCode.WIN_XP_64;
                    sOsVersion = "Windows XP 64-bit";
                    IsX64 = true;
                }
            }
            else if (os.Version.Major == 6)
            {
                if(os.Version.Minor == 0 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    // IsX64 is set only in the 64-bit branches and is never reset to false here.
                    if (Environment.Is64BitOperatingSystem)
                    {
                        iOsVersion = OperatingSystemCode.WIN_VISTA_64;
                        sOsVersion = "Windows Vista 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_VISTA;
                        sOsVersion = "Windows Vista";
                    }
                }
                else if(os.Version.Minor == 1 && osVersionInfo.wProductType == (byte) OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        iOsVersion = OperatingSystemCode.WIN_7_64;
                        sOsVersion = "Windows 7 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_7;
                        sOsVersion = "Windows 7";
                    }
                }
                else if (os.Version.Minor == 2 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {
                    if (Environment.Is64BitOperatingSystem)
                    {
                        iOsVersion = OperatingSystemCode.WIN_8_64;
                        sOsVersion = "Windows 8 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_8;
                        sOsVersion = "Windows 8";
                    }
                }
                else if (os.Version.Minor == 3 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
                {

                    if (Environment.Is64BitOperatingSystem)
                    {
                        iOsVersion = OperatingSystemCode.WIN_81_64;
                        sOsVersion = "Windows 8.1 64-bit";
                        IsX64 = true;
                    }
                    else
                    {
                        iOsVersion = OperatingSystemCode.WIN_81;
                        sOsVersion = "Windows 8.1";
                    }
                }
            }
            else if (os.Version.Major == 10 && os.Version.Minor == 0 && osVersionInfo.wProductType == (byte)OperatingSystemProductType.VER_NT_WORKSTATION)
            {
                if (Environment.Is64BitOperatingSystem)
                {
                    iOsVersion = OperatingSystemCode.WIN_10_64;
                    sOsVersion = "Windows 10 64-bit";
                    IsX64 = true;
                }
                else
                {
                    iOsVersion = OperatingSystemCode.WIN_10;
                    sOsVersion = "Windows 10";
                }
            }

        }

        /// <summary>
        /// Fills sMBModel, sManufacturer and sSystemModel from WMI; if a query returns several
        /// rows, the last row wins.
        /// </summary>
        private void GetSMBIOSData()
        {
            WqlObjectQuery query = new WqlObjectQuery("SELECT Manufacturer,Product,Version FROM Win32_BaseBoard");
            ManagementObjectSearcher moSearcher = new ManagementObjectSearcher(query);
            foreach (ManagementObject wmi in moSearcher.Get())
            {
                string sProduct = (String)wmi.Properties["Product"].Value;
                // The board model keeps the four characters after "MS-", then "_" and the board
                // version, so product "MS-1234" with version "2.0" gives "1234_2.0". sMBModel
                // stays empty when the marker is absent.
                if (sProduct.IndexOf("MS-", StringComparison.InvariantCulture) >= 0)
                {
                    sProduct = sProduct.Substring(sProduct.IndexOf("MS-", StringComparison.InvariantCultureIgnoreCase) + 3, 4);
                    sProduct = sProduct + "_" + (String)wmi.Properties["Version"].Value;
                    sMBModel = sProduct;
                }
                sManufacturer = (String)wmi.Properties["Manufacturer"].Value;
            }

            WqlObjectQuery query2 = new WqlObjectQuery("SELECT Model FROM Win32_ComputerSystem");
            ManagementObjectSearcher moSearcher2 = new ManagementObjectSearcher(query2);
            foreach (ManagementObject wmi in moSearcher2.Get())
            {
                string sModel = (String)wmi.Properties["Model"].Value;
                // Keeps everything after "MS-", so model "MS-1234" gives "1234". When the marker
                // is absent IndexOf returns -1, the cut starts at index 2, and only the first two
                // characters are dropped.
                sSystemModel = sModel.Substring(sModel.IndexOf("MS-", StringComparison.InvariantCultureIgnoreCase) + 3, sModel.Length - (sModel.IndexOf("MS-", StringComparison.InvariantCultureIgnoreCase) + 3));
            }
        }

        /// <summary>
        /// The visual must already be connected to a presentation source, since the source and its
        /// composition target are read without a null check.
        /// </summary>
        public static void GetResolutionAndDpi(System.Windows.Media.Visual visual)
        {
            PresentationSource source = PresentationSource.FromVisual(visual);
            // M11 is the horizontal factor from device-independent units to device pixels, for
            // example 1.5 at 144 DPI.
            dDPI = source.CompositionTarget.TransformToDevice.M11;
            // If the width is unchanged since startup, the first branch gives 1920 / 3840 = 0.5
            // for any screen up to 1920 wide. The second branch reduces to the stored width over
            // 3840, so 2560 gives about 0.667 and 3840 gives 1.
            if(System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width <= 1920)
            {
                dScaling = ((double)iPrimaryScreenWidth / (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width * 1920d) / 3840d;
            }
            else
            {
                dScaling = ((double)iPrimaryScreenWidth / (double)System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width * System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width) / 3840d;
            }

            
        }

        /// <summary>
        /// Releases the shared ActiveXObj only if startup got far enough to create it.
        /// </summary>
        private void Application_Exit(object sender, ExitEventArgs e)
        {
            if (ActiveXObj != null)
            {
                ActiveXObj.Release();
            }
        }
    }
}
