/*
 * Runs a console back end that answers requests with canned replies. The main thread polls the
 * configured MSMQ and IBM MQ queues in turn, while a second thread accepts TCP connections. Each
 * reply is a SOAP or flat text answer chosen by keywords found in the request. Every transport
 * takes the same path: read the raw bytes, turn them into a SoapEnvelope (DIME-packaged or plain
 * XML) through InputStreamToEnvelope, run the WSE input pipeline, hand the resulting XML to
 * BuildFakeResponseFromBytes, then write back any non-empty reply, correlated to the request on
 * queues. Other failures become SOAP faults through BuildFakeResponseFromFault, but errors whose
 * text holds MQRC or whose type is MessageQueueException get no reply. The two threads share only
 * the log counter and the application settings.
 */
using System;
using System.IO;
using System.Web;
using System.Data;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Configuration;
using System.Collections.Specialized;

using System.Messaging;

using System.Web.Services;
using System.Web.Services.Protocols;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Dime;

using MQAX200;

using WSCommon;

namespace WSAltRouteBEFake
{
	/// <summary>
	/// Provides a (windowless) run-time environment for accepting messages,
	/// bound for the DirectSuppliers Portal or DirectPurchase/EDI-E, from
	/// the router transport - Microsoft MSMQ or IBM-MQSeries, or from the
	/// separately sourced Implement DotNot Reseponder appliaction.
	/// </summary>
	internal class BEService
	{
		/// <summary>
		/// Holds the listener thread started by Main. A new Thread is a foreground thread, so it
		/// and Main's endless loop both keep the process alive.
		/// </summary>
		private static System.Threading.Thread		m_ipMsgProcessor;
		/// <summary>
		/// Running count of TSLog calls from both threads. It is changed only through
		/// Interlocked.Increment, so concurrent log lines still get distinct sequence numbers.
		/// </summary>
		private static int							m_intMsgProcessed = 0;

		/// <summary>
		/// The application's main function!
		/// </summary>
		/// <param name="args">
		/// The list of parameters passed onto the process instrucing it of
		/// any and all options selected for its execution.
		/// </param>
		[STAThread]
		static void Main(string[] args)
		{
			// Main walks AppSettings twice. The first pass only counts queue keys per transport so
			// the arrays can be sized, and the second fills them and reads the other options. It
			// then starts the TCP thread and polls every queue forever. If no queue key is found,
			// neither the polling nor the TCP listener runs, and the process just logs and waits
			// for Enter.
			TSLog("WSAltRouteBEFake process started [Monitoring MSMQ and MQ Queues, and IP Sockets].");

			NameValueCollection		objAppSettings;

			objAppSettings = ConfigurationSettings.AppSettings;

			//---------------------
			int		intDelayTime = 50;		// Default setting!

			//-----------------
			// Operates in two dimensions [Queues and IP Sockets]
			bool	blnTrace = true;
			// Stays empty unless a LocationOfImages key is found in the second pass; with it
			// empty, image files are read and written by bare file name relative to the working
			// directory.
			string	strLocationOfImages = string.Empty;
			string	strPortToListenOn;

			//-----------------
			// Split queue names into types,
			//		MSMQ, MQ, etc.
			//------
			string[]						arrstrQueueToListen_MSMQ = null;
			int								intQueueToListenCount_MSMQ;
			string[]						arrstrQueueToListen_MQ = null;
			int								intQueueToListenCount_MQ;

			//----
			string[]						arrstrAppSettingValues;

			// Counting pass. A key qualifies when it starts with "queuetomonitor" in any case,
			// e.g. QueueToMonitor1 or queuetomonitor_b, and the prefix of its first value decides
			// the transport. Values with neither prefix are ignored, so they neither count here
			// nor fill a slot later.
			intQueueToListenCount_MSMQ = 0;
			intQueueToListenCount_MQ = 0;
			foreach (string strKey in objAppSettings)
			{
				arrstrAppSettingValues = objAppSettings.GetValues(strKey);

				if (strKey.ToLower().IndexOf("queuetomonitor") == 0)
				{
					if (arrstrAppSettingValues[0].ToLower().IndexOf("msmq://") == 0)		intQueueToListenCount_MSMQ++;
					else if (arrstrAppSettingValues[0].ToLower().IndexOf("mq://") == 0)		intQueueToListenCount_MQ++;
				}
			}

			//---------------------
			if (intQueueToListenCount_MSMQ > 0)
				arrstrQueueToListen_MSMQ = new string[intQueueToListenCount_MSMQ];
			if (intQueueToListenCount_MQ > 0)
				arrstrQueueToListen_MQ = new string[intQueueToListenCount_MQ];

			//---------------------
			if ((intQueueToListenCount_MSMQ > 0) || (intQueueToListenCount_MQ > 0))
			{
				//--------------------
				intQueueToListenCount_MSMQ = 0;
				// The counters are reset and reused as write indexes. The second pass must pick
				// exactly the same keys with the same tests as the counting pass, or the arrays
				// would be too small or keep null slots.
				intQueueToListenCount_MQ = 0;
				foreach (string strKey in objAppSettings)
				{
					arrstrAppSettingValues = objAppSettings.GetValues(strKey);

					if (strKey.ToLower().IndexOf("queuetomonitor") == 0)
					{
						//-------------
						if (arrstrAppSettingValues[0].ToLower().IndexOf("msmq://") == 0)
						{
							arrstrQueueToListen_MSMQ[intQueueToListenCount_MSMQ++] = arrstrAppSettingValues[0].Substring("msmq://".Length);
						}
						else if (arrstrAppSettingValues[0].ToLower().IndexOf("mq://") == 0)
						{
							arrstrQueueToListen_MQ[intQueueToListenCount_MQ++] = arrstrAppSettingValues[0].Substring("mq://".Length);
						}
					}
					else
					{
						//-------------
						if (strKey.ToLower() == "polldelaytime")
						{
							try
							{
								// A non-numeric or out-of-range value throws, and the catch keeps
								// the default of 50 ms. The value becomes the receive wait of
								// every queue poll on both transports.
								intDelayTime = Convert.ToInt32(arrstrAppSettingValues[0]);
							}
							catch (Exception)
							{
								TSLog("  Invalid [PollDelayTime] specified - using default value.");
							}
						}

						//-------------
						if (strKey.ToLower() == "notrace")
						{
							// Only the text "true", in any case, turns tracing off; exceptions are
							// then logged without their stack traces.
							if (arrstrAppSettingValues[0].ToLower() == "true")	blnTrace = false;
						}

						//-------------
						if (strKey.ToLower().IndexOf("locationofimages") == 0)
						{
							// The key is matched by prefix, so any key beginning with
							// LocationOfImages sets the folder, and a later match overwrites an
							// earlier one. A trailing backslash is added so file names can be
							// appended directly, e.g. "C:\img" becomes "C:\img\".
							strLocationOfImages = arrstrAppSettingValues[0];
							if (!strLocationOfImages.EndsWith("\\"))	strLocationOfImages += "\\";
						}
					}
				}

				//-----------------
				strPortToListenOn = ConfigurationSettings.AppSettings["PortToListenOn"];
				// The port defaults to 42000 when PortToListenOn is absent or empty. Here it is
				// only logged, because ProcessIPMessages reads the same setting again itself. A
				// non-numeric value makes Convert.ToInt32 throw out of Main, since no catch
				// surrounds it.
				int		intPortToListenOn = 42000;
				if (strPortToListenOn != null)
					if (strPortToListenOn.Length > 0)	intPortToListenOn = Convert.ToInt32(strPortToListenOn);

				//------
				string		strMsg = "  Monitoring ";

				// Example: two MSMQ queues and one MQ queue with the default delay log "
				// Monitoring 2 MSMQ Queues, 1 MQ Queues,  - with poll time of 50ms."
				if (arrstrQueueToListen_MSMQ != null)	strMsg += arrstrQueueToListen_MSMQ.Length.ToString() + " MSMQ Queues, ";
				if (arrstrQueueToListen_MQ != null)		strMsg += arrstrQueueToListen_MQ.Length.ToString() + " MQ Queues, ";

				strMsg += " - with poll time of " + intDelayTime.ToString() + "ms.";
				TSLog(strMsg);

				TSLog("  Monitoring IP Socket on port " + intPortToListenOn.ToString());
				// The listener thread must start before the polling loop, because that loop never
				// returns. Socket traffic is then served independently of queue polling.
				m_ipMsgProcessor = new Thread(new ThreadStart(ProcessIPMessages));
				m_ipMsgProcessor.Start();

				//-------------
				while (true)		// Permanent process monitoring so no way out!
				{
					// Each pass visits every queue once, and an idle queue blocks for up to the
					// poll delay. With three queues at 50 ms, an idle cycle takes about 150 ms,
					// and a newly arrived message can wait roughly that long before its queue's
					// turn. Each call is wrapped so that one failing queue does not stop the
					// others.
					if (arrstrQueueToListen_MSMQ != null)
					{
						foreach (string strQueueName_MSMQ in arrstrQueueToListen_MSMQ)
						{
							try
							{
								WaitOnMSMQQ(strQueueName_MSMQ, intDelayTime, blnTrace, strLocationOfImages);
							}
							catch (Exception excError)
							{
								// WaitOnMSMQQ catches its own errors, so only exceptions thrown
								// while sending a fault reply or closing the queue reach this log
								// line.
								string		strMsg2 = "  Exception while waiting on MSMQ Queue " + strQueueName_MSMQ + " : " + excError.Message;
								TSLog(strMsg2);
							}
						}
					}

					//----------
					if (arrstrQueueToListen_MQ != null)
					{
						foreach (string strQueueName_MQ in arrstrQueueToListen_MQ)
						{
							try
							{
								WaitOnMQQ(strQueueName_MQ, intDelayTime, blnTrace, strLocationOfImages);
							}
							catch (Exception excError)
							{
								// As for MSMQ, only failures escaping WaitOnMQQ's own catch and
								// finally, such as sending a fault reply, committing or
								// disconnecting, are logged here.
								string		strMsg2 = "  Exception while waiting on MQ Queue " + strQueueName_MQ + " : " + excError.Message;
								TSLog(strMsg2);
							}
						}
					}
				}
			}

			//---------------------
			TSLog("WSAltRouteBEFake process terminated [No valid queues defined in app.config configuration file].");

			// blocks closing down of console window if run from command line
			Console.ReadLine();
		}

