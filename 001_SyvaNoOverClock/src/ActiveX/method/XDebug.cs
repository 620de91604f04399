/*
 * Client for the /activex/debug endpoint that fetches the service's trigger state as JSON into
 * TiggerStates when Update(Option) is called while bSpport is true. Switching bSpport off zeroes
 * the current object's fields.
 */
using System;
using System.Net;
using System.Management;

namespace SyvaNo.OverClock.ActiveX.method
{
    /// <summary>
    /// XDebug 的類別
    /// </summary>
	public class XDebug : SyvaNo.OverClock.method.WebClient
	{
        /// <summary>
        /// Get Update Type 的列舉類別，分別有Option的類別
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
			Option
		};

        /// <summary>
        /// SPPort是否為啟用狀態
        /// </summary>
        private bool spport;

        /// <summary>
        /// 觸發狀態資訊
        /// </summary>
		public Trigger_State TiggerStates = new Trigger_State();

        /// <summary>
		/// SPPort布林類別是否啟用
		/// </summary>
		public bool bSpport
        {
            set
            {
                // The reset writes into the existing object, while a successful Update swaps in a
                // new one. A reference taken before an Update therefore sees only the reset, not
                // later results.
                if (value != true)
                {
                    this.TiggerStates.cpu_bclk = 0;
					this.TiggerStates.cpu_ratio = 0;
					this.TiggerStates.cpu_idle = 0;
					this.TiggerStates.cpu_perf_boost = 0;
					this.TiggerStates.sys_pwr = "0";
                }

                spport = value;

            }
            get { return spport; }
        }

        /// <summary>
        /// 實例化一個新的XDebug
        /// </summary>
        /// <param name="_iPortNumber">要設置的連接埠號碼</param>
		public XDebug(int _iPortNumber = 5673)
		{
            // Only the base path is set here; the one request Update makes goes to
            // "/activex/debug?get trigger_state".
            this.iPortNumber = _iPortNumber;
			this.sAbsolutePath = "/activex/debug";
		}

        /// <summary>
        /// 啟動Web服務
        /// </summary>
        /// <param name="_Type">設置Update的類別</param>
        public void Update(UpdateType _Type)
		{
			if (spport)
			{
                if (_Type == UpdateType.Option)
                {
                    if (Connection_WebServer("?get trigger_state"))
                    {
                        try
                        {
                            // A new Trigger_State replaces the old one, and on
                            // SerializationException the previous state is kept. Keys missing from
                            // the JSON leave their members at the type default, 0 or null.
                            TiggerStates = SyvaNo.OverClock.method.WebClient.JsonDeserialize<Trigger_State>(this.sResponseData);
                        }
                        catch (System.Runtime.Serialization.SerializationException)
                        {
                            return;
                        }
                    }
                }
			}
		}
	}
}
