using System;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;

using Microsoft.Web.Services.Security;

namespace WSAltRouteTest
{
	/// <summary>
	/// NOTE: Unit test class needed to work correctly with WSE needs to be context bounded else the reference to the AppDomain
	/// is lost((AppDomain.CurrentDomain.GetData(".appBase") is set to null) as set in X509SecurityTokenProvider::GetPassword
	/// 
	/// The AppDomain.CurrentDomain.GetData(".appBase") is definitely set only if the  GetPassword is called within any method or 
	/// constructor of an object marked as ContextBoundObject
	/// </summary>

	public class WSESecurityProvider : ContextBoundObject, IPasswordProvider, IDecryptionKeyProvider
	{
		public string GetPassword(UsernameToken vUserToken)
		{
			StringBuilder objStrBldr = new StringBuilder(128);
			objStrBldr.Append(vUserToken.Username);
            objStrBldr.Append(WSAltRouteProxy.ProxyCommonWSE.PROXY_USER_NAME);
			return objStrBldr.ToString();
		}

		public DecryptionKey GetDecryptionKey(string vstrAlgorithmUri, KeyInfo keyInfo)
		{
			foreach(KeyInfoClause clause in keyInfo)
			{
				if(clause is KeyInfoName)
				{
					if(((KeyInfoName)clause).Value == @"WSAltRouteWSE KeyXfer")
					{
						SymmetricAlgorithm objCryptAlgo = new TripleDESCryptoServiceProvider();
						byte[] key                      = Convert.FromBase64String(WSAltRouteProxy.ProxyCommonWSE.KEY_XFER); // shared with the back end
						byte[] iv                       = { 9, 8, 1, 6, 2, 2, 9, 1 };
						objCryptAlgo.Key                = key;
						objCryptAlgo.IV                 = iv;

						SymmetricDecryptionKey objDecryKey = new SymmetricDecryptionKey(objCryptAlgo, key);
							
						return objDecryKey;
					}
				}
			}

			return null;
		}
	}
}
