/*
 * Tests ExchangeWebClient2 and its config against mailboxes kept as folders in a temporary root,
 * which EWS_MAILBOX_ROOT points at, with EWS_AUTODISCOVER_URL giving the autodiscover result. The
 * constructor creates three mailbox folders and a contacts file that name resolution reads.
 * Connect and Items are the shared entry points: Items binds a folder by path and reads its first
 * 50 items. The tests cover config serialization and argument parsing, connecting, folder
 * resolution and creation, upload and save round trips, sending, name and list resolution, and the
 * exporter's eml and metadata output.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Serialization;
using Belveza.ECM.Formats.Xml;
using Belveza.Runtime.Wrappers.ExchangeWS;
using Belveza.Runtime.Wrappers.ExchangeWS.ExportImport;
using Microsoft.Exchange.WebServices.Data;
using Xunit;

namespace ExchangeWS.Tests
{
    /// <summary>
    /// Runs the client on mailboxes kept under a temporary root: the EWS stand-in's EWS_MAILBOX_ROOT.
    /// </summary>
    public class ExchangeWebClient2Tests : IDisposable
    {
        private const string Me = "anna@example.org";
        private const string Url = "https://mail.example.org/EWS/Exchange.asmx";
        /// <summary>
        /// The root is unique per test instance, and Dispose deletes it together with all mailbox
        /// data.
        /// </summary>
        private readonly string m_root = Path.Combine(Path.GetTempPath(), "ews-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// This is a minimal MIME message with CRLF line ends. The save and export tests compare
        /// output against it byte for byte or as text, so it must stay a complete mail.
        /// </summary>
        private const string Mail =
            "From: Bernd Koch <bernd@example.org>\r\n" +
            "To: Anna Berg <anna@example.org>\r\n" +
            "Subject: Offer 42\r\n" +
            "Date: Tue, 14 May 2024 09:30:00 +0200\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "Please find the offer.\r\n";

        /// <summary>A self-signed certificate for mail.example.org (DER, base64).</summary>
        private const string SelfSignedCertificate =
            "MIICFDCCAX2gAwIBAgIUfBzHYBskeGBhupNyWJCRWTSk9RAwDQYJKoZIhvcNAQELBQAwGzEZMBcGA1UEAwwQbWFpbC5leGFtcGxlLm9yZzAgFw0yNjEyMTMxOTQ4MThaGA8yMTI2MTExOTE5NDgxOFowGzEZMBcGA1UEAwwQbWFpbC5leGFtcGxlLm9yZzCBnzANBgkqhkiG9w0BAQEFAAOBjQAwgYkCgYEAupVYkmSq/BjnQnkHZGbv9pUVKGKOZ+QRzTdmFmR9d/zlcuxZuuzksmiY77j7gOA3/tGKFKSTSyfzK+gM/kvcdb1Rav2B0DDkPoaXY1oCRDt2vPT4Z+JhFLCOhyXNAZR1tr" +
            "IXR5Kp4fmgLBt5yvltAaKzVMi6Jvz+AEbF6q1fN4cCAwEAAaNTMFEwHQYDVR0OBBYEFI8PkN43QhfG2iXdWmIoBJA9+msDMB8GA1UdIwQYMBaAFI8PkN43QhfG2iXdWmIoBJA9+msDMA8GA1UdEwEB/wQFMAMBAf8wDQYJKoZIhvcNAQELBQADgYEAJDZCjjxezfyWC0Sx5o7PL/hG62pN7md1ZEFLiEaDMB2ckvKVl+qHcOKJDs/bqkVVeVxGDVSCbCcG8Djl+38MNVbyxBinw6MXCl0x7S42p6AyrwjOY6EoKoyBldnnD2viQLKV/fg3uDfIeo1praAlLfi2hMoP0S01GLHnASvJ1rs=";

        public ExchangeWebClient2Tests()
        {
            foreach (string mbx in new[] { Me, "bob@example.org", "shared@example.org" })
                Directory.CreateDirectory(Path.Combine(m_root, mbx));
            // Each contacts line is tab-separated: display name, address, and for a list its
            // members separated by '; '. One member uses an EX: address, which the default list
            // expansion leaves out.
            File.WriteAllLines(Path.Combine(m_root, Me, "contacts.txt"), new[]
            {
                "Alice Example\talice@example.org",
                "Team\tteam@example.org\talice@example.org; EX:/o=org/cn=bob; carol@example.org",
            });
            // xUnit builds a new instance per test, so both variables are reset here before every
            // test, undoing any change a test makes to the autodiscover URL.
            Environment.SetEnvironmentVariable("EWS_MAILBOX_ROOT", m_root);
            Environment.SetEnvironmentVariable("EWS_AUTODISCOVER_URL", Url);
        }

        public void Dispose()
        {
            Directory.Delete(m_root, true);
        }

        private static ExchangeWebClient2 Connect()
        {
            return new ExchangeWebClient2(Me, null, "secret", Url);
        }

        private static EmailMessage[] Items(ExchangeWebClient2 client, string path, string mailbox = null)
        {
            // ResolveFolder turns a path, optionally in another mailbox, into a FolderId. The view
            // then reads up to 50 items from the start of that folder.
            return Folder.Bind(client.Service, client.ResolveFolder(path, mailbox), null).FindItems(new ItemView(50, 0, OffsetBasePoint.Beginning)).Cast<EmailMessage>().ToArray();
        }

        [Fact]
        public void Config_RoundTripsXmlAndArgs_WithEncryptedPassword()
        {
            ExchangeWebConfig wc = new ExchangeWebConfig(Me, null, "secret", Url) { SharedMailboxAddress = "shared@example.org" };
            // The Password property holds the password encrypted, and only GetPasswordDecrypted
            // returns the plain text.
            Assert.NotEqual("secret", wc.Password);
            Assert.Equal("secret", wc.GetPasswordDecrypted());

            XmlSerializer xs = new XmlSerializer(typeof(ExchangeWebConfig));
            StringWriter sw = new StringWriter();
            xs.Serialize(sw, wc);
            // The XML must not carry the plain password as element text, yet deserializing still
            // restores it.
            Assert.DoesNotContain("secret<", sw.ToString());
            ExchangeWebConfig back = (ExchangeWebConfig)xs.Deserialize(new StringReader(sw.ToString()));
            Assert.Equal(new[] { Me, Url, "shared@example.org", "secret" }, new[] { back.MailAddress, back.Url, back.SharedMailboxAddress, back.GetPasswordDecrypted() });

            // The -, -- and / prefixes are all accepted and true is parsed into ImpersonateUser.
            // An unknown switch goes to OtherParameters under its upper-case name.
            ExchangeWebConfig args = ExchangeWebConfig.FromArgs(new[] { "-mailaddress", Me, "--password", "pw", "/impersonateuser", "true", "-folder", "Inbox/A" });
            Assert.Equal(Me, args.MailAddress);
            Assert.Equal("pw", args.GetPasswordDecrypted());
            Assert.True(args.ImpersonateUser);
            Assert.Equal("Inbox/A", args.OtherParameters["FOLDER"]);
            Assert.False(args.IsAdvancedAuth);
        }

        [Fact]
        public void Connect_WithUrlOrAutodiscover_OpensTheMailbox()
        {
            ExchangeWebClient2 client = Connect();
            Assert.Equal(new Uri(Url), client.Service.Url);
            Assert.Equal(WellKnownFolderName.Inbox, client.GetInboxFolder().WellKnownFolderName);
            Assert.Equal(Me, client.GetMailAddress(true));

            Environment.SetEnvironmentVariable("EWS_AUTODISCOVER_URL", "https://ews.example.org/EWS/Exchange.asmx");
            // Without an explicit URL, the service URL comes from autodiscover, which
            // EWS_AUTODISCOVER_URL supplies here.
            Assert.Equal("https://ews.example.org/EWS/Exchange.asmx", new ExchangeWebClient2(Me, "secret").Service.Url.ToString());

            // For an address that autodiscover cannot resolve, Service.Url stays null and the
            // first server call throws InvalidOperationException.
            ExchangeWebClient2 unknown = new ExchangeWebClient2("nobody@example.org", "secret");
            Assert.Null(unknown.Service.Url);
            Assert.Throws<InvalidOperationException>(() => unknown.GetInboxFolder());

            // The client's certificate check is process-wide: a self-signed certificate with another host name passes
            // only when the program asks to ignore certificate errors.
            X509Certificate2 selfSigned = new X509Certificate2(Convert.FromBase64String(SelfSignedCertificate));
            // The chain is built so the callback receives a real one. The error flags combine a
            // chain failure and a name mismatch, as seen for this certificate.
            X509Chain chain = new X509Chain();
            chain.Build(selfSigned);
            SslPolicyErrors errors = SslPolicyErrors.RemoteCertificateChainErrors | SslPolicyErrors.RemoteCertificateNameMismatch;
            Assert.False(ServicePointManager.ServerCertificateValidationCallback(this, selfSigned, chain, errors));
            // The flag goes back to false in finally because the callback applies to the whole
            // process.
            ExchangeWebClient2.IgnoreAutoDiscoverSSLError = true;
            try
            {
                Assert.True(ServicePointManager.ServerCertificateValidationCallback(this, selfSigned, chain, errors));
            }
            finally
            {
                ExchangeWebClient2.IgnoreAutoDiscoverSSLError = false;
            }
        }

        [Fact]
        public void ResolveFolder_CreatesMissingFoldersOnlyWhenAsked()
        {
            ExchangeWebClient2 client = Connect();
            // A missing folder throws an Exception of exactly the base type unless the third
            // argument asks for it to be created.
            Assert.Throws<Exception>(() => client.ResolveFolder("Inbox/A/B"));

            FolderId created = client.ResolveFolder("Inbox/A/B", null, true);
            // Path lookup ignores case, so the created folder is found again.
            Assert.Equal(created.UniqueId, client.ResolveFolder("inbox/a/b").UniqueId);
            Assert.Equal("\uFFFEInbox\uFFFEA\uFFFEB", client.GetFolderPath(created));
            // A path has to start at a folder the client knows, and Projects at the top level is
            // refused with ArgumentException.
            Assert.Throws<ArgumentException>(() => client.ResolveFolder("Projects/A"));
        }

        [Fact]
        public void UploadEmail_IsStoredReadAndSavedBackAsTheSameEml()
        {
            ExchangeWebClient2 client = Connect();
            string eml = Path.Combine(m_root, "offer.eml");
            File.WriteAllText(eml, Mail);
            // The Offers folder is created on the way. The exporter test uploads raw bytes instead
            // of a file path.
            client.UploadEmail(client.ResolveFolder("Inbox/Offers", null, true), eml);

            Folder offers = Folder.Bind(client.Service, client.ResolveFolder("Inbox/Offers"), null);
            // An uploaded mail counts as read: total 1, unread 0.
            Assert.Equal(new[] { 1, 0 }, new[] { offers.TotalCount, offers.UnreadCount });
            EmailMessage msg = Items(client, "Inbox/Offers").Single();
            Assert.Equal(new object[] { "Offer 42", "Bernd Koch", "Anna Berg", true }, new object[] { msg.Subject, msg.From.ToString(), msg.DisplayTo, msg.IsRead });

            string saved = Path.Combine(m_root, "saved.eml");
            client.SaveAsEml(msg, saved);
            // SaveAsEml writes out the stored MIME content, so the saved file equals the uploaded
            // one byte for byte.
            Assert.Equal(File.ReadAllBytes(eml), File.ReadAllBytes(saved));
        }

        [Fact]
        public void SendEmail_KeepsACopyInSentItemsOfTheSenderOrSharedMailbox()
        {
            ExchangeWebClient2 client = Connect();
            string file = Path.Combine(m_root, "offer.txt");
            File.WriteAllText(file, "offer");
            // The sender keeps a read copy with its attachment in its own SentItems, while the
            // recipient's Inbox gets an unread copy.
            client.SendEmail("Hello", "<p>Hi</p>", new[] { "bob@example.org" }, new[] { file });

            EmailMessage sent = Items(client, "SentItems").Single();
            Assert.Equal(new object[] { "Hello", Me, "bob@example.org", true, true }, new object[] { sent.Subject, sent.From.Address, sent.DisplayTo, sent.HasAttachments, sent.IsRead });
            Assert.False(Items(client, "Inbox", "bob@example.org").Single().IsRead);

            // With SharedMailboxAddress set, mail goes out from the shared mailbox and its copy
            // lands in that mailbox's SentItems. The sender's own SentItems still holds only the
            // first mail.
            client.SharedMailboxAddress = "shared@example.org";
            client.SendEmail("From shared", "text", new[] { "carol@example.org" });
            Assert.Equal("shared@example.org", Items(client, "SentItems", "shared@example.org").Single().From.Address);
            Assert.Single(Items(client, "SentItems", Me));
        }

        [Fact]
        public void ResolveNamesAndExpandDistributionLists_FromTheContacts()
        {
            ExchangeWebClient2 client = Connect();
            // A partial name, or an address with an SMTP: prefix, resolves through the contacts
            // file. With true the display name is included, by default as Name (address), and
            // MailBrackets.Square gives Name <address>.
            Assert.Equal("alice@example.org", client.ResolveEmailAddress("Alice"));
            Assert.Equal("Alice Example (alice@example.org)", client.ResolveEmailAddress("SMTP:alice@example.org", true));
            Assert.Equal("Alice Example <alice@example.org>", client.ResolveEmailAddress("alice", true, ExchangeWebClient2.MailBrackets.Square));
            // A name with no match gives null rather than an exception.
            Assert.Null(client.ResolveEmailAddress("Zoe"));

            // By default the list expands to its two SMTP members, while the '*' filter returns
            // all three including the EX: member. The list can be named by address or by display
            // name, and expanding a plain contact throws ArgumentException.
            Assert.Equal(new[] { "alice@example.org", "carol@example.org" }, client.ExpandDistributionList("team@example.org"));
            Assert.Equal(3, client.ExpandDistributionList("Team", "*").Length);
            Assert.Throws<ArgumentException>(() => client.ExpandDistributionList("alice@example.org"));
        }

        [Fact]
        public void Exporter_WritesEmlWithMetaFileIntoTheTargetDir()
        {
            ExchangeWebClient2 client = Connect();
            // The upload uses raw bytes here, and the Inbox then holds exactly this one mail for
            // Single.
            client.UploadEmail(client.ResolveFolder("Inbox"), Encoding.UTF8.GetBytes(Mail));
            EmailMessage msg = Items(client, "Inbox").Single();

            EWSMailDownloaderConfig config = new EWSMailDownloaderConfig();
            // The exporter is obtained before the setters run and still honours them, so it reads
            // the config on each call.
            EWSMailExporter exporter = new EWSMailDownloadSession(config, null, null).getMailExporter();
            config.setWriteMetaFiles(true);
            string target = Path.Combine(m_root, "export");
            config.setTargetDir(target);
            // With no file name given, the exporter picks one in the target folder and returns its
            // path. The .xml metadata sits beside it with the same base name.
            string file = exporter.ProcessEmailMessage(msg, "\\Inbox", null, 1, Me);

            Assert.Equal(Mail, File.ReadAllText(file));
            XMLMetaDocument doc = XMLMetaDocument.FromFile(Path.ChangeExtension(file, ".xml"));
            // Only the first 8 characters of DateString, the yyyyMMdd part, are checked. From is
            // stored as an address but To as a display name.
            Assert.Equal(new[] { "Offer 42", Path.GetFileName(file), "20240514" }, new[] { doc.ShortName, doc.FileName, doc.DateString.Substring(0, 8) });
            Assert.Equal(new[] { "Subject=Offer 42", "From=bernd@example.org", "To=Anna Berg", "Folder=\\Inbox", "Mailbox=" + Me },
                doc.Metadata.Where(k => k.Name != "Date").Select(k => k.Name + "=" + k.Value));

            config.setWriteMetaFiles(false);
            // With metadata off and a file name given, only plain.eml is written.
            exporter.ProcessEmailMessage(msg, "\\Inbox", "plain.eml", 1, Me);
            Assert.Equal(new[] { "plain.eml" }, Directory.GetFiles(target, "plain.*").Select(Path.GetFileName));
        }
    }
}
