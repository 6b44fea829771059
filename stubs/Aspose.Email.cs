// Working replacement for the part of Aspose.Email that Export.cs calls (Aspose.Email needs a paid licence).
// Only the called members; MimeKit parses and writes the MIME, MsgKit writes the Outlook .msg files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Aspose.Email
{
    public class SaveOptions
    {
        public static readonly SaveOptions DefaultEml = new SaveOptions();
        public static readonly SaveOptions DefaultMsg = new SaveOptions();
    }

    [Flags]
    public enum HtmlFormatOptions
    {
        WriteHeader = 1,
        RenderCalendarEvent = 2
    }

    [Flags]
    public enum MhtFormatOptions
    {
        WriteHeader = 1,
        DisplayAsOutlook = 2
    }

    public class HtmlSaveOptions : SaveOptions
    {
        public HtmlFormatOptions HtmlFormatOptions;
        /// <summary>
        /// This flag is never read in this stub, and the page is always written as UTF-8.
        /// </summary>
        public bool CheckBodyContentEncoding;
    }

    public class MhtSaveOptions : SaveOptions
    {
        public MhtFormatOptions MhtFormatOptions;
        public bool CheckBodyContentEncoding;
    }

    public class MailMessage : IDisposable
    {
        internal MimeMessage mime;

        public static MailMessage Load(string path)
        {
            return new MailMessage { mime = MimeMessage.Load(path) };
        }

        public void Save(string path, SaveOptions options)
        {
            // Only the exact DefaultMsg instance gives a .msg file. Any other plain SaveOptions,
            // DefaultEml included, writes raw MIME. In Aspose.Email, by contrast, the format comes
            // from the options' save type.
            if (options == SaveOptions.DefaultMsg)
            {
                using (MemoryStream eml = new MemoryStream())
                using (FileStream msg = File.Create(path))
                {
                    mime.WriteTo(eml);
                    eml.Position = 0;
                    MsgKit.Converter.ConvertEmlToMsg(eml, msg);
                }
            }
            else if (options is HtmlSaveOptions html)
            {
                File.WriteAllText(path, toHtml(html.HtmlFormatOptions.HasFlag(HtmlFormatOptions.WriteHeader)));
            }
            else if (options is MhtSaveOptions mht)
            {
                TextPart page = new TextPart("html") { Text = toHtml(mht.MhtFormatOptions.HasFlag(MhtFormatOptions.WriteHeader)) };
                MimeMessage mhtml = new MimeMessage(mime.From, mime.To, mime.Subject, new MultipartRelated { Root = page });
                mhtml.Date = mime.Date;
                mhtml.WriteTo(path);
            }
            else
            {
                mime.WriteTo(path);
            }
        }

        // The page: the header lines, then the HTML body, else the text body encoded.
        string toHtml(bool writeHeader)
        {
            StringBuilder page = new StringBuilder("<html><head><meta charset=\"utf-8\"></head><body>\n");
            if (writeHeader)
            {
                string[] header = { "From", mime.From.ToString(), "Sent", mime.Date.ToString("f"), "To", mime.To.ToString(), "Cc", mime.Cc.ToString(), "Subject", mime.Subject };
                for (int i = 0; i < header.Length; i += 2)
                {
                    page.Append("<b>" + header[i] + ":</b> " + WebUtility.HtmlEncode(header[i + 1]) + "<br>\n");
                }
                page.Append("<br>\n");
            }
            if (mime.HtmlBody != null)
            {
                Match body = Regex.Match(mime.HtmlBody, "<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                page.Append(body.Success ? body.Groups[1].Value : mime.HtmlBody);
            }
            else
            {
                page.Append(WebUtility.HtmlEncode(mime.TextBody ?? "").Replace("\r\n", "\n").Replace("\n", "<br>\n"));
            }
            return page.Append("\n</body></html>\n").ToString();
        }

        public void Dispose()
        {
        }
    }
}

namespace Aspose.Email.Mapi
{
    public class MapiConversionOptions
    {
        public static readonly MapiConversionOptions UnicodeFormat = new MapiConversionOptions();
    }

    public class MapiMessage : IDisposable
    {
        internal MimeMessage mime;
        public List<MapiAttachment> Attachments = new List<MapiAttachment>();
        /// <summary>
        /// These fields are copies taken at conversion. Changing them does not change the MIME that
        /// is later written out, unlike Aspose.Email, where the properties are the message itself.
        /// </summary>
        public string Subject;
        public string Body;
        public string SenderEmailAddress;
        public string SenderSmtpAddress;
        public string DisplayTo;
        public string DisplayCc;
        public DateTime DeliveryTime;

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            MimeMessage mime = message.mime;
            MailboxAddress sender = mime.From.Mailboxes.FirstOrDefault();
            return new MapiMessage
            {
                mime = mime,
                Subject = mime.Subject,
                Body = mime.TextBody ?? (mime.HtmlBody == null ? null : Aspose.Words.Document.ToText(mime.HtmlBody)),
                SenderEmailAddress = sender?.Address,
                SenderSmtpAddress = sender?.Address,
                DisplayTo = displayNames(mime.To),
                DisplayCc = displayNames(mime.Cc),
                DeliveryTime = mime.Date.DateTime,
                Attachments = mime.Attachments.Select(entity => new MapiAttachment(entity)).ToList()
            };
        }

        /// <summary>
        /// The options are ignored, and the result is the same as the one-argument overload.
        /// </summary>
        public static MapiMessage FromMailMessage(MailMessage message, MapiConversionOptions options)
        {
            return FromMailMessage(message);
        }

        static string displayNames(InternetAddressList list)
        {
            return string.Join("; ", list.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
        }

        public void Dispose()
        {
        }
    }

    public class MapiAttachment
    {
        readonly MimeEntity entity;
        public string LongFileName;
        public string DisplayName;
        public string FileName;

        internal MapiAttachment(MimeEntity entity)
        {
            this.entity = entity;
            LongFileName = DisplayName = FileName = entity.ContentDisposition?.FileName ?? entity.ContentType.Name;
        }

        // Writes the decoded content.
        public void Save(string path)
        {
            using (FileStream stream = File.Create(path))
            {
                if (entity is MessagePart part)
                    part.Message.WriteTo(stream);
                else
                    ((MimePart)entity).Content.DecodeTo(stream);
            }
        }
    }
}
