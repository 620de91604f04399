using System;
using System.Net;
using Microsoft.Win32;

namespace SyvaNo.OverClock.ActiveX.method
{
    /// <summary>
    /// XSystem 的類別
    /// </summary>
    public class XSystem : SyvaNo.OverClock.method.WebClient
    {
        /// <summary>
        /// Get Update Type 的列舉類別，分別有Monitor的類別
        /// </summary>
        private enum UpdateType : uint
        {
            /// <summary>
            /// 未知的類別
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Monitor的類別
            /// </summary>
            Monitor
        };

        /// <summary>
        /// 開機啟動項目所在的登錄機碼 (HKEY_CURRENT_USER)
        /// </summary>
        private const string sRunKeyPath = "Software\\Microsoft\\Windows\\CurrentVersion\\Run";

        /// <summary>
        /// XSystem的布林類別
        /// </summary>
        private bool monitor;

        /// <summary>
        /// SPPort是否為啟用狀態
        /// </summary>
        private bool spport;

        /// <summary>
        /// Monitor布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool Monitor
        {
            get { Update(UpdateType.Monitor); return monitor; }
            private set { }
        }

        /// <summary>
        /// 設定SPPort是否為啟用狀態
        /// </summary>
        public bool bSpport
        {
            set
            {
                if (value != true)
                {
                    monitor = false;
                }

                spport = value;
            }
            get { return spport; }
        }

        /// <summary>
        /// 實例化一個新的XSystem
        /// </summary>
        /// <param name="_iPortNumber">要設置的連接埠號碼</param>
        public XSystem(int _iPortNumber = 5673)
        {
            this.iPortNumber = _iPortNumber;
            // Client for "/activex/system" that holds the monitor flag. The startup entry lives
            // in the registry, not in the service, so it does not depend on support.
            this.sAbsolutePath = "/activex/system";
            this.monitor = false;
        }

        /// <summary>
        /// 啟動Web服務
        /// </summary>
        /// <param name="_Type">設置Update的類別</param>
        private void Update(UpdateType _Type)
        {
            if (spport)
            {
                if (_Type == UpdateType.Monitor)
                {
                    if (Connection_WebServer("?get monitor"))
                    {
                        CheckResponse();
                    }
                }
            }
        }

        /// <summary>
        /// 設置Monitor
        /// </summary>
        public bool SetMonitor(bool _Monitor)
        {
            // Returns true whenever support is on; the cached flag follows the reply and is
            // unchanged after a failed request.
            if (spport)
            {
                if (_Monitor)
                {
                    Connection_WebServer("?set monitor 1");
                }
                else
                {
                    Connection_WebServer("?set monitor 0");
                }

                CheckResponse();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 是否已設置開機啟動
        /// </summary>
        /// <param name="name">登錄值的名稱</param>
        public bool GetRunWhenWindowsStart(string name)
        {
            RegistryKey rkRun = Registry.CurrentUser.OpenSubKey(sRunKeyPath);
            if (rkRun == null)
            {
                return false;
            }

            bool bResult = (rkRun.GetValue(name) != null);
            rkRun.Close();
            return bResult;
        }

        /// <summary>
        /// 設置開機啟動
        /// </summary>
        /// <param name="name">登錄值的名稱</param>
        /// <param name="path">執行檔的路徑</param>
        /// <param name="args">執行檔的參數</param>
        public void AddRunWhenWindowsStart(string name, string path, string args)
        {
            // E.g. "\"C:\\App\\USB_Speed_Up.exe\" /mini".
            RegistryKey rkRun = Registry.CurrentUser.CreateSubKey(sRunKeyPath);
            rkRun.SetValue(name, string.Format("\"{0}\" {1}", path, args));
            rkRun.Close();
        }

        /// <summary>
        /// 移除開機啟動
        /// </summary>
        /// <param name="name">登錄值的名稱</param>
        public void RemoveRunWhenWindowsStart(string name)
        {
            RegistryKey rkRun = Registry.CurrentUser.OpenSubKey(sRunKeyPath, true);
            if (rkRun != null)
            {
                // An absent value is not an error.
                rkRun.DeleteValue(name, false);
                rkRun.Close();
            }
        }

        /// <summary>
        /// 檢查Response Data
        /// </summary>
        private void CheckResponse()
        {
            string[] sRespArray = sResponseData.Split('\n');
            foreach (string sItem in sRespArray)
            {
                if (sItem.IndexOf("monitor=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // E.g. "monitor=1" becomes "1"; any other value counts as false.
                    string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
                    if (sTemp == "1")
                    {
                        monitor = true;
                    }
                    else
                    {
                        monitor = false;
                    }
                }
            }
        }
    }
}
