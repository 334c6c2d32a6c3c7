// Stand-in for the outside licence server that HTTPClient.SendRequest talks to. It listens on
// 127.0.0.1 at the port its caller gives, parses each request with MessageParser, runs it and
// writes the answer back. It always refuses: every answer has status RS_WRONG_LICENCE_KEY and
// no licence data is signed.
using System;
using System.Net;
using System.Text;
using System.Threading;
using LicencingComponent.Protocol;

namespace Stubs
{
    public class LicenceServerStandIn : ILicenceServer, IDisposable
    {
        private HttpListener listener = new HttpListener();

        public LicenceServerStandIn(int port)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Thread thread = new Thread(Serve);
            thread.IsBackground = true;
            thread.Start();
        }

        private void Serve()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string answer = null;
                RequestMessage request = MessageParser.ParseMessage(Uri.UnescapeDataString(context.Request.Url.Query.TrimStart('?')), true) as RequestMessage;
                if (request != null)
                {
                    request.Exec(this).ToString(ref answer);
                }
                byte[] body = Encoding.UTF8.GetBytes(answer ?? "");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
        }

        public override ResponseMessage CheckLicence(CheckLicenceRequestMessage request)
        {
            return new CheckLicenceResponseMessage(ResponseStatus.RS_WRONG_LICENCE_KEY);
        }

        public override ResponseMessage RegisterLicence(RegisterRequestMessage request)
        {
            return new RegisterResponseMessage(ResponseStatus.RS_WRONG_LICENCE_KEY);
        }

        public override ResponseMessage ChangeRegistration(ChangeRegistrationRequestMessage request)
        {
            return new RegisterResponseMessage(ResponseStatus.RS_WRONG_LICENCE_KEY);
        }

        public override ResponseMessage Unregister(UnregisterRequestMessage request)
        {
            return new UnregisterResponseMessage(ResponseStatus.RS_WRONG_LICENCE_KEY);
        }

        public override string SignLicenceData(string licenceKey, int productID, int versionID, string hostID, bool checkOnline, int trialTime, string date, int licenceType)
        {
            return null;
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