		//--------------------------------
		private static void WaitOnMSMQQ(string vstrQueueName, int vintPollTimerDelay, bool vblnIncludeStackTraceOnException, string vstrLocationOfImages)
		{
			// Takes at most one message from an MSMQ queue per call, waiting up to the poll delay,
			// and replies on the message's response queue or, if it names none, on the polled path
			// with "_resp" appended. objQueue is reused for the input and then the reply queue, so
			// the finally closes whichever was opened last.
			System.Messaging.MessageQueue		objQueue = null;

			string								strInputMsgId=string.Empty;
			string								strQueueDefaultResponseQueueName = vstrQueueName + "_resp";
			string								strResponseMsg = string.Empty;

			try
			{
				//---------------
				TimeSpan			objTimer = new TimeSpan(0, 0, 0, 0, vintPollTimerDelay);
				// GetMSMQQ creates a missing queue as transactional, which the Single transaction
				// type used here for both receive and send requires.
				objQueue = GetMSMQQ(vstrQueueName);

				//----------------
				// Read the requested data!
				Message				objInputMsg;

				// Receive removes the message inside its own one-message transaction. When the
				// timeout elapses with no message, it throws MessageQueueException, which the
				// catch treats as silence. The queue is closed at once because the message is now
				// held in memory.
				objInputMsg = objQueue.Receive(objTimer, MessageQueueTransactionType.Single);
				objQueue.Close();

				//----------------
				byte[]				arrbytInputData;
				// Copies the body out. InputStreamToEnvelope rewinds the same stream itself, so
				// the read position left here does not matter.
				arrbytInputData = new byte[(int) objInputMsg.BodyStream.Length];
				objInputMsg.BodyStream.Position = 0;
				objInputMsg.BodyStream.Read(arrbytInputData, 0, (int) objInputMsg.BodyStream.Length);

				//----------------
				strInputMsgId = objInputMsg.Id;

				//----------------
				SoapEnvelope	objIn;
				// InputStreamToEnvelope builds the envelope from the body stream, taking DIME
				// attachments when the body is a DIME package; the stream is closed only
				// afterwards.
				objIn = InputStreamToEnvelope(objInputMsg.BodyStream);

				objInputMsg.BodyStream.Close();

				Pipeline		pipeIn = new Pipeline();
				// The input pipeline processes the WSE headers in place and fills objIn.Context,
				// which BuildFakeResponseFromBytes inspects for attachments and security data.
				pipeIn.ProcessInputMessage(objIn);

				//----------------
				// The fake back-end service's Pipeline will likely have
				// cleaned up all the input headers BUT retains the input
				// in arrbytInputData - reassign the modified message in
				// a new data array
				//----------------
				arrbytInputData = new UTF8Encoding().GetBytes(objIn.OuterXml);

				// A reply queue named on the message overrides the "_resp" default. Names
				// containing PRIVATE$ get a ".\" prefix so they resolve on the local machine, e.g.
				// "private$\orders_resp" becomes ".\private$\orders_resp".
				if (objInputMsg.ResponseQueue != null)		strQueueDefaultResponseQueueName = objInputMsg.ResponseQueue.QueueName;
				if (strQueueDefaultResponseQueueName.ToUpper().IndexOf("PRIVATE$") >= 0)
					strQueueDefaultResponseQueueName = ".\\" + strQueueDefaultResponseQueueName;

				//+++++
				strResponseMsg = BuildFakeResponseFromBytes("MSMQ", arrbytInputData, objIn.Context, strQueueDefaultResponseQueueName, vstrLocationOfImages);

				//------
				// Return any non-null response!
				if (strResponseMsg.Length > 0)
				{
					// The reply body is the UTF-8 text of the response in a memory stream.
					// Recoverable asks MSMQ to keep the message on disk so it survives a restart,
					// and the send runs in its own one-message transaction.
					objQueue = GetMSMQQ(strQueueDefaultResponseQueueName);

					//-----
					MemoryStream	StreamResponseMsgData = new MemoryStream();
					byte[]			arrbytResponseMsg = new UTF8Encoding().GetBytes(strResponseMsg);
					StreamResponseMsgData.Write(arrbytResponseMsg, 0, arrbytResponseMsg.Length);

					Message		objResponseMsg = new Message();
					objResponseMsg.BodyStream = StreamResponseMsgData;

					objResponseMsg.Recoverable = true;
					objResponseMsg.CorrelationId = strInputMsgId;

					//-----
					objQueue.Send(objResponseMsg, MessageQueueTransactionType.Single);
				}
			}
			catch (Exception excError)
			{
				//-----
				// Failure to read message from queue within vintPollTimerDelay time
				// When called from this single threaded app this might mean that
				// no message was on the queue to be picked up - which could take
				// an internminate time to arrive.  Without this 'If' condition then
				// every timeout will cause logging of a message!
				if (excError.Message.IndexOf("Timeout for the requested operation has expired") < 0)
				{
					// Any failure other than a receive timeout is logged on one line, with
					// newlines stripped from the message and the stack trace appended when tracing
					// is on.
					string			strMsg1 = "Exception [" + excError.GetType().ToString() + "] caught in WSAltRouteBEFake[MSMQ]: " + excError.Message.Replace(Environment.NewLine, string.Empty);
					if (vblnIncludeStackTraceOnException)	strMsg1 += excError.StackTrace;
					TSLog(strMsg1);

					//-----
					// Return any non-null response!
					strResponseMsg = BuildFakeResponseFromFault(excError);
					// The fault goes to whatever reply queue was known when the failure happened:
					// the "_resp" default if it came before the message's own response queue was
					// read. Its CorrelationId is empty if no message was received. Queue-system
					// failures give no fault text, so nothing is sent for them.
					if (strResponseMsg.Length > 0)
					{
						objQueue = GetMSMQQ(strQueueDefaultResponseQueueName);

						//-----
						MemoryStream	StreamResponseMsgData = new MemoryStream();
						byte[]			arrbytResponseMsg = new UTF8Encoding().GetBytes(strResponseMsg);
						StreamResponseMsgData.Write(arrbytResponseMsg, 0, arrbytResponseMsg.Length);

						Message		objResponseMsg = new Message();
						objResponseMsg.BodyStream = StreamResponseMsgData;

						objResponseMsg.Recoverable = true;
						objResponseMsg.CorrelationId = strInputMsgId;

						//-----
						objQueue.Send(objResponseMsg, MessageQueueTransactionType.Single);
					}
				}
			}
			finally
			{
				// After a reply this closes the reply queue; on the path without a reply it closes
				// the already closed input queue again.
				if (objQueue != null)	objQueue.Close();
			}
		}

