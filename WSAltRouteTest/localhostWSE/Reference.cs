/*
 * Typed SOAP client for four operations of a greeting and image service, at a default local
 * address. Each public method hands its arguments to Invoke under its operation name and, where
 * there is a result, casts the first element of the returned array. The two overrides pass request
 * creation and reply retrieval to WSAltRouteProxy.ProxyCommon, which is given the client itself
 * with each new request.
 */
namespace WSAltRouteTest.localhostWSE {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    /// <summary>
    /// WSE client for the greeting and image service. It uses the same ProxyCommon routing as the
    /// other clients; the WSE base still writes RequestSoapContext into each request (as DIME when
    /// it holds attachments) and reads the reply's headers into ResponseSoapContext.
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public class Service1 : WSAltTransports.MySoapClientProtocolWSE {
        public Service1() {
            // This is only a default: setting Url before a call replaces it, as Wrapper does for
            // its product client.
            this.Url = "http://localhost/WSAltRouteWSE/Service1.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HelloWorld", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HelloWorld(string name) {
            // With the Wrapped document style, the reply's single return value arrives as element
            // 0 of the object array.
            object[] results = this.Invoke("HelloWorld", new object[] {
                        name});
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HelloWorldArr", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] HelloWorldArr(string name) {
            object[] results = this.Invoke("HelloWorldArr", new object[] {
                        name});
            // The array result is deserialized as string[], so one cast suffices.
            return ((string[])(results[0]));
        }
        
        /// <summary>
        /// The byte array is declared base64Binary, so the image travels as base64 text inside the
        /// SOAP body, about four characters for every three bytes.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendImage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendImage([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] bytImage) {
            this.Invoke("SendImage", new object[] {
                        bytImage});
        }
        
        /// <summary>
        /// The image travels as the DIME attachment that the RequestSoapContext holds, not in the
        /// body.
        /// </summary>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendImageAsDIMEAttachment", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendImageAsDIMEAttachment() {
            // The empty argument array leaves the request body as an empty wrapper element.
            this.Invoke("SendImageAsDIMEAttachment", new object[0]);
        }
        
        protected override System.Net.WebRequest GetWebRequest(Uri uri) {
            // The client itself goes along with the URI, while GetWebResponse below passes only
            // the request.
            return WSAltRouteProxy.ProxyCommon.GetWebRequest(uri, this);
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest webReq) {
            return WSAltRouteProxy.ProxyCommon.GetWebResponse(webReq);
        }
    }
}
