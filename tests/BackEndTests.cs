using System;
using System.IO;
using System.Messaging;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Security;
using MQAX200;
using WSAltRouteProxy;
using Xunit;

namespace WSAltRoute.Tests
{
	[Collection("BackEnd")]
	public class BackEndTests
	{
		/// <summary>
		/// The smallest HelloWorld request, used whole or split at character 60 to check that a
		/// request arriving in pieces is read in full.
		/// </summary>
		private const string HELLO_WORLD = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body><HelloWorld xmlns=\"http://tempuri.org/\"><name>A</name></HelloWorld></soap:Body></soap:Envelope>";
		/// <summary>
		/// This is turned into a client URL by FormatCustomUri; the port matches the "Monitoring IP
		/// Socket on port 42000" line in the back end's log.
		/// </summary>
		private const string IP_URI = "ip://localhost:42000";
		private readonly BackEndFixture m_befBackEnd;

		public BackEndTests(BackEndFixture vbefBackEnd)
		{
			m_befBackEnd = vbefBackEnd;
		}

		/// <summary>
		/// Writes the pieces of a request a moment apart, and reads the reply to its end.
		/// </summary>
		private static string SendOverTcp(params string[] varrstrPieces)
		{
			// ReadToEnd returns only once the back end closes the connection, so each call sends
			// exactly one request and opens a new socket.
			using (TcpClient objClient = new TcpClient("localhost", 42000))
			{
				for (int intPiece = 0; intPiece < varrstrPieces.Length; intPiece++)
				{
					// The 200 ms pause between writes makes the pieces likely to arrive as
					// separate reads on the server.
					if (intPiece > 0)	Thread.Sleep(200);
					byte[] arrbytPiece = Encoding.UTF8.GetBytes(varrstrPieces[intPiece]);
					objClient.GetStream().Write(arrbytPiece, 0, arrbytPiece.Length);
				}
				return new StreamReader(objClient.GetStream()).ReadToEnd();
			}
		}

		private static string CipherValue(string vstrMessage)
		{
			XmlDocument docMessage = new XmlDocument();
			docMessage.LoadXml(vstrMessage);
			// Returns the text of the first xmlenc CipherValue element; if the message has none,
			// the indexer gives null and InnerText throws.
			return docMessage.GetElementsByTagName("CipherValue", "http://www.w3.org/2001/04/xmlenc#")[0].InnerText;
		}

		/// <summary>
		/// A Mirelor client of the trinket call whose one value is text.
		/// </summary>
		[WebServiceBinding(Name = "Service1Soap", Namespace = "http://tempuri.org/")]
		public class MirelorTextService : WSAltTransports.MySoapClientProtocol
		{
			/// <summary>
			/// Unlike the generated client, which takes an int, this method takes a string, so the
			/// tests can send "&amp;" and an empty value.
			/// </summary>
			[SoapDocumentMethod("http://tempuri.org/DoesTrinketExistInMySize2", RequestNamespace = "http://tempuri.org/", ResponseNamespace = "http://tempuri.org/", Use = System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle = SoapParameterStyle.Wrapped)]
			[DorvaVex.Soap2MirelorExtension]
			public string DoesTrinketExistInMySize2(string vstrSize)
			{
				return (string) Invoke("DoesTrinketExistInMySize2", new object[] { vstrSize })[0];
			}

			protected override WebRequest GetWebRequest(Uri vuriRequest)
			{
				// Request creation and response reading go through ProxyCommon, as in the
				// generated clients that use custom URIs.
				return ProxyCommon.GetWebRequest(vuriRequest, this);
			}

			protected override WebResponse GetWebResponse(WebRequest vwrRequest)
			{
				return ProxyCommon.GetWebResponse(vwrRequest);
			}
		}

		private string BackEndImage(string vstrName)
		{
			// The back end's images folder holds Help.gif and receives the files written by the
			// SendImage calls.
			return Path.Combine(m_befBackEnd.m_strBackEndDir, "images", vstrName);
		}

