using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using MailKit;
using MailKit.Security;
using MimeKit;
using Xunit;

// The tests share the static state of the program (variables).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaveLix.Tests
{
    public class ExportTests : IDisposable
    {
        readonly string root = Directory.CreateTempSubdirectory("quavelix").FullName;
        readonly string mail;
        readonly string dest;

        // The folder Mail: a message with an attachment, and the subfolder Inbox with two more.
        public ExportTests()
        {
            mail = Path.Combine(root, "Mail");
            dest = Path.Combine(root, "out");
            Directory.CreateDirectory(Path.Combine(mail, "Inbox"));
            writeEml(Path.Combine(mail, "a.eml"), "Quarterly report", true);
            writeEml(Path.Combine(mail, "Inbox", "b.eml"), "Inbox b", false);
            writeEml(Path.Combine(mail, "Inbox", "c.eml"), "Inbox c", false);
        }

        public void Dispose()
        {
            Directory.Delete(root, true);
        }

        static void writeEml(string path, string subject, bool attach)
        {
            string eml = "From: Alice <alice@example.com>\nTo: Bob <bob@example.com>\nCc: carol@example.com\nSubject: " + subject
                + "\nDate: Thu, 10 Dec 2026 09:30:00 +0000\nMIME-Version: 1.0\n";
            string body = "Hello Bob,\nFrom here the report follows.\n";
            if (attach)
                eml += "Content-Type: multipart/mixed; boundary=XYZ\n\n--XYZ\nContent-Type: text/plain\n\n" + body
                    + "--XYZ\nContent-Type: text/plain; name=note.txt\nContent-Disposition: attachment; filename=note.txt\nContent-Transfer-Encoding: base64\n\nYXR0YWNoZWQgbm90ZQ==\n--XYZ--\n";
            else
                eml += "Content-Type: text/plain\n\n" + body;
            File.WriteAllText(path, eml);
        }

        static (int code, string output) run(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                return (Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        static int countMbox(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                MimeParser parser = new MimeParser(stream, MimeFormat.Mbox);
                int count = 0;
                for (; !parser.IsEndOfStream; count++)
                {
                    parser.ParseMessage();
                }
                return count;
            }
        }

        string exported(string folder, string ext)
        {
            return Path.Combine(dest, folder, "Quarterly report-10-12-2026[0]." + ext);
        }

        [Fact]
        public void Eml_WritesEachMessageUnderItsFolderAndReportsEachItem()
        {
            string loose = Path.Combine(root, "Loose", "d.eml");
            Directory.CreateDirectory(Path.GetDirectoryName(loose));
            writeEml(loose, "Loose d", false);

            (int code, string output) = run("eml", dest, mail, loose);

            Assert.Equal(0, code);
            Assert.Equal("Quarterly report", MimeMessage.Load(exported("Mail", "eml")).Subject);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(dest, "Mail", "Inbox"), "*.eml").Length);
            Assert.True(File.Exists(Path.Combine(dest, "Loose d-10-12-2026[3].eml")));
            Assert.Contains(mail + " : Completed : 1 of 1", output);
            Assert.Contains(Path.Combine(mail, "Inbox") + " : Completed : 2 of 2", output);
            Assert.Contains(loose + " : Completed : 1 of 1", output);
            Assert.Contains("Folder : " + mail, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Log.txt")));

            File.WriteAllText(loose, "");
            Assert.Contains(loose + " : Failed : 0 of 1", run("eml", dest, loose).output);
        }

        [Fact]
        public void Msg_WritesOutlookMessages()
        {
            run("MSG", dest, mail);

            byte[] msg = File.ReadAllBytes(exported("Mail", "msg"));
            Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0 }, msg.Take(4));
            Assert.Contains("Quarterly report", Encoding.Unicode.GetString(msg));
        }

        [Fact]
        public void Html_WritesTheHeaderAndBodyAndSavesTheAttachment()
        {
            run("html", dest, mail);

            string page = File.ReadAllText(exported("Mail", "html"));
            Assert.Contains("<b>Subject:</b> Quarterly report", page);
            Assert.Contains("Hello Bob,<br>", page);
            Assert.Equal("attached note", File.ReadAllText(Path.Combine(dest, "Mail", "Attachments", "note.txt")));
            Assert.Single(Directory.GetFiles(Path.Combine(dest, "Mail", "Attachments")));
        }

        [Fact]
        public void Mht_WritesThePageAsMultipartRelated()
        {
            run("mht", dest, mail);

            MimeMessage mht = MimeMessage.Load(exported("Mail", "mht"));
            Assert.IsType<MultipartRelated>(mht.Body);
            Assert.Contains("<b>From:</b>", mht.HtmlBody);
            Assert.Contains("Hello Bob,", mht.HtmlBody);
        }

        [Fact]
        public void Csv_WritesAHeaderAndARowPerMessageInEachFolder()
        {
            run("csv", dest, mail);

            string[] rows = File.ReadAllText(Path.Combine(dest, "Mail", "BelvoTo.csv")).Split("\r\n");
            Assert.StartsWith("\uFEFF\"Date\",\"Subject\",\"Body\"", rows[0]);
            Assert.StartsWith("\"12/10/2026 09:30:00\",\"Quarterly report\",\"Hello Bob,", rows[1]);
            Assert.EndsWith("\",\"alice@example.com\",\"Bob\",\"carol@example.com\",\"note.txt; \",\"" + Path.Combine(dest, "Mail", "Attachments") + "\",", rows[1]);
            Assert.Equal(3, File.ReadAllText(Path.Combine(dest, "Mail", "Inbox", "BelvoTo.csv")).Split("\r\n").Length);
        }

        [Theory]
        [InlineData("1", "alice@example.com-Quarterly report-2026-12-10[0].eml")]
        [InlineData("3", "10-12-2026-alice@example.com-Quarterly report[0].eml")]
        [InlineData("7", "12-10-2026-Quarterly report-alice@example.com[0].eml")]
        [InlineData("9", "[0].eml")]
        public void NameType_ChoosesTheFileName(string nameType, string fileName)
        {
            run("eml", dest, Path.Combine(mail, "a.eml"), "-name", nameType);

            Assert.Equal(new[] { fileName }, Directory.GetFiles(dest).Select(Path.GetFileName));
        }

        [Fact]
        public void DemoEdition_ExportsAtMost25MessagesPerItem()
        {
            string many = Path.Combine(root, "Many");
            Directory.CreateDirectory(many);
            for (int i = 0; i < 26; i++)
            {
                writeEml(Path.Combine(many, i + ".eml"), "Message " + i, false);
            }

            string output = run("eml", dest, many).output;

            Assert.Equal(25, Directory.GetFiles(Path.Combine(dest, "Many")).Length);
            Assert.Contains("Many : Completed : 25 of 26", output);
        }

        [Fact]
        public void Start_PrintsTheUsageForMissingArgumentsOrAnUnknownType()
        {
            (int code, string output) = run();
            Assert.Equal(1, code);
            Assert.StartsWith("usage: QuaveLix TYPE DESTINATION SOURCE...", output);
            Assert.Equal(1, run("xls", dest, mail).code);
        }

        [Fact]
        public void Pdf_EmbedsTheAttachmentAndStampsTheDemoEdition()
        {
            // A page that fails to convert (an inline image that the replacement cannot load) is skipped.
            File.WriteAllText(Path.Combine(mail, "Inbox", "pic.eml"), "Subject: Pic\nContent-Type: text/html\n\n<img src=\"cid:logo\">\n");
            string output = run("pdf", dest, mail, "-embed").output;

            string pdf = exported("Mail", "pdf");
            iTextSharp.text.pdf.PdfReader reader = new iTextSharp.text.pdf.PdfReader(pdf);
            Assert.Contains("(BelvoTo Demo Version)", Encoding.Latin1.GetString(reader.GetPageContent(1)));
            reader.Close();
            Assert.Contains("/F(note.txt)", File.ReadAllText(pdf, Encoding.Latin1));
            Assert.False(Directory.Exists(Path.Combine(dest, "Mail", "Attachments")));
            Assert.Contains(Path.Combine(mail, "Inbox") + " : Completed : 3 of 3", output);
            Assert.Equal(2, Directory.GetFiles(Path.Combine(dest, "Mail", "Inbox")).Length);
        }

        [Fact]
        public void Doc_WritesAnRtfDocumentAndNoPage()
        {
            run("doc", dest, mail);

            string doc = File.ReadAllText(exported("Mail", "doc"));
            Assert.StartsWith("{\\rtf1", doc);
            Assert.Contains("Quarterly report", doc);
            Assert.Empty(Directory.GetFiles(dest, "*.html", SearchOption.AllDirectories));
        }

        [Fact]
        public void Txt_WritesTheTextWithoutTagsAndNoPage()
        {
            run("txt", dest, mail);

            string text = File.ReadAllText(exported("Mail", "txt"));
            Assert.StartsWith("From: \"Alice\" <alice@example.com>\n", text);
            Assert.Contains("\nSubject: Quarterly report\n\nHello Bob,\nFrom here the report follows.\n", text);
            Assert.Empty(Directory.GetFiles(dest, "*.html", SearchOption.AllDirectories));
        }

        [Fact]
        public void Mbox_AppendsLooseFilesToOneMailbox()
        {
            string a = Path.Combine(mail, "a.eml");
            string b = Path.Combine(mail, "Inbox", "b.eml");
            run("mbox", dest, a, b);
            string output = run("mbox", dest, a, b).output;

            Assert.Equal(4, countMbox(Path.Combine(dest, "BelvoTo.mbox")));
            Assert.Contains(b + " : Completed : 1 of 1", output);

            File.WriteAllText(b, "");
            Assert.Contains(b + " : Failed : 0 of 1", run("mbox", dest, b).output);
        }

        [Fact]
        public void Thunderbird_WritesTheFolderTreeAsMailboxes()
        {
            run("thunderbird", dest, mail);

            Assert.Equal(1, countMbox(Path.Combine(dest, "Mail")));
            Assert.Equal(2, countMbox(Path.Combine(dest, "Mail.sbd", "Inbox")));
        }

        [Fact]
        public void Pst_KeepsTheFolderTreeAndMessages()
        {
            run("pst", dest, mail);

            using (ZipArchive pst = ZipFile.OpenRead(Directory.GetFiles(dest, "*_BelvoTo.pst").Single()))
            {
                string[] entries = pst.Entries.Select(e => e.FullName).ToArray();
                Assert.Equal(new[] { "Mail/", "Mail/Inbox/" }, entries.Where(e => e.EndsWith("/")));
                Assert.Single(entries, e => e.StartsWith("Mail/") && e.Count(c => c == '/') == 1 && e.EndsWith(".eml"));
                Assert.Equal(2, entries.Count(e => e.StartsWith("Mail/Inbox/") && e.EndsWith(".eml")));
            }
        }

        // Dovecot's configuration from ../shared/notes.md, in a temporary folder, on 127.0.0.1 only.
        const string dovecotConf = @"base_dir = DIR/run
