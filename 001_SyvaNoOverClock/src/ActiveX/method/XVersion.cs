using System;
using System.Net;

namespace SyvaNo.OverClock.ActiveX.method
{
    /// <summary>
    /// XVersion 的類別
    /// </summary>
    public class XVersion : SyvaNo.OverClock.method.WebClient
    {
        /// <summary>
        /// Support Type 的列舉類別，分別有Not_Find、NOT_MEET、LOWER、HIGHER及Supported的類別
        /// </summary>
        public enum SupportType : uint
        {
            /// <summary>
            /// 找不到服務的連接埠
            /// </summary>
            Not_Find = 0,
            /// <summary>
            /// 服務沒有回應版本
            /// </summary>
            NOT_MEET,
            /// <summary>
            /// 服務的版本較低
            /// </summary>
            LOWER,
            /// <summary>
            /// 服務的版本較高
            /// </summary>
            HIGHER,
            /// <summary>
            /// 服務的版本相符
            /// </summary>
            Supported
        };

        /// <summary>
        /// 本函式庫所寫的API主版本
        /// </summary>
        private const int iApiMajorVersion = 1;

        /// <summary>
        /// XVersion的支援類別
        /// </summary>
        private SupportType support;

        /// <summary>
        /// 服務的版本是否支援
        /// </summary>
        /// <value></value>
        public SupportType bSupport
        {
            get { Update(); return support; }
        }

        /// <summary>
        /// 實例化一個新的XVersion
        /// </summary>
        /// <param name="_iPortNumber">要設置的連接埠號碼</param>
        public XVersion(int _iPortNumber = 5673)
        {
            this.iPortNumber = _iPortNumber;
            // Client for "/activex/version"; it has no bSpport, since it is what decides support.
            this.sAbsolutePath = "/activex/version";
            this.support = SupportType.NOT_MEET;
        }

        /// <summary>
        /// 啟動Web服務
        /// </summary>
        private void Update()
        {
            // No reply, no version line or an unreadable number leaves NOT_MEET.
            support = SupportType.NOT_MEET;
            if (Connection_WebServer("?get version"))
            {
                CheckResponse();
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
                if (sItem.IndexOf("version=", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    // E.g. "version=1.2.3" becomes "1.2.3", and its major number 1 is compared.
                    string sTemp = sItem.Substring(sItem.IndexOf("=", StringComparison.InvariantCultureIgnoreCase)).Replace(" ", string.Empty).Replace("=", "");
                    int iMajor;
                    if (int.TryParse(sTemp.Split('.')[0], out iMajor))
                    {
                        if (iMajor == iApiMajorVersion)
                        {
                            support = SupportType.Supported;
                        }
                        else if (iMajor < iApiMajorVersion)
                        {
                            support = SupportType.LOWER;
                        }
                        else
                        {
                            support = SupportType.HIGHER;
                        }
                    }
                }
            }
        }
    }
}