		[Fact]
		public void StartsMonitoringEveryRouteAndStaysQuietWhenIdle()
		{
			// Checks the log captured before any test had sent anything, so it shows only startup
			// and idle polling.
			Assert.Contains("Monitoring 1 MSMQ Queues, 1 MQ Queues,", m_befBackEnd.m_strIdleLog);
			Assert.Contains("Monitoring IP Socket on port 42000", m_befBackEnd.m_strIdleLog);
			Assert.DoesNotContain("Exception", m_befBackEnd.m_strIdleLog);
		}

		[Fact]
		public void AnswersPlainSoapCallsOverIP()
		{
			WSAltRouteTest.localhost.Service1 objService = new WSAltRouteTest.localhost.Service1();
			objService.Url = objService.FormatCustomUri(IP_URI);

			Assert.Equal("Hello World of RowanIP", objService.HelloWorld("Alex"));
			Assert.Equal(new string[] { "Hello", "World", "of", "RowanIP[Arr]" }, objService.HelloWorldArr("Alex"));
			WSAltRouteTest.localhost.Colour1[] arrobjColours = objService.ReturnColours(5);
			Assert.Equal(5, arrobjColours.Length);
			Assert.Equal("RED0IP", arrobjColours[0].code);
			// ReturnImage must return Help.gif from the back end's folder byte for byte.
			Assert.Equal(File.ReadAllBytes(BackEndImage("Help.gif")), objService.ReturnImage());

			// 16 random bytes, so a file left over from an earlier run cannot match.
			byte[] arrbytImage = Guid.NewGuid().ToByteArray();
			objService.SendImage(arrbytImage);
			Assert.Equal(arrbytImage, File.ReadAllBytes(BackEndImage("SendImageIP.gif")));

			// A request that comes in two pieces is read whole.
			Assert.Contains("Hello World of RowanIP<", SendOverTcp(HELLO_WORLD.Substring(0, 60), HELLO_WORLD.Substring(60)));
		}

		[Fact]
		public void AnswersFlatMirelorMessages()
		{
			// A flat message is "@@", the call name, "#" and the value; the reply keeps the same
			// prefix and ends in the IP-FlatMsg suffix.
			Assert.Equal("@@DoesTrinketExistInMySize2#Eastbury, 4 High St.IP-FlatMsg", SendOverTcp("@@DoesTrinketExistInMySize2#4"));

			WSAltRouteTest.MirelorTrinketService.Service1 objService = new WSAltRouteTest.MirelorTrinketService.Service1();
			objService.Url = objService.FormatCustomUri(IP_URI);
			// The Size2 call goes as a flat message and gets the -FlatMsg suffix, while the other
			// call gets the plain IP reply.
			Assert.Equal("Eastbury, 3 High St.IP-FlatMsg", objService.DoesTrinketExistInMySize2(3));
			Assert.Equal("Eastbury, 3 High St.IP", objService.DoesTrinketExistInMySize(3));

			// A reply value with markup in it, and a call with no value to send.
			MirelorTextService objTextService = new MirelorTextService();
			objTextService.Url = objTextService.FormatCustomUri(IP_URI);
			// The ampersand must come back unescaped, and an empty value comes back as a newline
			// within the reply.
			Assert.Equal("Eastbury, & High St.IP-FlatMsg", objTextService.DoesTrinketExistInMySize2("&"));
			Assert.Equal("Eastbury, \n High St.IP-FlatMsg", objTextService.DoesTrinketExistInMySize2(string.Empty));
		}

