using System;
using System.Net;

namespace SyvaNo.OverClock.ActiveX.method
{
    /// <summary>
    /// XStaticBoost 的類別
    /// </summary>
    public class XStaticBoost : SyvaNo.OverClock.method.WebClient
    {
        /// <summary>
        /// SPPort是否為啟用狀態
        /// </summary>
        private bool spport;

        /// <summary>
        /// 設定SPPort是否為啟用狀態
        /// </summary>
        public bool bSpport
        {
            // Nothing is cached here, so turning support off has nothing to clear.
            set { spport = value; }
            get { return spport; }
        }

        /// <summary>
        /// 實例化一個新的XStaticBoost
        /// </summary>
        /// <param name="_iPortNumber">要設置的連接埠號碼</param>
        public XStaticBoost(int _iPortNumber = 5673)
        {
            this.iPortNumber = _iPortNumber;
            // Client for "/activex/static_boost".
            this.sAbsolutePath = "/activex/static_boost";
        }
    }
}
