using System;
using System.Web.Services.Protocols;
using System.Net;

namespace WSAltRouteProxy
{
	/// <summary>
	/// Summary description for ProxyCommon.
	/// This class contains the code that is shared between both ProxyService and ProxyPublisherService
	/// </summary>
	public class ProxyCommon
	{
		/// <summary>
		/// Checks if the urls scheme is MSMQ, MQ or IP and returns true if it is
		/// </summary>
		/// <param name="vUri"></param>
		/// <returns></returns>
		public static bool SchemeIsSupported(Uri vUri)
		{
			// A match anywhere in the absolute URI counts, not only a leading scheme.
			return (((vUri.AbsoluteUri.IndexOf("msmq://") >= 0) || (vUri.AbsoluteUri.IndexOf("mq://") >= 0)) || (vUri.AbsoluteUri.IndexOf("ip://") >= 0));
		}

		/// <summary>
		/// This creates a WebRequestCreateFactory and registers it with the CLR
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="client"></param>
		/// <returns></returns>
		public static System.Net.IWebRequestCreate RegisterRelevantScheme(Uri uri, SoapHttpClientProtocol client)
		{
			String schemeName = String.Empty;
			System.Net.IWebRequestCreate creator = null;
			if (uri.AbsoluteUri.ToLower().IndexOf(@"msmq:") == 0)
			{
				schemeName = @"msmq";
				creator = new WSAltTransports.MSMQRequestCreator();

				// The client must implement ISoapClientProtocol or this cast throws. A reply queue
				// is set only when ResponseUrl is non-blank.
				if(((WSAltTransports.ISoapClientProtocol)client).ResponseUrl != null && ((WSAltTransports.ISoapClientProtocol)client).ResponseUrl.Trim().Length > 0)
					((WSAltTransports.MSMQRequestCreator)creator).ResponseUri = new Uri(((WSAltTransports.ISoapClientProtocol)client).ResponseUrl);
			}
			else if(uri.AbsoluteUri.ToLower().IndexOf(@"mq:") == 0)
			{
				schemeName = @"mq";
				creator = new WSAltTransports.MQRequestCreator();

				if(((WSAltTransports.ISoapClientProtocol)client).ResponseUrl != null && ((WSAltTransports.ISoapClientProtocol)client).ResponseUrl.Trim().Length > 0)
					((WSAltTransports.MQRequestCreator)creator).ResponseUri = new Uri(((WSAltTransports.ISoapClientProtocol)client).ResponseUrl);
			}
			else if(uri.AbsoluteUri.ToLower().IndexOf(@"ip:") == 0)
			{
				schemeName = @"ip";
				creator = new WSAltTransports.IPRequestCreator();
			}

			// RegisterPrefix returns false and keeps the earlier creator if the prefix is already
			// registered, so later calls do not replace the creator registered first.
			if(creator != null) WebRequest.RegisterPrefix(schemeName, creator);
			return creator;
		}

		/// <summary>
		/// This method initially calls the RegisterRelevantScheme method to create and register a
		/// custom WebResponse and WebRequestCreateFactory if an MSMQ scheme is encountered. 0therwise
		/// it returns a normal webRequest object that will be used to perform soap over http operation
		/// </summary>
		/// <param name="uri"></param>
		/// <param name="client"></param>
		/// <returns></returns>
		public static WebRequest GetWebRequest(Uri uri, SoapHttpClientProtocol client)
		{
			WebRequest webReq = null;

			System.Net.IWebRequestCreate factory = RegisterRelevantScheme(uri, client);

			// The returned creator is called directly, so this request gets this client's
			// ResponseUri whatever creator the registry holds. Unmatched schemes fall back to the
			// standard factory.
			if(factory != null) webReq = factory.Create(uri);
			else webReq= WebRequest.Create(uri);

			// The client's timeout, in milliseconds, is carried over to the request.
			webReq.Timeout = client.Timeout;

			return webReq;
		}

		/// <summary>
		/// This method gets the webresponse object in a common place for use by both
		/// ProxyService and ProxyPublisherService 
		/// </summary>
		/// <param name="webReq"></param>
		/// <returns></returns>
		public static WebResponse GetWebResponse(WebRequest webReq)
		{
			return webReq.GetResponse();
		}
	}
}
