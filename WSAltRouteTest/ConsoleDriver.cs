/*
 * Runs a console test pass that calls one set of service operations over HTTP, MSMQ, MQ and IP
 * endpoints, reading every setting from the application's appSettings. Main turns the settings
 * into four protocol flags, a stack-trace flag, the endpoint and response-queue strings and an
 * image folder, then hands the flags and folder to a Wrapper. It then calls Wrapper methods in a
 * fixed order, each with an endpoint string and a timeout in seconds. Each Wrapper method returns
 * early when the endpoint's scheme belongs to a disabled protocol; otherwise it builds a proxy,
 * sets its Url and Timeout, calls one operation and logs the result or the exception through
 * TSLog. The asynchronous variants run the proxy call through an Asynchronizer, use static fields
 * as per-operation "call in progress" guards, and finish in callbacks that clear the guard and log
 * or save the result.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Collections.Specialized;
using System.Web.Services.Protocols;
using Microsoft.Web.Services;
using WSAltRouteProxy;
using AsyncHelper;
using WSAltRouteTest.localhost;

namespace WSAltRouteTest
{
	partial class ConsoleDriver
	{
		/// <summary>
		/// These delegate types match the proxy methods ReturnImage, SendImage and HelloWorldArr,
		/// so those methods can be passed to Asynchronizer.BeginInvoke along with an object[] of
		/// their arguments.
		/// </summary>
		protected delegate byte[] ReturnImageEventHandler();
		protected delegate void SendImageEventHandler(byte[] vbytImage);
		protected delegate string [] HelloWorldArrEventHandler(string vstrName);

		[STAThread]
		static void Main(string[] args)
		{
			TSLog("WSAltRouteTest process started [Soap over HTTP, MSMQ and MQ].");

			// Defaults before reading configuration: stack traces on and all four protocols
			// enabled, so a setting only matters when it turns one of these off.
			bool blnIncludeStackTraceOnException = true;
			bool blnEnableHTTPCalls = true;
			bool blnEnableMSMQCalls = true;
			bool blnEnableMQCalls = true;
			bool blnEnableIPCalls = true;
			string strHTTPUriNonWSE = String.Empty;
			string strHTTPUriWSE = String.Empty;
			string strMSMQUri = String.Empty;
			string strMSMQResUri = String.Empty;
			string strMQUri = String.Empty;
			string strMQResUri = String.Empty;
			string strIPUri = String.Empty;
			string strLocationOfImages = String.Empty;
			// Keys are lowercased before comparison, so matching ignores case. Keys are read in
			// the collection's order; if two keys match the same branch, the later one wins.
			NameValueCollection nvcAppSettings = System.Configuration.ConfigurationSettings.AppSettings;
			foreach (string strAppSetting in nvcAppSettings)
			{
				// Only the first value of each key is used.
				string []strValues = nvcAppSettings.GetValues(strAppSetting);
				// "notrace" has to match the whole key. Every branch after it tests
				// IndexOf(...)==0, which is a prefix match, so a key such as "EnableHTTPCalls2" is
				// also taken as the HTTP flag.
				if (strAppSetting.ToLower() == "notrace")
				{
					// Only the text "true" (any case) turns stack traces off; any other value
					// leaves them on.
					if (strValues[0].ToLower() == "true")
					{
						blnIncludeStackTraceOnException=false;
					}
				}
				else if (strAppSetting.ToLower().IndexOf("enablehttpcalls")==0)
				{
					// Only "false" (any case) disables a protocol; a missing key, an empty value
					// or any other text leaves it enabled.
					if (strValues[0].ToLower() == "false")
					{
						blnEnableHTTPCalls=false;
					}
				}
				else if (strAppSetting.ToLower().IndexOf("enablemsmqcalls")==0)
				{
					if (strValues[0].ToLower() == "false")
					{
						blnEnableMSMQCalls=false;
					}
				}
				else if (strAppSetting.ToLower().IndexOf("enablemqcalls")==0)
				{
					if (strValues[0].ToLower() == "false")
					{
						blnEnableMQCalls=false;
					}
				}
				else if (strAppSetting.ToLower().IndexOf("enableipcalls")==0)
				{
					if (strValues[0].ToLower() == "false")
					{
						blnEnableIPCalls=false;
					}
				}
				else if (strAppSetting.ToLower().IndexOf("msmqrequestq") == 0)
				{
					strMSMQUri = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("msmqresponseq") == 0)
				{
					strMSMQResUri = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("mqrequestq") == 0)
				{
					strMQUri = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("mqresponseq") == 0)
				{
					strMQResUri = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("httpurinonwse") == 0)
				{
					strHTTPUriNonWSE = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("httpuriwse") == 0)
				{
					strHTTPUriWSE = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("locationofimages") == 0)
				{
					strLocationOfImages = strValues[0];
				}
				else if (strAppSetting.ToLower().IndexOf("ipuri") == 0)
				{
					strIPUri = strValues[0];
				}
			}
			
			// Builds a readable list of the enabled protocols, with each entry followed by ", ".
			string strCalls = string.Empty;
			if (blnEnableHTTPCalls)
			{
				strCalls += "EnableHTTPCalls, ";
			}
			if (blnEnableMSMQCalls)
			{
				strCalls += "EnableMSMQCalls, ";
			}
			if (blnEnableMQCalls)
			{
				strCalls += "EnableMQCalls, ";
			}
			if (blnEnableIPCalls)
			{
				strCalls += "EnableIPCalls, ";
			}


			// An empty list means all four flags were set to false.
			if (strCalls.Length == 0)
			{
				TSLog(" *** You must enable at least one protocol!");
				// Waits for Enter and then ends Main without making any call.
				Console.ReadLine();
			}
			else
			{
				// Substring drops the trailing ", ". With HTTP and IP enabled, the list
				// "EnableHTTPCalls, EnableIPCalls, " is printed as "EnableHTTPCalls,
				// EnableIPCalls".
				TSLog("  Settings: " + strCalls.Substring(0,strCalls.Length-2));
			
				// The Wrapper keeps the flags, so each call below decides for itself whether to
				// skip, based on how its endpoint string starts.
				Wrapper cdwWrapperStuff = new Wrapper(blnIncludeStackTraceOnException,
					blnEnableHTTPCalls, blnEnableMSMQCalls, blnEnableMQCalls, blnEnableIPCalls, strLocationOfImages);

				//non-SOAP/WSE stuff
				cdwWrapperStuff.DoHelloWorldThing(strHTTPUriNonWSE, 10);
				// The second argument is the timeout in seconds; each Wrapper method multiplies it
				// by 1000 before setting it on the proxy.
				cdwWrapperStuff.DoHelloWorldThing(strMSMQUri, 5);
				cdwWrapperStuff.DoHelloWorldThing(strMQUri, 7);
				// This overload also passes the MQ response queue, which becomes the proxy's
				// ResponseUrl.
				cdwWrapperStuff.DoHelloWorldThing(strMQUri, 7, strMQResUri);
				cdwWrapperStuff.DoHelloWorldThing(strIPUri, 3);

				cdwWrapperStuff.DoHelloWorldArrThing(strHTTPUriNonWSE, 10);
				cdwWrapperStuff.DoHelloWorldArrThing(strMSMQUri, 10);
				cdwWrapperStuff.DoHelloWorldArrThing(strMQUri, 7);
				cdwWrapperStuff.DoHelloWorldArrThing(strIPUri, 3);

				cdwWrapperStuff.DoSendImageThing(strHTTPUriNonWSE, 10);
				cdwWrapperStuff.DoSendImageThing(strMSMQUri, 10);
				cdwWrapperStuff.DoSendImageThing(strMQUri, 7);
				cdwWrapperStuff.DoSendImageThing(strIPUri, 3);

				cdwWrapperStuff.DoReceiveImageThing(strHTTPUriNonWSE, 10);
				cdwWrapperStuff.DoReceiveImageThing(strMSMQUri, 10);
				cdwWrapperStuff.DoReceiveImageThing(strMQUri, 7);
				cdwWrapperStuff.DoReceiveImageThing(strIPUri, 3);

				cdwWrapperStuff.DoSendImageThingAsync(strHTTPUriNonWSE, 10);
				cdwWrapperStuff.DoSendImageThingAsync(strMSMQUri, 10);
				cdwWrapperStuff.DoSendImageThingAsync(strMQUri, 7);
				cdwWrapperStuff.DoSendImageThingAsync(strIPUri, 3);

				cdwWrapperStuff.DoReceiveImageThingAsync(strHTTPUriNonWSE, 10);
				cdwWrapperStuff.DoReceiveImageThingAsync(strMSMQUri, 10);
				cdwWrapperStuff.DoReceiveImageThingAsync(strMQUri, 7);
				cdwWrapperStuff.DoReceiveImageThingAsync(strIPUri, 7);

				cdwWrapperStuff.DoMyColourThang(strHTTPUriNonWSE, 10);
				cdwWrapperStuff.DoMyColourThang(strMSMQUri, 5);
				cdwWrapperStuff.DoMyColourThang(strMQUri, 5);
				cdwWrapperStuff.DoMyColourThang(strIPUri, 3);
				//non-SOAP/WSE stuff

				cdwWrapperStuff.DoHelloWorldThingWSE(strHTTPUriWSE, 10, String.Empty);
				cdwWrapperStuff.DoHelloWorldThingWSE(strMSMQUri, 5, String.Empty);
				cdwWrapperStuff.DoHelloWorldThingWSE(strMQUri, 5, String.Empty);
				cdwWrapperStuff.DoHelloWorldThingWSE(strIPUri, 3, String.Empty);

				// The two-argument overload passes null as the response URL. The three-argument
				// calls further down add the MSMQ and MQ response queues.
				cdwWrapperStuff.DoHelloWorldArrThingWSE(strHTTPUriWSE, 10);
				cdwWrapperStuff.DoHelloWorldArrThingWSE(strMSMQUri, 5);
				cdwWrapperStuff.DoHelloWorldArrThingWSE(strMQUri, 5);
				cdwWrapperStuff.DoHelloWorldArrThingWSE(strIPUri, 3);
				cdwWrapperStuff.DoHelloWorldArrThingWSE(strMSMQUri, 5, strMSMQResUri);
				cdwWrapperStuff.DoHelloWorldArrThingWSE(strMQUri, 5, strMQResUri);

				cdwWrapperStuff.DoHelloWorldArrThingWSEAsync(strHTTPUriWSE, 10);
				cdwWrapperStuff.DoHelloWorldArrThingWSEAsync(strMSMQUri, 5);
				cdwWrapperStuff.DoHelloWorldArrThingWSEAsync(strMQUri, 5);
				cdwWrapperStuff.DoHelloWorldArrThingWSEAsync(strIPUri, 5);

				cdwWrapperStuff.DoSendImageThingWSE(strHTTPUriWSE, 10);
				cdwWrapperStuff.DoSendImageThingWSE(strMSMQUri, 10);
				cdwWrapperStuff.DoSendImageThingWSE(strMQUri, 7);
				cdwWrapperStuff.DoSendImageThingWSE(strIPUri, 3);

				cdwWrapperStuff.DoSendImageThingViaDIMEWSE(strHTTPUriWSE, 10);
				cdwWrapperStuff.DoSendImageThingViaDIMEWSE(strMSMQUri, 5);
				cdwWrapperStuff.DoSendImageThingViaDIMEWSE(strMQUri, 5);
				cdwWrapperStuff.DoSendImageThingViaDIMEWSE(strIPUri, 3);

				// These calls use only the non-HTTP endpoints, which DoHelloWorldArrThingWSENoCtx
				// sets up with the route-path-action request context.
				cdwWrapperStuff.DoHelloWorldArrThingWSENoCtx(strMSMQUri, 10);
				cdwWrapperStuff.DoHelloWorldArrThingWSENoCtx(strMQUri, 7);
				cdwWrapperStuff.DoHelloWorldArrThingWSENoCtx(strIPUri, 3);

				cdwWrapperStuff.DoOurProductThang(strMSMQUri, 3, String.Empty);
				cdwWrapperStuff.DoOurProductThang(strMQUri, 5, String.Empty);
				cdwWrapperStuff.DoOurProductThang(strIPUri, 3, String.Empty);
				 
				// The first Mirelor call targets a fixed local ASMX address rather than a configured
				// URI.
				cdwWrapperStuff.DoOurMirelorThing("http://localhost/WSAltRouteMirelor/Service1.asmx", 3, true);
				cdwWrapperStuff.DoOurMirelorThing(strIPUri, 3, true);
				cdwWrapperStuff.DoOurMirelorThing(strIPUri, 3, false);

				// Pauses 100 ms before the completion line. The asynchronous callbacks run apart
				// from this thread and do their own logging.
				Thread.Sleep(100);

				TSLog("WSAltRouteTest process completed.");
				// Keeps the console window open until Enter is pressed.
				Console.ReadLine(); //wait for a keypress
			}
		}

		/// <summary>
		/// Each line is prefixed with the local time, formatted as a two-digit day, abbreviated
		/// month name, four-digit year and 24-hour clock, followed by a colon and two spaces.
		/// </summary>
		private static void TSLog(string strMsg)
		{
			Console.WriteLine(DateTime.Now.ToString("dd MMM yyyy, HH:mm:ss") + ":  " + strMsg);
		}

		internal partial class Wrapper
		{
			/// <summary>
			/// Copies the settings that Main parsed into instance fields. Every Do method reads
			/// these fields to decide whether to skip its call.
			/// </summary>
			internal Wrapper(bool vblnIncludeStackTraceOnException, bool vblnEnableHTTPCalls, 
				 bool vblnEnableMSMQCalls, bool vblnEnableMQCalls, bool vblnEnableIPCalls, string vstrLocationOfImages)
			{
				m_blnIncludeStackTraceOnException = vblnIncludeStackTraceOnException;
				m_blnEnableHTTPCalls = vblnEnableHTTPCalls;
				m_blnEnableMSMQCalls = vblnEnableMSMQCalls;
				m_blnEnableMQCalls = vblnEnableMQCalls;
				m_blnEnableIPCalls = vblnEnableIPCalls;
				m_strLocationOfImages = vstrLocationOfImages;
				// Adds a trailing backslash so that file names such as "CD.gif" can be appended to
				// the folder directly.
				if (!m_strLocationOfImages.EndsWith("\\")) m_strLocationOfImages += "\\";
			}

			internal void DoHelloWorldThing(string vstrURI, int vintTimeoutInSecs)
			{
				// Passes String.Empty as the response URL, which this class's three-argument
				// overload still formats and assigns.
				DoHelloWorldThing(vstrURI, vintTimeoutInSecs, String.Empty);
			}
			internal void DoHelloWorldThing(string vstrURI, int vintTimeoutInSecs, string vstrResponseUrl)
			{
				Service1 mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new Service1();
					// The proxy's FormatCustomUri turns the configured string into the Url the
					// call uses. The catch block reports this same Url.
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					// In this non-WSE overload ResponseUrl is always assigned, even from an empty
					// string; the WSE overload assigns it only when the string is not empty.
					mySOAPService.ResponseUrl = mySOAPService.FormatCustomUri(vstrResponseUrl);
					// The proxy Timeout is in milliseconds, so 10 seconds becomes 10000.
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					TSLog(mySOAPService.HelloWorld("Alex"));
				}
				catch (Exception exc)
				{
					// Errors are caught and logged, so one failing endpoint does not stop the
					// remaining calls in Main.
					string strText = BuildConsoleLineForException("DoHelloWorldThing", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoHelloWorldThingWSE(string vstrURI, int vintTimeoutInSecs, string vstrResponseUrl)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new WSAltRouteTest.localhostWSE.Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					if (vstrResponseUrl.Length > 0)
						mySOAPService.ResponseUrl = mySOAPService.FormatCustomUri(vstrResponseUrl);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					// The request context must be prepared before HelloWorld sends the message.
					// The response context can only be checked after the call returns, which is
					// why ValidateCredentials comes last.
					WSAltRouteProxy.ProxyCommonWSE.SetupSOAPRequestContext(
						mySOAPService.RequestSoapContext);
					TSLog(mySOAPService.HelloWorld("Alex"));
					WSAltRouteProxy.ProxyCommonWSE.ValidateCredentials(mySOAPService.ResponseSoapContext);
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoHelloWorldThingWSE", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoHelloWorldArrThing(string vstrURI, int vintTimeoutInSecs)
			{
				Service1 mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					string[] strlstHellos = mySOAPService.HelloWorldArr("Alex");
					string strFlat = String.Empty;
					// Joins the returned strings with a space after each one; Trim then removes
					// the final space. For ["a","b"], strFlat is "a b " and "a b" is logged, and
					// an empty array logs an empty message.
					foreach (string strHello in strlstHellos)
					{
						strFlat = strFlat + strHello + " ";
					}
					TSLog(strFlat.Trim());
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoHelloWorldArrThing", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoHelloWorldArrThingWSE(string vstrURI, int vintTimeoutInSecs)
			{
				DoHelloWorldArrThingWSE(vstrURI,vintTimeoutInSecs, null);
			}

			internal void DoHelloWorldArrThingWSE(string vstrURI, int vintTimeoutInSecs, string vstrResponseUrl)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new WSAltRouteTest.localhostWSE.Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.ResponseUrl = mySOAPService.FormatCustomUri(vstrResponseUrl);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					ProxyCommonWSE.SetupSOAPRequestContext(mySOAPService.RequestSoapContext);
					string[] strlstHellos = mySOAPService.HelloWorldArr("Alex");
					string strFlat = String.Empty;
					foreach (string strHello in strlstHellos)
					{
						strFlat = strFlat + strHello + " ";
					}
					TSLog(strFlat.Trim());
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoHelloWorldArrThingWSE", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoHelloWorldArrThingWSENoCtx(string vstrURI, int vintTimeoutInSecs)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = null;
				// The scheme is the text before "://" and is kept in lowercase here. If there is
				// no "://", or it is at position 0, the whole string counts as the protocol, so it
				// cannot equal "http".
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn);
				}

				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new WSAltRouteTest.localhostWSE.Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					// The comparison is exact and case-sensitive. Anything other than "http" gets
					// the route-path-action request context, and plain "http" gets the ordinary
					// one.
					if (strProtocol != "http")
						ProxyCommonWSE.SetupSOAPRequestContextWithRoutePathAction(
							mySOAPService.RequestSoapContext);
					else
						ProxyCommonWSE.SetupSOAPRequestContext(mySOAPService.RequestSoapContext);
					string[] strlstHellos = mySOAPService.HelloWorldArr("Alex");
					string strFlat = String.Empty;
					foreach (string strHello in strlstHellos)
					{
						strFlat = strFlat + strHello + " ";
					}
					TSLog(strFlat.Trim());
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoHelloWorldArrThingWSENoCtx", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoSendImageThing(string vstrURI, int vintTimeoutInSecs)
			{
				Service1 mySOAPService = null;
				byte[]btdImage = null;
				FileStream fs = null;
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn).ToUpper();
				}
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}

				try
				{
					// Loads CD.gif from the image folder into a buffer the size of the file, using
					// a single Read call.
					fs = new FileStream(m_strLocationOfImages + "CD.gif",FileMode.Open,FileAccess.Read,FileShare.Read);
					btdImage = new byte[fs.Length];
					fs.Read(btdImage,0,btdImage.Length);
				}
				catch (Exception exc)
				{
					string strExceptionDetail = string.Empty;
					// A WebException's Status is appended in brackets; other exception types add
					// nothing here.
					if (exc is System.Net.WebException)
						strExceptionDetail = "[" + ((System.Net.WebException) exc).Status.ToString() + "]";

					TSLog("Exception [Type=" + exc.GetType().ToString() + "]" + strExceptionDetail 
						+ " caught in DoSendImageThing while loading file: " 
						+ exc.Message + exc.StackTrace);
					// Returns without calling the service when the file cannot be loaded; the
					// finally block still closes the stream if it was opened.
					return;
				}
				finally
				{
					if(fs != null)
					{
						fs.Close();
					}
				}

				try
				{
					mySOAPService = new Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					mySOAPService.SendImage(btdImage);
					// The logged file name comes from the uppercased scheme; this method itself
					// writes no file.
					TSLog("Sent Image Data (see " + m_strLocationOfImages + "SendImage" + strProtocol + ".gif)");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoSendImageThing", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoSendImageThingWSE(string vstrURI, int vintTimeoutInSecs)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = null;
				byte[]btdImage = null;
				FileStream fs = null;
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn).ToUpper();
				}
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}

				try
				{
					fs = new FileStream(m_strLocationOfImages + "CD.gif",FileMode.Open,FileAccess.Read,FileShare.Read);
					btdImage = new byte[fs.Length];
					fs.Read(btdImage,0,btdImage.Length);
				}
				catch (Exception exc)
				{
					string strExceptionDetail = string.Empty;
					if (exc is System.Net.WebException)
						strExceptionDetail = "[" + ((System.Net.WebException) exc).Status.ToString() + "]";

					TSLog("Exception [Type=" + exc.GetType().ToString() + "]" + strExceptionDetail 
						+ " caught in DoSendImageThingWSE while loading file: " 
						+ exc.Message + exc.StackTrace);
					return;
				}
				finally
				{
					if(fs != null)
					{
						fs.Close();
					}
				}

				try
				{
					mySOAPService = new WSAltRouteTest.localhostWSE.Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					ProxyCommonWSE.SetupSOAPRequestContext(mySOAPService.RequestSoapContext);
					mySOAPService.SendImage(btdImage);
					// The " {WSE}" suffix in the referenced file name separates this result from
					// the non-WSE SendImage result for the same protocol.
					TSLog("Sent Image Data (see " + m_strLocationOfImages + "SendImage" + strProtocol + " {WSE}.gif)");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoSendImageThingWSE", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			internal void DoSendImageThingViaDIMEWSE(string vstrURI, int vintTimeoutInSecs)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = null;
				FileStream fs = null;
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn).ToUpper();
				}
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}

				// The stream is opened but not read into memory. It is handed to the request
				// context as it is.
				try
				{
					fs = new FileStream(m_strLocationOfImages + "CD.gif",FileMode.Open,FileAccess.Read,FileShare.Read);
				}
				catch (Exception exc)
				{
					string strExceptionDetail = string.Empty;
					if (exc is System.Net.WebException)
						strExceptionDetail = "[" + ((System.Net.WebException) exc).Status.ToString() + "]";

					TSLog("Exception [Type=" + exc.GetType().ToString() + "]" + strExceptionDetail 
						+ " caught in DoSendImageThingWSE while loading file: " 
						+ exc.Message + exc.StackTrace);
					return;
				}
				//NB Finally changed to after we make our calls...

				try
				{
					mySOAPService = new WSAltRouteTest.localhostWSE.Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					// This overload attaches the open stream to the request context. The stream is
					// closed only in the finally block after SendImageAsDIMEAttachment, so it
					// stays open for the whole call.
					ProxyCommonWSE.SetupSOAPRequestContext(mySOAPService.RequestSoapContext, fs);
					mySOAPService.SendImageAsDIMEAttachment();
					TSLog("Sent DIME Image Data (see " + m_strLocationOfImages + "SendDIMEImage" + strProtocol + " {WSE}.gif)");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoSendImageThingViaDIMEWSE", mySOAPService.Url, exc);
					TSLog(strText);
				}
				finally
				{
					if(fs != null)
					{
						fs.Close();
					}
				}

			}

			/// <summary>
			/// Fetches an image from the service and saves it in the image folder under a name
			/// built from the uppercased scheme.
			/// </summary>
			internal void DoReceiveImageThing(string vstrURI, int vintTimeoutInSecs)
			{
				Service1 mySOAPService = null;
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn).ToUpper();
				}
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					// The bytes returned by ReturnImage are written to ReturnImage<SCHEME>.gif.
					// FileMode.Create replaces a file left by an earlier run.
					byte[] btdImage = mySOAPService.ReturnImage();
					FileStream fs = new FileStream(m_strLocationOfImages + "ReturnImage" 
						+ strProtocol + ".gif",FileMode.Create);
					fs.Write(btdImage,0,btdImage.Length);
					fs.Close();
					TSLog("Received Image Data [" + btdImage.Length + " bytes] (see " + m_strLocationOfImages 
						+ "ReturnImage" + strProtocol + ".gif)");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoReceiveImageThing", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			/// <summary>
			/// Same file loading as DoSendImageThing, but the service call runs through an
			/// Asynchronizer while this thread waits on its handle.
			/// </summary>
			internal void DoSendImageThingAsync(string vstrURI, int vintTimeoutInSecs)
			{
				Service1 mySOAPService = null;
				byte[]btdImage = null;
				FileStream fs = null;
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn).ToUpper();
				}
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}

				try
				{
					fs = new FileStream(m_strLocationOfImages + "CD.gif",FileMode.Open,FileAccess.Read,FileShare.Read);
					btdImage = new byte[fs.Length];
					fs.Read(btdImage,0,btdImage.Length);
				}
				catch (Exception exc)
				{
					string strExceptionDetail = string.Empty;
					if (exc is System.Net.WebException)
						strExceptionDetail = "[" + ((System.Net.WebException) exc).Status.ToString() + "]";

					TSLog("Exception [Type=" + exc.GetType().ToString() + "]" + strExceptionDetail 
						+ " caught in DoSendImageThingAsync while loading file: " 
						+ exc.Message + exc.StackTrace);
					return;
				}
				finally
				{
					if(fs != null)
					{
						fs.Close();
					}
				}

				try
				{
					// The static field is non-null while an asynchronous SendImage is outstanding.
					// A second request throws here, and the catch below logs it.
					if (m_ssiSendImage != null)
						throw new ApplicationException("Async request already in progress.");
					mySOAPService = new Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					// The proxy is passed as the async state so that SendImageCallback can get it
					// back from ar.AsyncState.
					m_ssiSendImage = new Asynchronizer(new AsyncCallback(this.SendImageCallback), mySOAPService);
					// SendImage is wrapped in the matching delegate, and its single argument goes
					// in the object[].
					IAsyncResult ar = m_ssiSendImage.BeginInvoke(new SendImageEventHandler(mySOAPService.SendImage), 
						new object[] {btdImage} );
					// Waits at most one second longer than the proxy timeout: 10 seconds gives
					// 10000 + 1000 = 11000 ms. The method goes on whether or not the wait was
					// signalled.
					ar.AsyncWaitHandle.WaitOne(mySOAPService.Timeout + 1000, true);
					// The guard is cleared here as well as in the callback, so the next
					// asynchronous send is not blocked.
					m_ssiSendImage = null;
					// Rethrows the exception captured from the invoked proxy method, so the catch
					// below logs it like a synchronous failure.
					if (((AsynchronizerResult) ar).MethodReturnedException)
						throw ((AsynchronizerResult) ar).ReturnedException;
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoSendImageThingAsync", mySOAPService.Url, exc);
					TSLog(strText);
					// Clearing the guard on failure keeps a failed call from blocking every later
					// asynchronous send.
					m_ssiSendImage = null;
				}
			}

			/// <summary>
			/// Asynchronous form of DoReceiveImageThing; the image is saved by ReturnImageCallback
			/// instead of this method.
			/// </summary>
			internal void DoReceiveImageThingAsync(string vstrURI, int vintTimeoutInSecs)
			{
				Service1 mySOAPService = null;
				string strProtocol = vstrURI;
				int intPosn = vstrURI.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = vstrURI.Substring(0,intPosn).ToUpper();
				}
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					// Same in-progress guard as the send path, held in its own static field.
					if (m_ssiReturnImage != null)
						throw new ApplicationException("Async request already in progress.");
					mySOAPService = new Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					m_ssiReturnImage = new Asynchronizer(new AsyncCallback(this.ReturnImageCallback), mySOAPService);
					// ReturnImage takes no parameters, so no argument array is passed.
					IAsyncResult ar = m_ssiReturnImage.BeginInvoke(new ReturnImageEventHandler(mySOAPService.ReturnImage), 
						null);
					ar.AsyncWaitHandle.WaitOne(mySOAPService.Timeout + 1000, true);
					m_ssiReturnImage = null;
					if (((AsynchronizerResult) ar).MethodReturnedException)
						throw ((AsynchronizerResult) ar).ReturnedException;
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoReceiveImageThingAsync", mySOAPService.Url, exc);
					TSLog(strText);
					m_ssiReturnImage = null;
				}
			}

			/// <summary>
			/// Prepares the WSE request context before starting the asynchronous call, so the
			/// context is in place when HelloWorldArr runs.
			/// </summary>
			internal void DoHelloWorldArrThingWSEAsync(string vstrURI, int vintTimeoutInSecs)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					if (m_ssiHelloWorldArr != null)
						throw new ApplicationException("Async request already in progress.");
					mySOAPService = new WSAltRouteTest.localhostWSE.Service1();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					WSAltRouteProxy.ProxyCommonWSE.SetupSOAPRequestContext(mySOAPService.RequestSoapContext);

					m_ssiHelloWorldArr = new Asynchronizer(new AsyncCallback(this.HelloWorldArrWSECallback), mySOAPService);
					IAsyncResult ar = m_ssiHelloWorldArr.BeginInvoke(new HelloWorldArrEventHandler(mySOAPService.HelloWorldArr), 
						new object[] {"Alex"} );
					// Same wait rule as the other asynchronous calls: the proxy timeout plus 1000
					// ms.
					ar.AsyncWaitHandle.WaitOne(mySOAPService.Timeout + 1000, true);
					m_ssiHelloWorldArr = null;
					if (((AsynchronizerResult) ar).MethodReturnedException)
						throw ((AsynchronizerResult) ar).ReturnedException;
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoHelloWorldArrThingWSEAsync", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			/// <summary>
			/// Runs when the asynchronous SendImage completes. It gets the proxy back from
			/// AsyncState, clears the guard and completes the call through the Asynchronizer's
			/// EndInvoke.
			/// </summary>
			protected void SendImageCallback(IAsyncResult ar)
			{
				Service1 mySOAPService = (Service1) ar.AsyncState;
				// The scheme here comes from the formatted Url, not from the configured string; it
				// is uppercased for the file name in the log.
				string strProtocol = mySOAPService.Url;
				int intPosn = mySOAPService.Url.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = mySOAPService.Url.Substring(0,intPosn).ToUpper();
				}
				m_ssiSendImage = null;
				AsynchronizerResult asyncCtx = (AsynchronizerResult) ar;
				asyncCtx.SynchronizeInvoke.EndInvoke(ar);
				TSLog("Sent ASYNC Image Data (see " + m_strLocationOfImages + "SendImage" + strProtocol + ".gif)");
			}

			protected void ReturnImageCallback(IAsyncResult ar)
			{
				Service1 mySOAPService = (Service1) ar.AsyncState;
				string strProtocol = mySOAPService.Url;
				int intPosn = mySOAPService.Url.IndexOf("://");
				if (intPosn > 0)
				{
					strProtocol = mySOAPService.Url.Substring(0,intPosn).ToUpper();
				}
				m_ssiReturnImage = null;
				AsynchronizerResult asyncCtx = (AsynchronizerResult) ar;
				// EndInvoke returns the delegate's result as an object, which is cast back to the
				// byte[] from ReturnImage.
				byte[] btdImage = (byte[]) asyncCtx.SynchronizeInvoke.EndInvoke(ar);
				// The "Async" suffix keeps this file apart from the one written by the synchronous
				// DoReceiveImageThing for the same protocol.
				FileStream fs = new FileStream(m_strLocationOfImages + "ReturnImage" + strProtocol 
					+ "Async.gif",FileMode.Create);
				fs.Write(btdImage,0,btdImage.Length);
				fs.Close();
				TSLog("Received ASYNC Image Data [" + btdImage.Length + " bytes] (see " + m_strLocationOfImages 
					+ "ReturnImage" + strProtocol + "Async.gif)");
			}

			/// <summary>
			/// Completes the asynchronous HelloWorldArr call, clears its guard and logs the strings
			/// joined as in the synchronous version.
			/// </summary>
			protected void HelloWorldArrWSECallback(IAsyncResult ar)
			{
				WSAltRouteTest.localhostWSE.Service1 mySOAPService = (WSAltRouteTest.localhostWSE.Service1) ar.AsyncState;
				m_ssiHelloWorldArr = null;
				AsynchronizerResult asyncCtx = (AsynchronizerResult) ar;
				string[] strlstHellos = (string[]) asyncCtx.SynchronizeInvoke.EndInvoke(ar);
				string strFlat = String.Empty;
				foreach (string strHello in strlstHellos)
				{
					strFlat = strFlat + strHello + " ";
				}
				TSLog("Received ASYNC " + strFlat.Trim());
			}

			internal void DoMyColourThang(string vstrURI, int vintTimeoutInSecs)
			{
				Service1 mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new Service1();
					mySOAPService.Timeout = vintTimeoutInSecs*1000;
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					// Asks for 5 colours and logs how many came back and the first one's code. An
					// empty array makes colours[0] throw, and the catch logs that.
					Colour1[] colours = mySOAPService.ReturnColours(5);
					TSLog(colours.Length + " colours were returned - first code is " + colours[0].code + ".");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoMyColourThang", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}

			/// <summary>
			/// vblnSerialize2Soap chooses between DoesTrinketExistInMySize and
			/// DoesTrinketExistInMySize2; both are called with 3 and their result is logged.
			/// </summary>
			internal void DoOurMirelorThing(string vstrURI, int vintTimeoutInSecs, bool vblnSerialize2Soap)
			{
				string strProtocol = string.Empty;
				MirelorTrinketService.Service1 myMirelorThinger = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					myMirelorThinger = new MirelorTrinketService.Service1();
					myMirelorThinger.Url = myMirelorThinger.FormatCustomUri(vstrURI);
					// The protocol label is taken from the formatted Url, not uppercased, and used
					// only in the completion message. If the Url has no "://", the whole Url is
					// used.
					strProtocol = myMirelorThinger.Url;
					int intPosn = myMirelorThinger.Url.IndexOf("://");
					if (intPosn > 0)
					{
						strProtocol = myMirelorThinger.Url.Substring(0, intPosn);
					}
					myMirelorThinger.Timeout = vintTimeoutInSecs*1000;
					if (vblnSerialize2Soap)
						TSLog(myMirelorThinger.DoesTrinketExistInMySize(3));
					else
						TSLog(myMirelorThinger.DoesTrinketExistInMySize2(3));
					TSLog("Our Mirelor test [" + strProtocol + "] completed.");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoOurMirelorThing", myMirelorThinger.Url, exc);
					TSLog(strText);
				}
			}

			/// <summary>
			/// Instance settings are copied from the constructor; the field initialisers only apply
			/// until it runs.
			/// </summary>
			private bool m_blnIncludeStackTraceOnException = true;
			/// <summary>
			/// These static guards are shared by every Wrapper instance. Each is non-null only
			/// while an asynchronous call of its kind is outstanding.
			/// </summary>
			private static Asynchronizer m_ssiReturnImage = null;
			private static Asynchronizer m_ssiSendImage = null;
			private static Asynchronizer m_ssiHelloWorldArr = null;
			private bool m_blnEnableHTTPCalls = true;
			private bool m_blnEnableMSMQCalls = true;
			private bool m_blnEnableMQCalls = true;
			private bool m_blnEnableIPCalls = true;
			/// <summary>
			/// After the constructor this always ends with a backslash, so file names are appended
			/// to it directly.
			/// </summary>
			private string m_strLocationOfImages = String.Empty;
		}
	}
}