		//--------------------------------
		// Applies only to IBM-MQ messages that have a reply-to queue different from
		// the queue they were read from.  This function expects that the queue you
		// want to read (vstrQueueName) and the response queue (vstrResponseQueueName)
		// exist and are accessible. Calling code should not be responsible for
		// creating the queues first like in CLIENT BINDING (MS MSMQ)
		private static void WaitOnMQQ(string vstrQueueName, int vintPollTimerDelay, bool vblnIncludeStackTraceOnException, string vstrLocationOfImages)
		{
			//-----------
			MQSession			objMQSession = null;
			// Each call connects to the default queue manager (empty name), opens the input queue,
			// and waits up to the poll delay for one message under syncpoint. It replies on the
			// message's reply-to queue, then commits and disconnects in the finally. A fresh
			// connection is made on every poll.
			MQQueueManager		objMQ = null;

			MQQueue				objQueue_In;
			MQQueue				objQueue_Out = null;

			MQMessage			objInputMq;
			MQMessage			objOutputMq;

			//------
			MQPutMessageOptions				pmoOptions = null;
			MQGetMessageOptions				gmoOptions = null;

			//------
			string								strInputMsgId = string.Empty;
			string								strQueueDefaultResponseQueueName = vstrQueueName + "_resp";
			string								strResponseMsg = string.Empty;

			//-----------
			try
			{
				objMQSession = new MQSession();
				objMQ = (MQQueueManager) objMQSession.AccessQueueManager(string.Empty);
				// Opened for input with the sharing mode of the queue definition, plus inquire
				// access.
				objQueue_In = (MQQueue) objMQ.AccessQueue(vstrQueueName, (int) (MQC.MQOO_INPUT_AS_Q_DEF | MQC.MQOO_INQUIRE), string.Empty, string.Empty, string.Empty);
				objInputMq = (MQMessage) objMQSession.AccessMessage();

				gmoOptions = (MQGetMessageOptions) objMQSession.AccessGetMessageOptions();
				// Expects that new message WILL be put on queue
				// OR will not return null so exceptions will be thrown and handled
				// If these two expectations were incorrect no response would be given
				// to the requestor [remote client]!
				gmoOptions.Options = MQC.MQGMO_WAIT | MQC.MQGMO_SYNCPOINT;

				// WaitInterval is in milliseconds, so MQ uses the same poll delay as MSMQ. With
				// MQGMO_WAIT, an empty queue fails after the interval with reason
				// MQRC_NO_MSG_AVAILABLE, which the catch filters out. MQGMO_SYNCPOINT keeps the
				// removal tentative until the Commit in the finally.
				gmoOptions.WaitInterval = vintPollTimerDelay;

				objQueue_In.Get(objInputMq, gmoOptions);

				//--------------
				string		strToBeEchoed = (objInputMq.MessageData).ToString();
				// Read takes the whole body as bytes, which are wrapped in a memory stream so the
				// same stream-based envelope parsing as MSMQ and TCP applies.
				byte[]		arrbytInputData = (byte[]) objInputMq.Read(objInputMq.MessageLength);

				MemoryStream	StreamInputMsg = new MemoryStream();
				StreamInputMsg.Write(arrbytInputData, 0, arrbytInputData.Length);

				// MessageId is kept to become the reply's CorrelationId.
				strInputMsgId = objInputMq.MessageId;

				string		strQueueManagerName = objInputMq.ReplyToQueueManagerName;
						// Unlike the MSMQ path, the message's ReplyToQueueName replaces the
						// "_resp" default unconditionally.
						strQueueDefaultResponseQueueName = objInputMq.ReplyToQueueName;
				objQueue_In.Close();

				//--------------
				SoapEnvelope	objIn;
				objIn = InputStreamToEnvelope(StreamInputMsg);

				StreamInputMsg.Close();

				Pipeline		pipeIn = new Pipeline();
				pipeIn.ProcessInputMessage(objIn);

				//----------------
				// The fake back-end service's Pipeline will likely have
				// cleaned up all the input headers BUT retains the input
				// in arrbytInputData - reassign the modified message in
				// a new data array
				//----------------
				strToBeEchoed = objIn.OuterXml;

				//--------------
				// Pass in SoapContext so WSE-66 can be seen in Fake services!
				strResponseMsg = BuildFakeSoapResponseFromString("MQ", strToBeEchoed, objIn.Context, strQueueDefaultResponseQueueName, vstrLocationOfImages);

				//----------------
				// Return any non-null response!
				if (strResponseMsg.Length > 0)
				{
					// The reply queue is opened for output on the same queue manager connection.
					// The reply carries the request's MessageId as CorrelationId, and its text is
					// written with WriteString and put with default put options.
					objQueue_Out = (MQQueue) objMQ.AccessQueue(strQueueDefaultResponseQueueName, MQC.MQOO_OUTPUT, string.Empty, string.Empty, string.Empty);
					objOutputMq = (MQMessage) objMQSession.AccessMessage();

					//-----
					objOutputMq.CorrelationId = strInputMsgId;

					pmoOptions = (MQPutMessageOptions) objMQSession.AccessPutMessageOptions();
					objOutputMq.WriteString(strResponseMsg);

					objQueue_Out.Put(objOutputMq, pmoOptions);
					objQueue_Out.Close();
				}
			}
			catch (Exception excError)
			{
				//-----
				// Failure to read message from queue within vintPollTimerDelay time
				// When called from this single threaded app this might mean that
				// no message was on the queue to be picked up - which could take
				// an internminate time to arrive.  Without this 'If' condition then
				// every timeout will cause logging of a message!
				if (excError.Message.IndexOf("MQRC_NO_MSG_AVAILABLE") < 0)
				{
					// Failures other than an empty queue are logged the same way as on the MSMQ
					// path.
					string			strMsg1 = "Exception [" + excError.GetType().ToString() + "] caught in WSAltRouteBEFake[MQ]: " + excError.Message.Replace(Environment.NewLine, string.Empty);
					if (vblnIncludeStackTraceOnException)	strMsg1 += excError.StackTrace;
					TSLog(strMsg1);

					//-----
					// Return any non-null response!
					strResponseMsg = BuildFakeResponseFromFault(excError);
					// As with MSMQ, a fault reply uses the "_resp" default if the failure came
					// before the reply-to name was read. Failures whose text contains MQRC give no
					// fault text and so no reply.
					if (strResponseMsg.Length > 0)
					{
						objQueue_Out = (MQQueue) objMQ.AccessQueue(strQueueDefaultResponseQueueName, MQC.MQOO_OUTPUT, string.Empty, string.Empty, string.Empty);
						objOutputMq = (MQMessage) objMQSession.AccessMessage();

						//-----
						objOutputMq.CorrelationId = strInputMsgId;

						pmoOptions = (MQPutMessageOptions) objMQSession.AccessPutMessageOptions();
						objOutputMq.WriteString(strResponseMsg);

						objQueue_Out.Put(objOutputMq, pmoOptions);
						objQueue_Out.Close();
					}
				}
			}
			finally
			{
				// 1.) Finish object cleanup
				if (objMQ != null)
				{
					// Commit runs whenever a connection was made, ending the unit of work. A
					// message taken under syncpoint is removed for good even when handling it
					// threw, and the connection is then dropped.
					objMQ.Commit();
					objMQ.Disconnect();
				}
				objMQ = null;
			}
		}

