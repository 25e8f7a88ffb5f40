/*
 * Loads configuration XML from a file or a string, checks that it has a Configuration element and
 * a host, and picks a Log depending on whether a logfile element exists. Each getter reads its
 * element under root the first time and caches the value in a the* field, with "" or -1 marking an
 * empty cache. The setters write those caches directly, so values set in code win over the XML.
 * Loading again calls clearState first, dropping every cached or set value.
 */
using System.IO;
using System.Xml;

using RenlaNia;

namespace RenlaNia
{
	/// <summary>
	/// Encapsulates the configuration for the library
	/// </summary>
	public class Config
    {
        /// <summary>
        /// root is the first Configuration element; it stays null for a Config built without a file
        /// or string, and each getter then returns its built-in default.
        /// </summary>
        private XmlDocument config;
		private XmlElement root;
		private Log log;

        private string theHost = "";
        private string theProxy = "";
        private string theLogFile ="";
        private int theLogLevel = -1;
        private int theTimeout = -1;
        private bool keepAliveDisabled = false;
        /// <summary>
        /// A separate flag is needed here because false is itself a valid cached value.
        /// </summary>
        private bool hasKeepAliveDisabled = false;

        public Config()
        {
            this.log = new Log();
        }

        public Config(string configurationFile)
        {
            setConfigFile(configurationFile);
        }

        public string Proxy
        {
            get { return getProxy(); }
        }

        public string Host
        {
            get { return getHost(); }
        }

        internal Log Logger
        {
            get { return this.log; }
        }

        public string LogFile
        {
            get { return getLogfile(); }
        }

        public int LogLevel
        {
            get { return getLogLevel(); }
        }

        public bool KeepAliveDisabled
        {
            get { return getKeepAliveDisabled(); }
        }

        internal void clearState()
        {
            theHost = "";
            theProxy = "";
            theLogFile = "";
            theLogLevel = -1;
            theTimeout = -1;
            keepAliveDisabled = false;
            hasKeepAliveDisabled = false;
        }

        public void setConfigFile(string configurationFile)
        {
            clearState();
			this.config = new XmlDocument();
			this.config.XmlResolver = null;
			XmlTextReader reader = new XmlTextReader(configurationFile);
			// Resolvers are cleared on both the reader and the document so that DTDs or external
			// entities named in the file are not fetched.
			reader.XmlResolver = null;
			try
            {
				// MoveToContent does the first read, so a missing file surfaces here as an
				// IOException and a malformed start as an XmlException.
				reader.MoveToContent();
			}
            catch (IOException e)
            {
				throw new RenlaNia.Exceptions.BadConfigException("Unable to locate Config file: "+e.Message);
			}
            catch (XmlException)
            {
				reader.Close();
				throw new RenlaNia.Exceptions.BadConfigException("Invalid format for Config file");
			}
			try
            {
				this.config.Load(reader);
			}
            catch (XmlException)
            {
				throw new RenlaNia.Exceptions.BadConfigException("Invalid format for Config file");
			}
            finally
            {
				reader.Close();
			}
			// GetElementsByTagName searches the whole document, so Configuration need not be the
			// document element; indexing an empty list gives null, which drives the check below.
			this.root = (XmlElement)this.config.GetElementsByTagName("Configuration")[0];
			if (this.root == null) 
            {
				throw new RenlaNia.Exceptions.BadConfigException("Root element of Config file must be <Configuration>: Found <"+this.config.FirstChild.Name+">");
			}

			// Host is required at load time so that a file without it fails here rather than on
			// the first send.
			XmlElement host = (XmlElement)this.config.GetElementsByTagName("host")[0];
			if (host == null)
            {
				throw new RenlaNia.Exceptions.BadConfigException("Config file must contain a <host> element");
			}

			XmlElement logFile = (XmlElement)this.config.GetElementsByTagName("logfile")[0];
			// Only the presence of a logfile element matters here; its text is read later through
			// getLogfile.
			if (logFile != null)
            {
				log = new Log(this);
			}
            else
            {
				log = new Log();
			}
		}

        public void setConfigurationString(string configurationString)
        {
            clearState();
            this.config = new XmlDocument();
            this.config.XmlResolver = null;
			try {
                this.config.LoadXml(configurationString);
			} catch (XmlException) {
				throw new RenlaNia.Exceptions.BadConfigException("Invalid format for configuration");
			}
			this.root = (XmlElement)this.config.GetElementsByTagName("Configuration")[0];
			if (this.root == null) {
				throw new RenlaNia.Exceptions.BadConfigException("Root element of Config file must be <Configuration>: Found <"+this.config.FirstChild.Name+">");
			}

			XmlElement host = (XmlElement)this.config.GetElementsByTagName("host")[0];
			if (host == null) {
				throw new RenlaNia.Exceptions.BadConfigException("Config file must contain a <host> element");
			}

			XmlElement logFile = (XmlElement)this.config.GetElementsByTagName("logfile")[0];
			if (logFile != null) {
				log = new Log(this);
			} else {
				log = new Log();
			}

        }

