using System;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Services;
using System.Web.Services.Protocols;

namespace DorvaVex
{
	/// <summary>
	/// Summary description for Soap2MirelorExtension.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	public class Soap2MirelorExtensionAttribute : SoapExtensionAttribute 
	{
		private int priority;

		public override Type ExtensionType 
		{
			get {return typeof(Soap2MirelorExtension);}
		}
		
		public override int Priority 
		{
			get {return priority;}
			set {priority = value;}
		}
	}

	public class Soap2MirelorExtension : SoapExtension 
	{
		Stream oldStream = null;
		Stream newStream = null;

		public override object GetInitializer(LogicalMethodInfo methodInfo, SoapExtensionAttribute attribute) 
		{
			return attribute;
		}
	
		public override object GetInitializer(Type t) 
		{
			return typeof(Soap2MirelorExtension);
		}
	
		public override void Initialize(object initializer) 
		{
			Soap2MirelorExtensionAttribute ext = (Soap2MirelorExtensionAttribute) initializer;
		}
	
		public override void ProcessMessage(SoapMessage message) 
		{
			switch (message.Stage) 
			{
				case SoapMessageStage.BeforeSerialize:
					// outbound , before serializing to outgoing stream.
					break;
				case SoapMessageStage.AfterSerialize:
					// outbound,  after serializing to non-incoming stream.
					TransformSoap2Mirelor(message);
					break;
				case SoapMessageStage.BeforeDeserialize:
					// inbound,  before de-serializing into new stream;
					TransformMirelor2Soap(message);
					break;
				case SoapMessageStage.AfterDeserialize:
					// inbound, after de-serializing to new stream
					break;
				default:
					// Any stage outside the four known ones is rejected.
					throw new ArgumentException("Invalid SoapMsgCaptureExtension Soap Message stage ["+ message.Stage + "]", "message");
			};
		}
	
		public override Stream ChainStream(Stream stream) 
		{
			// The framework writes the serialized request into, and reads the reply from, the
			// stream returned here; oldStream is the underlying transport stream.
			oldStream = stream;
			newStream = new MemoryStream();
			return newStream;
		}

		private void TransformSoap2Mirelor(SoapMessage message)
		{
			
			// newStream holds the serialized SOAP request; it must be rewound before the reader
			// can parse it.
			newStream.Position = 0;
			TransformUsingReader(TransformDirection.Soap2Mirelor);
			Copy(newStream, oldStream);
		}

		private void TransformMirelor2Soap(SoapMessage message)
		{
			// The raw reply sits in oldStream, which must be seekable so it can be rewound and
			// read for its full Length.
			oldStream.Position = 0;
			TransformUsingReader(TransformDirection.Mirelor2Soap);
		}
		
		private void Copy(Stream from, Stream to)
		{
			if (from.CanSeek) from.Position = 0;
			if (to.CanSeek) to.Position = 0;
		
			TextReader reader = new StreamReader(from);
			TextWriter writer = new StreamWriter(to);
			// WriteLine adds a line break after the message, so the back end receives the text
			// followed by a newline.
			writer.WriteLine(reader.ReadToEnd());
			writer.Flush();
		
			if (to.CanSeek) to.Position = 0;
		}

