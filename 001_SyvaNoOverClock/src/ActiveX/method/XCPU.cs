/*
 * Client for the /activex/cpu endpoint with two jobs. The first is the optimize flag, read through
 * the Optimize getter or written with SetOptimize, and parsed from "optimize=" lines. The second
 * is CPU usage, which Update(CpuUsage) fetches as JSON into CpuInfos. No request is made while
 * bSpport is false, and switching it off resets the flag and the usage to zero.
 */
using System;
using System.Net;

namespace SyvaNo.OverClock.ActiveX.method
{
    /// <summary>
    /// XCPU 的類別
    /// </summary>
    public class XCPU : SyvaNo.OverClock.method.WebClient
    {
        /// <summary>
        /// Get Update Type 的列舉類別，分別有Option、Optimize及CpuUsage的類別
        /// </summary>
        public enum UpdateType : uint
        {
            /// <summary>
            /// 未知的類別
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Option的類別
            /// </summary>
            Option,
            /// <summary>
            /// Optimize的類別
            /// </summary>
            Optimize,
            /// <summary>
            /// CpuUsage的類別
            /// </summary>
            CpuUsage
        };

        /// <summary>
        /// 獲取CPU訊息
        /// </summary>
        public CPU_info CpuInfos = new CPU_info();

        /// <summary>
        /// XCPU的布林類別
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
            // Every read sends "?get optimize" and blocks on the HTTP reply before returning the
            // cached flag.
            get { Update(UpdateType.Optimize); return optimize; }
            private set { }
        }

        /// <summary>
		/// 設定SPPort是否為啟用狀態
		/// </summary>
		public bool bSpport
		{
            set
            {
                // Clearing on disable means readers see false and 0.0 rather than the last values
                // from the service.
                if (value != true)
                {
                    optimize = false;
                    CpuInfos.cpu_usage = 0.0;
                }

                spport = value;
            }
			
			get 
			{
				return spport;
			}
		}

        /// <summary>
        /// 實例化一個新的XCPU
        /// </summary>
        /// <param name="_iPortNumber">要設置的連接埠號碼</param>
        public XCPU(int _iPortNumber = 5673)
        {
            this.iPortNumber = _iPortNumber;
            this.sAbsolutePath = "/activex/cpu";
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
                // Option and Optimize send the same query and are handled alike.
                if (_Type == UpdateType.Option)
                {
                    if (Connection_WebServer("?get optimize"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.Optimize)
                {
                    if (Connection_WebServer("?get optimize"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.CpuUsage)
                {
                    // The getter never refreshes the usage; a caller must call
                    // Update(UpdateType.CpuUsage) before reading CpuInfos.
                    if (Connection_WebServer("?get usage_info"))
                    {
                        try
                        {
                            // The usage is zeroed before parsing, so if deserialization throws
                            // SerializationException, the old object remains with 0.0 rather than
                            // a stale reading. On success CpuInfos becomes a new object, so a
                            // reference taken earlier keeps the old values.
                            CpuInfos.cpu_usage = 0.0;
                            CpuInfos = SyvaNo.OverClock.method.WebClient.JsonDeserialize<CPU_info>(this.sResponseData);
                        }
                        catch (System.Runtime.Serialization.SerializationException)
                        {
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
            // Returns true whenever support is on, even if the request failed; any reply updates
            // the cached flag through CheckResponse.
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
                // The key may appear anywhere in a line. The text after the first '=' is stripped
                // of spaces and '=', and only "1" sets the flag: "optimize = 1" is true,
                // "optimize=0" is false.
                if (sItem.IndexOf("optimize=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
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
