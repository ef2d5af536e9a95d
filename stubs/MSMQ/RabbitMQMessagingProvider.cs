// Stand-in for the MSMQ server under Mono's System.Messaging, whose only provider needs an AMQP
// 0-8/0-9 broker that no package serves. Mono's locator reads the provider from the appSettings key
// MONO_MESSAGING_PROVIDER and loads only "Mono.Messaging.RabbitMQ.RabbitMQMessagingProvider,
// Mono.Messaging.RabbitMQ", so this assembly and class carry that name; placed in a program's
// folder, it is loaded before the one in Mono's GAC. Each queue is a folder of message files under
// one directory that every program on the machine shares: WSALTROUTE_MSMQ_DIR, else WSAltRouteMSMQ
// in the temp folder.
using System;
using System.ComponentModel;
using System.IO;
using System.Threading;

namespace Mono.Messaging.RabbitMQ
{
	public class RabbitMQMessagingProvider : IMessagingProvider
	{
		internal static string Folder(QueueReference vqrQueue)
		{
			string		strRoot = Environment.GetEnvironmentVariable("WSALTROUTE_MSMQ_DIR");
			if (strRoot == null || strRoot.Length == 0)	strRoot = Path.Combine(Path.GetTempPath(), "WSAltRouteMSMQ");
			return Path.Combine(strRoot, vqrQueue.Queue.ToLowerInvariant().Replace('\\', '_'));
		}

		public IMessage CreateMessage()
		{
			return new MessageBase();
		}

		public IMessageQueue CreateMessageQueue(QueueReference vqrQueue, bool vblnTransactional)
		{
			// vblnTransactional is ignored, so every folder queue takes sends of any transaction
			// type, whereas MSMQ fixes a queue as transactional or not when it is created.
			Directory.CreateDirectory(Folder(vqrQueue));
			return GetMessageQueue(vqrQueue);
		}

		public bool Exists(QueueReference vqrQueue)
		{
			return Directory.Exists(Folder(vqrQueue));
		}

		public IMessageQueue GetMessageQueue(QueueReference vqrQueue)
		{
			return new FileMessageQueue(this, vqrQueue);
		}

		/// <summary>
		/// Explicit transaction objects throw here, while MSMQ supports them through
		/// MessageQueueTransaction. The request creators use MessageQueueTransactionType.Single
		/// instead, which the overloads below accept and ignore.
		/// </summary>
		public IMessageQueueTransaction CreateMessageQueueTransaction() { throw new NotSupportedException(); }
		/// <summary>
		/// Deleting a queue throws here instead of removing it, as MSMQ does.
		/// </summary>
		public void DeleteQueue(QueueReference vqrQueue) { throw new NotSupportedException(); }
		public IMessageQueue[] GetPublicQueues() { throw new NotSupportedException(); }
	}

	public class FileMessageQueue : MessageQueueBase, IMessageQueue
	{
		private static int m_intSequence = 0;
		private RabbitMQMessagingProvider m_mpProvider;
		private QueueReference m_qrQueue;

		internal FileMessageQueue(RabbitMQMessagingProvider vmpProvider, QueueReference vqrQueue)
		{
			m_mpProvider = vmpProvider;
			m_qrQueue = vqrQueue;
		}

		protected override IMessageQueue Queue { get { return this; } }

		public QueueReference QRef
		{
			get { return m_qrQueue; }
			set { m_qrQueue = value; }
		}

		public void Close()
		{
		}