		//--------------------------------
		private static MessageQueue GetMSMQQ(string vstrQueueName)
		{
			// Returns an open handle to the named queue, first creating it as a transactional
			// queue if it does not exist. Polled queues and reply queues therefore appear on first
			// use.
			MessageQueue		objQ = null;

			if (!MessageQueue.Exists(vstrQueueName))
				objQ = MessageQueue.Create(vstrQueueName, true);
			else
				objQ = new MessageQueue(vstrQueueName);

			//----------------
			return objQ;
		}
		
		//--------------------------------
		// Abstracted generic Client communications channel off to enable
		// TCP way of communicating with BFC
		private static void ProcessIPMessages()
		{
			// Runs on its own thread for the life of the process and serves one TCP connection at
			// a time: accept, read the request, reply on the same stream, close. It rereads
			// LocationOfImages, NoTrace and PortToListenOn itself rather than sharing Main's
			// values.
			string				strResponseMsg = string.Empty;

			NetworkStream		objResponseStream = null;

			// Nul is the only character trimmed, from both ends of the decoded request text.
			char[]				arrchrToBeStripped = new char[1];
			arrchrToBeStripped[0] = Convert.ToChar(0);

			// Exact key match here, unlike Main's prefix match. A backslash is always appended, so
			// a value already ending in one gets two, and a missing key leaves just "\".
			string				strLocationOfImages = ConfigurationSettings.AppSettings["LocationOfImages"];

			strLocationOfImages += "\\";

			//-------------------
			// If Exceptions seen on Fake IP service, returned as Faults
			bool	blnTrace = true;

			string	strNoTrace = ConfigurationSettings.AppSettings["NoTrace"];
			// NoTrace set to "true", in any case, drops stack traces from the log; fault replies
			// built by BuildFakeResponseFromFault still carry them.
			if (strNoTrace != null && strNoTrace.ToLower() == "true")		blnTrace = false;

			//------
			string				strPortToListenOn = ConfigurationSettings.AppSettings["PortToListenOn"];
			// Same default and parsing as in Main; a non-numeric value throws here and ends this
			// thread before the listener starts.
			int					intPortToListenOn = 42000;
			if (strPortToListenOn != null)
				if (strPortToListenOn.Length > 0)	intPortToListenOn = Convert.ToInt32(strPortToListenOn);

			//-------------------
			TcpListener			objListener = new TcpListener(intPortToListenOn);
			objListener.Start();

			//----------------------------------------------
			// Wait for incoming Client messages/requests
			//----------------------------------------------
			while (true)		// Permanent process monitoring so no way out!
			{
				// Checks Pending every 100 ms instead of blocking inside AcceptTcpClient.
				while (!objListener.Pending())
				{
					Thread.Sleep(100);
				}

				try
				{
					// AcceptTcpClient returns at once because Pending reported a waiting
					// connection. Each client is handled completely before the next is accepted,
					// so a slow client delays all others.
					TcpClient	client = objListener.AcceptTcpClient();
					objResponseStream = client.GetStream();

					//------------------
					// Read the requested data! It may come in several pieces: read until the
					// requestor closes its side, or sends nothing more for half a second.
					MemoryStream	StreamRequestData = new MemoryStream();
					byte[]		arrbytInputData = new byte[client.ReceiveBufferSize];
					int			intBytesRead;
					// Socket.Poll waits in microseconds, so 500000 is half a second. Data arriving
					// within that gap is appended, while a longer gap ends the read; a closed
					// connection makes the next Read return 0. Example: a request sent as two
					// writes 200 ms apart is read whole, but one paused for 1 s is cut after its
					// first part.
					while ((intBytesRead = objResponseStream.Read(arrbytInputData, 0, client.ReceiveBufferSize)) > 0)
					{
						StreamRequestData.Write(arrbytInputData, 0, intBytesRead);
						if (!client.Client.Poll(500000, SelectMode.SelectRead))	break;
					}
					arrbytInputData = StreamRequestData.ToArray();

					//---------------
					// Build a string from the request and remove any trailing 'garbage'
					string		strToBeEchoed = new UTF8Encoding().GetString(arrbytInputData).Trim(arrchrToBeStripped);

					//--------------
					// are we dealing with an Mirelor Framework message?
					if (strToBeEchoed.IndexOf("@@") == 0)
					{
						//---------
						strResponseMsg = BuildFakeMirelorResponseFromString("IP", strToBeEchoed, objListener.LocalEndpoint.ToString().Replace("0.0.0.0", "localhost"));
					}
					else
					{
						//---------
						// Add WSE support to IP data sockets
						MemoryStream	StreamInputMsg = new MemoryStream();
						// The request is copied into a fresh stream so InputStreamToEnvelope can
						// rewind it and retry as plain XML if DIME parsing fails.
						StreamInputMsg.Write(arrbytInputData, 0, arrbytInputData.Length);

						SoapEnvelope	objIn;
						objIn = InputStreamToEnvelope(StreamInputMsg);

						StreamInputMsg.Close();

						Pipeline		pipeIn = new Pipeline();
						pipeIn.ProcessInputMessage(objIn);

						strToBeEchoed = objIn.OuterXml;

						//---------
						// Pass in SoapContext so WSE-66 can be seen in Fake services!
						strResponseMsg = BuildFakeSoapResponseFromString("IP", strToBeEchoed, objIn.Context, objListener.LocalEndpoint.ToString().Replace("0.0.0.0", "localhost"), strLocationOfImages);
					}

					//------------------
					// Return any non-null response!
					if (strResponseMsg.Length > 0)
					{
						byte[]	arrbytMsg = new UTF8Encoding().GetBytes(strResponseMsg);
						// The reply goes back on the connection it came in on, with no length
						// prefix or delimiter. The requester sees its end when the finally closes
						// the connection.
						objResponseStream.Write(arrbytMsg, 0, arrbytMsg.Length);
					}
				}
				catch (Exception excError)
				{
					//---------
					string		strMsg1 = "Exception [" + excError.GetType().ToString() + "] caught in WSAltRouteBEFake[IP]: " + excError.Message.Replace(Environment.NewLine, string.Empty);
					// Exceptions from reading, parsing or building a reply are logged and answered
					// with a fault on the same connection.
					if (blnTrace)	strMsg1 += excError.StackTrace;
					TSLog(strMsg1);

					//---------
					// Return any non-null response!
					strResponseMsg = BuildFakeResponseFromFault(excError);
					if (strResponseMsg.Length > 0)
					{
						byte[]	arrbytMsg = new UTF8Encoding().GetBytes(strResponseMsg);
						objResponseStream.Write(arrbytMsg, 0, arrbytMsg.Length);
					}
				}
				finally
				{
					// Stay around until requestor is finished listening to the response!
					objResponseStream.Flush();
					// Closing the stream ends the connection, which marks the end of the reply for
					// the client.
					objResponseStream.Close();
				}
			}
		}


