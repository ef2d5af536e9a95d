/*
 * Collects details about the calling HTTP client and secures WSE SOAP messages between the proxy
 * and the service. On the sending side, SetupSOAPRequestContext adds a username token, a signature
 * over that token, an encryption element and a time-to-live. The token's name is the current tick
 * count, and its password is that name followed by the configured ProxyUserName. The encryption
 * element uses a TripleDES key decoded from the base64 WSEKeyXfer setting. On the receiving side,
 * ValidateCredentials accepts a request only if a signature carries a username token whose name
 * parses as an integer. WSESecurityProvider applies the same password and key rules.
 */
using System;
using System.Text;
using System.Net;
using System.Runtime.Remoting.Contexts;
using System.Xml;
using System.Web;
using System.Web.Services.Protocols;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using Microsoft.Web.Services;
using Microsoft.Web.Services.Security;
using EncryptedData = Microsoft.Web.Services.Security.EncryptedData;


namespace WSCommon
{
  [SynchronizationAttribute]
  internal class WSCommon : ContextBoundObject {
    private const string SEC_INFO_FAIL_MSG = "The security information supplied was not valid.";

    /// <summary>
    /// Read once, when the class is first used. It is appended to the token user name to form the
    /// password, so sender and receiver must hold the same value.
    /// </summary>
    internal static readonly string PROXY_USER_NAME = System.Configuration.ConfigurationSettings.AppSettings["ProxyUserName"];
    /// <summary>
    /// Base64 text of the TripleDES key. Both GetEncryptionKey and WSESecurityProvider decode it,
    /// so it must decode to a length TripleDES accepts (16 or 24 bytes).
    /// </summary>
    internal static readonly string KEY_XFER = System.Configuration.ConfigurationSettings.AppSettings["WSEKeyXfer"];
    /// <summary>
    /// Time-to-live given to each outgoing message timestamp in SetupSOAPRequestContext.
    /// </summary>
    internal const int SOAP_MSG_EXPIRY_TIME = 60000;

    /// <summary>
    /// Creates a string array containing the following information about the client for the Web Service callout:
    /// 
    /// 0 - Hostname
    /// 1 - IP Address
    /// 2 - Browser Type and Version
    /// 3 - Client Platform
    /// 4 - User name (Authenticated only or "Anonymous")
    /// 5 - Authenticated or Not (True/False)
    /// 
    /// </summary>
    public static string[] BuildContextArray(HttpContext vobjContext) {
      string[]  vstrTokens = new string[6];

      vstrTokens[0] = vobjContext.Request.UserHostName;
      vstrTokens[1] = vobjContext.Request.UserHostAddress;

      if (vstrTokens[0] == vstrTokens[1])
        vstrTokens[0] = ResolveIPAddressToHostName(vstrTokens[1]);

      // Joined with no separator, e.g. "IE" and "6.0" become "IE6.0".
      vstrTokens[2] = vobjContext.Request.Browser.Browser + vobjContext.Request.Browser.Version;
      vstrTokens[3] = vobjContext.Request.Browser.Platform;

      vstrTokens[4] = vobjContext.User.Identity.Name;
      // A name that is empty or only whitespace is reported as "Anonymous".
      if (vstrTokens[4].Trim().Length == 0)
        vstrTokens[4] = "Anonymous";


      // Gives "True" or "False".
      vstrTokens[5] = vobjContext.User.Identity.IsAuthenticated.ToString();

      return vstrTokens;
    }


