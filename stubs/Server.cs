// Stand-in for the e-signature server, for running the samples on this machine: it is not the
// real service. An HttpListener on http://localhost:PORT/ answers the SOAP calls of the Api
// (api.asmx, EnvelopeService.cs) and UserManagementApi (UserManagementApi.asmx,
// UserManagementService.cs) proxies, and serves the pages a signer would open in a browser
// (WorkstepRedirector.aspx, Sign.aspx). Its state lives in memory while it runs.
// Start: mono StandInServer.exe [port [organizationKey [userLoginName]]]
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace StandInServer
{
    /// <summary>
    /// Thrown by an operation for a failed answer, with its error code and message.
    /// </summary>
    class ApiFault : Exception
    {
        public readonly string Error;

        public ApiFault(string error, string message) : base(message)
        {
            Error = error;
        }
    }

    class Server : IDisposable
    {
        public const string DefaultOrganizationKey = "your organization key (guid)";
        public const string DefaultUserLoginName = "your.email@domain.com";

        static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace Service = "http://tempuri.org/";

        readonly HttpListener listener = new HttpListener();
        readonly string organizationKey, userLoginName;
        public readonly EnvelopeService Api;
        public readonly UserManagementService UserManagement;

        public Server(int port, string organizationKey, string userLoginName, string templatesFolder)
        {
            this.organizationKey = organizationKey;
            this.userLoginName = userLoginName;
            string url = "http://localhost:" + port;
            listener.Prefixes.Add(url + "/");
            Api = new EnvelopeService(url, templatesFolder);
            UserManagement = new UserManagementService(userLoginName);
        }

        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8080;
            var server = new Server(port, args.Length > 1 ? args[1] : DefaultOrganizationKey, args.Length > 2 ? args[2] : DefaultUserLoginName,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "templates"));
            server.Start();
            Console.WriteLine("Stand-in server listening on http://localhost:" + port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        /// <summary>
        /// The answer of a successful operation, with its result in okInfo.
        /// </summary>
        public static string Ok(object okInfo)
        {
            return new XElement("apiResult", new XElement("baseResult", "Ok"), new XElement("okInfo", okInfo)).ToString(SaveOptions.DisableFormatting);
        }

        static string Failed(string error, string message)
        {
            return new XElement("apiResult", new XElement("baseResult", "Failed"), new XElement("error", error), new XElement("errorMessage", message)).ToString(SaveOptions.DisableFormatting);
        }

        // One request at a time, so the services need no locking.
        void Serve()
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
                try
                {
                    Handle(context);
                }
                catch (Exception exc)
                {
                    // The listener may have answered and closed the request itself.
                    try
                    {
                        Write(context.Response, 500, "text/plain", exc.ToString());
                    }
                    catch (ObjectDisposedException)
                    {
                    }
                }
            }
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.ToLowerInvariant();
            if (request.HttpMethod == "POST" && path == "/api.asmx")
            {
                Invoke(context, Api);
            }
            else if (request.HttpMethod == "POST" && path == "/usermanagementapi.asmx")
            {
                Invoke(context, UserManagement);
            }
            else if (path == "/workstepredirector.aspx")
            {
                string workstepId = Api.WorkstepId(request.QueryString["EnvelopeId"], int.Parse(request.QueryString["OrderIndex"]));
                if (request.QueryString["responseType"] == "returnWorkstepId")
                {
                    Write(context.Response, 200, "text/plain", workstepId);
                }
                else
                {
                    context.Response.Redirect("/Sign.aspx?WorkstepID=" + workstepId);
                    context.Response.Close();
                }
            }
            else if (path == "/sign.aspx")
            {
                string message = request.HttpMethod == "POST" ? "<p>" + WebUtility.HtmlEncode(Api.Sign(request.QueryString["WorkstepID"])) + "</p>"
                    : "<form method=\"post\"><button type=\"submit\">Sign</button></form>";
                Write(context.Response, 200, "text/html", "<html><body><h1>Workstep " + WebUtility.HtmlEncode(request.QueryString["WorkstepID"]) + "</h1>" + message + "</body></html>");
            }
            else
            {
                Write(context.Response, 404, "text/plain", "Not found");
            }
        }

        /// <summary>
        /// Calls the service's method of the SOAP operation's name with the request's parameters,
        /// after the authorization check, and writes its answer in the SOAP response.
        /// </summary>
        void Invoke(HttpListenerContext context, object service)
        {
            // Dispatch goes by the local name of the first element in the SOAP Body, and the
            // SOAPAction header is never read, whereas an ASMX service routes by that header by
            // default; an unknown name, or a missing int argument, ends in the plain-text HTTP 500
            // written by Serve rather than in a SOAP fault.
            XElement operation = XDocument.Load(context.Request.InputStream).Root.Element(Soap + "Body").Elements().First();
            string name = operation.Name.LocalName;
            MethodInfo method = service.GetType().GetMethod(name);
            if (method == null)
            {
                throw new InvalidOperationException("Unknown operation " + name);
            }
            object[] args = method.GetParameters().Select(p => Argument(operation.Element(Service + p.Name), p.ParameterType)).ToArray();

            string result;
            try
            {
                Authorize((string)args[0]);
                result = (string)method.Invoke(service, args);
            }
            catch (Exception exc)
            {
                Exception fault = exc is TargetInvocationException ? exc.InnerException : exc;
                if (!(fault is ApiFault || fault is XmlException))
                {
                    throw;
                }
                result = Failed(fault is ApiFault ? ((ApiFault)fault).Error : "ERR_XML", fault.Message);
            }

            var response = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "soap", Soap),
                new XElement(Soap + "Body", new XElement(Service + (name + "Response"), new XElement(Service + (name + "Result"), result))));
            Write(context.Response, 200, "text/xml; charset=utf-8", response.ToString(SaveOptions.DisableFormatting));
        }

        static object Argument(XElement elem, Type type)
        {
            if (type == typeof(string[]))
            {
                return elem == null ? new string[0] : elem.Elements().Select(e => e.Value).ToArray();
            }
            if (type == typeof(int))
            {
                return (int)elem;
            }
            return (string)elem;
        }

        void Authorize(string authorizationXml)
        {
            XElement auth = XElement.Parse(authorizationXml ?? "");
            if ((string)auth.Element("organizationKey") != organizationKey || (string)auth.Element("userLoginName") != userLoginName)
            {
                throw new ApiFault("ERR_AUTHORIZATION", "The organization key or the user login name is not valid.");
            }
        }

        static void Write(HttpListenerResponse response, int status, string contentType, string body)
        {
            byte[] data = Encoding.UTF8.GetBytes(body);
            response.StatusCode = status;
            response.ContentType = contentType;
            response.ContentLength64 = data.Length;
            response.OutputStream.Write(data, 0, data.Length);
            response.Close();
        }
    }
}
