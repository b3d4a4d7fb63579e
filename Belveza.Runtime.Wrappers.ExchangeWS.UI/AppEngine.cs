/*
 * Holds the process-wide list of mail clients; the folder tree lists them and the viewer replaces
 * them.
 */
using System.Collections.Generic;

namespace Belveza.Runtime.Wrappers.ExchangeWS.UI
{
    public static class AppEngine
    {
        private static List<ExchangeWebClient2> m_mailClients = new List<ExchangeWebClient2>();
        public static List<ExchangeWebClient2> MailClients { get { return m_mailClients; } }
    }
}