    /// <summary>
    /// Writes one ClientContext element whose attributes hold the six BuildContextArray values in
    /// index order, inserted as they are.
    /// </summary>
    public static string BuildContextArrayAsXML(HttpContext vobjContext) {
      string[] vstrTokens = BuildContextArray(vobjContext);
      StringBuilder objSB = new StringBuilder (256);

      objSB.Append ("<ClientContext Machine=\"");
      objSB.Append (vstrTokens[0]);
      objSB.Append ("\" IP=\"");
      objSB.Append (vstrTokens[1]);
      objSB.Append ("\" Browser=\"");
      objSB.Append (vstrTokens[2]);
      objSB.Append ("\" Platform=\"");
      objSB.Append (vstrTokens[3]);
      objSB.Append ("\" Identity=\"");
      objSB.Append (vstrTokens[4]);
      objSB.Append ("\" Authenticated=\"");
      objSB.Append (vstrTokens[5]);
      objSB.Append ("\"/>");

      return objSB.ToString();
    }


    /// <summary>
    /// Resolve a IP Address into a Machine Name (DNS)
    /// In the event that the address can not be resolved "Unknown" is returned.
    /// </summary>
    public static string ResolveIPAddressToHostName(string vstrIPAddress) {
      string vstrHostName = "Unknown";

      // Any exception from the lookup leaves the result as "Unknown".
      try {
        IPHostEntry vobjHost = Dns.GetHostByAddress(vstrIPAddress);
        vstrHostName = vobjHost.HostName;
      }
      catch (Exception) {
        // do nothing
      }

      return vstrHostName;
    }

    /// <summary>
    /// Each failed check throws a SoapException with the same message but its own fault code.
    /// Bad.Config means a null context, Bad.Tokens means no tokens, Bad.UserCreds means a
    /// non-integer signing name, and Bad.Signature means no qualifying signature.
    /// </summary>
    public static void ValidateCredentials(SoapContext vRequestContext) {
      StringBuilder vSBuilder = new StringBuilder(512);

      vSBuilder.Append("SecCtx Info: ");
      try {
        if (vRequestContext == null) {
          vSBuilder.Append("null");
          throw new SoapException(SEC_INFO_FAIL_MSG, new XmlQualifiedName("Bad.Config", "http://nameservice.example/webservices/NameService"));
        }

        // Records the tokens, the signature and encrypted-data elements, and the attachment and
        // extended-security counts before any check runs.
        vSBuilder.Append("\nSecTokens: ");
        vSBuilder.Append(vRequestContext.Security.Tokens.Count);
        vSBuilder.Append("\n");

        foreach (SecurityToken token in vRequestContext.Security.Tokens) {
          vSBuilder.Append("  Token[");
          vSBuilder.Append(token.Id);
          vSBuilder.Append("] = ");
          vSBuilder.Append(token.ToString());
          vSBuilder.Append("\n");
        }

        vSBuilder.Append("Elements: ");
        vSBuilder.Append(vRequestContext.Security.Elements.Count);
        vSBuilder.Append("\n");
        foreach (object elem in vRequestContext.Security.Elements) {
          if (elem is Microsoft.Web.Services.Security.Signature) {
            vSBuilder.Append("  Token (Signature)[");
            vSBuilder.Append(((Microsoft.Web.Services.Security.Signature) elem).SecurityToken.Id);
            vSBuilder.Append("] = ");
            vSBuilder.Append(((Microsoft.Web.Services.Security.Signature) elem).SecurityToken.ToString());
            vSBuilder.Append("  [");
            vSBuilder.Append(((Microsoft.Web.Services.Security.Signature) elem).SignatureOptions.ToString());
            vSBuilder.Append("]\n");
          }
          else if (elem is EncryptedData) {
            vSBuilder.Append("  Token (EncryptedData)[");
            vSBuilder.Append(((EncryptedData) elem).ToString());
            vSBuilder.Append("]\n");
          }
        }

        vSBuilder.Append("Attachments: ");
        vSBuilder.Append(vRequestContext.Attachments.Count);

        vSBuilder.Append("\nExtendedSec: ");
        vSBuilder.Append(vRequestContext.ExtendedSecurity.Count);


        if (vRequestContext.Security.Tokens.Count == 0)
          throw new SoapException(SEC_INFO_FAIL_MSG, new XmlQualifiedName("Bad.Tokens", "http://nameservice.example/webservices/NameService"));

        bool bIsTokenFound = false;
        // Stops at the first signature whose included token is a username token with an integer
        // name. A name such as "abc" throws at once, without looking at later signatures.
        for (int ndx = 0; !bIsTokenFound && ndx < vRequestContext.Security.Elements.Count; ndx++) {
          Microsoft.Web.Services.Security.Signature sig = vRequestContext.Security.Elements[ndx] as Microsoft.Web.Services.Security.Signature;
          if (sig != null) {
            // Signatures that do not include their token are skipped.
            if ((sig.SignatureOptions & SignatureOptions.IncludeToken) != SignatureOptions.None) {
              UsernameToken ut = sig.SecurityToken as UsernameToken;
              if (ut != null) {
                // found the token ut.Username
                string strUser = ut.Username;
                int nSecid;
                try {
                  // Out-of-range text such as "99999999999" also throws here and becomes
                  // Bad.UserCreds.
                  nSecid = Convert.ToInt32(strUser);
                }
                catch (System.Exception ex) {
                  throw new SoapException(SEC_INFO_FAIL_MSG, new XmlQualifiedName("Bad.UserCreds", "http://nameservice.example/webservices/NameService"));
                }
                bIsTokenFound = true;
              }
            }
          }
        }
        if (!bIsTokenFound)
          throw new SoapException(SEC_INFO_FAIL_MSG, new XmlQualifiedName("Bad.Signature", "http://nameservice.example/webservices/NameService"));
      }
      catch (System.Exception ex) {
        throw ex;
      }
    }

