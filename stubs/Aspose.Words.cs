// Working replacement for the part of Aspose.Words that Export.cs calls (Aspose.Words needs a paid licence):
// it loads the HTML page of a message and saves it through iTextSharp.LGPLv2.Core.
// SaveFormat.Doc writes an RTF document, not the binary Word 97 format that no served package writes;
// Word and LibreOffice open it under the .doc name that Export.cs gives it.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using iTextSharp.text.rtf;

namespace Aspose.Words
{
    public enum SaveFormat
    {
        Pdf,
        Doc,
        Text
    }

    public class LoadOptions
    {
        public Encoding Encoding;
    }

    public class Document
    {
        readonly string html;

        // Reads the whole page from the stream's start.
        public Document(Stream stream, LoadOptions loadOptions)
        {
            stream.Position = 0;
            html = new StreamReader(stream, loadOptions.Encoding).ReadToEnd();
        }

        public void Save(string path, SaveFormat format)
        {
            if (format == SaveFormat.Text)
            {
                File.WriteAllText(path, ToText(html));
                return;
            }
            // Built in memory, so a page that fails to convert leaves no file.
            using (MemoryStream file = new MemoryStream())
            {
                iTextSharp.text.Document document = new iTextSharp.text.Document();
                if (format == SaveFormat.Pdf)
                    PdfWriter.GetInstance(document, file);
                else
                    RtfWriter2.GetInstance(document, file);
                document.Open();
                foreach (IElement element in HtmlWorker.ParseToList(new StringReader(html), null))
                {
                    document.Add(element);
                }
                document.Close();
                File.WriteAllBytes(path, file.ToArray());
            }
        }

        // The page's text: tags removed, entities decoded, one line per paragraph or line break.
        internal static string ToText(string html)
        {
            string text = Regex.Replace(html, @"<(head|style|script)\b.*?</\1>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"<(br|/p|/div|/tr|/li|/h\d)\b[^>]*>", "\n", RegexOptions.IgnoreCase);
            text = WebUtility.HtmlDecode(Regex.Replace(text, "<[^>]*>", ""));
            return string.Join(Environment.NewLine, text.Split('\n').Select(line => line.Trim())).Trim() + Environment.NewLine;
        }
    }
}
