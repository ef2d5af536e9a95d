/*
 * Three IWebRequestCreate classes give WebRequest objects for msmq, mq and ip URIs. Each is an
 * AltWebRequest whose Exchange sends the buffered request bytes and blocks for the reply bytes. A
 * reply missing after Timeout milliseconds surfaces as the WebException from TimedOut. The two
 * queue transports share QueueWebRequest, which derives the request and reply queue names from the
 * URIs' original strings through CustomUri.Queue. The queue creators copy their public ResponseUri
 * field into each request when Create runs, so changing it later reaches only requests created
 * afterwards.
 */
using System;
using System.IO;
using System.Messaging;
using System.Net;
using System.Net.Sockets;
using MQAX200;

namespace WSAltTransports
{
	/// <summary>
	/// A request to a queue route: the queue the URI names, and the one its reply comes back
	/// on, ResponseUri's queue, else Queue_resp. vstrSeparator joins the parts of a queue path.
	/// </summary>
	internal abstract class QueueWebRequest : AltWebRequest
	{
		private Uri m_uriResponse;
		private string m_strSeparator;

		protected QueueWebRequest(Uri vuriRequest, Uri vuriResponse, string vstrSeparator) : base(vuriRequest)
		{
			m_uriResponse = vuriResponse;
			m_strSeparator = vstrSeparator;
		}

		protected string QueueName
		{
			get { return CustomUri.Queue(RequestUri, m_strSeparator); }
		}

		protected string ResponseQueueName
		{
			get { return (m_uriResponse != null) ? CustomUri.Queue(m_uriResponse, m_strSeparator) : QueueName + "_resp"; }
		}
	}

	/// <summary>
	/// msmq://./private$/Queue: sends to the queue with ResponseQueue set to ResponseUri's queue
	/// (else Queue_resp) and takes the reply whose CorrelationId is the request's Id.
	/// </summary>
	public class MSMQRequestCreator : IWebRequestCreate
	{
		public Uri ResponseUri = null;

		public WebRequest Create(Uri vuriRequest)
		{
			return new MSMQWebRequest(vuriRequest, ResponseUri);
		}

		private class MSMQWebRequest : QueueWebRequest
		{
			internal MSMQWebRequest(Uri vuriRequest, Uri vuriResponse) : base(vuriRequest, vuriResponse, "\\")
			{
			}

			protected override byte[] Exchange(byte[] varrbytRequest)
			{
				string		strQueueName = QueueName;
				string		strResponseQueueName = ResponseQueueName;

				Message		objRequestMsg = new Message();
				objRequestMsg.BodyStream = new MemoryStream(varrbytRequest);
				// GetQueue makes the reply queue if it is missing, so it exists before the request
				// is sent and before the wait on it below.
				objRequestMsg.ResponseQueue = GetQueue(strResponseQueueName);
				objRequestMsg.Recoverable = true;
				GetQueue(strQueueName).Send(objRequestMsg, MessageQueueTransactionType.Single);

				try
				{
					// Id is assigned by Send, so this match must come after the send. Only a
					// message whose CorrelationId equals that Id is taken, and other messages on
					// the same queue stay put.
					Message		objResponseMsg = GetQueue(strResponseQueueName).ReceiveByCorrelationId(objRequestMsg.Id, TimeSpan.FromMilliseconds(Timeout), MessageQueueTransactionType.Single);
					return new BinaryReader(objResponseMsg.BodyStream).ReadBytes((int) objResponseMsg.BodyStream.Length);
				}
				catch (MessageQueueException excTimeout)
				{
					throw TimedOut(excTimeout);
				}
			}

			private static MessageQueue GetQueue(string vstrQueueName)
			{
				// The second argument makes a new queue transactional, matching the
				// Single-transaction send and receive above.
				if (!MessageQueue.Exists(vstrQueueName))
					return MessageQueue.Create(vstrQueueName, true);
				return new MessageQueue(vstrQueueName);
			}
		}
	}

	/// <summary>
	/// mq://Queue: puts on the queue with ReplyToQueueName set to ResponseUri's queue (else
	/// Queue_resp) and gets the reply whose CorrelationId is the request's MessageId.
	/// </summary>
	public class MQRequestCreator : IWebRequestCreate
	{
		public Uri ResponseUri = null;

		public WebRequest Create(Uri vuriRequest)
		{
			return new MQWebRequest(vuriRequest, ResponseUri);
		}