		[Fact]
		public void AnswersWSERequestsWithSecuredReplies()
		{
			WSAltRouteTest.localhostWSE.Service1 objService = new WSAltRouteTest.localhostWSE.Service1();
			objService.Url = objService.FormatCustomUri(IP_URI);
			// This adds the client's security settings to the request context before the call, so
			// the request goes out secured.
			ProxyCommonWSE.SetupSOAPRequestContext(objService.RequestSoapContext);

			Assert.Equal("Hello World of RowanIP {WSE}", objService.HelloWorld("Alex"));
			// The secured reply must carry exactly one token and two security elements, and
			// ValidateCredentials must accept it without throwing.
			Assert.Single(objService.ResponseSoapContext.Security.Tokens);
			Assert.Equal(2, objService.ResponseSoapContext.Security.Elements.Count);
			ProxyCommonWSE.ValidateCredentials(objService.ResponseSoapContext);

			// Each message, the client's and the back end's, is encrypted with an IV of its own.
			string[] arrstrRequests = new string[2];
			// Two envelopes with the same body and settings are sent through the same Pipeline
			// steps; differing CipherValues show that each message gets its own IV, and the back
			// end's replies to them must also differ.
			for (int intRequest = 0; intRequest < 2; intRequest++)
			{
				SoapEnvelope envRequest = new SoapEnvelope();
				envRequest.LoadXml(HELLO_WORLD);
				ProxyCommonWSE.SetupSOAPRequestContext(envRequest.Context);
				new Pipeline().ProcessOutputMessage(envRequest);
				arrstrRequests[intRequest] = envRequest.OuterXml;
			}
			Assert.NotEqual(CipherValue(arrstrRequests[0]), CipherValue(arrstrRequests[1]));
			Assert.NotEqual(CipherValue(SendOverTcp(arrstrRequests[0])), CipherValue(SendOverTcp(arrstrRequests[1])));

			// A reply whose token signs nothing is refused.
			SoapEnvelope envUnsigned = new SoapEnvelope();
			envUnsigned.LoadXml(HELLO_WORLD);
			// The password is "1234" plus PROXY_USER_NAME, but no Signature element is added, so
			// the token signs nothing and ValidateCredentials must throw ApplicationException.
			envUnsigned.Context.Security.Tokens.Add(new UsernameToken("1234", "1234" + ProxyCommonWSE.PROXY_USER_NAME, PasswordOption.SendHashed));
			new Pipeline().ProcessOutputMessage(envUnsigned);
			// Reloading the output text into a new envelope and running ProcessInputMessage fills
			// its Context as it would be for a received message.
			SoapEnvelope envReply = new SoapEnvelope();
			envReply.LoadXml(envUnsigned.OuterXml);
			new Pipeline().ProcessInputMessage(envReply);
			Assert.Throws<ApplicationException>(() => ProxyCommonWSE.ValidateCredentials(envReply.Context));
		}

		[Fact]
		public void FaultsWSERequestsWithWrongPasswordOrTamperedBody()
		{
			SoapEnvelope envRequest = new SoapEnvelope();
			envRequest.LoadXml(HELLO_WORLD);
			// The token signs the body but its password is not the one the back end expects, so
			// the reply must be a fault with no greeting in it.
			UsernameToken objToken = new UsernameToken("1234", "1234WrongPassword", PasswordOption.SendHashed);
			envRequest.Context.Security.Tokens.Add(objToken);
			envRequest.Context.Security.Elements.Add(new Microsoft.Web.Services.Security.Signature(objToken));
			new Pipeline().ProcessOutputMessage(envRequest);
			string strReply = SendOverTcp(envRequest.OuterXml);
			Assert.Contains("<soap:Fault>", strReply);
			Assert.DoesNotContain("Hello World", strReply);

			// The right password, but a signature that no longer matches the body.
			envRequest = new SoapEnvelope();
			envRequest.LoadXml(HELLO_WORLD);
			// This password is accepted, but the name is changed after signing, so the signature
			// no longer matches the body.
			objToken = new UsernameToken("1234", "1234SecureWSAltRoute", PasswordOption.SendHashed);
			envRequest.Context.Security.Tokens.Add(objToken);
			envRequest.Context.Security.Elements.Add(new Microsoft.Web.Services.Security.Signature(objToken));
			new Pipeline().ProcessOutputMessage(envRequest);
			strReply = SendOverTcp(envRequest.OuterXml.Replace("<name>A</name>", "<name>B</name>"));
			Assert.Contains("<soap:Fault>", strReply);
		}