		// A send is written whole, so every transaction type is met alike.
		public void Send(IMessage vmsgMessage)
		{
			string		strFolder = Directory.CreateDirectory(RabbitMQMessagingProvider.Folder(m_qrQueue)).FullName;
			int			intSequence = Interlocked.Increment(ref m_intSequence);
			string		strId = Guid.NewGuid().ToString() + "\\" + intSequence.ToString();
			vmsgMessage.SetDeliveryInfo(Acknowledgment.None, DateTime.Now, this, strId, MessageType.Normal, new byte[0], 0, DateTime.Now, Environment.MachineName, string.Empty);

			MemoryStream	msBody = new MemoryStream();
			if (vmsgMessage.BodyStream != null)
			{
				if (vmsgMessage.BodyStream.CanSeek)	vmsgMessage.BodyStream.Position = 0;
				vmsgMessage.BodyStream.CopyTo(msBody);
			}

			string		strName = Path.Combine(strFolder, DateTime.UtcNow.Ticks.ToString("D20") + "-" + intSequence.ToString("D8"));
			using (BinaryWriter bwOut = new BinaryWriter(File.Create(strName + ".tmp")))
			{
				bwOut.Write(strId);
				bwOut.Write(vmsgMessage.CorrelationId == null ? string.Empty : vmsgMessage.CorrelationId);
				bwOut.Write(vmsgMessage.ResponseQueue == null ? string.Empty : vmsgMessage.ResponseQueue.QRef.ToString());
				bwOut.Write(vmsgMessage.Recoverable);
				bwOut.Write((int) msBody.Length);
				bwOut.Write(msBody.ToArray());
			}
			File.Move(strName + ".tmp", strName + ".msg");
		}

		public void Send(IMessage vmsgMessage, MessageQueueTransactionType vmqttType) { Send(vmsgMessage); }

		// Takes the oldest message (or the oldest with the given CorrelationId), waiting up to
		// vtsTimeout for one to arrive.
		private IMessage Take(string vstrCorrelationId, TimeSpan vtsTimeout)
		{
			string		strFolder = Directory.CreateDirectory(RabbitMQMessagingProvider.Folder(m_qrQueue)).FullName;
			DateTime	dtDeadline = (vtsTimeout == MessagingProviderLocator.InfiniteTimeout) ? DateTime.MaxValue : DateTime.UtcNow.Add(vtsTimeout);

			do
			{
				string[]	arrstrFiles = Directory.GetFiles(strFolder, "*.msg");
				Array.Sort(arrstrFiles, StringComparer.Ordinal);
				foreach (string strFile in arrstrFiles)
				{
					try
					{
						BinaryReader	brIn = new BinaryReader(new MemoryStream(File.ReadAllBytes(strFile)));
						string			strId = brIn.ReadString();
						MessageBase		msgFound = new MessageBase();
						msgFound.CorrelationId = brIn.ReadString();
						if (vstrCorrelationId != null && msgFound.CorrelationId != vstrCorrelationId)	continue;

						string			strResponseQueue = brIn.ReadString();
						if (strResponseQueue.Length > 0)	msgFound.ResponseQueue = m_mpProvider.GetMessageQueue(QueueReference.Parse(strResponseQueue));
						msgFound.Recoverable = brIn.ReadBoolean();
						msgFound.BodyStream = new MemoryStream(brIn.ReadBytes(brIn.ReadInt32()));

						// Moving the file claims it, so two readers never take the same message.
						File.Move(strFile, strFile + ".got");
						File.Delete(strFile + ".got");
						msgFound.SetDeliveryInfo(Acknowledgment.None, DateTime.Now, this, strId, MessageType.Normal, new byte[0], 0, DateTime.Now, Environment.MachineName, string.Empty);
						return msgFound;
					}
					catch (IOException)
					{
						// Taken by another reader meanwhile.
					}
				}
				Thread.Sleep(20);
			} while (DateTime.UtcNow < dtDeadline);

			throw new MonoMessagingException("Timeout for the requested operation has expired.");
		}

