using System;
using System.Web.Services.Protocols;
using Microsoft.Web.Services;

namespace WSAltTransports
{
	/// <summary>
	/// A SOAP client that can name the queue its replies should come back on.
	/// </summary>
	public interface ISoapClientProtocol
	{
		string ResponseUrl { get; set; }
	}

	/// <summary>
	/// Base of the generated-style clients: carries ResponseUrl and turns the configured
	/// addresses into URIs that System.Uri takes.
	/// </summary>
	public class MySoapClientProtocol : SoapHttpClientProtocol, ISoapClientProtocol
	{
		private string m_strResponseUrl = string.Empty;

		public string ResponseUrl
		{
			get { return m_strResponseUrl; }
			set { m_strResponseUrl = value; }
		}

		public string FormatCustomUri(string vstrUri)
		{
			return CustomUri.Format(vstrUri);
		}
	}

	/// <summary>
	/// The WSE twin of MySoapClientProtocol.
	/// </summary>
	public class MySoapClientProtocolWSE : WebServicesClientProtocol, ISoapClientProtocol
	{
		private string m_strResponseUrl = string.Empty;

		public string ResponseUrl
		{
			get { return m_strResponseUrl; }
			set { m_strResponseUrl = value; }
		}

		public string FormatCustomUri(string vstrUri)
		{
			return CustomUri.Format(vstrUri);
		}
	}

	/// <summary>
	/// A queue path such as msmq://.\private$\WSAltRoute travels as msmq://./private$/WSAltRoute,
	/// which System.Uri takes; the creators read the queue back from the original string, so
	/// its case is kept (System.Uri lower-cases a host such as mq://WSAltRoute).
	/// </summary>
	internal class CustomUri
	{
		internal static string Format(string vstrUri)
		{
			if (vstrUri == null || vstrUri.Length == 0)	return string.Empty;
			return vstrUri.Replace("\\", "/");
		}

		internal static string Queue(Uri vuriQueue, string vstrSeparator)
		{
			string		strQueue = vuriQueue.OriginalString.Substring(vuriQueue.OriginalString.IndexOf("://") + 3).TrimEnd('/');
			return strQueue.Replace("/", vstrSeparator);
		}
	}
}