		private void TransformUsingReader(TransformDirection vtdDir)
		{
			if (vtdDir==TransformDirection.Soap2Mirelor)
			{
				bool HasStopped = false;
				XmlTextReader vtrXML = new XmlTextReader(newStream);
				vtrXML.XmlResolver = null;
				StringBuilder vsbMirelor = new StringBuilder(1024);
				vsbMirelor.Append("@@");
				while (vtrXML.Read())
					if (!HasStopped)
						switch (vtrXML.Depth)
						{
							// Depth 2 is the method element under Envelope and Body, and depth 4
							// is the text inside its first parameter. Only that first value is
							// sent. For example, a body of GetX with p=42 becomes "@@GetX#42".
							// The method's end tag, met when no value came, adds nothing.
							case 2:
								if (vtrXML.NodeType != XmlNodeType.Element)	break;
								vsbMirelor.Append(vtrXML.Name);
								vsbMirelor.Append("#");
								break;
							case 4:
								vsbMirelor.Append(vtrXML.Value);
								// Once a value has been taken, all later nodes are ignored, so
								// extra parameters and closing tags add nothing.
								HasStopped = true;
								break;
						}
				byte[] buffer = new System.Text.UTF8Encoding().GetBytes(vsbMirelor.ToString());
				// newStream is replaced by a new stream holding only the short text message. Copy
				// then rewinds it and sends it to the transport.
				newStream = new MemoryStream();
				newStream.Write(buffer, 0, buffer.Length);
			}
			else
			{
				byte[] buffer = new byte[(int)oldStream.Length];
				oldStream.Read(buffer, 0, buffer.Length);
				string str = new System.Text.UTF8Encoding().GetString(buffer);
				// NUL characters at the end of the reply are trimmed off the value.
				char[] charsToTrim = { System.Convert.ToChar(0) };
				// The method name lies between the leading "@@" and the first '#'. For example,
				// "@@GetX#ok" gives method GetX and result "ok". A reply with no '#' makes
				// Substring throw. Both are escaped before they go into the envelope.
				string strMethod = XmlConvert.EncodeLocalName(str.Substring(2, (str.IndexOf("#")) - 2));
				string strResponse = System.Security.SecurityElement.Escape(str.Substring(str.IndexOf("#") + 1).Trim(charsToTrim));
				StringBuilder vsbXml = new StringBuilder();
				vsbXml.Append("<?xml version=\"1.0\" encoding=\"utf-8\"?>");
				// The envelope is built so that its element names match what the proxy expects,
				// namely MethodResponse and MethodResult in the tempuri.org namespace.
				vsbXml.Append("<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"><soap:Body><");
				vsbXml.Append(strMethod);
				vsbXml.Append("Response xmlns=\"http://tempuri.org/\"><");
				vsbXml.Append(strMethod);
			    vsbXml.Append("Result>");
				vsbXml.Append(strResponse);
				vsbXml.Append("</");
				vsbXml.Append(strMethod);
			    vsbXml.Append("Result></");
				vsbXml.Append(strMethod);
				vsbXml.Append("Response></soap:Body></soap:Envelope>");
				byte[] buffer2 = new System.Text.UTF8Encoding().GetBytes(vsbXml.ToString());
				newStream.Write(buffer2, 0, buffer2.Length);
				// The stream is rewound so the deserializer reads the rebuilt envelope from its
				// start.
				newStream.Position = 0;
			}
		}
		
		private void TransformUsingXSLT(TransformDirection vtdDir)
		{
			
			XslTransform vxtXSLT = null;
			XPathDocument vxpdXPD = null;
			string strFile = string.Empty; // File with Transform
			Assembly vaAssembly = Assembly.GetExecutingAssembly();

			switch (vtdDir)
			{
				// Assumes that XSLT file will be in the same folder as the executing assembly
				case TransformDirection.Soap2Mirelor:
					strFile = vaAssembly.Location.Substring(0,vaAssembly.Location.LastIndexOf(@"\")+1) + "Soap2Mirelor.xslt";
					break;
				case TransformDirection.Mirelor2Soap:
					break;
				default:
					throw(new ArgumentException("An invalid Direction was passed when trying to transform the data using XSL.", "vtdDir"));
			}
			vxtXSLT = new XslTransform();
			vxtXSLT.Load(strFile);
			XmlTextReader vxtrInput = new XmlTextReader(newStream);
			vxtrInput.XmlResolver = null;
			vxpdXPD = new XPathDocument(vxtrInput);
			StringWriter vswOutput = new StringWriter();
			vxtXSLT.Transform(vxpdXPD, null, vswOutput);
			// Character encoding changed to UTF-8 from UTF-16 since Mirelor assumes UTF-8
			// Replacing " xmlns=\"\"" with string.empty
			byte[] buffer = new System.Text.UTF8Encoding().GetBytes(vswOutput.GetStringBuilder().ToString().Replace(" encoding=\"utf-16\"", string.Empty).Replace(" xmlns=\"\"", string.Empty));
			newStream = new MemoryStream();
			newStream.Write(buffer, 0, buffer.Length);
		}
	}

	internal enum TransformDirection
	{
		Mirelor2Soap, 
		Soap2Mirelor
	}
}
