/*
 * Gives WSE the password expected for an incoming username token and the key for decrypting
 * message content, matching what WSCommon builds on the sending side. GetPassword appends the
 * configured ProxyUserName to the token's user name. GetDecryptionKey returns a TripleDES key from
 * the WSEKeyXfer setting only when a KeyInfoName clause carries the label that GetEncryptionKey
 * sets.
 */
using System;
using System.Text;
using System.Runtime.Remoting.Contexts;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Microsoft.Web.Services.Security;

namespace WSCommon
{
  [SynchronizationAttribute]
	public class WSESecurityProvider: ContextBoundObject, IPasswordProvider, IDecryptionKeyProvider
	{
    public string GetPassword(UsernameToken vUserToken)
    {
      StringBuilder vobjSB = new StringBuilder( 128 );

      vobjSB.Append(vUserToken.Username);
      vobjSB.Append(WSCommon.PROXY_USER_NAME);

      return vobjSB.ToString();
    }

    public DecryptionKey GetDecryptionKey( string vstrAlgorithmUri, KeyInfo keyInfo) {
      foreach (KeyInfoClause clause in keyInfo ) {
        if (clause is KeyInfoName ) {
          if ( ((KeyInfoName) clause).Value == "WSAltRouteWSE KeyXfer" ) {
            // this is it!
            System.Security.Cryptography.TripleDES td = new TripleDESCryptoServiceProvider();

            // the key shared with the clients comes from the config file
            byte[] bytesTDK = Convert.FromBase64String(WSCommon.KEY_XFER);
            byte[] bytesTDIV = {0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08};

            td.Key = bytesTDK;
            td.IV = bytesTDIV;
            DecryptionKey oTDDecrypt = new SymmetricDecryptionKey(td, bytesTDK);

            return oTDDecrypt;
          }
        }
      }
      // Reached when no clause carries that label, so no key is offered for the element.
      return null;
    }
	}
}
