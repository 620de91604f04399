/*
 * Base class for the feature clients. Connection_WebServer sends one POST to localhost on
 * iPortNumber, at sAbsolutePath plus the query, and leaves the decoded reply text in sResponseData
 * for the subclass to parse. The two static helpers convert between objects and JSON with
 * DataContractJsonSerializer. Each call overwrites sRequestData, sResponseData and sWebException,
 * so a subclass must read the reply before its next request. A failure never shows as a false
 * return; the reply is simply left empty and the status name is kept in sWebException.
 */
using System;
using System.IO;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Text;

namespace SyvaNo.OverClock.method
{
	/// <summary>
	/// 提供搜尋Web功能的Base類別
	/// </summary>
	public class WebClient
	{

		/// <summary>
		/// URL上使用的連接埠號碼
		/// </summary>
		public int iPortNumber{ get; set; }

		/// <summary>
		/// 相對位置
		/// </summary>
		public string sAbsolutePath { get; protected set; }

		/// <summary>
		/// WebClinet 本次 Request Data。
		/// </summary>
		protected string sRequestData = "";

		/// <summary>
		/// WebClinet 本次 Response Data。
		/// </summary>
		protected string sResponseData = "";

		/// <summary>
		/// WebClient Exception。
		/// </summary>
		private string sWebException = "";
        
		/// <summary>
		/// 實例化一個新的WebClient。
		/// </summary>
		public WebClient()
		{
			sRequestData = "";
			sResponseData = "";
			sWebException = "";

			// The port stays 0 until a subclass sets it; every subclass here sets it in its
			// constructor.
			this.iPortNumber = 0;
		}

		/// <summary>
		/// 用於單次Web連線與操作
		/// </summary>
		/// <param name="sQuery">要搜尋字串。</param>
		/// <returns>
		/// 一律為 true。
		/// </returns>
		protected bool Connection_WebServer(string sQuery)
		{
			sRequestData = "";
			sResponseData = "";

			sRequestData = Uri.EscapeUriString(string.Format("http://localhost:{0}{1}{2}", iPortNumber.ToString(), sAbsolutePath, sQuery));

			sWebException = "";

			// Only WebException is caught; any other exception from the request reaches the
			// caller.
			// The response is closed on every path, so a failed read leaves no connection open.
			WebResponse wRea = null;
			try
			{
				//create request
				WebRequest wReq = WebRequest.Create(sRequestData);
                // Timeout is in milliseconds. A slow or absent service ends in a WebException,
                // which is caught below.
                wReq.Timeout = 500;
				wReq.Method = "POST";
				// The command travels in the URL, so the POST body is empty and ContentLength is
				// 0.
				string postData = "";
				byte[] byteArray = Encoding.UTF8.GetBytes(postData);
				wReq.ContentType = "application/x-www-form-urlencoded";
				wReq.ContentLength = byteArray.Length;
				Stream dataStream = wReq.GetRequestStream();
				dataStream.Write(byteArray, 0, byteArray.Length);
				dataStream.Close();
				//get response
				wRea = wReq.GetResponse();
				dataStream = wRea.GetResponseStream();
				StreamReader reader = new StreamReader(dataStream);
				string sResponse = reader.ReadToEnd();
				reader.Close();
				dataStream.Close();
				wRea.Close();
				// Entity-encoded text from the service is decoded before parsing, e.g. "&amp;"
				// becomes "&".
				sResponseData = WebUtility.HtmlDecode(sResponse);
				
				// sWebException is "OK" only after a reply has been read in full.
				sWebException = "OK";
				sResponse = "";
			}
			catch (WebException wEx)
			{
				if (wEx.Response != null) wEx.Response.Close();
				// Only the status name is recorded; sResponseData stays empty from the reset at
				// the top.
				switch (wEx.Status)
				{
					case WebExceptionStatus.CacheEntryNotFound:
						sWebException = "CacheEntryNotFound";
						break;
					case WebExceptionStatus.ConnectFailure:
						sWebException = "ConnectFailure";
						break;
					case WebExceptionStatus.ConnectionClosed:
						sWebException = "ConnectionClosed";
						break;
					case WebExceptionStatus.KeepAliveFailure:
						sWebException = "KeepAliveFailure";
						break;
					case WebExceptionStatus.MessageLengthLimitExceeded:
						sWebException = "MessageLengthLimitExceeded";
						break;
					case WebExceptionStatus.NameResolutionFailure:
						sWebException = "NameResolutionFailure";
						break;
					case WebExceptionStatus.Pending:
						sWebException = "Pending";
						break;
					case WebExceptionStatus.PipelineFailure:
						sWebException = "PipelineFailure";
						break;
					case WebExceptionStatus.ProtocolError:
						sWebException = "ProtocolError";
						break;
					case WebExceptionStatus.ProxyNameResolutionFailure:
						sWebException = "ProxyNameResolutionFailure";
						break;
					case WebExceptionStatus.ReceiveFailure:
						sWebException = "ReceiveFailure";
						break;
					case WebExceptionStatus.RequestCanceled:
						sWebException = "RequestCanceled";
						break;
					case WebExceptionStatus.RequestProhibitedByCachePolicy:
						sWebException = "RequestProhibitedByCachePolicy";
						break;
					case WebExceptionStatus.RequestProhibitedByProxy:
						sWebException = "RequestProhibitedByProxy";
						break;
					case WebExceptionStatus.SecureChannelFailure:
						sWebException = "SecureChannelFailure";
						break;
					case WebExceptionStatus.SendFailure:
						sWebException = "SendFailure";
						break;
					case WebExceptionStatus.ServerProtocolViolation:
						sWebException = "ServerProtocolViolation";
						break;
					case WebExceptionStatus.Success:
						sWebException = "Success";
						break;
					case WebExceptionStatus.Timeout:
						sWebException = "Timeout";
						break;
					case WebExceptionStatus.TrustFailure:
						sWebException = "TrustFailure";
						break;
					case WebExceptionStatus.UnknownError:
						sWebException = "UnknownError";
						break;
					default:
						break;
				}

			}
			finally
			{
				if (wRea != null) wRea.Close();
			}

            
			// This is true even after a WebException, so a caller cannot tell failure from success
			// by the result and sees an empty sResponseData instead.
			return true;
		}

		
		/// <summary>
		/// Writes t as JSON using its DataMember names and returns the bytes decoded as UTF-8.
		/// </summary>
		protected static string JsonSerializer<T>(T t)
		{
			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));  
  			MemoryStream stream = new MemoryStream();  
  			ser.WriteObject(stream, t);  
  			string jsonString = Encoding.UTF8.GetString(stream.ToArray());    
  			stream.Close();  
  			return jsonString;  
		}

		/// <summary>
		/// Reads UTF-8 JSON into a T. The subclasses catch SerializationException from this call
		/// and keep their previous data.
		/// </summary>
		protected static T JsonDeserialize<T>(string jsonString)
		{
			DataContractJsonSerializer ser = new DataContractJsonSerializer(typeof(T));
			MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(jsonString));
			T t = (T)ser.ReadObject(stream);    
			return t;  
		}

		protected static void LogWriter()
     	{
		}
        
	}
}
