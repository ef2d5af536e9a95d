/*
 * Runs one fixed round of product service calls against a single endpoint and logs each step, or a
 * single line for the first failure. DoOurProductThang first compares the URI's leading scheme
 * with per-transport switches and returns after a log line when that transport is off. Otherwise
 * it points a client's Url and ResponseUrl through FormatCustomUri, then creates, reads, lists and
 * updates a product and does the same for its daily figures. Any exception stops the round and
 * goes through BuildConsoleLineForException.
 */
using System;
using System.Net;
using WSAltRouteTest.localhostProd;

namespace WSAltRouteTest
{
	partial class ConsoleDriver
	{
		internal partial class Wrapper
		{
			/// <summary>
			/// One log line for a failed call: the exception's type, the WebException status where
			/// there is one, the method, the URL and the message, then the stack trace when asked.
			/// </summary>
			private string BuildConsoleLineForException(string vstrMethod, string vstrURL, Exception vexcError)
			{
				string strExceptionDetail = string.Empty;
				if (vexcError is WebException)
					strExceptionDetail = "[" + ((WebException) vexcError).Status.ToString() + "]";

				string strText = "Exception [Type=" + vexcError.GetType().ToString() + "]" + strExceptionDetail
					+ " caught in " + vstrMethod + " calling " + vstrURL + ": " + vexcError.Message;
				if (m_blnIncludeStackTraceOnException)
					strText += vexcError.StackTrace;
				return strText;
			}

			/// <summary>
			/// Calls each product operation in turn and logs what comes back.
			/// </summary>
			internal void DoOurProductThang(string vstrURI, int vintTimeoutInSecs, string vstrResponseUrl)
			{
				ProductServiceService mySOAPService = null;
				if (!m_blnEnableHTTPCalls && vstrURI.IndexOf("http")==0)
				{
					TSLog("Skipping HTTP call.");
					return;
				}
				if (!m_blnEnableMSMQCalls && vstrURI.IndexOf("msmq")==0)
				{
					TSLog("Skipping MSMQ call.");
					return;
				}
				if (!m_blnEnableMQCalls && vstrURI.IndexOf("mq")==0)
				{
					TSLog("Skipping MQ call.");
					return;
				}
				if (!m_blnEnableIPCalls && vstrURI.IndexOf("ip")==0)
				{
					TSLog("Skipping IP call.");
					return;
				}
				try
				{
					mySOAPService = new ProductServiceService();
					mySOAPService.Url = mySOAPService.FormatCustomUri(vstrURI);
					mySOAPService.ResponseUrl = mySOAPService.FormatCustomUri(vstrResponseUrl);
					// Timeout is in milliseconds, so 30 seconds becomes 30000.
					mySOAPService.Timeout = vintTimeoutInSecs*1000;

					Product objProduct = new Product();
					objProduct.productId = "NEWPROD";
					objProduct.description = "NEW_PROD description";
					objProduct.active = true;
					objProduct.purchasePrice = 10;
					objProduct.salesPrice = 1000;
					mySOAPService.createProduct(objProduct);
					TSLog("Created product " + objProduct.productId + ".");

					// Reads the product back by the id just created and replaces objProduct, so
					// the update below sends the server's copy.
					objProduct = mySOAPService.getProduct("NEWPROD");
					TSLog("Got product " + objProduct.productId + " [" + objProduct.description + "] at " + objProduct.salesPrice + ".");

					Product[] arrobjProducts = mySOAPService.getAllProducts();
					// An empty list makes the [0] read throw, which ends the round through the
					// catch below.
					TSLog(arrobjProducts.Length + " products were returned - first is " + arrobjProducts[0].productId + ".");

					mySOAPService.updateProduct(objProduct);
					TSLog("Updated product " + objProduct.productId + ".");

					ProductDaily objDaily = new ProductDaily();
					objDaily.productId = objProduct.productId;
					objDaily.date = DateTime.Now;
					mySOAPService.createProductDaily(objDaily);
					TSLog("Created daily figures for " + objDaily.productId + ".");

					ProductDaily[] arrobjDailies = mySOAPService.getProductDaily("NEWPROD#1");
					TSLog(arrobjDailies.Length + " daily figures were returned - first sales are " + arrobjDailies[0].sales + ".");

					// Sends back the first daily record as it was returned.
					mySOAPService.updateProductDaily(arrobjDailies[0]);
					TSLog("Updated daily figures for " + arrobjDailies[0].productId + ".");
				}
				catch (Exception exc)
				{
					string strText = BuildConsoleLineForException("DoOurProductThang", mySOAPService.Url, exc);
					TSLog(strText);
				}
			}
		}
	}
}
