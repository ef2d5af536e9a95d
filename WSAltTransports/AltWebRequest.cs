using System;
using System.IO;
using System.Net;

namespace WSAltTransports
{
	/// <summary>
	/// A request that keeps what is written to it and, on GetResponse, hands it to its route
	/// and waits up to Timeout milliseconds for the reply.
	/// </summary>
	public abstract class AltWebRequest : WebRequest
	{
		private Uri m_uriRequest;
		private MemoryStream m_msRequest = new MemoryStream();
		private WebHeaderCollection m_whcHeaders = new WebHeaderCollection();
		private string m_strMethod = "POST";
		private string m_strContentType = string.Empty;
		private int m_intTimeout = 100000;

		protected AltWebRequest(Uri vuriRequest)
		{
			m_uriRequest = vuriRequest;
		}

		public override Uri RequestUri { get { return m_uriRequest; } }

		public override WebHeaderCollection Headers
		{
			get { return m_whcHeaders; }
			set { m_whcHeaders = value; }
		}

		public override string Method
		{
			get { return m_strMethod; }
			set { m_strMethod = value; }
		}

		public override string ContentType
		{
			get { return m_strContentType; }
			set { m_strContentType = value; }
		}

		public override int Timeout
		{
			get { return m_intTimeout; }
			set { m_intTimeout = value; }
		}

		public override Stream GetRequestStream()
		{
			return m_msRequest;
		}

		public override WebResponse GetResponse()
		{
			return new AltWebResponse(m_uriRequest, Exchange(m_msRequest.ToArray()));
		}

		/// <summary>
		/// Sends the request over the route and gives back the reply's bytes.
		/// </summary>
		protected abstract byte[] Exchange(byte[] varrbytRequest);

		protected WebException TimedOut(Exception vexcCause)
		{
			return new WebException("No reply came from " + m_uriRequest.OriginalString + " within " + m_intTimeout + "ms.", vexcCause, WebExceptionStatus.Timeout, null);
		}
	}

	/// <summary>
	/// A reply as text/xml, in a seekable stream.
	/// </summary>
	public class AltWebResponse : WebResponse
	{
		private Uri m_uriResponse;
		private byte[] m_arrbytReply;

		internal AltWebResponse(Uri vuriResponse, byte[] varrbytReply)
		{
			m_uriResponse = vuriResponse;
			m_arrbytReply = varrbytReply;
		}

		public override string ContentType
		{
			get { return "text/xml; charset=utf-8"; }
			set { }
		}

		public override long ContentLength
		{
			get { return m_arrbytReply.Length; }
			set { }
		}

		public override Uri ResponseUri { get { return m_uriResponse; } }

		public override WebHeaderCollection Headers { get { return new WebHeaderCollection(); } }

		public override Stream GetResponseStream()
		{
			return new MemoryStream(m_arrbytReply);
		}
	}
}