state_dir = DIR/state
log_path = DIR/dovecot.log
protocols = imap
first_valid_uid = 1
listen = 127.0.0.1
ssl = no
disable_plaintext_auth = no
auth_mechanisms = plain login
default_internal_user = dovecot
default_login_user = dovenull
mail_location = maildir:DIR/mail/%u:LAYOUT=fs
namespace inbox {
  inbox = yes
  separator = /
}
passdb {
  driver = passwd-file
  args = DIR/users
}
userdb {
  driver = static
  args = uid=dovecot gid=dovecot home=DIR/mail/%u
}
service imap-login {
  inet_listener imap {
    address = 127.0.0.1
    port = 10143
  }
}
";

        [Fact]
        public void Imap_UploadsTheFolderTreeUnderTheRootFolder()
        {
            string server = Path.Combine(root, "dovecot");
            Directory.CreateDirectory(Path.Combine(server, "mail"));
            File.WriteAllText(Path.Combine(server, "users"), "tester:{PLAIN}secret\n");
            File.WriteAllText(Path.Combine(server, "dovecot.conf"), dovecotConf.Replace("DIR", server));
            Process.Start("chmod", "755 " + root + " " + server).WaitForExit();
            Process.Start("chown", "dovecot:dovecot " + Path.Combine(server, "mail")).WaitForExit();
            // dovecot returns once its master listens.
            Process.Start("dovecot", "-c " + Path.Combine(server, "dovecot.conf")).WaitForExit();
            try
            {
                string loose = Path.Combine(root, "Loose", "d.eml");
                Directory.CreateDirectory(Path.GetDirectoryName(loose));
                writeEml(loose, "Loose d", false);

                Assert.Equal(0, run("imap", "imap://tester:secret@127.0.0.1:10143/BelvoTo", mail, loose).code);
                Assert.Equal(0, run("IMAP", "imap://tester:secret@127.0.0.1:10143/BelvoTo", mail, loose).code);
                (int code, string output) = run("imap", "imap://tester:wrong@127.0.0.1:10143/BelvoTo", mail);
                Assert.Equal(1, code);
                Assert.Contains("Authentication failed", output);
                string empty = Path.Combine(root, "Loose", "empty.eml");
                File.WriteAllText(empty, "");
                Assert.Contains(empty + " : Failed : 0 of 1", run("imap", "imap://tester:secret@127.0.0.1:10143/BelvoTo", empty).output);

                using (MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient())
                {
                    client.Connect("127.0.0.1", 10143, SecureSocketOptions.None);
                    client.Authenticate("tester", "secret");
                    Assert.Equal(new[] { "BelvoTo/Loose", "BelvoTo/Mail" }, client.GetFolder("BelvoTo").GetSubfolders().Select(f => f.FullName).OrderBy(n => n));
                    foreach ((string name, int count) in new[] { ("BelvoTo/Mail", 2), ("BelvoTo/Mail/Inbox", 4), ("BelvoTo/Loose", 2) })
                    {
                        IMailFolder folder = client.GetFolder(name);
                        folder.Open(FolderAccess.ReadOnly);
                        Assert.Equal(count, folder.Count);
                        Assert.Contains(folder.GetMessage(0).Subject, new[] { "Quarterly report", "Inbox b", "Inbox c", "Loose d" });
                    }
                }
            }
            finally
            {
                Process.Start("kill", File.ReadAllText(Path.Combine(server, "run", "master.pid")).Trim()).WaitForExit();
            }
        }
    }
}
