// Stand-in for Microsoft WSE 1.0's Pipeline and WebServicesClientProtocol: no package registry
// serves WSE. The output filter writes the SoapContext into the headers (a wsse:Security header
// with username tokens, HMAC-SHA1 signatures and the body encrypted as xenc:EncryptedData, a
// wsu:Timestamp and a wsrp:path action); the input filter reads them back, asking the password
// and decryption-key providers that the program's <microsoft.web.services> config section names.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Web.Services.Protocols;
using System.Xml;
using Microsoft.Web.Services.Dime;
using Microsoft.Web.Services.Security;
using EncryptedData = Microsoft.Web.Services.Security.EncryptedData;
using Signature = Microsoft.Web.Services.Security.Signature;

namespace Microsoft.Web.Services
{
	public class Pipeline
	{
		private const string WSSE_NS = "http://schemas.xmlsoap.org/ws/2002/07/secext";
		private const string WSU_NS = "http://schemas.xmlsoap.org/ws/2002/07/utility";
		private const string WSRP_NS = "http://schemas.xmlsoap.org/rp/";
		private const string XENC_NS = "http://www.w3.org/2001/04/xmlenc#";
		private const string FAIL_MSG = "The security information supplied was not valid: ";

		public void ProcessOutputMessage(SoapEnvelope venvMessage)
		{
			SoapContext		objContext = venvMessage.Context;
			XmlElement		xeBody = venvMessage.Body;
			XmlElement		xeHeader = venvMessage.Header(true);

			if (objContext.Path.Action != null)
				Add(Add(xeHeader, "wsrp", "path", WSRP_NS), "wsrp", "action", WSRP_NS).InnerText = objContext.Path.Action;

			if (objContext.Timestamp.Ttl > 0)
			{
				XmlElement		xeTimestamp = Add(xeHeader, "wsu", "Timestamp", WSU_NS);
				DateTime		dtCreated = DateTime.UtcNow;
				Add(xeTimestamp, "wsu", "Created", WSU_NS).InnerText = XmlConvert.ToString(dtCreated, XmlDateTimeSerializationMode.Utc);
				Add(xeTimestamp, "wsu", "Expires", WSU_NS).InnerText = XmlConvert.ToString(dtCreated.AddMilliseconds(objContext.Timestamp.Ttl), XmlDateTimeSerializationMode.Utc);
			}

			if (objContext.Security.Tokens.Count == 0 && objContext.Security.Elements.Count == 0)
			{
				if (!xeHeader.HasChildNodes)	xeHeader.ParentNode.RemoveChild(xeHeader);
				return;
			}
			XmlElement		xeSecurity = Add(xeHeader, "wsse", "Security", WSSE_NS);

			foreach (UsernameToken objToken in objContext.Security.Tokens)
			{
				XmlElement		xeToken = Add(xeSecurity, "wsse", "UsernameToken", WSSE_NS);
				xeToken.SetAttribute("Id", WSU_NS, objToken.Id);
				Add(xeToken, "wsse", "Username", WSSE_NS).InnerText = objToken.Username;
				if (objToken.PasswordOption == PasswordOption.SendNone)	continue;

				XmlElement		xePassword = Add(xeToken, "wsse", "Password", WSSE_NS);
				if (objToken.PasswordOption == PasswordOption.SendPlainText)
				{
					xePassword.SetAttribute("Type", "wsse:PasswordText");
					xePassword.InnerText = objToken.Password;
					continue;
				}
				byte[]			arrbytNonce = new byte[16];
				RandomNumberGenerator.Create().GetBytes(arrbytNonce);
				string			strCreated = XmlConvert.ToString(DateTime.UtcNow, XmlDateTimeSerializationMode.Utc);
				xePassword.SetAttribute("Type", "wsse:PasswordDigest");
				xePassword.InnerText = UsernameToken.Digest(arrbytNonce, strCreated, objToken.Password);
				Add(xeToken, "wsse", "Nonce", WSSE_NS).InnerText = Convert.ToBase64String(arrbytNonce);
				Add(xeToken, "wsu", "Created", WSU_NS).InnerText = strCreated;
			}

			// Signatures cover the plain body, so they are made before any encryption.
			foreach (object objElement in objContext.Security.Elements)
			{
				Signature		objSignature = objElement as Signature;
				if (objSignature == null)	continue;
				// The signature goes out as a wsse:Signature element whose text is a base64 HMAC
				// over the body and token, which only this stub's input filter can check. WSE
				// writes an XML Signature (ds:Signature) element with references to the signed
				// parts instead.
				XmlElement		xeSignature = Add(xeSecurity, "wsse", "Signature", WSSE_NS);
				xeSignature.SetAttribute("TokenId", objSignature.SecurityToken.Id);
				xeSignature.SetAttribute("Options", ((int) objSignature.SignatureOptions).ToString());
				xeSignature.InnerText = objSignature.Compute(xeBody);
			}

			foreach (object objElement in objContext.Security.Elements)
			{
				EncryptedData	objEncrypted = objElement as EncryptedData;
				if (objEncrypted == null)	continue;
				SymmetricAlgorithm	objAlgorithm = objEncrypted.EncryptionKey.Algorithm;
				System.Security.Cryptography.Xml.EncryptedData	objXmlData = new System.Security.Cryptography.Xml.EncryptedData();
				objXmlData.Type = EncryptedXml.XmlEncElementContentUrl;
				objXmlData.EncryptionMethod = new EncryptionMethod(EncryptedData.AlgorithmUri(objAlgorithm));
				objXmlData.KeyInfo = objEncrypted.EncryptionKey.KeyInfo;
				objXmlData.CipherData = new CipherData(Encrypt(Encoding.UTF8.GetBytes(xeBody.InnerXml), objAlgorithm));
				xeBody.InnerXml = string.Empty;
				xeBody.AppendChild(venvMessage.ImportNode(objXmlData.GetXml(), true));
			}
		}

