// Stand-in for Microsoft WSE 1.0's SoapEnvelope, SoapContext and configuration section: no
// package registry serves WSE. Only the members this project calls.
using System;
using System.Collections;
using System.Configuration;
using System.Xml;
using Microsoft.Web.Services.Dime;

namespace Microsoft.Web.Services
{
	public class SoapEnvelope : XmlDocument
	{
		internal const string SOAP_NS = "http://schemas.xmlsoap.org/soap/envelope/";

		private SoapContext m_scContext = new SoapContext();

		public SoapContext Context
		{
			get { return m_scContext; }
			set { m_scContext = value; }
		}

		internal XmlElement Body
		{
			get { return (XmlElement) DocumentElement.SelectSingleNode("*[local-name()='Body' and namespace-uri()='" + SOAP_NS + "']"); }
		}

		internal XmlElement Header(bool vblnCreate)
		{
			XmlElement		xeHeader = (XmlElement) DocumentElement.SelectSingleNode("*[local-name()='Header' and namespace-uri()='" + SOAP_NS + "']");
			if (xeHeader == null && vblnCreate)
			{
				xeHeader = CreateElement("soap", "Header", SOAP_NS);
				DocumentElement.PrependChild(xeHeader);
			}
			return xeHeader;
		}
	}

	public class SoapContext
	{
		private Security.Security m_secSecurity = new Security.Security();
		private DimeAttachmentCollection m_dacAttachments = new DimeAttachmentCollection();
		private ArrayList m_alExtendedSecurity = new ArrayList();
		private Timestamp.Timestamp m_tsTimestamp = new Timestamp.Timestamp();
		private Routing.Path m_pthPath = new Routing.Path();

		public Security.Security Security { get { return m_secSecurity; } }
		public DimeAttachmentCollection Attachments { get { return m_dacAttachments; } }
		public ArrayList ExtendedSecurity { get { return m_alExtendedSecurity; } }
		public Timestamp.Timestamp Timestamp { get { return m_tsTimestamp; } }
		public Routing.Path Path { get { return m_pthPath; } }
	}

	namespace Timestamp
	{
		public class Timestamp
		{
			// Milliseconds the message stays valid after it is created; 0 writes no expiry.
			public int Ttl = 0;
		}
	}

	namespace Routing
	{
		public class Path
		{
			public string Action = null;
		}
	}

	namespace Configuration
	{
		// Declares the <microsoft.web.services> section, so the config system accepts it; the
		// Pipeline reads it from the file.
		public class WebServicesConfiguration : IConfigurationSectionHandler
		{
			public object Create(object vobjParent, object vobjContext, XmlNode vxnSection)
			{
				return vxnSection;
			}
		}
	}
}
