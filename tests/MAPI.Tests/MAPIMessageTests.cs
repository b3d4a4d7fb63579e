/*
 * Tests reading e-mail files into the message object: header fields, body, attachments, sender and
 * recipient addresses, the received date and copying properties into a dictionary. Messages come
 * from fixed .eml texts written into a per-instance temp folder that Dispose deletes with
 * everything saved there; xunit creates a new instance for each test, so each test gets its own
 * folder. One test reads from a stream under a given file name, and another builds a message in
 * memory without any headers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Belveza.Runtime.InteropServices.MAPI;
using Xunit;

namespace MAPI.Tests
{
    public class MAPIMessageTests : IDisposable
    {
        private readonly string m_dir = Path.Combine(Path.GetTempPath(), "mapi-tests-" + Guid.NewGuid().ToString("N"));

        public MAPIMessageTests()
        {
            Directory.CreateDirectory(m_dir);
        }

        public void Dispose()
        {
            Directory.Delete(m_dir, true);
        }

        /// <summary>
        /// Multipart message with a plain text part and a base64 PDF attachment; the recipients
        /// carry quoted display names, which the tests expect back in different forms depending on
        /// the property.
        /// </summary>
        private const string Report =
            "From: Anna Berg <anna.berg@example.com>\r\n" +
            "To: \"Bernd Koch\" <bernd@example.com>, \"Carla Roth\" <carla@example.com>\r\n" +
            "Cc: \"Dora Lang\" <dora@example.com>\r\n" +
            "Subject: Quarterly report\r\n" +
            "Date: Tue, 14 May 2024 09:30:00 +0200\r\n" +
            "MIME-Version: 1.0\r\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
            "\r\n" +
            "--b1\r\n" +
            "Content-Type: text/plain; charset=utf-8\r\n" +
            "\r\n" +
            "Hello Bernd\r\n" +
            "--b1\r\n" +
            "Content-Type: application/pdf; name=\"report.pdf\"\r\n" +
            "Content-Disposition: attachment; filename=\"report.pdf\"\r\n" +
            "Content-Transfer-Encoding: base64\r\n" +
            "\r\n" +
            "JVBERi0xLjQK\r\n" +
            "--b1--\r\n";

        private string WriteEml(string name, string text)
        {
            string path = Path.Combine(m_dir, name);
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void ReadEmlFillsMessageAndAttachment()
        {
            using (MAPIMessage mm = MAPIMessage.FromFile(WriteEml("report.eml", Report)))
            {
                Assert.Equal("Quarterly report", mm.Subject);
                Assert.Equal("Hello Bernd", mm.TextBody);
                Assert.Equal("Anna Berg", mm.SenderName);
                Assert.Equal("anna.berg@example.com", mm.SenderAddress);
                // ReceiverName keeps the To header's quoted names but joins the recipients with ";
                // " instead of ",".
                Assert.Equal("\"Bernd Koch\" <bernd@example.com>; \"Carla Roth\" <carla@example.com>", mm.ReceiverName);
                Assert.Equal("\"Dora Lang\" <dora@example.com>", mm.CarbonCopy);
                // The expected value equals the header's clock time with its offset ignored.
                Assert.Equal(new DateTime(2024, 5, 14, 9, 30, 0), mm.DateReceived);
                Assert.Equal("Anna Berg <anna.berg@example.com>", mm.From);
                Assert.Equal("\"Dora Lang\" <dora@example.com>", mm.CC);

                MAPIAttachment attachment = Assert.Single(mm.Attachments);
                Assert.Equal("report.pdf", attachment.FileName);
                Assert.Equal("application/pdf", attachment.MIMETag);
                // The base64 body is expected to decode to these 9 bytes, which also match Size
                // below.
                Assert.Equal("%PDF-1.4\n", Encoding.ASCII.GetString((byte[])attachment.AttachmentData));
                Assert.Equal(9, attachment.Size);
                // Two Parent steps lead back to the very same message object.
                Assert.Same(mm, attachment.Parent.Parent);
            }
        }

        [Fact]
        public void SenderInfoAndAddressesComeFromTheHeaders()
        {
            using (MAPIMessage mm = MAPIMessage.FromFile(WriteEml("report.eml", Report)))
            {
                MAPISenderInfo info = mm.GetSenderInfo();
                Assert.Equal("anna.berg@example.com", info.EmailAddress);
                Assert.Equal("anna.berg@example.com", mm.GetSenderEmailAddress());

                // Each address prints as name <address>[kind] without the quotes; the expected
                // order lists the To recipients first, then From, then CC.
                string[] addresses = mm.GetMAILAddresses().Select(a => a.ToString()).ToArray();
                Assert.Equal(new[]
                {
                    "Bernd Koch <bernd@example.com>[To]",
                    "Carla Roth <carla@example.com>[To]",
                    "Anna Berg <anna.berg@example.com>[From]",
                    "Dora Lang <dora@example.com>[CC]",
                }, addresses);
            }
            // The same message with bare addresses in To checks that EmailAddress is still filled
            // when there is no display name.
            string bare = Report.Replace("To: \"Bernd Koch\" <bernd@example.com>, \"Carla Roth\" <carla@example.com>", "To: bernd@example.com, carla@example.com");
            using (MAPIMessage mm = MAPIMessage.FromFile(WriteEml("bare.eml", bare)))
            {
                Assert.Equal(new[] { "bernd@example.com", "carla@example.com" },
                    mm.GetMAILAddresses().Where(a => a.AddressType == MAILAddress.MailAddressType.To).Select(a => a.EmailAddress));
            }
            // A .msg saved without transport headers has no From: the sender address is used.
            using (MAPIMessage draft = new MAPIMessage { SenderName = "Anna Berg", SenderAddress = "anna.berg@example.com" })
            {
                Assert.Equal("anna.berg@example.com", draft.GetSenderInfo().EmailAddress);
            }
        }

        [Fact]
        public void SaveAttachmentWritesItsData()
        {
            using (MAPIMessage mm = MAPIMessage.FromFile(WriteEml("report.eml", Report)))
            {
                string target = Path.Combine(m_dir, mm.Attachments[0].FileName);
                mm.Attachments[0].SaveToFile(target);
                Assert.Equal("%PDF-1.4\n", File.ReadAllText(target));
            }
        }

        [Fact]
        public void UnnamedAttachmentsGetNamesFromTheirKind()
        {
            string eml =
                "From: anna@example.com\r\n" +
                "Subject: Fwd\r\n" +
                "Content-Type: multipart/mixed; boundary=\"b1\"\r\n" +
                "\r\n" +
                "--b1\r\n" +
                "Content-Type: message/rfc822\r\n" +
                "Content-Disposition: attachment\r\n" +
                "\r\n" +
                "Subject: Offer\r\n" +
                "\r\n" +
                "Inner text\r\n" +
                "--b1\r\n" +
                "Content-Type: application/octet-stream\r\n" +
                "Content-Disposition: attachment\r\n" +
                "\r\n" +
                "raw\r\n" +
                "--b1--\r\n";
            using (var stream = new MemoryStream(Encoding.ASCII.GetBytes(eml)))
            using (MAPIMessage mm = MAPIMessage.FromFile("forward.eml", stream))
            {
                // A forwarded message without a file name is named from its inner Subject plus
                // .eml, and an octet-stream part without a name gets only the .bin extension.
                Assert.Equal(new[] { "Offer.eml", ".bin" }, mm.Attachments.Select(a => a.FileName).ToArray());
                string target = Path.Combine(m_dir, "Offer.eml");
                // Reading the saved embedded message back shows that the stored bytes form a
                // readable .eml.
                mm.Attachments[0].SaveToFile(target);
                using (MAPIMessage inner = MAPIMessage.FromFile(target))
                {
                    Assert.Equal("Offer", inner.Subject);
                }
            }
        }

        [Fact]
        public void ReceiveDateFallsBackToTheFirstReceivedHeader()
        {
            // Two Received headers, the first folded over two lines with a tab, and an
            // encoded-word From; there is no Date header, so the date must come from Received.
            string eml =
                "Received: from b.example.com by c.example.com;\r\n" +
                "\tWed, 15 May 2024 10:00:00 +0000 (UTC)\r\n" +
                "Received: from a.example.com; Wed, 15 May 2024 09:00:00 +0000\r\n" +
                "From: =?utf-8?Q?Zo=C3=AB_Berg?= <zoe@example.com>\r\n" +
                "Subject: Hi\r\n" +
                "\r\n" +
                "Text\r\n";
            using (MAPIMessage mm = MAPIMessage.FromFile(WriteEml("received.eml", eml)))
            {
                Assert.Equal(2, mm.GetHeader("Received").Length);
                // The first Received header gives the date, with the trailing comment after the
                // time ignored, rather than the second header's earlier time.
                Assert.Equal(new DateTime(2024, 5, 15, 10, 0, 0), mm.GetReceiveDate());
                // The encoded-word display name is expected decoded from UTF-8 quoted-printable.
                Assert.Equal("Zo\u00eb Berg <zoe@example.com>", mm.From);
            }
        }

        [Fact]
        public void CopyPropsToDictionaryQuotesPrefixedKeys()
        {
            using (MAPIMessage mm = MAPIMessage.FromFile(WriteEml("report.eml", Report)))
            {
                var target = new Dictionary<string, object>();
                // Keys are built from the prefix and property name joined by '.' and wrapped in
                // the two quote strings, so Subject becomes [MSG.Subject].
                mm.CopyPropsToDictionary(target, "MSG", "[", "]");
                Assert.Equal("Quarterly report", target["[MSG.Subject]"]);
                // Assert.Same shows that the attachment collection is stored by reference.
                Assert.Same(mm.Attachments, target["[MSG.Attachments]"]);
            }
        }
    }
}