		public void ProcessInputMessage(SoapEnvelope venvMessage)
		{
			SoapContext		objContext = venvMessage.Context;
			XmlElement		xeBody = venvMessage.Body;
			XmlElement		xeHeader = venvMessage.Header(false);
			if (xeHeader == null)	return;

			XmlNamespaceManager	nsmgr = new XmlNamespaceManager(venvMessage.NameTable);
			nsmgr.AddNamespace("wsse", WSSE_NS);
			nsmgr.AddNamespace("wsu", WSU_NS);
			nsmgr.AddNamespace("wsrp", WSRP_NS);
			nsmgr.AddNamespace("xenc", XENC_NS);

			XmlNode			xnAction = xeHeader.SelectSingleNode("wsrp:path/wsrp:action", nsmgr);
			if (xnAction != null)	objContext.Path.Action = xnAction.InnerText;

			XmlNode			xnCreated = xeHeader.SelectSingleNode("wsu:Timestamp/wsu:Created", nsmgr);
			XmlNode			xnExpires = xeHeader.SelectSingleNode("wsu:Timestamp/wsu:Expires", nsmgr);
			// Only the lifetime is copied back into the context. An expired message passes here,
			// unlike WSE, whose input filter rejects a message whose Expires time has gone by.
			if (xnCreated != null && xnExpires != null)
				objContext.Timestamp.Ttl = (int) (XmlConvert.ToDateTime(xnExpires.InnerText, XmlDateTimeSerializationMode.Utc) - XmlConvert.ToDateTime(xnCreated.InnerText, XmlDateTimeSerializationMode.Utc)).TotalMilliseconds;

			XmlElement		xeSecurity = (XmlElement) xeHeader.SelectSingleNode("wsse:Security", nsmgr);
			if (xeSecurity == null)	return;

			foreach (XmlElement xeToken in xeSecurity.SelectNodes("wsse:UsernameToken", nsmgr))
			{
				XmlNode			xnPassword = xeToken.SelectSingleNode("wsse:Password", nsmgr);
				bool			blnHashed = xnPassword != null && ((XmlElement) xnPassword).GetAttribute("Type").EndsWith("PasswordDigest");
				UsernameToken	objToken = new UsernameToken(xeToken.SelectSingleNode("wsse:Username", nsmgr).InnerText, null,
					xnPassword == null ? PasswordOption.SendNone : (blnHashed ? PasswordOption.SendHashed : PasswordOption.SendPlainText));
				objToken.Id = xeToken.GetAttribute("Id", WSU_NS);

				if (xnPassword != null)
				{
					string		strPassword = ((IPasswordProvider) Provider("passwordProvider")).GetPassword(objToken);
					string		strExpected = strPassword;
					if (blnHashed)
						strExpected = UsernameToken.Digest(Convert.FromBase64String(xeToken.SelectSingleNode("wsse:Nonce", nsmgr).InnerText),
							xeToken.SelectSingleNode("wsu:Created", nsmgr).InnerText, strPassword);
					if (strPassword == null || strExpected != xnPassword.InnerText)
						throw Failure("the password of user " + objToken.Username + " does not match.");
					objToken.Password = strPassword;
				}
				objContext.Security.Tokens.Add(objToken);
			}

			XmlElement		xeEncrypted;
			while ((xeEncrypted = (XmlElement) xeBody.SelectSingleNode("xenc:EncryptedData", nsmgr)) != null)
			{
				System.Security.Cryptography.Xml.EncryptedData	objXmlData = new System.Security.Cryptography.Xml.EncryptedData();
				objXmlData.LoadXml(xeEncrypted);
				DecryptionKey	objKey = ((IDecryptionKeyProvider) Provider("decryptionKeyProvider")).GetDecryptionKey(objXmlData.EncryptionMethod.KeyAlgorithm, objXmlData.KeyInfo);
				if (objKey == null)	throw Failure("no decryption key is known for the encrypted body.");
				xeBody.InnerXml = Encoding.UTF8.GetString(Decrypt(objXmlData.CipherData.CipherValue, objKey.Algorithm));
				objContext.Security.Elements.Add(new EncryptedData(objKey));
			}

			foreach (XmlElement xeSignature in xeSecurity.SelectNodes("wsse:Signature", nsmgr))
			{
				SecurityToken	objToken = null;
				foreach (SecurityToken objCandidate in objContext.Security.Tokens)
					if (objCandidate.Id == xeSignature.GetAttribute("TokenId"))	objToken = objCandidate;
				if (objToken == null)	throw Failure("a signature names an unknown token.");

				Signature		objSignature = new Signature(objToken);
				objSignature.SignatureOptions = (SignatureOptions) Convert.ToInt32(xeSignature.GetAttribute("Options"));
				if (objSignature.Compute(xeBody) != xeSignature.InnerText)	throw Failure("the signature does not match the message.");
				objContext.Security.Elements.Add(objSignature);
			}

			xeHeader.RemoveChild(xeSecurity);
		}

