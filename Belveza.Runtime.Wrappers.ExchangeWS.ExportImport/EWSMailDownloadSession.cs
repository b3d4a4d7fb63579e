using System.Collections.Generic;

namespace Belveza.Runtime.Wrappers.ExchangeWS.ExportImport
{
    /// <summary>
    /// One export of mails from a mailbox.
    /// </summary>
    public class EWSMailDownloadSession
    {
        internal EWSMailDownloaderConfig m_config;
        internal ExchangeWebClient2 m_client;

        /// <param name="client">the client the mails come from; null: one that does not connect, as the mails load their content themselves</param>
        /// <param name="metaKeys">further meta keys (the viewer passes none; not used)</param>
        public EWSMailDownloadSession(EWSMailDownloaderConfig config, ExchangeWebClient2 client, IDictionary<string, object> metaKeys)
        {
            m_config = config;
            m_client = client ?? new OfflineClient();
        }

        public EWSMailExporter getMailExporter()
        {
            return new EWSMailExporter(this);
        }

        /// <summary>
        /// A client that does not connect: it only writes mails that were loaded through another.
        /// </summary>
        private class OfflineClient : ExchangeWebClient2
        {
            public OfflineClient() : base(new ExchangeWebConfig())
            {
            }

            protected override void Init()
            {
            }
        }
    }
}
