/*
 * Client for the service's /activex/option endpoint that reads and sets six on/off options: boost,
 * cpu_bclk, cpu_ratio, cpu_idle, cpu_perf_boost and sys_pwr. Each public getter sends a "?get
 * <name>" request through Update and returns the cached flag that CheckResponse parsed from the
 * reply. Each Set method sends "?set <name> 1" or "0" and parses the reply the same way. Nothing
 * is sent while bSpport is false, and turning it off resets every cached flag to false, so the
 * getters then return false without touching the network.
 */
using System;
using System.Net;
using System.Management;

namespace SyvaNo.OverClock.ActiveX.method
{ 
    /// <summary>
    /// XBoost 的類別
    /// </summary>
    public class XBoost : SyvaNo.OverClock.method.WebClient
    {
        /// <summary>
        /// Get Update Type 的列舉類別，分別有Option、Boost、CpuBclk、CpuRatio、CpuIdle、CpuPerfBoost及SysPwr的類別
        /// </summary>
		private enum UpdateType : uint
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
            /// Boost的類別
            /// </summary>
			Boost,
            /// <summary>
            /// CpuBclk的類別
            /// </summary>
			CpuBclk,
            /// <summary>
            /// CpuRatio的類別
            /// </summary>
			CpuRatio,
            /// <summary>
            /// CpuIdle的類別
            /// </summary>
			CpuIdle,
            /// <summary>
            /// CpuPerfBoost的類別
            /// </summary>
			CpuPerfBoost,
            /// <summary>
            /// SysPwr的類別
            /// </summary>
			SysPwr
		};

        /// <summary>
        /// XBoost的布林類別
        /// </summary>
        private bool boost, cpu_bclk, cpu_ratio, cpu_idle, cpu_perf_boost, sys_pwr;

        /// <summary>
        /// SPPort是否為啟用狀態
        /// </summary>
        private bool spport;

        /// <summary>
        /// Boost布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool Boost
        {
            // Each read is a blocking HTTP round trip. If the request fails, the previous cached
            // value is returned, because an empty reply changes no flag.
            get { Update(UpdateType.Boost); return boost; }
            // The private setter discards its value; the flag is written only by CheckResponse and
            // bSpport.
            private set { }
        }

        /// <summary>
        /// CpuBclk布林類別是否啟用
        /// </summary>
        /// <value></value>
		public bool CpuBclk
        {
            get { Update(UpdateType.CpuBclk); return cpu_bclk; }
            private set { }
        }

        /// <summary>
        /// CpuRatio布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool CpuRatio
        {
            get { Update(UpdateType.CpuRatio); return cpu_ratio; }
            private set { }
        }

        /// <summary>
        /// CpuIdle布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool CpuIdle
        {
            get { Update(UpdateType.CpuIdle); return cpu_idle; }
            private set { }
        }

        /// <summary>
        /// CpuPerfBoost布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool CpuPerfBoost
        {
            get { Update(UpdateType.CpuPerfBoost); return cpu_perf_boost; }
            private set { }
        }

        /// <summary>
        /// SysPwr布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool SysPwr
        {
            get { Update(UpdateType.SysPwr); return sys_pwr; }
            private set { }
        }

        /// <summary>
        /// SPPort布林類別是否啟用
        /// </summary>
        /// <value></value>
        public bool bSpport
        {
            set
            {
                // Turning support off clears the cache so no stale true survives. Turning it on
                // leaves the flags as they are until the next request refreshes them.
                if (value != true)
                {
                    boost = false;
                    cpu_bclk = false;
                    cpu_ratio = false;
                    cpu_idle = false;
                    cpu_perf_boost = false;
                    sys_pwr = false;
                }

                spport = value;

            }
            get { return spport; }
        }
        


		/// <summary>
		/// 實例化一個新的XBoost。
		/// </summary>
		/// <param name="_iPortNumber">要設置的連接埠號碼</param>
		public XBoost(int _iPortNumber = 5673)
		{
            // The default port applies only when no argument is passed; ActiveXObject always
            // passes the registry value.
            this.iPortNumber = _iPortNumber;
			// The query strings below are appended to this path, e.g. "/activex/option?get boost".
			sAbsolutePath = "/activex/option";
            boost = false;
            cpu_bclk = false;
            cpu_ratio = false;
            cpu_idle = false;
            cpu_perf_boost = false;
            sys_pwr = false;
		}

