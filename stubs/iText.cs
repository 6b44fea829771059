// Working replacement for the part of iText 7 that Export.cs calls (iText 7 is not served here):
// it embeds files in a PDF and stamps text on its pages through iTextSharp.LGPLv2.Core's PdfReader and PdfStamper.
using System;
using System.IO;
using iTextSharp.text;
using iTextSharp.text.pdf;

namespace iText.Kernel.Pdf
{
    public class PdfVersion
    {
        // The highest version that iTextSharp writes.
        public static readonly PdfVersion PDF_2_0 = new PdfVersion { version = iTextSharp.text.pdf.PdfWriter.VERSION_1_7 };
        internal char version;
    }

    public class WriterProperties
    {
        /// <summary>
        /// Unless SetPdfVersion is called, the version char stays '\0', and PdfStamper keeps the
        /// source file's PDF version.
        /// </summary>
        internal PdfVersion version = new PdfVersion();

        public WriterProperties SetPdfVersion(PdfVersion version)
        {
            this.version = version;
            return this;
        }
    }

    public class PdfReader
    {
        internal readonly string path;

        public PdfReader(string path)
        {
            this.path = path;
        }
    }

    public class PdfWriter
    {
        internal readonly string path;
        internal readonly WriterProperties properties;

        public PdfWriter(string path) : this(path, new WriterProperties())
        {
        }

        public PdfWriter(string path, WriterProperties properties)
        {
            this.path = path;
            this.properties = properties;
        }
    }

    public class PdfStream
    {
        internal int page;
    }

    public class PdfResources
    {
    }

    public class PdfPage
    {
        internal PdfDocument document;
        internal int number;

        /// <summary>
        /// Returns only a page marker. A canvas built on it draws on the stamper's under-content,
        /// beneath the page's existing content.
        /// </summary>
        public PdfStream NewContentStreamBefore()
        {
            return new PdfStream { page = number };
        }
    }

    public class PdfDocument
    {
        internal readonly PdfStamper stamper;
        readonly FileStream output;

        public PdfDocument(PdfReader reader, PdfWriter writer)
        {
            output = File.Create(writer.path);
            stamper = new PdfStamper(new iTextSharp.text.pdf.PdfReader(reader.path), output, writer.properties.version.version);
        }

        public void AddFileAttachment(string key, Filespec.PdfFileSpec fileSpec)
        {
            stamper.AddFileAttachment(fileSpec.description ?? key, fileSpec.bytes, fileSpec.fileName, fileSpec.fileName);
        }

        public int GetNumberOfPages()
        {
            return stamper.Reader.NumberOfPages;
        }

        public PdfPage GetPage(int number)
        {
            return new PdfPage { document = this, number = number };
        }

        public PdfPage GetFirstPage()
        {
            return GetPage(1);
        }

        public Rectangle GetDefaultPageSize()
        {
            // Returns the size of page 1, whereas iText 7 returns the document's default page
            // size.
            return stamper.Reader.GetPageSize(1);
        }

        // Writes the result.
        public void Close()
        {
            stamper.Close();
            stamper.Reader.Close();
            output.Dispose();
        }
    }
}

namespace iText.Kernel.Pdf.Filespec
{
    public class PdfFileSpec
    {
        internal byte[] bytes;
        internal string description;
        internal string fileName;

        /// <summary>
        /// The document, MIME type, parameters and relationship arguments are all ignored.
        /// </summary>
        public static PdfFileSpec CreateEmbeddedFileSpec(PdfDocument doc, byte[] fileStore, string description, string fileDisplay, object mimeType, object fileParameter, object afRelationshipValue)
        {
            return new PdfFileSpec { bytes = fileStore, description = description, fileName = fileDisplay };
        }
    }
}

namespace iText.Kernel.Colors
{
    public class Color
    {
        internal BaseColor color;
    }

    public static class ColorConstants
    {
        public static readonly Color RED = new Color { color = BaseColor.Red };
    }
}

namespace iText.Kernel.Pdf.Extgstate
{
    public class PdfExtGState
    {
        internal float fillOpacity = 1;

