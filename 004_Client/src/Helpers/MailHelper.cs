/*
 * Holds one SMTP server configuration and sends text mail through it. The configuration comes from
 * the constructors, from SetServerConfig or from LoadServerConfig. LoadServerConfig reads Host,
 * Port, SSL, From and Username from an XML file and takes the login from a CredentialManagement
 * entry. SaveServerConfig writes the same XML and puts the password into that entry instead of the
 * file. Load, save and send report failure by returning false and keeping the exception for
 * GetLastException.
 */
using System;
using System.Net;
using System.Net.Mail;
using System.Security;
using System.Xml;
using CredentialManagement;

namespace Client.Helpers
{

    public class MailHelper
    {

        public class MailServerConfig
        {
            public string Host;
            public int Port;
            public bool Ssl;
            public string From;
            public string Username;
            public string Password;

            /// <summary>
            /// By default the helper points at port 25 on the loopback address, without SSL or
            /// credentials.
            /// </summary>
            public MailServerConfig()
            {
                Host = IPAddress.Loopback.ToString();
                Port = 25;
                Ssl = false;
                From = null;
                Username = null;
                Password = null;
            }
        }

        private MailServerConfig ServerConfig;
        /// <summary>
        /// Set by each failing load, save or send and never cleared, so after a later success it
        /// still holds the older error.
        /// </summary>
        private Exception LastException;

        public MailHelper()
        {
            ServerConfig = new MailServerConfig();
        }

        public MailHelper(string host, int port = 25, bool ssl = false, string from = null, string username = null, string password = null)
        {
            ServerConfig = new MailServerConfig {Host = host, Port = port, Ssl = ssl, From = from, Username = username, Password = password};
        }

        public void SetServerConfig(string host, int port = 25, bool ssl = false, string from = null, string username = null, string password = null)
        {
            ServerConfig = new MailServerConfig { Host = host, Port = port, Ssl = ssl, From = from, Username = username, Password = password };
        }

        public string GetHost()
        {
            return ServerConfig.Host;
        }

        public int GetPort()
        {
            return ServerConfig.Port;
        }

        public bool GetSsl()
        {
            return ServerConfig.Ssl;
        }

        public string GetFrom()
        {
            return ServerConfig.From;
        }

        public string GetUsername()
        {
            return ServerConfig.Username;
        }

        public string GetPassword()
        {
            return ServerConfig.Password;
        }

        public bool LoadServerConfig(string filename)
        {

            var doc = new XmlDocument();

            try
            {
                doc.Load(filename);
                // If Config/Server or its Host element is missing, the null node throws and the
                // outer catch returns false, which leaves ServerConfig unchanged.
                var node = doc.SelectSingleNode("Config/Server");
                var config = new MailServerConfig
                {
                    Host = node.SelectSingleNode("Host").InnerText,
                    Port = 25,
                    Ssl = false,
                    From = null,
                    Username = null,
                    Password = null
                };

                // A missing Port element throws inside this try and is ignored, and unparsable
                // text is also ignored; either way the port stays 25. SSL below works the same
                // way.
                try
                {
                    int port;
                    if (int.TryParse(node.SelectSingleNode("Port").InnerText, out port))
                    {
                        config.Port = port;
                    }
                }
                catch (Exception)
                {
                }

                try
                {
                    bool ssl;
                    if (bool.TryParse(node.SelectSingleNode("SSL").InnerText, out ssl))
                    {
                        config.Ssl = ssl;
                    }
                }
                catch (Exception)
                {
                }

                // A missing From element leaves From null; the finally block assigns it in either
                // case.
                string from = null;
                try
                {
                    from = node.SelectSingleNode("From").InnerText;
                }
                catch (Exception)
                {
                }
                finally
                {
                    config.From = from;
                }

                // Unlike Port, SSL and From, a missing Username element fails the whole load.
                var username = node.SelectSingleNode("Username").InnerText;

                if (!string.IsNullOrEmpty(username))
                {

                    // The username and password actually used come from this credential entry. If
                    // no entry exists, both stay null and mail is sent without authentication.
                    var cm = new Credential
                    {
                        Target = "lorbeVelMail_" + username
                    };
                    if (cm.Exists() && cm.Load())
                    {
                        config.Username = cm.Username;
                        config.Password = cm.Password;
                    }
                }

                // ServerConfig is replaced only after every step has succeeded.
                ServerConfig = config;
                return true;
            }
            catch (Exception e)
            {
                LastException = e;
                return false;
            }
        }

        public bool SaveServerConfig(string filename)
        {

            var doc = new XmlDocument();
            // SecurityElement.Escape returns null for null input, which concatenates as an empty
            // element, so a null From or Username reloads as an empty string. SSL is written as
            // True or False, which bool.TryParse reads back.
            doc.LoadXml("<Config>" +
                        "<Server>" +
                        "<Host>" + SecurityElement.Escape(ServerConfig.Host) + "</Host>" +
                        "<Port>" + ServerConfig.Port + "</Port>" +
                        $@"<SSL>{ServerConfig.Ssl}</SSL>" +
                        "<From>" + SecurityElement.Escape(ServerConfig.From) + "</From>" +
                        "<Username>" + SecurityElement.Escape(ServerConfig.Username) + "</Username>" +
                        "</Server>" +
                        "</Config>");

            try
            {
                // The file is written before the credential, so if saving the credential throws,
                // the file is already on disk even though the method returns false.
                doc.Save(filename);

                if (!string.IsNullOrEmpty(ServerConfig.Username))
                {
                    // The password goes only into this entry, under the same target that
                    // LoadServerConfig reads. With no username, the password is stored nowhere.
                    var cm = new Credential
                    {
                        Target = "lorbeVelMail_" + ServerConfig.Username,
                        PersistanceType = PersistanceType.LocalComputer,
                        Username = ServerConfig.Username,
                        Password = ServerConfig.Password
                    };
                    cm.Save();
                }

                return true;
            }
            catch (Exception e)
            {

                LastException = e;
                return false;
            }
        }

        public bool SendMail(string from, string to, string subject, string body)
        {
            // An empty from falls back to the configured sender. If both are empty, or to is
            // empty, the method returns false without setting LastException.
            if (string.IsNullOrEmpty(from))
            {
                from = ServerConfig.From;
            }
            if(string.IsNullOrEmpty(from))
            {
                return false;
            }
            if(string.IsNullOrEmpty(to))
            {
                return false;
            }

            try
            {
                // MailMessage throws for a malformed address, and the catch below handles that
                // like a send failure. The using blocks dispose both the message and the client.
                using (var message = new MailMessage(from, to))
                using (var smtp = new SmtpClient())
                {
                    smtp.Host = ServerConfig.Host;
                    smtp.Port = ServerConfig.Port;
                    smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                    smtp.EnableSsl = ServerConfig.Ssl;

                    // Default credentials are off, so without a username the server is contacted
                    // with no credentials.
                    smtp.UseDefaultCredentials = false;
                    if (!string.IsNullOrEmpty(ServerConfig.Username))
                    {
                        smtp.Credentials = new NetworkCredential(ServerConfig.Username, ServerConfig.Password);
                    }

                    message.Subject = subject;
                    message.Body = body;

                    smtp.Send(message);
                    return true;
                }
            }
            catch (Exception e)
            {

                LastException = e;
                return false;
            }
        }

        public Exception GetLastException()
        {
            return LastException;
        }

    }  // class MailHelper

}   // namespace
