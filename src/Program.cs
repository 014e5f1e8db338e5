/*
 * Gets an access token by posting issuer credentials to a token endpoint, then uses it to call a
 * REST string-reversal service from a console loop. Main first fetches the token, then builds a
 * web channel to the service. Inside an operation context scope, it adds the token once as an
 * authorization header before the loop. Each line read from standard input is sent to the service,
 * and the reply is printed.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using System.ServiceModel;
using StringReversalLibrary.Contract;
using System.ServiceModel.Web;
using System.ServiceModel.Channels;
using System.Web;
using System.Collections.Specialized;

namespace Process_String_Client
{
    class Program
    {
        static void Main(string[] args)
        {
            // Retreive the ACS token.
            string acsToken = GetTokenFromACS("your-service-namespace", "your-issuer-name", "your-issuer-key", "http://localhost/processstring");
            Console.WriteLine(string.Format("ACS Token: {0}", acsToken));

            // We are using WebHttpBinding to support REST.
            WebHttpBinding binding = new WebHttpBinding(WebHttpSecurityMode.None);

            // We are using Uri to support direct communication with a host.
            Uri uri = new Uri("http://localhost/processstring");

            // Creating ChannelFactory and Channel to establish the connection.
            WebChannelFactory<IReverseString> webFactory = new WebChannelFactory<IReverseString>(binding, uri);
            IReverseString channel = webFactory.CreateChannel();

            // The scope ties WebOperationContext.Current to this channel, so the header added
            // below applies to calls made on it.
            using (new OperationContextScope((IContextChannel)channel))
            {
                // Put the ACS token in the HTTP request header.
                string authHeader = string.Format("WRAP access_token=\"{0}\"", HttpUtility.UrlDecode(acsToken));
                WebOperationContext.Current.OutgoingRequest.Headers.Add("authorization", authHeader);

                // The loop runs until standard input ends or the process is stopped.
                while (true)
                {
                    Console.Write("Please enter a string to reverse: ");
                    string originalString = Console.ReadLine();
                    // ReadLine returns null at end of input, which ends the loop.
                    if (originalString == null)
                        break;

                    // Invoking ReverseString operation.
                    string processedString = channel.ReverseString(originalString);

                    Console.WriteLine(string.Format("Result for {0} is {1}", originalString, processedString));
                }

            }
        }

        private static string GetTokenFromACS(string serviceNamespace, string issuerName, string issuerKey, string scope)
        {
            using (var client = new WebClient())
            {
                client.BaseAddress = Environment.GetEnvironmentVariable("ACS_BASE_ADDRESS") ?? string.Format("https://{0}.accesscontrol.windows.net", serviceNamespace);
                var values = new NameValueCollection {
                { "wrap_name", issuerName },
                { "wrap_password", issuerKey},
                { "wrap_scope", scope}
                };
                // The relative path is resolved against BaseAddress and the values are sent as a
                // form-encoded POST.
                var responseBytes = client.UploadValues("WRAPv0.9", "POST", values);
                var response = Encoding.UTF8.GetString(responseBytes);

                // Single throws unless exactly one pair matches. For
                // "wrap_access_token=abc%3D&wrap_access_token_expires_in=600" this yields
                // "abc%3D".
                var token = response.Split('&')
                    .Single(value => value.StartsWith("wrap_access_token=", StringComparison.OrdinalIgnoreCase))
                    .Split('=')[1];

                return token;
            }
        }
    }
}