		//--------------------------------
		private static string BuildFakeResponseFromBytes(string vstrScheme, byte[] vbytIn, SoapContext vobjSoapContext, string vstrResponseQueue, string vstrLocationOfImages)
		{
			// Decodes the request as UTF-8 and picks a canned reply by the first keyword found
			// anywhere in the text, headers included. The order of tests therefore matters
			// wherever one keyword contains another. Unrecognised text returns an empty string.
			string		strResponse = string.Empty;
			string		strIn = new UTF8Encoding().GetString(vbytIn);

			string		strSOAPWSEData = string.Empty;
			// vstrScheme decides only the log wording ("IP" means Socket) and is embedded in
			// several reply values and saved file names, e.g. "MQ".
			string		strMsgTransport = (vstrScheme == "IP"? "Socket": "Queue");
			if (vstrResponseQueue.Length == 0)		vstrResponseQueue = "unspecified on inbound objResponseMsg";

			// The " {WSE}" marker is set when the parsed request carried attachments, security
			// elements or tokens. It appears in the logs, in some reply text and in saved image
			// file names, and later triggers output pipeline processing of the reply.
			if (vobjSoapContext != null)
				if (vobjSoapContext.Attachments.Count > 0 || vobjSoapContext.Security.Elements.Count > 0 || vobjSoapContext.Security.Tokens.Count > 0)
					strSOAPWSEData = " {WSE}";

			//-----------
			// Just check for key words in the inbound message to determine
			// which construct of "fake response" we return.

			//-----------
			if (strIn.IndexOf("createProduct>") >= 0)
			{
				// The trailing ">" in "createProduct>" keeps it from matching createProductDaily
				// requests, whose tags read "createProductDaily>"; getProduct> and updateProduct>
				// work the same way against their Daily variants.
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [createProduct] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:createProductResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"/></soapenv:Body></soapenv:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("createProductDaily") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [createProductDaily] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:createProductDailyResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"/></soapenv:Body></soapenv:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("getProduct>") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [getProduct] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:getProductResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"><getProductReturn href=\"#id0\"/></ns1:getProductResponse><multiRef id=\"id0\" soapenc:root=\"0\" soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xsi:type=\"ns2:Product\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns2=\"urn:debtest\"><active xsi:type=\"xsd:boolean\">true</active><category1 xsi:type=\"xsd:string\">NEW_PROD category1</category1><category2 xsi:type=\"xsd:string\">NEW_PROD category2</category2><category3 xsi:type=\"xsd:string\">NEW_PROD category3</category3><category4 xsi:type=\"xsd:string\">NEW_PROD category4</category4><category5 xsi:type=\"xsd:string\">NEW_PROD category4</category5><description xsi:type=\"xsd:string\">NEW_PROD description</description><productId xsi:type=\"xsd:string\">NEWPROD</productId><purchasePrice xsi:type=\"xsd:decimal\">10.0</purchasePrice><salesPrice xsi:type=\"xsd:decimal\">1000.0</salesPrice></multiRef></soapenv:Body></soapenv:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("getProductDaily") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [getProductDaily] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:getProductDailyResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"><getProductDailyReturn xsi:type=\"soapenc:Array\" soapenc:arrayType=\"ns1:ProductDaily[2]\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\"><item href=\"#id0\"/><item href=\"#id1\"/></getProductDailyReturn></ns1:getProductDailyResponse><multiRef id=\"id1\" soapenc:root=\"0\" soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xsi:type=\"ns2:ProductDaily\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns2=\"urn:debtest\"><availability xsi:type=\"xsd:decimal\">0</availability><date xsi:type=\"xsd:dateTime\">2003-02-04T22:36:23.132Z</date><productId xsi:type=\"xsd:string\">NEWPROD#1</productId><sales xsi:type=\"xsd:decimal\">21</sales><stock xsi:type=\"xsd:decimal\">0</stock></multiRef><multiRef id=\"id0\" soapenc:root=\"0\" soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xsi:type=\"ns3:ProductDaily\" xmlns:ns3=\"urn:debtest\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\"><availability xsi:type=\"xsd:decimal\">2</availability><date xsi:type=\"xsd:dateTime\">2003-02-05T22:36:23.132Z</date><productId xsi:type=\"xsd:string\">NEWPROD#1</productId><sales xsi:type=\"xsd:decimal\">18</sales><stock xsi:type=\"xsd:decimal\">1</stock></multiRef></soapenv:Body></soapenv:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("getAllProducts") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [getAllProducts] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:getAllProductsResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"><getAllProductsReturn xsi:type=\"soapenc:Array\" soapenc:arrayType=\"ns1:Product[2]\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\"><item href=\"#id0\"/><item href=\"#id1\"/></getAllProductsReturn></ns1:getAllProductsResponse><multiRef id=\"id1\" soapenc:root=\"0\" soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xsi:type=\"ns2:Product\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns2=\"urn:debtest\"><active xsi:type=\"xsd:boolean\">true</active><category1 xsi:type=\"xsd:string\">Category A1</category1><category2 xsi:type=\"xsd:string\">Category B1</category2><category3 xsi:type=\"xsd:string\">Category C1</category3><category4 xsi:type=\"xsd:string\">Category D1</category4><category5 xsi:type=\"xsd:string\">Category E1</category5><description xsi:type=\"xsd:string\">Updated A new product - 1st one (made cheaper by 5)</description><productId xsi:type=\"xsd:string\">NEWPROD#1</productId><purchasePrice xsi:type=\"xsd:decimal\">40</purchasePrice><salesPrice xsi:type=\"xsd:decimal\">55</salesPrice></multiRef><multiRef id=\"id0\" soapenc:root=\"0\" soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xsi:type=\"ns3:Product\" xmlns:ns3=\"urn:debtest\" xmlns:soapenc=\"http://schemas.xmlsoap.org/soap/encoding/\"><active xsi:type=\"xsd:boolean\">true</active><category1 xsi:type=\"xsd:string\">Category A2</category1><category2 xsi:type=\"xsd:string\">Category B2</category2><category3 xsi:type=\"xsd:string\">Category C2</category3><category4 xsi:type=\"xsd:string\">Category D2</category4><category5 xsi:type=\"xsd:string\">Category E2</category5><description xsi:type=\"xsd:string\">Another new product - 2nd one</description><productId xsi:type=\"xsd:string\">NEWPROD#2</productId><purchasePrice xsi:type=\"xsd:decimal\">13</purchasePrice><salesPrice xsi:type=\"xsd:decimal\">28.5</salesPrice></multiRef></soapenv:Body></soapenv:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("updateProduct>") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [updateProduct] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:updateProductResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"/></soapenv:Body></soapenv:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("updateProductDaily") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [updateProductDaily] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><soapenv:Envelope xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"><soapenv:Body><ns1:updateProductDailyResponse soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\" xmlns:ns1=\"urn:debtest\"/></soapenv:Body></soapenv:Envelope>";

			//-----------
			// 8.) Test DIME attachments!
			}
			else if (strIn.IndexOf("SendImageAsDIMEAttachment") >= 0)
			{
				// Tested before the plain SendImage case because "SendImageAsDIMEAttachment"
				// contains "SendImage"; tested later, the DIME attachment would never be saved.
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [SendImageAsDIMEAttachment] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><SendImageAsDIMEAttachmentResponse xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";

				//--------
				DimeAttachmentCollection objDIMEAttachmentCollection = vobjSoapContext.Attachments;

				if (objDIMEAttachmentCollection.Count > 0)
				{
					// Only the first attachment is saved. It is read whole into memory and
					// overwrites any earlier file, e.g. "<folder>SendDIMEImageMSMQ {WSE}.gif" for
					// an MSMQ request, since an attachment always sets the WSE marker. This relies
					// on vobjSoapContext being set, which every caller does by passing a parsed
					// envelope's context.
					BinaryReader objAttachmentReader = new BinaryReader(objDIMEAttachmentCollection[0].Stream);
					byte[] bImage = new byte[objAttachmentReader.BaseStream.Length];
					objAttachmentReader.Read(bImage, 0, bImage.Length);
					objAttachmentReader.BaseStream.Close();
					objAttachmentReader.Close();

					System.IO.FileStream fsOut = new System.IO.FileStream(vstrLocationOfImages + "SendDIMEImage" + vstrScheme + strSOAPWSEData + ".gif", System.IO.FileMode.Create);
					fsOut.Write(bImage, 0, bImage.Length);
					fsOut.Close();
				}

			//-----------
			}
			else if (strIn.IndexOf("ReturnColours") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [ReturnColours] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				
				// The scheme is embedded in every colour code, e.g. RED0MQ, and the WSE marker
				// only in the last code.
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><ReturnColoursResponse xmlns=\"http://tempuri.org/\"><ReturnColoursResult>" +
							  "<Colour1>" +
							  "<code>RED0" + vstrScheme + "</code>" +
							  "<description>Red</description>" +
							  "<longdescription>Lucious red</longdescription>" +
							  "<isActive>true</isActive>" +
							  "<isInProduct>true</isInProduct>" +
							  "</Colour1>" +
							  "<Colour1>" +
							  "<code>RED1" + vstrScheme + "</code>" +
							  "<description>Red</description>" +
							  "<longdescription>Lucious red</longdescription>" +
							  "<isActive>true</isActive>" +
							  "<isInProduct>true</isInProduct>" +
							  "</Colour1>" +
							  "<Colour1>" +
							  "<code>RED2" + vstrScheme + "</code>" +
							  "<description>Red</description>" +
							  "<longdescription>Lucious red</longdescription>" +
							  "<isActive>true</isActive>" +
							  "<isInProduct>true</isInProduct>" +
							  "</Colour1>" +
							  "<Colour1>" +
							  "<code>RED3" + vstrScheme + "</code>" +
							  "<description>Red</description>" +
							  "<longdescription>Lucious red</longdescription>" +
							  "<isActive>true</isActive>" +
							  "<isInProduct>true</isInProduct>" +
							  "</Colour1>" +
							  "<Colour1>" +
							  "<code>RED4" + vstrScheme + strSOAPWSEData + "</code>" +
							  "<description>Red</description>" +
							  "<longdescription>Lucious red</longdescription>" +
							  "<isActive>true</isActive>" +
							  "<isInProduct>true</isInProduct>" +
							  "</Colour1>" +
							  "</ReturnColoursResult></ReturnColoursResponse></soap:Body></soap:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("HelloWorldArr") >= 0)
			{
				// Tested before HelloWorld because "HelloWorldArr" contains it.
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [HelloWorldArr] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><HelloWorldArrResponse xmlns=\"http://tempuri.org/\"><HelloWorldArrResult><string>Hello</string><string>World</string><string>of</string><string>Rowan" + vstrScheme + "[Arr]" + strSOAPWSEData + "</string></HelloWorldArrResult></HelloWorldArrResponse></soap:Body></soap:Envelope>";

			//-----------
			}
			else if (strIn.IndexOf("HelloWorld") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [HelloWorld] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><HelloWorldResponse xmlns=\"http://tempuri.org/\"><HelloWorldResult>Hello World of Rowan" + vstrScheme + strSOAPWSEData + "</HelloWorldResult></HelloWorldResponse></soap:Body></soap:Envelope>";

			//------
			} else if (strIn.IndexOf("ReturnImage") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [ReturnImage] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				// The reply carries "Help.gif" from the image folder as base64 text inside the
				// result element. If the file is missing, the FileStream throws and the caller
				// sends a fault instead.
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><ReturnImageResponse xmlns=\"http://tempuri.org/\"><ReturnImageResult>";

				//------
				byte[]		arrbytInputData = null;
				FileStream	objFileStream = null;

				objFileStream = new FileStream(vstrLocationOfImages + "Help.gif", FileMode.Open);
				arrbytInputData = new byte[(int) objFileStream.Length];
				objFileStream.Read(arrbytInputData, 0, arrbytInputData.Length);
				objFileStream.Close();
			
				string		strBase64Encoded = Convert.ToBase64String(arrbytInputData);
				strResponse += strBase64Encoded;

				strResponse += "</ReturnImageResult></ReturnImageResponse></soap:Body></soap:Envelope>";

			//-----------
			} else if (strIn.IndexOf("SendImage") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [SendImage] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><SendImageResponse xmlns=\"http://tempuri.org/\" /></soap:Body></soap:Envelope>";

				//------
				int			intStart;
				int			intEnd;
				// The base64 text between the first <bytImage> and </bytImage> tags is decoded and
				// saved, replacing any earlier file of the same name, e.g. "SendImageIP.gif" for a
				// plain socket request.
				intStart = strIn.IndexOf("<bytImage>") + "<bytImage>".Length;
				intEnd = strIn.IndexOf("</bytImage>");

				byte[]		bImage = Convert.FromBase64String(strIn.Substring(intStart, intEnd - intStart));

				System.IO.FileStream fsOut = new System.IO.FileStream(vstrLocationOfImages + "SendImage" + vstrScheme + strSOAPWSEData + ".gif", System.IO.FileMode.Create);
				fsOut.Write(bImage, 0, bImage.Length);
				fsOut.Close();

			//-----------
			} else if (strIn.IndexOf("createColour") >= 0)
			{
				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [createColour] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><HelloWorldResponse xmlns=\"http://tempuri.org/\"><HelloWorldResult>Hello World of Rowan" + vstrScheme + strSOAPWSEData + "</HelloWorldResult></HelloWorldResponse></soap:Body></soap:Envelope>";

			//-----------
			} else if (strIn.IndexOf("DoesTrinketExistInMySize") >= 0)
			{
				string		strSize = "UNKNOWN";
				// Only the single character after "<vintSize>" is used: "<vintSize>7</vintSize>"
				// gives "7", but "<vintSize>12</vintSize>" gives "1". Without the tag, the size
				// reads UNKNOWN.
				if (strIn.IndexOf("<vintSize>") >= 0)	strSize = strIn.Substring(strIn.IndexOf("<vintSize>") + "<vintSize>".Length, 1);

				TSLog("  Spotted inbound " + vstrScheme + strSOAPWSEData + " [DoesTrinketExistInMySize] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");
				strResponse = "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><DoesTrinketExistInMySizeResponse xmlns=\"http://tempuri.org/\"><DoesTrinketExistInMySizeResult>Eastbury, " + strSize + " High St." + vstrScheme + "</DoesTrinketExistInMySizeResult></DoesTrinketExistInMySizeResponse></soap:Body></soap:Envelope>";

			//-----------
			}
			else
			{
				//------
				int		intHeadPosn = strIn.IndexOf("<soap:Body");
				// For an unrecognised request, the log shows the text from "<soap:Body" onward
				// when that exact prefix appears, and the whole message otherwise. The empty reply
				// means callers send nothing.
				if (intHeadPosn >= 0)
					TSLog("  *** (BuildFakeResponseFromBytes) Spotted inbound " + vstrScheme + " [UNKNOWN near " + strIn.Substring(intHeadPosn) + "] message");
				else
					TSLog("  *** (BuildFakeResponseFromBytes) Spotted inbound " + vstrScheme + " [UNKNOWN in message " + strIn + "] message");
			}

			//-----------
			if ((strResponse.Length > 0) && strSOAPWSEData.Length > 0)
			{
				// When the request carried WSE data, the canned reply is parsed into an envelope,
				// its context is prepared by WSCommon.SetupSOAPRequestContext, and it runs through
				// the output pipeline so the reply gets WSE processing. Replies without WSE data
				// go back as the literal text.
				SoapEnvelope	objResponse = new SoapEnvelope();
				objResponse.LoadXml(strResponse);
				
				//-----------
				// Add/remove any inserted WS-Policy element
				//		In order to set up the response message in a supportable format.
				WSCommon.WSCommon.SetupSOAPRequestContext(objResponse.Context);

				Pipeline		pipeOut = new Pipeline();
				pipeOut.ProcessOutputMessage(objResponse);

				strResponse = objResponse.OuterXml;
			}

			//------
			return strResponse;
		}

		
		//--------------------------------
		private static string BuildFakeMirelorResponseFromString(string vstrScheme, string vstrIn, string vstrResponseQueue)
		{
			// Handles "@@" flat requests arriving on the socket. Only one keyword is recognised;
			// anything else is logged and returns empty, so no reply is written.
			string		strResponse = string.Empty;

			string		strMsgTransport = (vstrScheme == "IP"? "Socket": "Unexpected!");
			if (vstrResponseQueue.Length == 0)		vstrResponseQueue = "unspecified on inbound objResponseMsg";

			//-----------
			// Just check for key words in the inbound message to determine
			// which construct of "fake response" we return.

			//-----------
			if (vstrIn.IndexOf("DoesTrinketExistInMySize2") >= 0)
			{
				string		strSize = "UNKNOWN";
				// The size is the single character after the first "#":
				// "@@DoesTrinketExistInMySize2#4" yields "4". The reply keeps the "@@" flat form
				// and ends with the scheme and "-FlatMsg".
				if (vstrIn.IndexOf("#") >= 0)	strSize = vstrIn.Substring(vstrIn.IndexOf("#") + 1, 1);

				TSLog("  Spotted inbound " + vstrScheme + " [DoesTrinketExistInMySize2] message");
				TSLog("    --> Returning a default message on " + strMsgTransport + " [" + vstrResponseQueue + "]");

				strResponse = "@@DoesTrinketExistInMySize2#Eastbury, " + strSize + " High St." + vstrScheme + "-FlatMsg";

			//-----------
			}
			else
			{
				//------
				TSLog("  *** (BuildFakeResponseFromBytes) Spotted inbound " + vstrScheme + " [UNKNOWN in message " + vstrIn + "] message");
			}

			//-----------
			return strResponse;
		}

		
		//--------------------------------
		private static string BuildFakeSoapResponseFromString(string vstrScheme, string vstrIn, SoapContext vobjSoapContext, string vstrResponseQueue, string vstrLocationOfImages)
		{
			// Re-encodes the XML text as UTF-8 so the string-based callers (MQ and TCP) share the
			// byte-based builder that the MSMQ path calls directly.
			byte[]		arrbytToBeEchoed = new UTF8Encoding().GetBytes(vstrIn);
			return BuildFakeResponseFromBytes(vstrScheme, arrbytToBeEchoed, vobjSoapContext, vstrResponseQueue, vstrLocationOfImages);
		}
		
		//--------------------------------
		private static string BuildFakeResponseFromFault(Exception e)
		{
			//------------
			string		strResponse = string.Empty;

			// Reports the inner exception when there is one, only one level down; otherwise it
			// reports the exception itself.
			Exception	objException = null;

			if (e.InnerException != null)
				objException = e.InnerException;
			else
				objException = e;

			//----------
			// NOT an MQ failure - standard format
			if ((objException.Message.IndexOf("MQRC") < 0) && (objException.GetType().ToString() != "System.Messaging.MessageQueueException"))
			{
				// Queue-system failures, recognised by "MQRC" in the message or the
				// MessageQueueException type, get an empty string, so callers send no reply.
				// Anything else becomes a soap:Server fault whose faultstring holds the type,
				// escaped message and stack trace. Example: an inner IOException "disk full" gives
				// "...---&gt; System.IO.IOException: disk full" followed by its trace.
				StringBuilder strBuilderOutputMsg = new StringBuilder(8192);

				strBuilderOutputMsg.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				strBuilderOutputMsg.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\">");
				strBuilderOutputMsg.Append("<soap:Body>");
				strBuilderOutputMsg.Append("<soap:Fault>");
				strBuilderOutputMsg.Append("<faultcode>");
				strBuilderOutputMsg.Append("soap:Server");
				strBuilderOutputMsg.Append("</faultcode>");
				strBuilderOutputMsg.Append("<faultstring>");
				strBuilderOutputMsg.Append("System.Web.Services.Protocols.SoapHeaderException: Server unavailable, please try later ---&gt; ");
				strBuilderOutputMsg.Append(objException.GetType().ToString());
				strBuilderOutputMsg.Append(": ");
				// SecurityElement.Escape turns <, >, &, quotes and apostrophes into entities so
				// the message text cannot break the fault's XML.
				strBuilderOutputMsg.Append(System.Security.SecurityElement.Escape(objException.Message));
				strBuilderOutputMsg.Append(Environment.NewLine);
				strBuilderOutputMsg.Append(System.Security.SecurityElement.Escape(objException.StackTrace));
				strBuilderOutputMsg.Append(Environment.NewLine);
				strBuilderOutputMsg.Append("  --- End of inner exception stack trace ---");
				strBuilderOutputMsg.Append("</faultstring>");
				strBuilderOutputMsg.Append("<faultactor>");
				strBuilderOutputMsg.Append("WSAltRouteBEFake.exe");
				strBuilderOutputMsg.Append("</faultactor>");
				strBuilderOutputMsg.Append("</soap:Fault>");
				strBuilderOutputMsg.Append("</soap:Body>");
				strBuilderOutputMsg.Append("</soap:Envelope>");

				strResponse = strBuilderOutputMsg.ToString();
			}

			return strResponse;
		}
		