		[Fact]
		public void WritesDIMEAttachments()
		{
			WSAltRouteTest.localhostWSE.Service1 objService = new WSAltRouteTest.localhostWSE.Service1();
			objService.Url = objService.FormatCustomUri(IP_URI);
			// 301 is not a multiple of 4, so the DIME record needs padding, which must not end up
			// in the saved file.
			byte[] arrbytImage = new byte[301];
			new Random().NextBytes(arrbytImage);
			ProxyCommonWSE.SetupSOAPRequestContext(objService.RequestSoapContext, new MemoryStream(arrbytImage));

			objService.SendImageAsDIMEAttachment();
			// The saved file's name includes the route and " {WSE}"; its contents must equal the
			// bytes that were sent.
			Assert.Equal(arrbytImage, File.ReadAllBytes(BackEndImage("SendDIMEImageIP {WSE}.gif")));
		}

		[Fact]
		public void AnswersMQOnTheReplyToQueue()
		{
			MQSession objSession = new MQSession();
			MQQueueManager objMQ = objSession.AccessQueueManager(string.Empty);
			MQMessage objRequest = objSession.AccessMessage();
			// The back end must send its answer to the queue named here rather than to a default
			// one.
			objRequest.ReplyToQueueName = "TestReplyMQ";
			objRequest.WriteString(HELLO_WORLD);
			objMQ.AccessQueue("WSAltRoute", MQC.MQOO_OUTPUT, string.Empty, string.Empty, string.Empty).Put(objRequest, objSession.AccessPutMessageOptions());

			MQMessage objReply = objSession.AccessMessage();
			MQGetMessageOptions gmoOptions = objSession.AccessGetMessageOptions();
			// Get waits up to 10,000 ms for a reply to arrive on the reply queue.
			gmoOptions.Options = MQC.MQGMO_WAIT;
			gmoOptions.WaitInterval = 10000;
			objMQ.AccessQueue("TestReplyMQ", MQC.MQOO_INPUT_AS_Q_DEF, string.Empty, string.Empty, string.Empty).Get(objReply, gmoOptions);
			// Put fills in the request's MessageId, and the back end must copy it into the reply's
			// CorrelationId.
			Assert.Equal(objRequest.MessageId, objReply.CorrelationId);
			Assert.Contains("Hello World of RowanMQ<", objReply.MessageData);
		}

		private static string ReceiveReply(string vstrQueue, Message vmsgRequest)
		{
			// Waits up to 10 seconds for the message whose CorrelationId equals the request's Id,
			// which Send has set; on timeout the receive throws MessageQueueException.
			Message msgReply = new MessageQueue(vstrQueue).ReceiveByCorrelationId(vmsgRequest.Id, TimeSpan.FromSeconds(10), MessageQueueTransactionType.Single);
			return new StreamReader(msgReply.BodyStream).ReadToEnd();
		}

		private static Message SendMSMQ(string vstrBody, string vstrResponseQueue)
		{
			Message msgRequest = new Message();
			msgRequest.BodyStream = new MemoryStream(Encoding.UTF8.GetBytes(vstrBody));
			// With null, ResponseQueue is left unset, and the back end must answer on
			// WSAltRoute_resp.
			if (vstrResponseQueue != null)
			{
				// The queue is created as transactional because the messages are sent and received
				// with MessageQueueTransactionType.Single.
				if (!MessageQueue.Exists(vstrResponseQueue))	MessageQueue.Create(vstrResponseQueue, true);
				msgRequest.ResponseQueue = new MessageQueue(vstrResponseQueue);
			}
			new MessageQueue(@".\private$\WSAltRoute").Send(msgRequest, MessageQueueTransactionType.Single);
			return msgRequest;
		}