		//--------------------------------
		// The IV travels in front of the cipher, as XML Encryption has it.
		private static byte[] Encrypt(byte[] varrbytPlain, SymmetricAlgorithm vsaAlgorithm)
		{
			byte[]		arrbytCipher = vsaAlgorithm.CreateEncryptor().TransformFinalBlock(varrbytPlain, 0, varrbytPlain.Length);
			byte[]		arrbytAll = new byte[vsaAlgorithm.IV.Length + arrbytCipher.Length];
			vsaAlgorithm.IV.CopyTo(arrbytAll, 0);
			arrbytCipher.CopyTo(arrbytAll, vsaAlgorithm.IV.Length);
			return arrbytAll;
		}

		private static byte[] Decrypt(byte[] varrbytAll, SymmetricAlgorithm vsaAlgorithm)
		{
			int			intIVLength = vsaAlgorithm.BlockSize / 8;
			byte[]		arrbytIV = new byte[intIVLength];
			Array.Copy(varrbytAll, arrbytIV, intIVLength);
			return vsaAlgorithm.CreateDecryptor(vsaAlgorithm.Key, arrbytIV).TransformFinalBlock(varrbytAll, intIVLength, varrbytAll.Length - intIVLength);
		}

		// Read from the config file itself: once System.Web.Services has read its own settings,
		// Mono may answer GetSection through the web configuration, which lacks this section.
		private static object Provider(string vstrName)
		{
			XmlDocument		docConfig = new XmlDocument();
			docConfig.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
			XmlNode			xnType = docConfig.SelectSingleNode("configuration/microsoft.web.services/security/" + vstrName + "/@type");
			if (xnType == null)	throw Failure("no " + vstrName + " is named in the microsoft.web.services config section.");
			return Activator.CreateInstance(Type.GetType(xnType.Value, true));
		}

