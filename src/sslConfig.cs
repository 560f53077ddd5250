/*
 * Edits Tomcat configuration files to turn HTTPS on or off. addSSLConfig and delSSLConfig add or
 * remove Connector elements under /Server/Service in server.xml. addSSLAutoRedirect and
 * delSSLAutoRedirect add or remove a web.xml security-constraint that requires a confidential
 * transport for every URL. Each method loads the file, edits it in memory and saves it back to the
 * same path.
 */
using System;
using System.Linq;
using System.Xml;

namespace CustomAction
{
    class sslConfig
    {
        private Boolean _enable;
        private int _sslPort;
        public Boolean enable
        {
            get
            {
                return _enable;

            }
            set
            {
                _enable = value;
            }
        }
        public int sslPort
        {
            get
            {
                return _sslPort;

            }
            set
            {
                _sslPort = value;
            }
        }
        public sslConfig() { }
        /// <summary>
        /// Appends two connectors to the first Service. One is an HTTPS NIO connector on sslPort
        /// using the given keystore; the other is a plain HTTP connector on httpPort whose
        /// redirectPort points to sslPort. Existing connectors are not checked, so a second call
        /// adds duplicates.
        /// </summary>
        public void addSSLConfig(String serverFile, String pathKeystore, String keystorePass, int sslPort, int httpPort)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(serverFile);
            XmlNode serviceNode = xdoc.SelectSingleNode("/Server/Service");
            XmlElement connect = xdoc.CreateElement("Connector");
            connect.SetAttribute("SSLEnabled", "true");
            connect.SetAttribute("acceptCount", "100");
            connect.SetAttribute("clientAuth", "false");
            connect.SetAttribute("disableUploadTimeout", "true");
            connect.SetAttribute("enableLookups", "false");
            connect.SetAttribute("maxThreads", "25");
            connect.SetAttribute("port", sslPort.ToString());
            connect.SetAttribute("keystoreFile", pathKeystore);
            connect.SetAttribute("keystorePass", keystorePass);
            connect.SetAttribute("protocol", "org.apache.coyote.http11.Http11NioProtocol");
            connect.SetAttribute("scheme", "https");
            connect.SetAttribute("secure", "true");
            connect.SetAttribute("sslProtocol", "TLS");
            connect.SetAttribute("connectionTimeout", "20000");
            connect.SetAttribute("useSendfile", "false");
            connect.SetAttribute("compression", "on");
            connect.SetAttribute("compressionMinSize", "2048");
            connect.SetAttribute("noCompressionUserAgents", "gozilla, traviata");
            connect.SetAttribute("compressableMimeType", "text/html,text/xml,text/plain,text/css,text/javascript,application/javascript");
            serviceNode.AppendChild(connect);

            XmlElement connect_http = xdoc.CreateElement("Connector");
            connect_http.SetAttribute("port", httpPort.ToString());
            connect_http.SetAttribute("protocol", "org.apache.coyote.http11.Http11NioProtocol");
            connect_http.SetAttribute("connectionTimeout", "20000");
            connect_http.SetAttribute("redirectPort", sslPort.ToString());
            connect_http.SetAttribute("useSendfile", "false");
            connect_http.SetAttribute("compression", "on");
            connect_http.SetAttribute("compressionMinSize", "2048");
            connect_http.SetAttribute("noCompressionUserAgents", "gozilla, traviata");
            connect_http.SetAttribute("compressableMimeType", "text/html,text/xml,text/plain,text/css,text/javascript,application/javascript");
            serviceNode.AppendChild(connect_http);

            // AppendChild on a node already in the tree moves it, so this makes Service the last
            // child of Server.
            xdoc.PreserveWhitespace = true;
            xdoc.DocumentElement.AppendChild(serviceNode);
            xdoc.Save(serverFile);
        }
        /// <summary>
        /// Removes every connector with SSLEnabled="true". When bDelhttpCfg is set, it also removes
        /// the NIO connector whose port equals Port. The file is saved only if something was
        /// removed.
        /// </summary>
        public void delSSLConfig(String serverFile, Boolean bDelhttpCfg, int Port)
        {
            Boolean bDelOK = false;
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(serverFile);
            XmlNodeList nodelist = xdoc.SelectNodes("/Server/Service/Connector");

            // A copy of the list, since removing a node ends the enumeration of the list itself.
            foreach (XmlNode xn in nodelist.Cast<XmlNode>().ToList())
            {
                // A connector without an SSLEnabled attribute throws on the null attribute and is
                // skipped by the empty catch.
                try
                {
                    String sslEnabled = xn.Attributes["SSLEnabled"].Value;
                    if (sslEnabled.Equals("true"))
                    {
                        xn.ParentNode.RemoveChild(xn);
                        bDelOK = true;
                    }
                }
                catch (Exception)
                {
                }
                // A node already removed above has no parent, so removing it again throws and is
                // ignored.
                try
                {
                    if (bDelhttpCfg)
                    {
                        String connectorPort = xn.Attributes["port"].Value;
                        String connectorProtocol = xn.Attributes["protocol"].Value;
                        if (connectorPort.Equals(Port.ToString()) && connectorProtocol.Equals("org.apache.coyote.http11.Http11NioProtocol"))
                        {
                            xn.ParentNode.RemoveChild(xn);
                            bDelOK = true;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            if (bDelOK)
            {
                xdoc.Save(serverFile);
            }
        }
        public void addSSLAutoRedirect(String webXml)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(webXml);
            XmlNode webappNode = xdoc.GetElementsByTagName("web-app")[0];

            XmlElement securityConstraint = xdoc.CreateElement("security-constraint");
            XmlElement webResourceCollection = xdoc.CreateElement("web-resource-collection");
            XmlElement webResourceName = xdoc.CreateElement("web-resource-name");
            webResourceName.InnerText = "securedweb";
            XmlElement urlpattern = xdoc.CreateElement("url-pattern");
            urlpattern.InnerText = "/*";
            webResourceCollection.AppendChild(webResourceName);
            webResourceCollection.AppendChild(urlpattern);

            XmlElement userDataConstraint = xdoc.CreateElement("user-data-constraint");
            XmlElement transportGuarantee = xdoc.CreateElement("transport-guarantee");
            transportGuarantee.InnerText = "CONFIDENTIAL";
            userDataConstraint.AppendChild(transportGuarantee);

            securityConstraint.AppendChild(webResourceCollection);
            securityConstraint.AppendChild(userDataConstraint);

            webappNode.AppendChild(securityConstraint);
            xdoc.Save(webXml);
        }
        /// <summary>
        /// Removes the first security-constraint named securedweb, the one addSSLAutoRedirect adds,
        /// and saves the file even when none exists.
        /// </summary>
        public void delSSLAutoRedirect(String webXml)
        {
            XmlDocument xdoc = new XmlDocument();
            xdoc.Load(webXml);
            XmlNodeList nodelist = xdoc.GetElementsByTagName("security-constraint");

            foreach (XmlNode xn in nodelist)
            {
                if (xn.SelectSingleNode("web-resource-collection/web-resource-name")?.InnerText != "securedweb")
                    continue;
                xn.ParentNode.RemoveChild(xn);
                break;
            }
            xdoc.Save(webXml);
        }
    }
}
