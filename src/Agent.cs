/*
 * Sends one request Document over HTTP POST and turns the reply into a response Document.
 * Agent.send copies host, timeout, proxy, logger and the keep-alive choice from its Config into a
 * fresh Remitter. It runs Remitter.send on a worker thread and waits no longer than the timeout.
 * Remitter reports failures through its error message instead of throwing, because an exception on
 * the worker thread would not reach the caller; Agent.send turns a non-empty message into a
 * ConnectionException. setStrictCertificatePolicy swaps the certificate policy on
 * ServicePointManager, which applies to the whole process.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Xml;
using System.Threading;
namespace RenlaNia
{
	/// <summary>
	/// Handles communication with RenlaNia MTPS
	/// </summary>
	public class Agent
    {
        /// <summary>
        /// One-shot sender: all six setters must be called before send, which leaves either the raw
        /// reply in result or a non-empty errMessage; Agent.send creates a new instance for every
        /// request.
        /// </summary>
        internal class Remitter
        {
            Document document;
            string host;
            int timeout;
            string result;
            string errMessage;
            string proxy;
            Log log;
            bool disableKeepAlive;
            internal void send()
            {
                try
                {
                    // Reset first because errMessage starts as null, and Agent.send's test against
                    // the empty string would report null as an error.
                    errMessage = "";
                    HttpWebRequest request = null;
                    try
                    {
                        request = (HttpWebRequest)System.Net.WebRequest.Create(this.host);
                    }
                    catch (System.UriFormatException e)
                	{
                        errMessage = "Could not parse hostname " + this.host + ": " + e.Message;
                        return;
                    }

                    request.Method = "POST";
                    // disable KeepAlive header
                    if (disableKeepAlive)
                    {
                        request.KeepAlive = false;

                        // disable http 1.1 protocol compliance
                        // Reason: KeepAlive = false should work, but doesn't
                        request.ProtocolVersion = System.Net.HttpVersion.Version10;
                    }

                    UTF8Encoding encoding = new UTF8Encoding();
                    // ContentLength is taken from the UTF-8 byte count, not the string length, so
                    // a body with multi-byte characters is not cut short.
                    byte[] dataBytes    = encoding.GetBytes(document.getXmlDocument().OuterXml);
                    request.ContentLength   = dataBytes.Length;
                    request.ContentType     = "application/x-www-form-urlencoded";
                    // The same millisecond value also bounds the worker thread in Agent.send.
                    request.Timeout         = this.timeout;

                    // A null or empty proxy leaves the request's default proxy; a malformed one
                    // ends the run with errMessage before anything is sent.
                    if (this.proxy != null && this.proxy != "")
                    {
                        try
                        {
                            request.Proxy = new WebProxy(this.proxy);
                        }
                        catch (System.UriFormatException e)
                        {
                            errMessage = "Could not parse proxy " + this.proxy + ": " + e.Message;
                            return;
                        }
                    }

                    
                    Stream writeStream = null;
                    try
                    {
                        log.log(Log.DEBUG, "Trying to get StreamWriter...");           
                        writeStream = request.GetRequestStream();
                        writeStream.Write(dataBytes, 0,dataBytes.Length);
                        writeStream.Close();
                    }
                    catch (Exception e)
                    {
                        // On a failed write the method returns before asking for a response, so
                        // result stays null.
                        errMessage = e.Message;
                        log.log(Log.QUIET, "Got exception during request: " + e.Message);
                        if (writeStream != null)
                        {
                            writeStream.Close();
                        }
                        return;
                    }

                    // response
                    HttpWebResponse response   = (HttpWebResponse) request.GetResponse();
                    HttpStatusCode statusCode = response.StatusCode;
                    try
                    {
                        // A status other than OK is only logged at a louder level here; it does
                        // not set errMessage, and the body is still read.
                        log.log(statusCode == HttpStatusCode.OK ? Log.NORMAL : Log.QUIET, "Received HTTP response " + (int)statusCode + " (" + response.StatusCode.ToString() + ")", true, false);
                    }
                    catch (Exception e)
                    {
                        // Reading continues after this, so result can be filled while errMessage
                        // still makes Agent.send throw.
                        log.log(Log.QUIET, "Got exception during response: " + e.Message, true, false);
                        errMessage = e.Message;
                    }

                    // read result
                    StreamReader readStream = new StreamReader(response.GetResponseStream());
                    try
                    {
                        result = readStream.ReadToEnd();
                        readStream.Close();
                    }
                    catch (Exception e)
                    {
                        log.log(Log.QUIET, "Got exception reading response: " + e.Message, true, false);
                        if (response != null)
                        {
                            response.Close();
                        }
                        errMessage = e.Message;
                        return;
                    }
                    finally
                    {
                        if (readStream != null)
                            readStream.Dispose();
                    }
                }
                catch (Exception e)
                {
                    // Catches whatever was not handled above, including failures from GetResponse,
                    // so they reach Agent.send as errMessage.
                    log.log(Log.QUIET, "Got unexpected exception: " + e.Message, true, false);
                    errMessage = e.Message;
                }
            }

            internal string ErrMsg
            {
                get { return errMessage; }
            }

            internal string getResult()
            {
                return result;
            }

            internal void setDocument(Document document) 
            {
                this.document = document;
            }

            internal void setHost(string host)
            {
                this.host = host;
            }

            internal void setTimeout(int timeout)
            {
                this.timeout = timeout;
            }

            internal void setProxy(string proxy)
            {
                this.proxy = proxy;
            }

            internal void setLogger(Log log)
            {
                this.log = log;
            }

            internal void setKeepAliveDisabled(bool disableKeepAlive)
            {
                this.disableKeepAlive = disableKeepAlive;
            }
        }

        private Config config;

        /// <summary>
        /// Last parsed reply, exposed by getResponseDocument; set to null at the start of each
        /// send, so a send that throws before parsing leaves it null.
        /// </summary>
        private XmlDocument responseDocument = null;

        private bool strictCert = true;
        /// <summary>
        /// Captured once when the Agent type is initialised, so strict mode restores the policy
        /// that was in place then, for every Agent.
        /// </summary>
        private static ICertificatePolicy defaultCertificatePolicy = ServicePointManager.CertificatePolicy;

        public Agent()
        {
        }

        public Agent(Config config)
        {
            this.setConfig(config);
        }

        public Config Configuration
        {
            get { return config; }
            set { setConfig(value); }
        }

		/// <summary>
		/// Set the Configuration instance for this Agent
		/// </summary>
		/// <param name="config">The Configuration instance</param>
		public void setConfig(Config config) 
        {
			this.config = config;
		}

        /// <summary>
        /// Set the Config File
        /// </summary>
        /// <param name="location">The Config File location</param>
		public void setConfigFile(string location)
        {
			try
            {
				// If the Config constructor throws, the assignment never happens and the previous
				// configuration stays in place.
				config = new Config(location);
			}
            catch (RenlaNia.Exceptions.BadConfigException e)
            {
				throw e;
			}
		}

        internal XmlDocument getResponseDocument()
        {
            return responseDocument;

        }

		/// <summary>
		/// Process the request to RenlaNia, sending the assembled transaction
		/// </summary>
		/// <param name="doc">The request document</param>
		/// <returns>The MTPS response Document</returns>
		public Document send(Document doc)
        {
			if (config == null) 
            {
				throw new RenlaNia.Exceptions.BadConfigException("No Config file set");
			}

            config.Logger.log(Log.NORMAL, "About to send request to " + config.getHost() + ":");

			String merchantref = doc.get("Request.Transaction.TxnDetails.merchantreference");
			if (merchantref != "") 
            {
				config.Logger.log(3, "Merchant reference = "+merchantref);
			}

			config.Logger.log(4, doc.getSanitizedXML(), false);

			
			Remitter remitter = new Remitter();
			responseDocument = null;
            string result;
            lock (remitter)
            {
                // Timeout is in milliseconds: a timeout of 30 in the configuration gives 30000,
                // used both as the HTTP request timeout and as the Join limit below.
                int timeout = config.getTimeout();
                remitter.setTimeout(timeout);
                remitter.setHost(config.getHost());
                remitter.setProxy(config.Proxy);
                remitter.setDocument(doc);
                remitter.setLogger(config.Logger);
                remitter.setKeepAliveDisabled(config.KeepAliveDisabled);

                Thread thread = new Thread(new ThreadStart(remitter.send));
                thread.Start();
                // Join returns false if the worker is still running after the timeout; the thread
                // is then aborted and the caller gets a TimeoutException with no response.
                bool ret = thread.Join(timeout);
                if (!ret)
                {
                    thread.Abort();
                    throw new RenlaNia.Exceptions.TimeoutException("The transaction has timed out (timeout value set to " + timeout + " milliseconds)");
                }
                if (remitter.ErrMsg != "")
                {
                    config.Logger.log(Log.DEBUG, "Remitter returned error: " + remitter.ErrMsg);
                    throw new RenlaNia.Exceptions.ConnectionException("There was an error connecting: " + remitter.ErrMsg);
                }
                
                result   = remitter.getResult();
            }

			// Remove HTTP headers and any stray characters
			int x = result.IndexOf("<?xml");
			// Everything before the first "<?xml" is dropped: for "\r\n<?xml ..." x is 2 and
			// parsing starts at the declaration; with no declaration the whole body is parsed as
			// is.
			String xmlResult = x < 0 ? result : result.Substring(x);

			// Log the response
			responseDocument = new XmlDocument();
			// With no resolver, DTDs or external entities named in the reply are not fetched.
			responseDocument.XmlResolver = null;
			// Malformed XML makes LoadXml throw XmlException to the caller, leaving
			// responseDocument as the empty document assigned above.
			responseDocument.LoadXml(xmlResult);
			
			Document response = new Document(responseDocument);

			config.Logger.log(3, "RenlaNia reference " + response.get("Response.renlania_reference"), true, false);
			config.Logger.log(4, response.getXML(), false, false);
			
			return response;
		}

        /// <summary>
        /// The policy lives on ServicePointManager, so the choice affects every request in the
        /// process; strictCert only records the last value for getStrictCertificatePolicy.
        /// </summary>
        public void setStrictCertificatePolicy(bool isStrict)
        {
            strictCert = isStrict;
            if (isStrict)
            {
                ServicePointManager.CertificatePolicy = defaultCertificatePolicy;
            }
            else
            {
                ServicePointManager.CertificatePolicy = new trustedCertificatePolicy();
            }
        }

        public bool getStrictCertificatePolicy()
        {
           return  strictCert;
        }
    }
}