        public PdfExtGState SetFillOpacity(float fillOpacity)
        {
            this.fillOpacity = fillOpacity;
            return this;
        }
    }
}

namespace iText.Kernel.Pdf.Canvas
{
    public class PdfCanvas
    {
        internal readonly PdfContentByte content;

        public PdfCanvas(PdfPage page)
        {
            content = page.document.stamper.GetOverContent(page.number);
        }

        public PdfCanvas(PdfStream stream, PdfResources resources, PdfDocument document)
        {
            content = document.stamper.GetUnderContent(stream.page);
        }

        public PdfCanvas SetFillColor(iText.Kernel.Colors.Color color)
        {
            content.SetColorFill(color.color);
            return this;
        }

        public PdfCanvas SaveState()
        {
            content.SaveState();
            return this;
        }

        public PdfCanvas SetExtGState(iText.Kernel.Pdf.Extgstate.PdfExtGState extGState)
        {
            content.SetGState(new PdfGState { FillOpacity = extGState.fillOpacity });
            return this;
        }

        public PdfCanvas RestoreState()
        {
            content.RestoreState();
            return this;
        }
    }
}

namespace iText.IO.Font
{
    public class FontProgram
    {
        internal string name;
    }

    public static class FontProgramFactory
    {
        public static FontProgram CreateFont(string name)
        {
            return new FontProgram { name = name };
        }
    }
}

namespace iText.Kernel.Font
{
    public class PdfFont
    {
        internal BaseFont font;
    }

    public static class PdfFontFactory
    {
        public static PdfFont CreateFont(iText.IO.Font.FontProgram program)
        {
            return new PdfFont { font = BaseFont.CreateFont(program.name, BaseFont.CP1252, false) };
        }
    }
}

namespace iText.Layout.Properties
{
    public enum TextAlignment
    {
        CENTER = iTextSharp.text.Element.ALIGN_CENTER
    }

    public enum VerticalAlignment
    {
        TOP
    }
}

namespace iText.Layout.Element
{
    public class Paragraph
    {
        internal readonly string text;
        internal iText.Kernel.Font.PdfFont font;
        internal float fontSize = 12;

        public Paragraph(string text)
        {
            this.text = text;
        }

        public Paragraph SetFont(iText.Kernel.Font.PdfFont font)
        {
            this.font = font;
            return this;
        }

        public Paragraph SetFontSize(float fontSize)
        {
            this.fontSize = fontSize;
            return this;
        }
    }
}

namespace iText.Layout
{
    public class Document
    {
        /// <summary>
        /// Does nothing in this stub, unlike iText 7, where it builds a layout document bound to
        /// the PDF.
        /// </summary>
        public Document(iText.Kernel.Pdf.PdfDocument pdfDocument)
        {
        }
    }

    public class Canvas
    {
        readonly iText.Kernel.Pdf.Canvas.PdfCanvas canvas;

        public Canvas(iText.Kernel.Pdf.Canvas.PdfCanvas canvas, iText.Kernel.Pdf.PdfDocument document, Rectangle rootArea)
        {
            this.canvas = canvas;
        }

        // Draws the text at (x, y) in the canvas's colour and opacity; the text hangs below y (TOP).
        public Canvas ShowTextAligned(iText.Layout.Element.Paragraph paragraph, float x, float y, int pageNumber, iText.Layout.Properties.TextAlignment textAlign, iText.Layout.Properties.VerticalAlignment vertAlign, float radAngle)
        {
            iTextSharp.text.Font font = new iTextSharp.text.Font(paragraph.font.font, paragraph.fontSize);
            // pageNumber, vertAlign and the constructor's rootArea are ignored. The text goes on
            // the canvas's own page, and TOP is imitated by lowering the baseline by one font
            // size.
            ColumnText.ShowTextAligned(canvas.content, (int)textAlign, new Phrase(paragraph.text, font), x, y - paragraph.fontSize, (float)(radAngle * 180 / Math.PI));
            return this;
        }
    }
}
