/*
 * Prepares outgoing WSE SOAP requests and checks the security context of received ones.
 * SetupSOAPRequestContext clears the routing action and adds a username token named after the
 * current tick count, with a password built by appending the ProxyUserName setting. It also adds a
 * signature over that token, Triple DES encryption keyed from the WSEKeyXfer setting, a timestamp
 * lifetime and an optional DIME attachment. ValidateCredentials logs a summary of tokens, elements
 * and attachments. It then requires a body-covering signature whose username token name parses as
 * an Int32, which the tick-count names satisfy.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Dime;
using Microsoft.Web.Services.Security;
using EncryptedData = Microsoft.Web.Services.Security.EncryptedData;
using Signature = Microsoft.Web.Services.Security.Signature;

namespace WSAltRouteProxy
{
	/// <summary>
	/// Summary description for ProxyCommonWSE.
	/// </summary>
	public class ProxyCommonWSE
	{
		private const string   SEC_INFO_FAIL_MSG	= @"The security information supplied on the return from call was not valid";
        /// <summary>
        /// Both settings are read once, when the type is first used; a missing entry leaves the
        /// field null.
        /// </summary>
        public static readonly string PROXY_USER_NAME	= System.Configuration.ConfigurationSettings.AppSettings["ProxyUserName"];
		public static readonly string KEY_XFER			= System.Configuration.ConfigurationSettings.AppSettings["WSEKeyXfer"];
		/// <summary>
		/// Applied to every request as the timestamp time-to-live.
		/// </summary>
		private const int      SOAP_MSG_EXPIRY_TIME = 60000;
	
		public static void SetupSOAPRequestContext(SoapContext vobjSoapContext)
		{
			// Same as the overload below with no attachment stream.
			SetupSOAPRequestContext(vobjSoapContext, null);
		}

		public static void SetupSOAPRequestContext(SoapContext vobjSoapContext, Stream vstImage)
		{
			SetupSOAPRequestContextWithRoutePathAction(vobjSoapContext);

			EncryptionKey objEncryptionKey = GetEncryptionKey();
			// The tick count serves as a one-off user name, e.g. "4521337"; after the counter
			// wraps it is negative, which the Int32 parse in ValidateCredentials still accepts.
			String strInstantClientId      = Environment.TickCount.ToString();

			UsernameToken objUsnTok = new UsernameToken(strInstantClientId,
														CalculatePasswordForProxyUser(strInstantClientId),
														PasswordOption.SendHashed);

			vobjSoapContext.Security.Tokens.Add(objUsnTok);
			// The signature uses the username token just added, and the encrypted data uses the
			// Triple DES key from GetEncryptionKey.
			vobjSoapContext.Security.Elements.Add(new Signature(objUsnTok));
			vobjSoapContext.Security.Elements.Add(new EncryptedData(objEncryptionKey));
			vobjSoapContext.Timestamp.Ttl = SOAP_MSG_EXPIRY_TIME;

			if(vstImage != null)
			{
				// Rewinds the stream, which must be seekable, so the attachment carries its whole
				// content even if the caller has just written to it.
				vstImage.Position = 0;

				DimeAttachment DA = new DimeAttachment("uuid:9F21A65F-E0FA-43c4-828D-1B5D9FEDC30E", 
					"application/octet-stream", 
					TypeFormatEnum.MediaType, 
					vstImage);

				vobjSoapContext.Attachments.Add(DA);
			}
		}

		/// <summary>
		/// This method sets the soap action of the routing path, as required by the WSE, to an empty string. The producer is supposed to
		/// reconstitute this on the producing side.
		/// </summary>
		/// <param name="vobjSoapContext"></param>
		public static void SetupSOAPRequestContextWithRoutePathAction(SoapContext vobjSoapContext)
		{			
			vobjSoapContext.Path.Action = String.Empty; 
		}

		private static string CalculatePasswordForProxyUser(string vstrUserName)
		{
			// The password is the user name followed by ProxyUserName, e.g. "4521337" with a
			// setting of "proxy" gives "4521337proxy"; the receiving side must rebuild the same
			// string.
			StringBuilder objStrBldr = new StringBuilder(128);
			objStrBldr.Append(vstrUserName);
			objStrBldr.Append(PROXY_USER_NAME);
			return objStrBldr.ToString();
		}

		private static EncryptionKey GetEncryptionKey()
		{
			SymmetricAlgorithm objCryptAlgo = new TripleDESCryptoServiceProvider();
			// Throws if WSEKeyXfer is missing or not Base64; setting Key throws unless the decoded
			// key has a valid Triple DES length of 16 or 24 bytes.
			byte[] key                      = Convert.FromBase64String(KEY_XFER); // shared with the back end
			objCryptAlgo.Key                = key;
			objCryptAlgo.GenerateIV();      // an IV of its own for each message

			EncryptionKey objEncryptionKey  = new SymmetricEncryptionKey(objCryptAlgo);
			KeyInfoName objKeyInfo          = new KeyInfoName();
			// The receiver picks its decryption key by matching this exact name.
			objKeyInfo.Value                = @"WSAltRouteWSE KeyXfer";

			objEncryptionKey.KeyInfo.AddClause(objKeyInfo);
			return objEncryptionKey;
		}
	 
		/// <summary>
		/// We need some amount of validation on the validity of the IP/MSMQ or whatever scheme that is used on the Producer
		/// will it be sufficient to just check against the UserName provided in the UserNameToken
		/// </summary>
		/// <param name="vRequestContext"></param>
		public static void ValidateCredentials(SoapContext vRequestContext)
		{
			StringBuilder objSecCtxInfo = new StringBuilder(512);
			objSecCtxInfo.Append(@"SecCtx Info: ");

			try
			{
				// Passes through the catch block, so the warning entry reads "SecCtx Info: null".
				if(vRequestContext == null)
				{
					objSecCtxInfo.Append(@"null");
					throw new System.ApplicationException(SEC_INFO_FAIL_MSG + @" [Bad.Config]");
				}

				objSecCtxInfo.Append("\nSecTokens: ");
				objSecCtxInfo.Append(vRequestContext.Security.Tokens.Count);
				objSecCtxInfo.Append("\n");

				foreach(SecurityToken objSecTok in vRequestContext.Security.Tokens)
				{
					objSecCtxInfo.Append("  Token[");
					objSecCtxInfo.Append(objSecTok.Id);
					objSecCtxInfo.Append("] = ");
					objSecCtxInfo.Append(objSecTok.ToString());
					objSecCtxInfo.Append("\n");
				}

				objSecCtxInfo.Append("Elements: ");
				objSecCtxInfo.Append(vRequestContext.Security.Elements.Count);
				objSecCtxInfo.Append("\n");
				
				foreach (Object objElem in vRequestContext.Security.Elements)
				{
					if(objElem is Signature)
					{
						objSecCtxInfo.Append("  Token (Signature)[");
						objSecCtxInfo.Append(((Signature)objElem).SecurityToken.Id);
						objSecCtxInfo.Append("] = ");
						objSecCtxInfo.Append(((Signature)objElem).SecurityToken.ToString());
						objSecCtxInfo.Append("  [");
						objSecCtxInfo.Append(((Signature)objElem).SignatureOptions.ToString());
						objSecCtxInfo.Append("]\n");
					}
					else if(objElem is EncryptedData)
					{
						objSecCtxInfo.Append("  Token (EncryptedData)[");
						objSecCtxInfo.Append(((EncryptedData)objElem).ToString());
						objSecCtxInfo.Append("]\n");
					}
				}

				objSecCtxInfo.Append("Attachments: ");
				objSecCtxInfo.Append(vRequestContext.Attachments.Count);
				objSecCtxInfo.Append("\nExtendedSec: ");
				objSecCtxInfo.Append(vRequestContext.ExtendedSecurity.Count);

				// Written before any check, so each non-null context leaves an audit entry even
				// when validation then fails.
				using(EventLog objLog = new EventLog())
				{
					objLog.Source = @"QueryDataMarketProxy";
					objLog.WriteEntry(objSecCtxInfo.ToString(), EventLogEntryType.SuccessAudit);
				}

				if(vRequestContext.Security.Tokens.Count == 0)
					throw new System.ApplicationException(SEC_INFO_FAIL_MSG + @" [Bad.Tokens]");

				bool bSigFound = false;

				// Stops at the first signature that includes the body and carries a username
				// token; signatures over other token types, or ones without the body, are passed
				// over.
				for (int i = 0; !bSigFound && i < vRequestContext.Security.Elements.Count; i++)
				{
					Signature sigEl = vRequestContext.Security.Elements[i] as Signature;
					
					if (sigEl != null && (sigEl.SignatureOptions & SignatureOptions.IncludeSoapBody) != 0)
					{
						UsernameToken usn = sigEl.SecurityToken as UsernameToken;

						if (usn != null)
						{
							string userNm = usn.Username;

							try
							{
								// Only parsability matters and the value is discarded; a
								// non-numeric or out-of-range name rejects the message.
								Convert.ToInt32(userNm);
							}
							catch
							{
								throw new System.ApplicationException(SEC_INFO_FAIL_MSG + @" [Bad.UserCreds]");
							}
							bSigFound = true;
						}
					}
				}

				if (!bSigFound)
					throw new System.ApplicationException(SEC_INFO_FAIL_MSG + @" [Bad.Signature]");
			}
			catch (Exception ex)
			{
				// Any exception from the try block, including the validation failures above, is
				// logged as a warning with the summary gathered so far and then rethrown.
				using(EventLog objLog = new EventLog())
				{
					objLog.Source = @"WSAltRouteTest";
					objLog.WriteEntry(@"An exception was caught while processing Security Context information on return from a WS call : " + objSecCtxInfo.ToString(), EventLogEntryType.Warning);
				}

				throw ex;
			}
		}
	}
}