		public IMessage Receive() { return Take(null, MessagingProviderLocator.InfiniteTimeout); }
		public IMessage Receive(IMessageQueueTransaction vmqtTransaction) { return Receive(); }
		/// <summary>
		/// The transaction type is ignored, so a receive is final at once, unlike a transactional
		/// MSMQ receive, which an aborted transaction returns to the queue.
		/// </summary>
		public IMessage Receive(MessageQueueTransactionType vmqttType) { return Receive(); }
		public IMessage Receive(TimeSpan vtsTimeout) { return Take(null, vtsTimeout); }
		public IMessage Receive(TimeSpan vtsTimeout, IMessageQueueTransaction vmqtTransaction) { return Take(null, vtsTimeout); }
		public IMessage Receive(TimeSpan vtsTimeout, MessageQueueTransactionType vmqttType) { return Take(null, vtsTimeout); }
		public IMessage ReceiveByCorrelationId(string vstrId) { return Take(vstrId, MessagingProviderLocator.InfiniteTimeout); }
		public IMessage ReceiveByCorrelationId(string vstrId, IMessageQueueTransaction vmqtTransaction) { return ReceiveByCorrelationId(vstrId); }
		public IMessage ReceiveByCorrelationId(string vstrId, MessageQueueTransactionType vmqttType) { return ReceiveByCorrelationId(vstrId); }
		public IMessage ReceiveByCorrelationId(string vstrId, TimeSpan vtsTimeout) { return Take(vstrId, vtsTimeout); }
		public IMessage ReceiveByCorrelationId(string vstrId, TimeSpan vtsTimeout, IMessageQueueTransaction vmqtTransaction) { return Take(vstrId, vtsTimeout); }
		public IMessage ReceiveByCorrelationId(string vstrId, TimeSpan vtsTimeout, MessageQueueTransactionType vmqttType) { return Take(vstrId, vtsTimeout); }

		// Members that no caller uses.
		public void Send(IMessage vmsgMessage, IMessageQueueTransaction vmqtTransaction) { throw new NotSupportedException(); }
		/// <summary>
		/// Peek, Purge and ReceiveById throw here, whereas MSMQ returns the next message without
		/// removing it, empties the queue, or takes the message with that Id.
		/// </summary>
		public IMessageEnumerator GetMessageEnumerator() { throw new NotSupportedException(); }
		public IMessage Peek() { throw new NotSupportedException(); }
		public IMessage Peek(TimeSpan vtsTimeout) { throw new NotSupportedException(); }
		public IMessage PeekByCorrelationId(string vstrId) { throw new NotSupportedException(); }
		public IMessage PeekByCorrelationId(string vstrId, TimeSpan vtsTimeout) { throw new NotSupportedException(); }
		public IMessage PeekById(string vstrId) { throw new NotSupportedException(); }
		public IMessage PeekById(string vstrId, TimeSpan vtsTimeout) { throw new NotSupportedException(); }
		public void Purge() { throw new NotSupportedException(); }
		public IMessage ReceiveById(string vstrId) { throw new NotSupportedException(); }
		public IMessage ReceiveById(string vstrId, IMessageQueueTransaction vmqtTransaction) { throw new NotSupportedException(); }
		public IMessage ReceiveById(string vstrId, MessageQueueTransactionType vmqttType) { throw new NotSupportedException(); }
		public IMessage ReceiveById(string vstrId, TimeSpan vtsTimeout) { throw new NotSupportedException(); }
		public IMessage ReceiveById(string vstrId, TimeSpan vtsTimeout, IMessageQueueTransaction vmqtTransaction) { throw new NotSupportedException(); }
		public IMessage ReceiveById(string vstrId, TimeSpan vtsTimeout, MessageQueueTransactionType vmqttType) { throw new NotSupportedException(); }
		public bool Authenticate { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public short BasePriority { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public bool CanRead { get { throw new NotSupportedException(); } }
		public bool CanWrite { get { throw new NotSupportedException(); } }
		public Guid Category { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public DateTime CreateTime { get { throw new NotSupportedException(); } }
		public bool DenySharedReceive { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public EncryptionRequired EncryptionRequired { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public Guid Id { get { throw new NotSupportedException(); } }
		public DateTime LastModifyTime { get { throw new NotSupportedException(); } }
		public long MaximumJournalSize { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public long MaximumQueueSize { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IntPtr ReadHandle { get { throw new NotSupportedException(); } }
		public ISynchronizeInvoke SynchronizingObject { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public bool Transactional { get { throw new NotSupportedException(); } }
		public bool UseJournalQueue { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public IntPtr WriteHandle { get { throw new NotSupportedException(); } }
	}
}