		private class MQWebRequest : QueueWebRequest
		{
			internal MQWebRequest(Uri vuriRequest, Uri vuriResponse) : base(vuriRequest, vuriResponse, "/")
			{
			}

			protected override byte[] Exchange(byte[] varrbytRequest)
			{
				string				strQueueName = QueueName;
				string				strResponseQueueName = ResponseQueueName;

				MQSession			objMQSession = new MQSession();
				MQQueueManager		objMQ = objMQSession.AccessQueueManager(string.Empty);
				try
				{
					MQMessage		objRequestMq = objMQSession.AccessMessage();
					objRequestMq.ReplyToQueueName = strResponseQueueName;
					objRequestMq.Write(varrbytRequest);
					MQQueue			objQueue_Out = objMQ.AccessQueue(strQueueName, MQC.MQOO_OUTPUT, string.Empty, string.Empty, string.Empty);
					objQueue_Out.Put(objRequestMq, objMQSession.AccessPutMessageOptions());
					objQueue_Out.Close();

					MQMessage		objResponseMq = objMQSession.AccessMessage();
					// Put fills MessageId, so this must follow the Put. With MQMO_MATCH_CORREL_ID,
					// the Get takes only the reply whose CorrelationId equals it.
					objResponseMq.CorrelationId = objRequestMq.MessageId;
					MQGetMessageOptions	gmoOptions = objMQSession.AccessGetMessageOptions();
					gmoOptions.Options = MQC.MQGMO_WAIT;
					gmoOptions.WaitInterval = Timeout;
					gmoOptions.MatchOptions = MQC.MQMO_MATCH_CORREL_ID;
					MQQueue			objQueue_In = objMQ.AccessQueue(strResponseQueueName, MQC.MQOO_INPUT_AS_Q_DEF, string.Empty, string.Empty, string.Empty);
					try
					{
						objQueue_In.Get(objResponseMq, gmoOptions);
					}
					catch (Exception excError)
					{
						// Only the no-message reason counts as a timeout; any other MQ failure is
						// rethrown as it came.
						if (excError.Message.IndexOf("MQRC_NO_MSG_AVAILABLE") < 0)	throw;
						throw TimedOut(excError);
					}
					objQueue_In.Close();
					return (byte[]) objResponseMq.Read(objResponseMq.MessageLength);
				}
				finally
				{
					// Disconnect runs on success, on timeout and on any other failure alike.
					objMQ.Disconnect();
				}
			}
		}
	}

	/// <summary>
	/// ip://host:port: writes the whole request on a new connection, closes its sending side, and
	/// reads the reply to the end of the stream.
	/// </summary>
	public class IPRequestCreator : IWebRequestCreate
	{
		public WebRequest Create(Uri vuriRequest)
		{
			return new IPWebRequest(vuriRequest);
		}

		private class IPWebRequest : AltWebRequest
		{
			internal IPWebRequest(Uri vuriRequest) : base(vuriRequest)
			{
			}

			protected override byte[] Exchange(byte[] varrbytRequest)
			{
				TcpClient		objClient = new TcpClient();
				try
				{
					try
					{
						// A refused or failed connect becomes a WebException with status
						// ConnectFailure, not a timeout.
						objClient.Connect(RequestUri.Host, RequestUri.Port);
					}
					catch (SocketException excError)
					{
						throw new WebException("Unable to connect to " + RequestUri.OriginalString + ": " + excError.Message, excError, WebExceptionStatus.ConnectFailure, null);
					}
					// ReceiveTimeout bounds each read, not the whole exchange, so a reply that
					// keeps trickling in can take longer than Timeout in total. A read that stalls
					// past it throws the IOException that is turned into a timeout below.
					objClient.ReceiveTimeout = Timeout;
					NetworkStream	objStream = objClient.GetStream();
					objStream.Write(varrbytRequest, 0, varrbytRequest.Length);
					// Shutting down the send side gives the server end-of-stream, so it can read
					// the request to its end. The CopyTo below ends only when the server closes
					// its side.
					objClient.Client.Shutdown(SocketShutdown.Send);

					MemoryStream	msReply = new MemoryStream();
					try
					{
						objStream.CopyTo(msReply);
					}
					catch (IOException excError)
					{
						throw TimedOut(excError);
					}
					return msReply.ToArray();
				}
				finally
				{
					// Closing in finally frees the socket on every path, including the connect
					// failure.
					objClient.Close();
				}
			}
		}
	}
}