		[Fact]
		public void AnswersMSMQOnTheResponseQueueElseTheDefaultOne()
		{
			Message msgRequest = SendMSMQ(HELLO_WORLD, @".\private$\TestReplyMSMQ");
			Assert.Contains("Hello World of RowanMSMQ<", ReceiveReply(@".\private$\TestReplyMSMQ", msgRequest));

			msgRequest = SendMSMQ(HELLO_WORLD, null);
			Assert.Contains("Hello World of RowanMSMQ<", ReceiveReply(@".\private$\WSAltRoute_resp", msgRequest));

			// A body that is not SOAP still gets an answer on the default queue, as a SOAP fault.
			msgRequest = SendMSMQ("not a SOAP message", null);
			Assert.Contains("<soap:Fault>", ReceiveReply(@".\private$\WSAltRoute_resp", msgRequest));
		}

		[Fact]
		public void ClientTransportsCarryCallsOverQueues()
		{
			WSAltRouteTest.localhost.Service1 objService = new WSAltRouteTest.localhost.Service1();
			objService.Url = objService.FormatCustomUri(@"msmq://.\private$\WSAltRoute");
			// ResponseUrl gives the client a queue of its own to wait on for the reply.
			objService.ResponseUrl = objService.FormatCustomUri(@"msmq://.\private$\TestClientReply");
			Assert.Equal("Hello World of RowanMSMQ", objService.HelloWorld("Alex"));

			objService = new WSAltRouteTest.localhost.Service1();
			objService.Url = objService.FormatCustomUri("mq://WSAltRoute");
			objService.ResponseUrl = objService.FormatCustomUri("mq://TestClient_Reply");
			Assert.Equal("Hello World of RowanMQ", objService.HelloWorld("Alex"));

			// The WSE client sends DIME over a queue as well.
			WSAltRouteTest.localhostWSE.Service1 objWSEService = new WSAltRouteTest.localhostWSE.Service1();
			objWSEService.Url = objWSEService.FormatCustomUri("mq://WSAltRoute");
			byte[] arrbytImage = Guid.NewGuid().ToByteArray();
			ProxyCommonWSE.SetupSOAPRequestContext(objWSEService.RequestSoapContext, new MemoryStream(arrbytImage));
			objWSEService.SendImageAsDIMEAttachment();
			Assert.Equal(arrbytImage, File.ReadAllBytes(BackEndImage("SendDIMEImageMQ {WSE}.gif")));
		}

		[Fact]
		public void RoutesWhereNothingAnswersFailAsWebExceptions()
		{
			// Nothing listens on these routes: port 1 refuses the connection, so the ip route
			// fails with ConnectFailure, while the queues never answer and time out after the 300
			// ms Timeout.
			foreach (string strUri in new string[] { "ip://localhost:1", @"msmq://.\private$\NobodyListens", "mq://NobodyListens" })
			{
				WSAltRouteTest.localhost.Service1 objService = new WSAltRouteTest.localhost.Service1();
				objService.Url = objService.FormatCustomUri(strUri);
				objService.Timeout = 300;
				WebException excError = Assert.Throws<WebException>(() => objService.HelloWorld("Alex"));
				Assert.Equal(strUri.StartsWith("ip") ? WebExceptionStatus.ConnectFailure : WebExceptionStatus.Timeout, excError.Status);
			}
		}

		[Fact]
		public void HTTPStandInHandsCallsToTheBackEnd()
		{
			WSAltRouteTest.localhost.Service1 objService = new WSAltRouteTest.localhost.Service1();
			// A plain http URL on port 42080; the greeting that comes back is the IP route's,
			// showing that the back end answered.
			objService.Url = "http://localhost:42080/WSAltRoute/Service1.asmx";
			Assert.Equal("Hello World of RowanIP", objService.HelloWorld("Alex"));

			HttpWebRequest objRequest = (HttpWebRequest) WebRequest.Create("http://localhost:42080/WSAltRoute/Service1.asmx");
			objRequest.Method = "POST";
			byte[] arrbytBody = Encoding.UTF8.GetBytes("not a SOAP message");
			objRequest.GetRequestStream().Write(arrbytBody, 0, arrbytBody.Length);
			// A POST whose body is not SOAP must fail with HTTP 500.
			WebException excError = Assert.Throws<WebException>(() => objRequest.GetResponse());
			Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse) excError.Response).StatusCode);
		}
	}
}
