// Stand-in for the security part of Microsoft WSE 1.0 (Microsoft.Web.Services.Security): no
// package registry serves WSE. Only the members this project calls; see Pipeline.cs for the wire.
using System;
using System.Collections;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Microsoft.Web.Services.Security
{
	public enum PasswordOption
	{
		SendNone,
		SendHashed,
		SendPlainText
	}

	[Flags]
	public enum SignatureOptions
	{
		None = 0,
		IncludePath = 1,
		IncludeTimestamp = 2,
		IncludeSoapBody = 4,
		IncludeToken = 8
	}

	public interface IPasswordProvider
	{
		string GetPassword(UsernameToken vUserToken);
	}

	public interface IDecryptionKeyProvider
	{
		DecryptionKey GetDecryptionKey(string vstrAlgorithmUri, KeyInfo vKeyInfo);
	}

	public abstract class SecurityToken
	{
		private string m_strId = "SecurityToken-" + Guid.NewGuid().ToString();

		public string Id
		{
			get { return m_strId; }
			set { m_strId = value; }
		}
	}

	public class UsernameToken : SecurityToken
	{
		private string m_strUsername;
		private string m_strPassword;
		private PasswordOption m_poPasswordOption;

		public UsernameToken(string vstrUsername, string vstrPassword, PasswordOption vpoPasswordOption)
		{
			m_strUsername = vstrUsername;
			m_strPassword = vstrPassword;
			m_poPasswordOption = vpoPasswordOption;
		}

		public string Username { get { return m_strUsername; } }

		public string Password
		{
			get { return m_strPassword; }
			set { m_strPassword = value; }
		}

		public PasswordOption PasswordOption { get { return m_poPasswordOption; } }

		// Base64 of SHA-1 over nonce, created time and password, as WS-Security's digest.
		internal static string Digest(byte[] varrbytNonce, string vstrCreated, string vstrPassword)
		{
			byte[]		arrbytText = Encoding.UTF8.GetBytes(vstrCreated + vstrPassword);
			byte[]		arrbytAll = new byte[varrbytNonce.Length + arrbytText.Length];
			varrbytNonce.CopyTo(arrbytAll, 0);
			arrbytText.CopyTo(arrbytAll, varrbytNonce.Length);
			return Convert.ToBase64String(SHA1.Create().ComputeHash(arrbytAll));
		}
	}

	public class Signature
	{
		private SecurityToken m_stToken;
		private SignatureOptions m_soOptions = SignatureOptions.IncludeSoapBody | SignatureOptions.IncludeToken;

		public Signature(SecurityToken vstToken)
		{
			m_stToken = vstToken;
		}

		public SecurityToken SecurityToken { get { return m_stToken; } }

		public SignatureOptions SignatureOptions
		{
			get { return m_soOptions; }
			set { m_soOptions = value; }
		}

		// HMAC-SHA1 keyed by the token's password over the body's content and the token.
		internal string Compute(XmlElement vxeBody)
		{
			UsernameToken		objToken = m_stToken as UsernameToken;
			if (objToken == null || objToken.Password == null)
				throw new InvalidOperationException("A signature needs a username token with a password.");

			// The IncludePath and IncludeTimestamp flags are ignored here, so the wsrp:path action
			// and the wsu:Timestamp are never signed. In WSE, these flags add the path and
			// timestamp headers to what the signature covers.
			string				strSigned = string.Empty;
			if ((m_soOptions & SignatureOptions.IncludeSoapBody) != 0)	strSigned += vxeBody.InnerXml;
			if ((m_soOptions & SignatureOptions.IncludeToken) != 0)		strSigned += objToken.Id + objToken.Username;

			HMACSHA1			objHmac = new HMACSHA1(Encoding.UTF8.GetBytes(objToken.Password));
			return Convert.ToBase64String(objHmac.ComputeHash(Encoding.UTF8.GetBytes(strSigned)));
		}
	}

	public abstract class EncryptionKey
	{
		private KeyInfo m_kiKeyInfo = new KeyInfo();

		public KeyInfo KeyInfo { get { return m_kiKeyInfo; } }

		internal abstract SymmetricAlgorithm Algorithm { get; }
	}

	public class SymmetricEncryptionKey : EncryptionKey
	{
		private SymmetricAlgorithm m_saAlgorithm;

		public SymmetricEncryptionKey(SymmetricAlgorithm vsaAlgorithm)
		{
			m_saAlgorithm = vsaAlgorithm;
		}

		internal override SymmetricAlgorithm Algorithm { get { return m_saAlgorithm; } }
	}

	public abstract class DecryptionKey
	{
		internal abstract SymmetricAlgorithm Algorithm { get; }
	}

	public class SymmetricDecryptionKey : DecryptionKey
	{
		private SymmetricAlgorithm m_saAlgorithm;

		public SymmetricDecryptionKey(SymmetricAlgorithm vsaAlgorithm, byte[] varrbytKey)
		{
			m_saAlgorithm = vsaAlgorithm;
			m_saAlgorithm.Key = varrbytKey;
		}

		internal override SymmetricAlgorithm Algorithm { get { return m_saAlgorithm; } }
	}

	// The body encrypted under a key; on input, the key that the provider gave.
	public class EncryptedData
	{
		private EncryptionKey m_ekKey;
		private DecryptionKey m_dkKey;

		public EncryptedData(EncryptionKey vekKey)
		{
			m_ekKey = vekKey;
		}

		internal EncryptedData(DecryptionKey vdkKey)
		{
			m_dkKey = vdkKey;
		}

		internal EncryptionKey EncryptionKey { get { return m_ekKey; } }

		internal static string AlgorithmUri(SymmetricAlgorithm vsaAlgorithm)
		{
			if (vsaAlgorithm is TripleDES)	return EncryptedXml.XmlEncTripleDESUrl;
			if (vsaAlgorithm is DES)		return EncryptedXml.XmlEncDESUrl;
			if (vsaAlgorithm.KeySize == 128)	return EncryptedXml.XmlEncAES128Url;
			if (vsaAlgorithm.KeySize == 192)	return EncryptedXml.XmlEncAES192Url;
			return EncryptedXml.XmlEncAES256Url;
		}
	}

	public class Security
	{
		private ArrayList m_alTokens = new ArrayList();
		private ArrayList m_alElements = new ArrayList();

		public ArrayList Tokens { get { return m_alTokens; } }
		public ArrayList Elements { get { return m_alElements; } }
	}
}
