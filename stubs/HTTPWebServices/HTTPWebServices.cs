// Stand-in for the HTTP web services that the test console calls (HTTPUriNonWSE, HTTPUriWSE and
// http://localhost/WSAltRouteMirelor/Service1.asmx), servers that this code does not hold. It
// listens on the prefixes in its config, hands each request body as it came to the back end's TCP
// port, and returns the reply as text/xml, with status 500 when the reply is a SOAP fault.
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace HTTPWebServices
{
	internal class HTTPWebServices
	{
		private static string m_strBackEndHost;
		private static int m_intBackEndPort;

		static void Main(string[] args)
		{
			m_strBackEndHost = ConfigurationManager.AppSettings["BackEndHost"];
			m_intBackEndPort = Convert.ToInt32(ConfigurationManager.AppSettings["BackEndPort"]);

			HttpListener	objListener = new HttpListener();
			foreach (string strPrefix in ConfigurationManager.AppSettings["Prefixes"].Split(';'))
				objListener.Prefixes.Add(strPrefix);
			objListener.Start();
			TSLog("HTTPWebServices listening on " + ConfigurationManager.AppSettings["Prefixes"] + ", handing on to " + m_strBackEndHost + ":" + m_intBackEndPort);

			while (true)
			{
				HttpListenerContext	objContext = objListener.GetContext();
				ThreadPool.QueueUserWorkItem(Answer, objContext);
			}
		}

		private static void Answer(object vobjContext)
		{
			HttpListenerContext	objContext = (HttpListenerContext) vobjContext;
			try
			{
				MemoryStream	msRequest = new MemoryStream();
				objContext.Request.InputStream.CopyTo(msRequest);

				MemoryStream	msReply = new MemoryStream();
				using (TcpClient objClient = new TcpClient(m_strBackEndHost, m_intBackEndPort))
				{
					NetworkStream	objStream = objClient.GetStream();
					objStream.Write(msRequest.ToArray(), 0, (int) msRequest.Length);
					objClient.Client.Shutdown(SocketShutdown.Send);
					objStream.CopyTo(msReply);
				}

				string			strReply = Encoding.UTF8.GetString(msReply.ToArray());
				objContext.Response.StatusCode = (strReply.IndexOf(":Fault>") >= 0) ? 500 : 200;
				objContext.Response.ContentType = "text/xml; charset=utf-8";
				objContext.Response.ContentLength64 = msReply.Length;
				objContext.Response.OutputStream.Write(msReply.ToArray(), 0, (int) msReply.Length);
				TSLog("  " + objContext.Request.Url + " answered " + objContext.Response.StatusCode);
			}
			catch (Exception excError)
			{
				TSLog("  " + objContext.Request.Url + " failed: " + excError.Message);
				objContext.Response.StatusCode = 502;
			}
			finally
			{
				objContext.Response.Close();
			}
		}

		private static void TSLog(string strMsg)
		{
			Console.WriteLine(DateTime.Now.ToString("dd MMM yyyy, HH:mm:ss") + ":  " + strMsg);
		}
	}
}
