/*
 * Wraps the activation and deactivation SOAP clients. Each public method builds a client over a
 * BasicHttpBinding for its endpoint and hands the request to call. call returns the server's
 * string, or a localized message when the server cannot be reached. errorContactingServer is set
 * by any such failure and nothing here clears it, so an instance reused after a failure keeps
 * reporting one.
 */
using System;
using System.Net;
using System.Reflection;
using System.Resources;
using System.ServiceModel;
using SmartConverterPro.ActivationBeanService;
using SmartConverterPro.DeactivationBeanService;

namespace Daldebex.Common
{
    /// <summary>
    /// Calls the activation and deactivation web services. When a service cannot be reached,
    /// getErrorContactingServer() is true and the answer is the text to show the user.
    /// </summary>
    class WebServiceUtil
    {
        private const string ACTIVATION_URL = "http://store.converter.example/ActivationBeanService/Activation";
        private const string DEACTIVATION_URL = "http://store.converter.example/DeactivationBeanService/Deactivation";

        /// <summary>
        /// Stays true once set; no member of this class resets it.
        /// </summary>
        private bool errorContactingServer = false;

        public bool getErrorContactingServer()
        {
            return errorContactingServer;
        }

        public string activate(int productId, string key, string[] details)
        {
            // The endpoint address is passed through DaldebexConstants before the client is built.
            ActivationClient client = new ActivationClient(new BasicHttpBinding(), new EndpointAddress(DaldebexConstants.fixServiceUrl(ACTIVATION_URL)));
            return call(client, () => client.activate(productId, key, details));
        }

        public string deactivate(int productId, string email, string[] details)
        {
            DeactivationClient client = new DeactivationClient(new BasicHttpBinding(), new EndpointAddress(DaldebexConstants.fixServiceUrl(DEACTIVATION_URL)));
            return call(client, () => client.deactivate(productId, email, details));
        }

        /// <summary>
        /// Makes the request and closes the client; a server that cannot be reached gives
        /// unableToContact's text.
        /// </summary>
        private string call(ICommunicationObject client, Func<string> request)
        {
            // Close runs only after the request returns. FaultException derives from
            // CommunicationException, so a SOAP fault sent by the service is also reported as an
            // unreachable server. Exceptions of other types reach the caller.
            try
            {
                string ret = request();
                client.Close();
                return ret;
            }
            catch (Exception e) when (e is CommunicationException || e is WebException || e is TimeoutException)
            {
                return unableToContact(e);
            }
        }

        private string unableToContact(Exception e)
        {
            Registration.getInstance().log("Unable to contact the activation server", e);
            errorContactingServer = true;
            // GetString looks the key up for the current UI culture in the Language resources of
            // the executing assembly, and gives null when the key is absent.
            ResourceManager rm = new ResourceManager("SmartConverterPro.Resources.Language", Assembly.GetExecutingAssembly());
            return rm.GetString("unableToContactActivationServer.Text");
        }
    }
}