        public string getHost()
        {
            // An empty host is never cached, so a file with an empty host element is searched
            // again on each call.
            if (theHost != "")
            {
                return theHost;
            }

            if (root == null)
            {
                return "";
            }
			XmlElement host = (XmlElement)root.GetElementsByTagName("host")[0];
			if (host == null)
            {
				throw new RenlaNia.Exceptions.BadConfigException("Config file must contain a <host> element");
			}
			return theHost = host.InnerText;
		}

		public int getTimeout()
        {
            if (theTimeout != -1)
            {
                return theTimeout;
            }
            
            if (root == null){
                // sane default
                return 60000;
            }
			// The XML value is in seconds and defaults to 60; the result is in milliseconds, so a
			// timeout of 30 gives 30000 and a missing element gives 60000.
			int timeout = 60;
			XmlElement timeoutElem = (XmlElement)root.GetElementsByTagName("timeout")[0];
			if (timeoutElem != null) {
				try {
					timeout = int.Parse(timeoutElem.InnerText);
				} catch (System.Exception e) {
					throw new RenlaNia.Exceptions.BadConfigException("Timeout element must be an integer",e);
				}
			}
			return theTimeout = timeout*1000;
		}

		public string getLogfile()
        {
            if (theLogFile != "")
            {
                return theLogFile;
            }

            if (root == null)
            {
                return "";
            }

			XmlElement logfileElem = (XmlElement)root.GetElementsByTagName("logfile")[0];
			// A missing logfile element gives null here but "" when there is no root, and nothing
			// is cached, so the element is looked up again on each call.
			if (logfileElem != null) {
				theLogFile = logfileElem.InnerText;
			}
			if (logfileElem != null) {
				return logfileElem.InnerText;
			}
			return null;
		}

        public string getProxy()
        {
            if (theProxy != "")
            {
                return theProxy;
            }

            if (root == null)
            {
                return "";
            }
			XmlElement proxyElem = (XmlElement)root.GetElementsByTagName("proxy")[0];
			// Same pattern as getLogfile: null when the element is missing, "" with no root.
			if (proxyElem != null) {
				theProxy = proxyElem.InnerText;
			}
			if (proxyElem != null) {
				return proxyElem.InnerText;
			}
			return null;
		}

		public int getLogLevel()
        {
            if (theLogLevel != -1)
            {
                return theLogLevel;
            }

            if (root == null)
            {
                return 1;
            }
			XmlElement logElem = (XmlElement)root.GetElementsByTagName("logging")[0];
			// The level defaults to 1; non-numeric logging text raises BadConfigException.
			int logLevel = 1;
			if (logElem != null) {
				try {
					logLevel = int.Parse(logElem.InnerText);
				} catch (System.Exception e) {
					throw new RenlaNia.Exceptions.BadConfigException("LogLevel element must be an integer",e);
				}
			}
			return theLogLevel = logLevel;
		}

        public bool getKeepAliveDisabled()
        {
            if (hasKeepAliveDisabled)
            {
                return keepAliveDisabled;
            }

            if (root == null)
            {
                hasKeepAliveDisabled = false;
                return keepAliveDisabled = false;
            }

            XmlElement elem = (XmlElement)root.GetElementsByTagName("disable_keep_alive")[0];

            if (elem != null) {
                // Upper-casing makes the check case-insensitive: "Yes" becomes "YES" and disables
                // keep-alive, while any word other than yes or no is rejected.
                string val = elem.InnerText.ToUpper();
                if (val != "YES" && val != "NO") {
                    throw new RenlaNia.Exceptions.BadConfigException("disable_keep_alive must be 'yes' or 'no'");
                }
                keepAliveDisabled = (val == "YES");
            }

            // The result is cached even when the element is missing, which leaves keep-alive
            // enabled.
            hasKeepAliveDisabled = true;
            return keepAliveDisabled;
        }

        public void setHost(string host)
        {
            theHost = host;
        }

        public void setProxy(string proxy)
        {
            theProxy = proxy;
        }

        public void setLogfile(string logfile)
        {
            theLogFile = logfile;
            this.log.setConfig(this);
        }

        public void setLogLevel(int logLevel)
        {
            theLogLevel = logLevel;
            this.log.setConfig(this);
        }

        public void setTimeout(int timeout)
        {
            // Takes seconds and stores milliseconds, matching getTimeout: setTimeout(30) stores
            // 30000.
            theTimeout = timeout*1000;
        }

        /// <summary>
        /// Setting the flag too means getKeepAliveDisabled stops reading the XML until the next
        /// load clears it.
        /// </summary>
        public void disableKeepAlive()
        {
            keepAliveDisabled = true;
            hasKeepAliveDisabled = true;
        }

        public void enableKeepAlive()
        {
            keepAliveDisabled = false;
            hasKeepAliveDisabled = true;
        }
	}
}
