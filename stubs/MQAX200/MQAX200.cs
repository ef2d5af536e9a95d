// Stand-in for IBM MQ's automation classes (MQAX200): no package registry serves them, and no
// queue manager runs here. Each queue is a folder of message files under one directory that every
// program on the machine shares: WSALTROUTE_MQ_DIR, else WSAltRouteMQ in the temp folder.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace MQAX200
{
	public sealed class MQC
	{
		public const int MQOO_INPUT_AS_Q_DEF = 1;
		public const int MQOO_OUTPUT = 16;
		public const int MQOO_INQUIRE = 32;
		public const int MQGMO_NO_WAIT = 0;
		public const int MQGMO_WAIT = 1;
		public const int MQGMO_SYNCPOINT = 2;
		public const int MQMO_MATCH_CORREL_ID = 2;
	}

	public class MQSession
	{
		public MQQueueManager AccessQueueManager(string vstrName)
		{
			return new MQQueueManager();
		}

		public MQMessage AccessMessage()
		{
			return new MQMessage();
		}

		public MQGetMessageOptions AccessGetMessageOptions()
		{
			return new MQGetMessageOptions();
		}

		public MQPutMessageOptions AccessPutMessageOptions()
		{
			return new MQPutMessageOptions();
		}
	}

	public class MQQueueManager
	{
		// Queues need no definition here: the folder is made on first access.
		public MQQueue AccessQueue(string vstrName, int vintOpenOptions, string vstrQueueManagerName, string vstrDynamicQueueName, string vstrAlternateUserId)
		{
			string		strRoot = Environment.GetEnvironmentVariable("WSALTROUTE_MQ_DIR");
			if (strRoot == null || strRoot.Length == 0)	strRoot = Path.Combine(Path.GetTempPath(), "WSAltRouteMQ");
			return new MQQueue(Directory.CreateDirectory(Path.Combine(strRoot, vstrName.Trim())).FullName);
		}

		// A get is final as soon as it returns, so there is nothing left to commit.
		public void Commit()
		{
		}

		public void Disconnect()
		{
		}
	}

	public class MQGetMessageOptions
	{
		public int Options = MQC.MQGMO_NO_WAIT;
		public int WaitInterval = 0;
		public int MatchOptions = 0;
	}

	public class MQPutMessageOptions
	{
	}

	public class MQMessage
	{
		private MemoryStream m_msData = new MemoryStream();
		private int m_intCursor = 0;

		public string MessageId = string.Empty;
		public string CorrelationId = string.Empty;
		public string ReplyToQueueName = string.Empty;
		public string ReplyToQueueManagerName = string.Empty;

		public string MessageData
		{
			get { return Encoding.UTF8.GetString(m_msData.ToArray()); }
			set { m_msData = new MemoryStream(); m_intCursor = 0; WriteString(value); }
		}

		public int MessageLength { get { return (int) m_msData.Length; } }

		public void WriteString(string vstrText)
		{
			byte[]		arrbytText = Encoding.UTF8.GetBytes(vstrText);
			m_msData.Write(arrbytText, 0, arrbytText.Length);
		}

		public void Write(byte[] varrbytData)
		{
			m_msData.Write(varrbytData, 0, varrbytData.Length);
		}

		public object Read(int vintLength)
		{
			byte[]		arrbytData = new byte[Math.Min(vintLength, MessageLength - m_intCursor)];
			Array.Copy(m_msData.ToArray(), m_intCursor, arrbytData, 0, arrbytData.Length);
			m_intCursor += arrbytData.Length;
			return arrbytData;
		}

		internal void Save(BinaryWriter vbwOut)
		{
			vbwOut.Write(MessageId);
			vbwOut.Write(CorrelationId);
			vbwOut.Write(ReplyToQueueName);
			vbwOut.Write(ReplyToQueueManagerName);
			vbwOut.Write((int) m_msData.Length);
			vbwOut.Write(m_msData.ToArray());
		}

		internal void Load(BinaryReader vbrIn)
		{
			MessageId = vbrIn.ReadString();
			CorrelationId = vbrIn.ReadString();
			ReplyToQueueName = vbrIn.ReadString();
			ReplyToQueueManagerName = vbrIn.ReadString();
			m_msData = new MemoryStream();
			m_intCursor = 0;
			byte[]		arrbytData = vbrIn.ReadBytes(vbrIn.ReadInt32());
			m_msData.Write(arrbytData, 0, arrbytData.Length);
		}
	}

	public class MQQueue
	{
		private static int m_intSequence = 0;
		private string m_strFolder;

		internal MQQueue(string vstrFolder)
		{
			m_strFolder = vstrFolder;
		}

		public void Put(MQMessage vmsgMessage, MQPutMessageOptions vpmoOptions)
		{
			vmsgMessage.MessageId = Guid.NewGuid().ToString("N").ToUpper();
			string		strName = Path.Combine(m_strFolder, DateTime.UtcNow.Ticks.ToString("D20") + "-" + Interlocked.Increment(ref m_intSequence).ToString("D8") + "-" + vmsgMessage.MessageId);
			using (BinaryWriter bwOut = new BinaryWriter(File.Create(strName + ".tmp")))
				vmsgMessage.Save(bwOut);
			File.Move(strName + ".tmp", strName + ".msg");
		}

		// Takes the oldest message (with MQMO_MATCH_CORREL_ID, the oldest whose CorrelationId is the
		// one set on vmsgMessage), waiting up to WaitInterval ms with MQGMO_WAIT.
		public void Get(MQMessage vmsgMessage, MQGetMessageOptions vgmoOptions)
		{
			string		strCorrelationId = ((vgmoOptions.MatchOptions & MQC.MQMO_MATCH_CORREL_ID) != 0) ? vmsgMessage.CorrelationId : null;
			DateTime	dtDeadline = DateTime.UtcNow.AddMilliseconds((vgmoOptions.Options & MQC.MQGMO_WAIT) != 0 ? vgmoOptions.WaitInterval : 0);

			do
			{
				string[]	arrstrFiles = Directory.GetFiles(m_strFolder, "*.msg");
				Array.Sort(arrstrFiles, StringComparer.Ordinal);
				foreach (string strFile in arrstrFiles)
				{
					try
					{
						byte[]		arrbytFile = File.ReadAllBytes(strFile);
						MQMessage	msgFound = new MQMessage();
						msgFound.Load(new BinaryReader(new MemoryStream(arrbytFile)));
						if (strCorrelationId != null && msgFound.CorrelationId != strCorrelationId)	continue;

						// Moving the file claims it, so two readers never take the same message.
						File.Move(strFile, strFile + ".got");
						File.Delete(strFile + ".got");
						vmsgMessage.Load(new BinaryReader(new MemoryStream(arrbytFile)));
						return;
					}
					catch (IOException)
					{
						// Taken by another reader meanwhile.
					}
				}
				Thread.Sleep(20);
			} while (DateTime.UtcNow < dtDeadline);

			throw new COMException("MQAX200.MQQueue::Get CompletionCode = 2, ReasonCode = 2033, ReasonName = MQRC_NO_MSG_AVAILABLE");
		}

		public void Close()
		{
		}
	}
}
