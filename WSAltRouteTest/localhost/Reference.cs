/*
 * Client proxy for a SOAP service that exchanges strings, a string array, raw bytes and an array
 * of colour records, together with the Colour1 record filled from responses. Each operation is a
 * blocking method plus a Begin/End pair. Each passes an operation name and an argument array to
 * the inherited Invoke, BeginInvoke or EndInvoke, and any method that returns a value casts the
 * first result to the declared type. The IAsyncResult from a Begin method is meant for the End
 * method of the same operation. Request creation and response reading are handed to the
 * ProxyCommon helpers.
 */
namespace WSAltRouteTest.localhost {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="Service1Soap", Namespace="http://tempuri.org/")]
    public class Service1 : WSAltTransports.MySoapClientProtocol {
        public Service1() {
            // Default endpoint; it differs from the other Service1 proxy's even though both bind
            // as Service1Soap in the same namespace.
            this.Url = "http://localhost/WSAltRoute/Service1.asmx";
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HelloWorld", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string HelloWorld(string name) {
            // Wrapped literal style sends name as a child element named after the parameter, so
            // renaming the parameter changes the request message.
            object[] results = this.Invoke("HelloWorld", new object[] {
                        name});
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BeginHelloWorld(string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HelloWorld", new object[] {
                        name}, callback, asyncState);
        }
        
        public string EndHelloWorld(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/HelloWorldArr", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public string[] HelloWorldArr(string name) {
            object[] results = this.Invoke("HelloWorldArr", new object[] {
                        name});
            // The cast leaves null and empty arrays as they are, so both can reach the caller.
            return ((string[])(results[0]));
        }
        
        public System.IAsyncResult BeginHelloWorldArr(string name, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("HelloWorldArr", new object[] {
                        name}, callback, asyncState);
        }
        
        public string[] EndHelloWorldArr(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReturnImage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [return: System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")]
        public byte[] ReturnImage() {
            // No arguments, so an empty array is passed; the return attribute has the bytes read
            // from base64 text in the response.
            object[] results = this.Invoke("ReturnImage", new object[0]);
            return ((byte[])(results[0]));
        }
        
        public System.IAsyncResult BeginReturnImage(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReturnImage", new object[0], callback, asyncState);
        }
        
        public byte[] EndReturnImage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/SendImage", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public void SendImage([System.Xml.Serialization.XmlElementAttribute(DataType="base64Binary")] byte[] bytImage) {
            // The base64Binary attribute on bytImage makes the bytes travel as base64 text; the
            // result of Invoke is ignored because the operation returns nothing.
            this.Invoke("SendImage", new object[] {
                        bytImage});
        }
        
        public System.IAsyncResult BeginSendImage(byte[] bytImage, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("SendImage", new object[] {
                        bytImage}, callback, asyncState);
        }
        
        public void EndSendImage(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://tempuri.org/ReturnColours", RequestNamespace="http://tempuri.org/", ResponseNamespace="http://tempuri.org/", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        public Colour1[] ReturnColours(int vintHowMany) {
            // vintHowMany is sent as is; nothing here checks it or compares it with the length of
            // the array that comes back.
            object[] results = this.Invoke("ReturnColours", new object[] {
                        vintHowMany});
            // Each array element is a Colour1 built by the serializer from the response.
            return ((Colour1[])(results[0]));
        }
        
        public System.IAsyncResult BeginReturnColours(int vintHowMany, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("ReturnColours", new object[] {
                        vintHowMany}, callback, asyncState);
        }
        
        public Colour1[] EndReturnColours(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Colour1[])(results[0]));
        }
        
        protected override System.Net.WebRequest GetWebRequest(Uri uri) {
            return WSAltRouteProxy.ProxyCommon.GetWebRequest(uri, this);
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest webReq) {
            // Response reading is delegated to ProxyCommon as well, so both halves of each
            // exchange go through the shared helpers.
            return WSAltRouteProxy.ProxyCommon.GetWebResponse(webReq);
        }
    }
    
    /// <summary>
    /// Plain data record for ReturnColours; the XmlSerializer maps each public field to a child
    /// element of the same name in this namespace, so renaming a field stops it matching and leaves
    /// it at its default.
    /// </summary>
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://tempuri.org/")]
    public class Colour1 {
        
        /// <summary>
        /// The three string fields stay null when their elements are missing from the response.
        /// </summary>
        public string code;
        
        public string description;
        
        public string longdescription;
        
        /// <summary>
        /// isActive and isInProduct stay false when their elements are missing.
        /// </summary>
        public bool isActive;
        
        public bool isInProduct;
    }
}