    /// <summary>
    /// Call this on the outgoing request context before sending. The tick count used as the user
    /// name is the integer that ValidateCredentials on the receiver parses.
    /// </summary>
    public static void SetupSOAPRequestContext(SoapContext vobjSoapContext) {
      EncryptionKey encKey = GetEncryptionKey();

      string strUserName = Environment.TickCount.ToString();
      // Only a hash of the password is sent. The receiver rebuilds the expected password through
      // WSESecurityProvider.GetPassword.
      UsernameToken utSigned = new UsernameToken(strUserName, CalculatePasswordForProxyUser(strUserName), PasswordOption.SendHashed);
      vobjSoapContext.Security.Tokens.Add(utSigned);
      vobjSoapContext.Security.Elements.Add(new Microsoft.Web.Services.Security.Signature(utSigned));
      vobjSoapContext.Security.Elements.Add(new EncryptedData(encKey));

      vobjSoapContext.Timestamp.Ttl = SOAP_MSG_EXPIRY_TIME;
    }


    /// <summary>
    /// Appends the configured proxy user name to the given name, e.g. "123456" and "proxy" give
    /// "123456proxy".
    /// </summary>
    private static string CalculatePasswordForProxyUser(string vstrUserName) {
      StringBuilder vobjSB = new StringBuilder(128);

      vobjSB.Append(vstrUserName);
      vobjSB.Append(PROXY_USER_NAME);

      return (vobjSB.ToString());
    }

    /// <summary>
    /// Builds a new TripleDES key on each call, using the configured key bytes and a freshly
    /// generated IV. The key is labelled with a KeyInfoName so that
    /// WSESecurityProvider.GetDecryptionKey can recognise it by that exact string.
    /// </summary>
    private static EncryptionKey GetEncryptionKey() {
      System.Security.Cryptography.TripleDES td = new TripleDESCryptoServiceProvider();

      // the key shared with the clients comes from the config file; each message gets an IV of its own
      byte[] bytesTDK = Convert.FromBase64String(KEY_XFER);

      // Throws if the decoded bytes are not a valid TripleDES key.
      td.Key = bytesTDK;
      td.GenerateIV();
      EncryptionKey oTDKey = new SymmetricEncryptionKey(td);
      KeyInfoName kin = new KeyInfoName();
      kin.Value = "WSAltRouteWSE KeyXfer";
      oTDKey.KeyInfo.AddClause(kin);

      return oTDKey;
    }
  }
}
