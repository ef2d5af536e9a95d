/*
 * Client proxy for an RPC-style SOAP service that manages colour records: creating, fetching,
 * deleting and purging colours, reading and setting single fields, and listing active colours.
 * Every operation uses SOAP encoding with request and response wrappers in the service namespace.
 * Each comes as a blocking method and a Begin/End pair over the inherited Invoke, BeginInvoke and
 * EndInvoke. The field getters and setters take no colour code, so which colour they act on is
 * left to the service. The Colour class holds a whole record as the encoded serializer reads it.
 */
namespace WSAltRouteTest.localhost2 {
    using System.Diagnostics;
    using System.Web.Services;
    using System.ComponentModel;
    using System.Web.Services.Protocols;
    using System;
    using System.Xml.Serialization;
    
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ColourSoapBinding", Namespace="http://203.0.113.10/axis/Colour.jws")]
    public class ColourService : WSAltTransports.MySoapClientProtocol {
        
        public ColourService() {
            // Default endpoint on a fixed host and port; assign Url to reach another server.
            this.Url = "http://203.0.113.10:8080/axis/Colour.jws";
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void save() {
            // save takes and returns nothing, so the proxy sends only the operation name inside an
            // empty wrapper element.
            this.Invoke("save", new object[0]);
        }
        
        public System.IAsyncResult Beginsave(System.AsyncCallback callback, object asyncState) {
            // callback and asyncState go to BeginInvoke, and the IAsyncResult returned here must
            // later be passed to Endsave.
            return this.BeginInvoke("save", new object[0], callback, asyncState);
        }
        
        public void Endsave(System.IAsyncResult asyncResult) {
            // Endsave discards EndInvoke's result because save returns nothing.
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("getShortDescriptionReturn")]
        public string getShortDescription() {
            // No arguments, so an empty array is passed, and the string comes back as the first
            // result element; null passes through the cast.
            object[] results = this.Invoke("getShortDescription", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetShortDescription(System.AsyncCallback callback, object asyncState) {
            // Asynchronous form of getShortDescription; the cast to string happens only in
            // EndgetShortDescription.
            return this.BeginInvoke("getShortDescription", new object[0], callback, asyncState);
        }
        
        public string EndgetShortDescription(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void setShortDescription(string shortDescription) {
            // The argument is written as an accessor named shortDescription after the parameter,
            // so renaming the parameter alters the request.
            this.Invoke("setShortDescription", new object[] {
                        shortDescription});
        }
        
        public System.IAsyncResult BeginsetShortDescription(string shortDescription, System.AsyncCallback callback, object asyncState) {
            // The argument array for the asynchronous call is built exactly as in
            // setShortDescription, so both send the same message.
            return this.BeginInvoke("setShortDescription", new object[] {
                        shortDescription}, callback, asyncState);
        }
        
        public void EndsetShortDescription(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("createColourReturn")]
        public Colour createColour() {
            object[] results = this.Invoke("createColour", new object[0]);
            // No arguments are sent, so any starting values in the returned record come from the
            // service alone; the cast throws InvalidCastException if the first result is not a
            // Colour.
            return ((Colour)(results[0]));
        }
        
        public System.IAsyncResult BegincreateColour(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("createColour", new object[0], callback, asyncState);
        }
        
        public Colour EndcreateColour(System.IAsyncResult asyncResult) {
            // EndcreateColour applies the same cast to the result of the asynchronous call.
            object[] results = this.EndInvoke(asyncResult);
            return ((Colour)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void deleteColour(string colourCode) {
            // colourCode selects the record to delete; unlike the field setters, this method and
            // getColour name their target explicitly.
            this.Invoke("deleteColour", new object[] {
                        colourCode});
        }
        
        public System.IAsyncResult BegindeleteColour(string colourCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("deleteColour", new object[] {
                        colourCode}, callback, asyncState);
        }
        
        public void EnddeleteColour(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("getAllActiveColoursReturn")]
        public string getAllActiveColours() {
            // The active colours come back as a single string rather than an array, so any
            // splitting is left to the caller.
            object[] results = this.Invoke("getAllActiveColours", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetAllActiveColours(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getAllActiveColours", new object[0], callback, asyncState);
        }
        
        public string EndgetAllActiveColours(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("getCodeReturn")]
        public string getCode() {
            // The code comes back as a plain string, separate from any Colour record.
            object[] results = this.Invoke("getCode", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetCode(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getCode", new object[0], callback, asyncState);
        }
        
        public string EndgetCode(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("getColourReturn")]
        public Colour getColour(string colourCode) {
            // getColour sends the code and receives a Colour record; a null result passes through
            // the cast unchanged.
            object[] results = this.Invoke("getColour", new object[] {
                        colourCode});
            return ((Colour)(results[0]));
        }
        
        public System.IAsyncResult BegingetColour(string colourCode, System.AsyncCallback callback, object asyncState) {
            // BegingetColour sends the colour code the same way, and EndgetColour applies the same
            // Colour cast.
            return this.BeginInvoke("getColour", new object[] {
                        colourCode}, callback, asyncState);
        }
        
        public Colour EndgetColour(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((Colour)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("getImageReturn", DataType="base64Binary")]
        public byte[] getImage() {
            // The base64Binary data type on the return attribute has the image bytes decoded from
            // base64 text in the response.
            object[] results = this.Invoke("getImage", new object[0]);
            return ((byte[])(results[0]));
        }
        
        public System.IAsyncResult BegingetImage(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getImage", new object[0], callback, asyncState);
        }
        
        public byte[] EndgetImage(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((byte[])(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("getLongDescriptionReturn")]
        public string getLongDescription() {
            object[] results = this.Invoke("getLongDescription", new object[0]);
            return ((string)(results[0]));
        }
        
        public System.IAsyncResult BegingetLongDescription(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("getLongDescription", new object[0], callback, asyncState);
        }
        
        public string EndgetLongDescription(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("isActiveReturn")]
        public bool isActive() {
            // The bool result is unboxed from the first element; a null element would throw
            // NullReferenceException, and a non-bool one would throw InvalidCastException.
            object[] results = this.Invoke("isActive", new object[0]);
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginisActive(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("isActive", new object[0], callback, asyncState);
        }
        
        public bool EndisActive(System.IAsyncResult asyncResult) {
            // EndisActive unboxes its result the same way, with the same exceptions on null or
            // non-bool values.
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        [return: System.Xml.Serialization.SoapElementAttribute("isAssignedToProductReturn")]
        public bool isAssignedToProduct() {
            // The same unboxing rule as isActive applies here.
            object[] results = this.Invoke("isAssignedToProduct", new object[0]);
            return ((bool)(results[0]));
        }
        
        public System.IAsyncResult BeginisAssignedToProduct(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("isAssignedToProduct", new object[0], callback, asyncState);
        }
        
        public bool EndisAssignedToProduct(System.IAsyncResult asyncResult) {
            object[] results = this.EndInvoke(asyncResult);
            return ((bool)(results[0]));
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void purgeColours() {
            // Takes no arguments and returns nothing; its effect on stored colours is decided
            // entirely by the service.
            this.Invoke("purgeColours", new object[0]);
        }
        
        public System.IAsyncResult BeginpurgeColours(System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("purgeColours", new object[0], callback, asyncState);
        }
        
        public void EndpurgeColours(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void setActive(bool active) {
            // The bool is boxed into the argument array; setAssignedToProduct below builds its
            // request the same way.
            this.Invoke("setActive", new object[] {
                        active});
        }
        
        public System.IAsyncResult BeginsetActive(bool active, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setActive", new object[] {
                        active}, callback, asyncState);
        }
        
        public void EndsetActive(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void setAssignedToProduct(bool assignedToProduct) {
            this.Invoke("setAssignedToProduct", new object[] {
                        assignedToProduct});
        }
        
        public System.IAsyncResult BeginsetAssignedToProduct(bool assignedToProduct, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setAssignedToProduct", new object[] {
                        assignedToProduct}, callback, asyncState);
        }
        
        public void EndsetAssignedToProduct(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void setCode(string colourCode) {
            // Sends colourCode as its only argument, an accessor named after the parameter, and
            // reads no result.
            this.Invoke("setCode", new object[] {
                        colourCode});
        }
        
        public System.IAsyncResult BeginsetCode(string colourCode, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setCode", new object[] {
                        colourCode}, callback, asyncState);
        }
        
        public void EndsetCode(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        [System.Web.Services.Protocols.SoapRpcMethodAttribute("", RequestNamespace="http://203.0.113.10/axis/Colour.jws", ResponseNamespace="http://203.0.113.10/axis/Colour.jws")]
        public void setLongDescription(string longDescription) {
            // longDescription is sent as an accessor of that name; this setter and
            // setShortDescription differ only in their operation and parameter names.
            this.Invoke("setLongDescription", new object[] {
                        longDescription});
        }
        
        public System.IAsyncResult BeginsetLongDescription(string longDescription, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("setLongDescription", new object[] {
                        longDescription}, callback, asyncState);
        }
        
        public void EndsetLongDescription(System.IAsyncResult asyncResult) {
            this.EndInvoke(asyncResult);
        }
        
        protected override System.Net.WebRequest GetWebRequest(Uri uri) {
            // Request creation goes to ProxyCommon as in the other proxies, so this RPC client
            // follows the same route as the document-style ones.
            return WSAltRouteProxy.ProxyCommon.GetWebRequest(uri, this);
        }
        
        protected override System.Net.WebResponse GetWebResponse(System.Net.WebRequest webReq) {
            // Response reading is delegated too, so both halves of each exchange pass through
            // ProxyCommon.
            return WSAltRouteProxy.ProxyCommon.GetWebResponse(webReq);
        }
    }
    
    /// <summary>
    /// Encoded type named Colour in its own namespace, separate from the service namespace used for
    /// the operations; the serializer fills fields by accessor name.
    /// </summary>
    [System.Xml.Serialization.SoapTypeAttribute("Colour", "http://DefaultNamespace")]
    public class Colour {
        
        /// <summary>
        /// active and assignedToProduct default to false when their accessors are missing from the
        /// response.
        /// </summary>
        public bool active;
        
        public bool assignedToProduct;
        
        /// <summary>
        /// The string fields default to null when their accessors are missing.
        /// </summary>
        public string code;
        
        public string longDescription;
        
        public string shortDescription;
    }
}
