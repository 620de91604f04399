/*
 * Client for the service's "/activex/usb" path that keeps a cached USB speed-up flag and the USB
 * drive list, built on the inherited WebClient request helper and its sResponseData. Reading
 * Optimize or calling Update sends a "get" query, and SetOptimize sends a "set" query. Both read
 * back "optimize=" lines through CheckResponse. A storage update replaces Storages with the parsed
 * JSON. No request is sent while bSpport is false, and switching it off resets the cached state.
 */
using System;
using System.Collections.Generic;
using System.Net;

namespace SyvaNo.OverClock.ActiveX.method
{
    /// <summary>
    /// XUSB 的類別
    /// </summary>
    public class XUSB : SyvaNo.OverClock.method.WebClient
    {
        /// <summary>
        /// Get Update Type 的列舉類別，分別有UPDATE_TYPE_OPTIMIZE及UPDATE_TYPE_STORAGE的類別
        /// </summary>
        public enum UpdateType : uint
        {
            /// <summary>
            /// Optimize的類別
            /// </summary>
            UPDATE_TYPE_OPTIMIZE = 0,
            /// <summary>
            /// Storage的類別
            /// </summary>
            UPDATE_TYPE_STORAGE,
        };

        /// <summary>
        /// 獲取USB存储訊息
        /// </summary>
        public List<Storage_info> Storages = new List<Storage_info>();

        /// <summary>
        /// XUSB的布林類別
        /// </summary>
        private bool optimize;

        /// <summary>
        /// SPPort是否為啟用狀態
        /// </summary>
        private bool spport;

        /// <summary>
        /// Optimize布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool Optimize
        {
            // Each read sends a request first; when support is off or the request fails, the last
            // cached value is returned unchanged.
            get { Update(UpdateType.UPDATE_TYPE_OPTIMIZE); return optimize; }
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
                    // Resetting here keeps values read while the service was supported from being
                    // reported after support is withdrawn.
                    this.optimize = false;
                    this.Storages.Clear();
                }

                spport = value;
            }
            get { return spport; }
        }

        /// <summary>
        /// 實例化一個新的XUSB
        /// </summary>
        /// <param name="_iPortNumber">要設置的連接埠號碼</param>
        public XUSB(int _iPortNumber = 5673)
        {
            this.iPortNumber = _iPortNumber;
            // Client for "/activex/usb" that holds the USB speed-up flag and the last USB drive
            // list read as JSON.
            this.sAbsolutePath = "/activex/usb";
            this.optimize = false;
        }

        /// <summary>
        /// 啟動Web服務
        /// </summary>
        /// <param name="_Type">設置Update的類別</param>
        public void Update(UpdateType _Type)
        {
            if (spport)
            {
                if (_Type == UpdateType.UPDATE_TYPE_OPTIMIZE)
                {
                    if (Connection_WebServer("?get optimize"))
                    {
                        CheckResponse();
                    }
                }
                else if (_Type == UpdateType.UPDATE_TYPE_STORAGE)
                {
                    // Clearing before the request means a failed request or unreadable JSON leaves
                    // an empty list rather than the previous drives.
                    this.Storages.Clear();
                    if (Connection_WebServer("?get storage_info"))
                    {
                        try
                        {
                            // This assigns a new list instance, so a caller holding the old
                            // reference sees only the emptied list.
                            Storages = SyvaNo.OverClock.method.WebClient.JsonDeserialize<List<Storage_info>>(this.sResponseData);
                        }
                        catch (System.Runtime.Serialization.SerializationException)
                        {
                            // On a parse failure, Storages stays empty after the earlier Clear.
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 設置Optimize
        /// </summary>
        public bool SetOptimize(bool _Optimize)
        {
            if (spport)
            {
                if (_Optimize)
                {
                    Connection_WebServer("?set optimize 1");
                }
                else
                {
                    Connection_WebServer("?set optimize 0");
                }

                // The request's result is not checked, so true here only means support is on.
                CheckResponse();
                return true;
            }
            else return false;
        }

        /// <summary>
        /// 檢查Response Data
        /// </summary>
        private void CheckResponse()
        {
            string[] sRespArray = sResponseData.Split('\n');
            foreach (string sItem in sRespArray)
            {
                // When several lines match, the last one sets optimize.
                if (sItem.IndexOf("optimize=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // E.g. "optimize= 1" yields "= 1" from the '=' onward, then "1" once spaces
                    // and '=' are removed. Any other result, such as "0" or "", counts as false.
                    string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
                    if (sTemp == "1")
                    {
                        optimize = true;
                    }
                    else
                    {
                        optimize = false;
                    }
                }
            }
        }
    }
}