        /// <summary>
        /// 啟動Web服務
        /// </summary>
        /// <param name="_Type">設置Update的類別</param>
		private void Update(UpdateType _Type)
		{
			// With support off this returns without sending, and the getter returns the cached
			// flag, which bSpport has already reset to false.
			if (spport)
			{
                // Option asks with a bare "?get", after which CheckResponse updates every flag
                // whose line appears in the reply. The getters each ask for a single name instead.
                if (_Type == UpdateType.Option)
                {
                    // Connection_WebServer returns true even after a failed request; the reply is
                    // then empty and CheckResponse changes nothing.
                    if (Connection_WebServer("?get"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.Boost)
                {
                    if (Connection_WebServer("?get boost"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.CpuBclk)
                {
                    if (Connection_WebServer("?get cpu_bclk"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.CpuRatio)
                {
                    if (Connection_WebServer("?get cpu_ratio"))
                    {
                        CheckResponse();
                    }
                }


                if (_Type == UpdateType.CpuIdle)
                {
                    if (Connection_WebServer("?get cpu_idle"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.CpuPerfBoost)
                {
                    if (Connection_WebServer("?get cpu_perf_boost"))
                    {
                        CheckResponse();
                    }
                }

                if (_Type == UpdateType.SysPwr)
                {
                    if (Connection_WebServer("?get sys_pwr"))
                    {
                        CheckResponse();
                    }
                }
			}
		}

        /// <summary>
        /// 設置Boost
        /// </summary>
		public bool SetBoost(bool _Boost)
		{
			// Returns true whenever support is on, whether or not the request got through, so the
			// flags reflect only what the service sent back.
			if (spport)
			{
				if (_Boost)
				{
					Connection_WebServer("?set boost 1"); 
				}
				else
				{
				
					Connection_WebServer("?set boost 0"); 
				}

                // The reply to a set is parsed like a get reply, so if the service echoes the new
                // value, the cached flag is updated without another request.
                CheckResponse(); 
                return true;
			}
			else return false;
		}

        /// <summary>
        /// 設置CpuBclk
        /// </summary>
		public bool SetCpuBclk(bool _CpuBclk)
		{
			if (spport)
			{
				if (_CpuBclk)
				{
					Connection_WebServer("?set cpu_bclk 1"); 
				}
				else
				{
				
					Connection_WebServer("?set cpu_bclk 0"); 
				}

                CheckResponse(); 
                return true;
			}
			else return false;
		}

        /// <summary>
        /// 設置CpuRatio
        /// </summary>
		public bool SetCpuRatio(bool _CpuRatio)
		{
			if (spport)
			{
				if (_CpuRatio)
				{
					Connection_WebServer("?set cpu_ratio 1"); 
				}
				else
				{
				
					Connection_WebServer("?set cpu_ratio 0"); 
				}

                CheckResponse();
                return true;
			}
			else return false;
		}

        /// <summary>
        /// 設置CpuIdle
        /// </summary>
		public bool SetCpuIdle(bool _CpuIdle)
		{
			if (spport)
			{
				if (_CpuIdle)
				{
					Connection_WebServer("?set cpu_idle 1"); 
				}
				else
				{
				
					Connection_WebServer("?set cpu_idle 0"); 
				}

                CheckResponse();
                return true;
			}
			else return false;
		}

        /// <summary>
        /// 設置CpuPerfBoost
        /// </summary>
		public bool SetCpuPerfBoost(bool _CpuPerfBoost)
		{
			if (spport)
			{
				if (_CpuPerfBoost)
				{
					Connection_WebServer("?set cpu_perf_boost 1"); 
				}
				else
				{
				
					Connection_WebServer("?set cpu_perf_boost 0"); 
				}

                CheckResponse();
                return true;
			}
			else return false;
		}

        /// <summary>
        /// 設置SysPwr
        /// </summary>
		public bool SetSysPwr(bool _SysPwr)
		{
			if (spport)
			{
				if (_SysPwr)
				{
					Connection_WebServer("?set sys_pwr 1"); 
				}
				else
				{
				
					Connection_WebServer("?set sys_pwr 0"); 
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
			// The reply is read as name=value lines. A line matching none of the names is skipped
			// and leaves its flag untouched.
			string []sRespArray = sResponseData.Split('\n');
			foreach (string sItem in sRespArray)
			{
				// Only a line that starts with "boost=" is boost's, since "cpu_perf_boost=" holds it too.
				if (sItem.IndexOf("boost=", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					// Takes the text from the first '=', then drops the spaces and every '='; only
					// an exact "1" counts as on. For example, "boost = 1" gives "1", so true,
					// while "boost=0" or "boost=" gives false.
					string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
        			if (sTemp == "1")
						boost = true;
					else
						boost = false;

				}
				else if (sItem.IndexOf("cpu_bclk=", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					// The other names are matched anywhere in a line, not just at its start. A
					// cpu_perf_boost line still reaches its own branch, because it contains none
					// of the names tested before it.
					string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
        			if (sTemp == "1")
						cpu_bclk = true;
					else
						cpu_bclk = false;

				}
				else if (sItem.IndexOf("cpu_ratio=", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
        			if (sTemp == "1")
						cpu_ratio = true;
					else
						cpu_ratio = false;

				}
				else if (sItem.IndexOf("cpu_idle=", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
        			if (sTemp == "1")
						cpu_idle = true;
					else
						cpu_idle = false;

				}
				else if (sItem.IndexOf("cpu_perf_boost=", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
        			if (sTemp == "1")
						cpu_perf_boost = true;
					else
						cpu_perf_boost = false;

				}
				else if (sItem.IndexOf("sys_pwr=", StringComparison.InvariantCultureIgnoreCase) >= 0)
				{
					// sys_pwr is parsed here as an on/off flag, though Trigger_State carries it as
					// a string.
					string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
                    if (sTemp == "1")
                        sys_pwr = true;
                    else
                        sys_pwr = false;

				}
			}
		}
    }
}
