// Replacement for Aspose.Email's mailbox storage that Export.cs calls (Aspose.Email needs a paid licence).
// MboxrdStorageWriter is a working mboxrd writer over MimeKit.
// PersonalStorage is a plain stand-in, NOT Outlook's .pst format (no served package writes it): it keeps
// the folders and messages that Export.cs puts in it in a ZIP container, folders as "A/B/" entries, messages as .eml entries.
using System;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email.Storage.Mbox
{
    public class MboxrdStorageWriter : IDisposable
    {
        readonly Stream stream;
        readonly bool leaveOpen;

        public MboxrdStorageWriter(Stream stream, bool leaveOpen)
        {
            this.stream = stream;
            this.leaveOpen = leaveOpen;
        }

        // Appends the message: a "From " line, its lines with one more '>' before any ">*From ", then a blank line.
        public void WriteMessage(MailMessage message)
        {
            MemoryStream mime = new MemoryStream();
            message.mime.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Unix }, mime);
            string sender = message.mime.From.Mailboxes.FirstOrDefault()?.Address ?? "MAILER-DAEMON";
            StringBuilder mbox = new StringBuilder("From " + sender + " " + message.mime.Date.UtcDateTime.ToString("ddd MMM d HH:mm:ss yyyy", CultureInfo.InvariantCulture) + "\n");
            foreach (string line in Encoding.Latin1.GetString(mime.ToArray()).TrimEnd('\n').Split('\n'))
            {
                mbox.Append(Regex.IsMatch(line, "^>*From ") ? ">" + line : line).Append('\n');
            }
            byte[] bytes = Encoding.Latin1.GetBytes(mbox.Append('\n').ToString());
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            if (leaveOpen)
                stream.Flush();
            else
                stream.Dispose();
        }
    }
}

namespace Aspose.Email.Storage.Pst
{
    public enum FileFormatVersion
    {
        Unicode
    }

    public class PersonalStorage : IDisposable
    {
        ZipArchive archive;
        public FolderInfo RootFolder;

        public static PersonalStorage Create(string path, FileFormatVersion version)
        {
            return FromFile(path);
        }

        public static PersonalStorage FromFile(string path)
        {
            ZipArchive archive = ZipFile.Open(path, ZipArchiveMode.Update);
            return new PersonalStorage { archive = archive, RootFolder = new FolderInfo(archive, "") };
        }

        public void Dispose()
        {
            archive.Dispose();
        }
    }

    public class FolderInfo
    {
        readonly ZipArchive archive;
        readonly string path;

        public FolderInfo()
        {
        }

        internal FolderInfo(ZipArchive archive, string path)
        {
            this.archive = archive;
            this.path = path;
        }

        public FolderInfo GetSubFolder(string name)
        {
            return archive.GetEntry(path + name + "/") == null ? null : new FolderInfo(archive, path + name + "/");
        }

        public FolderInfo AddSubFolder(string name)
        {
            archive.CreateEntry(path + name + "/");
            return new FolderInfo(archive, path + name + "/");
        }

        public void AddMessage(MapiMessage message)
        {
            using (Stream entry = archive.CreateEntry(path + archive.Entries.Count + ".eml").Open())
            {
                message.mime.WriteTo(entry);
            }
        }
    }
}