		//--------------------------------
		private static SoapEnvelope InputStreamToEnvelope(Stream vstInputMessage)
		{
			// Accepts either a DIME package or plain XML text. In a DIME package, the first record
			// is the SOAP envelope and later records become attachments on the envelope's context.
			// The stream is rewound first, so callers may pass it at any position.
			SoapEnvelope	objSE = new SoapEnvelope();

			// Simple opper to extract anything but standard XML
			// messages into a single SoapEnvelope...

			//--------------
			if (vstInputMessage != null)
				if (vstInputMessage.CanSeek)
					vstInputMessage.Position = 0;

			//--------------
			try
			{
				// Create a DIME reader for the input
				DimeReader reader = new DimeReader(vstInputMessage);

				// Read first record which contains the SOAP Envelope.
				DimeRecord record = reader.ReadRecord();
				// Reading or loading the first record throws for non-DIME input such as plain XML
				// bytes, which sends control to the catch.
				objSE.Load(record.BodyStream);

				// Loop through the remaining records
				while (record != null)
				{
					// If an attachment is encountered, save it for later
					record = reader.ReadRecord();

					// Each later record body is copied in 4 KB chunks into its own MemoryStream,
					// rewound, and added with the record's Id, Type and TypeFormat, so attachments
					// stay readable after the reader moves on.
					if (record != null)
					{
						//---
						BinaryReader objAttachmentReader = new BinaryReader(record.BodyStream);

						//--------------
						// Copy the input serliased stream to a new memory stream
						// Use Add method from the Attachments property to add a new attachment.
						//------
						MemoryStream		StreamDIME = new MemoryStream();
						byte[]				arrbytBody = new byte[4096];
						int					intBytesRead;
						while ((intBytesRead = objAttachmentReader.Read(arrbytBody, 0, arrbytBody.Length)) > 0)
							StreamDIME.Write(arrbytBody, 0, intBytesRead);
						objAttachmentReader.Close();
						//--------------

						StreamDIME.Position = 0;

						//------
						DimeAttachment		objAttachment;
						objAttachment = new DimeAttachment(record.Id, record.Type, record.TypeFormat, StreamDIME);
						objSE.Context.Attachments.Add(objAttachment);
					}
				}
			}
			// First way of working - the unpackaged SOAP message, with NO DIME attachments/packaging
			catch (Exception)
			{
				//--------------
				// Return to initial dat & stream state
				if (vstInputMessage != null)
					if (vstInputMessage.CanSeek)	vstInputMessage.Position = 0;

				//--------------
				byte[]				arrbytBody = new byte[(int) vstInputMessage.Length];
				// Any exception on the DIME path, even one raised after the envelope was loaded,
				// leads here. The whole stream is reread from the start and loaded as UTF-8 XML
				// text; text that is not valid XML throws to the caller.
				vstInputMessage.Read(arrbytBody, 0, (int) vstInputMessage.Length);

				//-----
				objSE.LoadXml(new System.Text.UTF8Encoding().GetString(arrbytBody));
			}

			// The envelope's Context carries any DIME attachments on to the input pipeline and the
			// reply builder.
			return objSE;
		}

		//--------------------------------
		private static void TSLog(string strMsg)
		{
			// Both threads log through here. The incremented count is formatted with "0000: ", so
			// 7 prints "0007: ", followed by the local time and the message; counts above 9999
			// simply print more digits.
			int		intMsgProcessed = Interlocked.Increment(ref m_intMsgProcessed);
			Console.WriteLine(intMsgProcessed.ToString("0000: ") + DateTime.Now.ToString("dd MMM yyyy, HH:mm:ss") + ":  " + strMsg);
		}
}
}//END namespace