		private static SoapException Failure(string vstrReason)
		{
			return new SoapException(FAIL_MSG + vstrReason, SoapException.ClientFaultCode);
		}

		private static XmlElement Add(XmlElement vxeParent, string vstrPrefix, string vstrName, string vstrNamespace)
		{
			return (XmlElement) vxeParent.AppendChild(vxeParent.OwnerDocument.CreateElement(vstrPrefix, vstrName, vstrNamespace));
		}
	}

	public class WebServicesClientProtocol : SoapHttpClientProtocol
	{
		private SoapContext m_scRequestSoapContext = new SoapContext();
		private SoapContext m_scResponseSoapContext = null;

		public SoapContext RequestSoapContext { get { return m_scRequestSoapContext; } }
		public SoapContext ResponseSoapContext { get { return m_scResponseSoapContext; } }

		// The request goes out through the Pipeline whatever makes the WebRequest.
		protected override XmlWriter GetWriterForMessage(SoapClientMessage vscmMessage, int vintBufferSize)
		{
			return new EnvelopeWriter(this, vscmMessage.Stream);
		}

		protected override XmlReader GetReaderForMessage(SoapClientMessage vscmMessage, int vintBufferSize)
		{
			SoapEnvelope	envResponse = new SoapEnvelope();
			envResponse.Load(vscmMessage.Stream);
			new Pipeline().ProcessInputMessage(envResponse);
			m_scResponseSoapContext = envResponse.Context;
			return new XmlTextReader(new StringReader(envResponse.OuterXml));
		}

		// Buffers the serialized envelope; once its root element closes, runs the output filter
		// and writes the result, as DIME when the context holds attachments.
		private class EnvelopeWriter : XmlTextWriter
		{
			private WebServicesClientProtocol m_wscpClient;
			private Stream m_stOut;
			private int m_intDepth = 0;

			internal EnvelopeWriter(WebServicesClientProtocol vwscpClient, Stream vstOut) : base(new MemoryStream(), new UTF8Encoding(false))
			{
				m_wscpClient = vwscpClient;
				m_stOut = vstOut;
			}

			public override void WriteStartElement(string vstrPrefix, string vstrLocalName, string vstrNamespace)
			{
				m_intDepth++;
				base.WriteStartElement(vstrPrefix, vstrLocalName, vstrNamespace);
			}

			public override void WriteEndElement()
			{
				base.WriteEndElement();
				ElementClosed();
			}

			public override void WriteFullEndElement()
			{
				base.WriteFullEndElement();
				ElementClosed();
			}

			private void ElementClosed()
			{
				if (--m_intDepth > 0)	return;
				base.Flush();

				SoapEnvelope	envRequest = new SoapEnvelope();
				envRequest.Load(new MemoryStream(((MemoryStream) BaseStream).ToArray()));
				envRequest.Context = m_wscpClient.RequestSoapContext;
				new Pipeline().ProcessOutputMessage(envRequest);

				byte[]			arrbytEnvelope = new UTF8Encoding(false).GetBytes(envRequest.OuterXml);
				DimeAttachmentCollection	objAttachments = envRequest.Context.Attachments;
				if (objAttachments.Count == 0)
				{
					m_stOut.Write(arrbytEnvelope, 0, arrbytEnvelope.Length);
					return;
				}
				DimeRecord.Write(m_stOut, "uuid:" + Guid.NewGuid().ToString(), SoapEnvelope.SOAP_NS, TypeFormatEnum.AbsoluteUri, arrbytEnvelope, true, false);
				for (int intIndex = 0; intIndex < objAttachments.Count; intIndex++)
				{
					MemoryStream	msData = new MemoryStream();
					if (objAttachments[intIndex].Stream.CanSeek)	objAttachments[intIndex].Stream.Position = 0;
					objAttachments[intIndex].Stream.CopyTo(msData);
					DimeRecord.Write(m_stOut, objAttachments[intIndex].Id, objAttachments[intIndex].Type, objAttachments[intIndex].TypeFormat,
						msData.ToArray(), false, intIndex == objAttachments.Count - 1);
				}
			}
		}
	}
}
