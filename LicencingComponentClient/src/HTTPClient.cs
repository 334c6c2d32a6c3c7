/*
 * Sends a licence request message to a server as an HTTP GET and parses the reply into a response
 * message. SendRequest serialises the message into the query string of a URI built from the server
 * name, port and page, adds a proxy if one is set, reads the whole body as text and passes it to
 * MessageParser. A failure while sending or reading returns null rather than throwing, so callers
 * must test for null. The setters change the shared endpoint fields, and the next SendRequest uses
 * the new values.
 */
using System;
using LicencingComponent.Protocol;
using System.Net;
using System.IO;

namespace LicencingComponent.Client
{
    public class HTTPClient
    {
        private string _serverName;
        private int _serverPort;
        private string _requestPage;

        private string _proxyServer;
        private int _proxyServerPort;

        public HTTPClient(string serverName,
                        int serverPort,
                        string requestPage,
                        string proxyServer,
                        int proxyServerPort)
        {
            _serverName = serverName;
            _serverPort = serverPort;
            _requestPage = requestPage;

            _proxyServer = proxyServer;
            _proxyServerPort = proxyServerPort;
        }

        /// <summary>
        /// Leaves the proxy name null and its port 0, so SendRequest and IsProxyServerUsed treat
        /// this client as connecting directly.
        /// </summary>
        public HTTPClient(string serverName,
                        int serverPort,
                        string requestPage)
        {
            _serverName = serverName;
            _serverPort = serverPort;
            _requestPage = requestPage;
        }

        public ResponseMessage SendRequest(RequestMessage message)
        {
            string msgString = null;
            // The message writes its text form into msgString through the ref parameter, and that
            // text is placed after the "?" without further escaping.
            message.ToString(ref msgString);

            // Only the proxy name decides whether a proxy is used; a port set without a name has
            // no effect.
            bool useProxy = (string.IsNullOrEmpty(_proxyServer)) ? false : true;

            string uri = "http://" + _serverName + ":" + _serverPort;
            uri += ("/" + _requestPage);
            uri += ("?" + msgString);

            WebResponse response = null;
            StreamReader readStream = null;

            try
            {
                WebRequest request = WebRequest.Create(uri);
                if (useProxy)
                {
                    request.Proxy = new WebProxy(_proxyServer, _proxyServerPort);
                }

                // WebRequest.Timeout is in milliseconds, so GetResponse waits at most one minute.
                request.Timeout = 60000;

                response = request.GetResponse();
                readStream = new StreamReader(response.GetResponseStream());

                msgString = String.Empty;
                int count = 0;
                char[] readBuffer = new char[256];
                // Reads the body in chunks of up to 256 characters and appends each one, stopping
                // when Read returns 0 at the end of the stream.
                while (true)
                {
                    count = readStream.Read(readBuffer, 0, 256);
                    if (count == 0)
                    {
                        break;
                    }
                    msgString += new string(readBuffer, 0, count);
                }

                readStream.Close();
                response.Close();
            }
            catch (Exception)
            {
                if (readStream != null)
                {
                    readStream.Close();
                    response.Close();
                }

                // Null tells the caller the server could not be reached or read;
                // LicenceClient.CheckLicence maps it to RS_UNKNOWN_ERROR.
                return null;
            }

            // Parsing runs outside the try block, so its exceptions reach the caller, and the cast
            // needs the parsed message to be a ResponseMessage.
            return (ResponseMessage)MessageParser.ParseMessage(msgString, false);
        }

        public string GetServerName()
        {
            return _serverName;
        }

        public void SetServerName(string name)
        {
            _serverName = name;
        }

        public int GetServerPort()
        {
            return _serverPort;
        }

        public void SetServerPort(int port)
        {
            _serverPort = port;
        }

        public string GetRequestPage()
        {
            return _requestPage;
        }

        public void SetRequestPage(string page)
        {
            _requestPage = page;
        }

        public string GetProxyServer()
        {
            return _proxyServer;
        }

        public void SetProxyServer(string server)
        {
            _proxyServer = server;
        }

        public int GetProxyServerPort()
        {
            return _proxyServerPort;
        }

        public void SetProxyServerPort(int port)
        {
            _proxyServerPort = port;
        }

        public bool IsProxyServerUsed()
        {
            // Uses the same test as SendRequest, so it reports what the next request will do.
            return string.IsNullOrEmpty(_proxyServer) ? false : true;
        }
    }
}
