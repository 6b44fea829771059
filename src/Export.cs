/*
 * Exports selected .eml messages into other formats: separate message files (EML, MSG, MHT, HTML,
 * and PDF, DOC or TXT made from an intermediate HTML file), rows of a CSV file, MBOX files, a PST
 * store, or folders on an IMAP server. Each public save method walks variables.selectedFiles. A
 * "file" node is one message, while a "dir" node adds the top-level .eml files of its folder and
 * uses its Tag as the folder hierarchy at the destination. Progress counters, status lists and the
 * stopExport flag in variables are updated per message and per node. stopExport is checked before
 * each message, and productType "1" caps the message count at 25. save() names each output with
 * get_email_file_path_using_message and writes it with getmessages, while the static folder fields
 * carry the current PST or IMAP target folder between steps.
 */
using System;
using System.IO;
using dev_datatree.Nodes;
using Aspose.Email.Storage.Pst;
using Aspose.Email;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using static System.Net.Mail.AttachmentCollection;
using System.Net.Mail;
using Aspose.Email.Storage.Mbox;
using iText.Kernel.Font;
using iText.Layout.Properties;
using iText.Layout;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Filespec;
using iText.Kernel.Pdf.Extgstate;
using iText.Layout.Element;
using iText.Kernel.Pdf.Canvas;
using Aspose.Words;
using System.Linq;
namespace QuaveLix
{
    /// <summary>
    /// Holds only static members. All state shared between the export methods lives in these static
    /// fields or in variables, so one export run at a time works on it.
    /// </summary>
    class Export
    {
        /// <summary>
        /// Top-level PST folder chosen for the current node: a child of the store root named after
        /// the first Tag segment, or after the last segment for a file node. savetoPST reassigns it
        /// for every node before use.
        /// </summary>
        public static Aspose.Email.Storage.Pst.FolderInfo rootfolder = new Aspose.Email.Storage.Pst.FolderInfo();
        public static Aspose.Email.Storage.Pst.FolderInfo roottemp = new Aspose.Email.Storage.Pst.FolderInfo();
        /// <summary>
        /// Deepest PST folder for the current node, the one that receives AddMessage calls. For a
        /// dir node it ends at the folder for the last Tag segment.
        /// </summary>
        public static Aspose.Email.Storage.Pst.FolderInfo parentfolder = new Aspose.Email.Storage.Pst.FolderInfo();
        /// <summary>
        /// Name of the IMAP root folder (variables.rootname), set once at the start of savetoImap.
        /// Every node's folder path is built under it.
        /// </summary>
        public static string imapParent = null;
        /// <summary>
        /// IMAP folder that the current node's messages are appended to. It is reset to imapParent
        /// at the start of each node and then walks down the Tag segments.
        /// </summary>
        public static string imapSubParent = null;

        /// <summary>
        /// Per-message export driver for the file formats and CSV. For each selected node it
        /// records progress, loads each message, derives the output path and hands the message to
        /// getmessages. A stop request or the per-run cap ends the loop. Any exception that escapes
        /// ends the whole run and marks the current node "Failed".
        /// </summary>
        public static void save()
        {
            try
            {
                // emailCount starts at zero for each run. It is both the overall cap counter for
                // file nodes and the number put in each file name, so names in one run get [0],
                // [1], [2] and so on across all nodes.
                variables.emailCount = 0;
                foreach (Node files in variables.selectedFiles)
                {
                    // Checked before a node starts, so a stop request leaves the following nodes
                    // without any progress entries.
                    if (variables.stopExport)
                        break;

                    variables.exportStatus = "In Progress";
                    // The per-node counter restarts here. The four progress lists below get their
                    // entries for this node at index fileCount, which moves forward only after a
                    // node completes.
                    variables.emailperfolderCount = 0;
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.totItemCountlist.Insert(variables.fileCount, files.MSGCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.pstfilesList.Insert(variables.fileCount, files.FullPath);
                    // Counts nodes that have been started, including one that is later aborted or
                    // fails.
                    variables.fileCountdisp++;

                    string export_file = null;

                    // PDF, DOC and TXT are first saved as HTML and converted afterwards in
                    // getmessages, so the working extension is ".html". Any other type maps
                    // directly, for example "MSG" becomes ".msg".
                    if (variables.exportType == "PDF" || variables.exportType == "DOC" || variables.exportType == "TXT")
                        variables.ext = ".html";
                    else
                        variables.ext = "." + variables.exportType.ToLower();

                    if (files.Type == "file")
                    {
                        if (variables.stopExport)
                            break;

                        // The file-node cap uses emailCount, the total for the whole run, so with
                        // productType "1" file nodes stop once 25 messages have been exported in
                        // all.
                        if (variables.productType == "1" && variables.emailCount >= 25)
                            break;

                        Log.WriteLog("\n");
                        Log.WriteLog("File : " + files.FullPath);
                        variables.item = files.FullPath;
                        // The MailMessage is what gets saved. The MAPI form is used here only to
                        // read sender, subject and delivery time when building the file name.
                        Aspose.Email.MailMessage mailmessage = Aspose.Email.MailMessage.Load(files.FullPath);
                        Aspose.Email.Mapi.MapiMessage mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailmessage);
                        // A single-file node writes straight into the destination root. The
                        // message number is the running emailCount, which keeps names unique
                        // within the run.
                        export_file = get_email_file_path_using_message(mapiMsg, variables.emailCount, variables.destination);
                        getmessages(mailmessage, mapiMsg, export_file, variables.destination);
                        variables.emailCount++;
                        variables.emailperfolderCount++;
                        // Stores the updated per-node count at this node's progress index after
                        // each message.
                        variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                        Log.WriteLog("Conversion Status : Success");

                    }
                    else if (files.Type == "dir")
                    {
                        Log.WriteLog("\n");
                        Log.WriteLog("Folder : " + files.FullPath);
                        // Rebuilds the Tag hierarchy under the destination, creating each level if
                        // missing. For example, Tag "Inbox\Work" with destination "out" creates
                        // out\Inbox and then out\Inbox\Work, and messages go into the last one.
                        string subfolder = variables.destination;

                        string[] tag = files.Tag.Split(Path.DirectorySeparatorChar);

                        foreach (var item in tag)
                        {
                            subfolder = Path.Combine(subfolder, item);

                            if (!Directory.Exists(subfolder))
                                Directory.CreateDirectory(subfolder);
                        }

                        // Only .eml files directly in the node's folder are exported.
                        // Subdirectories are not searched.
                        foreach (string file in Directory.GetFiles(files.FullPath, "*.eml", SearchOption.TopDirectoryOnly))
                        {

                            if (variables.stopExport)
                                break;

                            // The dir-node cap uses the per-node counter, so with productType "1"
                            // each folder contributes at most 25 messages.
                            if (variables.productType == "1" && variables.emailperfolderCount >= 25)
                                break;

                            variables.item = file;

                            Aspose.Email.MailMessage mailmessage = Aspose.Email.MailMessage.Load(file);
                            Aspose.Email.Mapi.MapiMessage mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailmessage);
                            // The subfolder is passed both as the file location and as destPath,
                            // so the Attachments folder and any CSV file for this node sit inside
                            // the mirrored folder.
                            export_file = get_email_file_path_using_message(mapiMsg, variables.emailCount, subfolder);
                            getmessages(mailmessage, mapiMsg, export_file, subfolder);
                            variables.emailCount++;
                            variables.emailperfolderCount++;
                            variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);

                        }
                        Log.WriteLog("Total Files : " + files.MSGCount);
                        // emailCount here is the running total across all nodes processed so far
                        // in this run, not only this folder's count.
                        Log.WriteLog("Converted Files : " + variables.emailCount);
                    }

                    // A stop request that arrives during a node sets the status to "Aborted" and
                    // ends the run. fileCount is not advanced, and the status list keeps its
                    // earlier entry for this node.
                    if (variables.stopExport)
                    {
                        variables.exportStatus = "Aborted";
                        break;
                    }

                    // On normal completion the final count and "Completed" are recorded, and
                    // fileCount moves on so the next node writes to the next index.
                    variables.exportStatus = "Completed";
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.fileCount++;
                }
                Log.WriteLog("\n\n");
                Log.WriteLog("Destination Path : " + variables.destination);
                // Clearing the status after the loop marks the run as over. This also happens
                // after a stop, replacing "Aborted".
                variables.exportStatus = "";
            }
            catch (Exception e)
            {
                // Any unhandled exception from loading or saving ends the entire run. The failure
                // is logged and "Failed" is recorded at the current node's index.
                Log.WriteErrorLog(e.Message);
                variables.exportStatus = "Failed";
                variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
            }
        }

        /// <summary>
        /// Writes one message in the format chosen by variables.ext. filename is the full output
        /// path from get_email_file_path_using_message, and destPath is the folder in which an
        /// Attachments subfolder is created. For HTML-based types it also saves attachments, then
        /// turns the HTML into PDF, DOC or TXT and deletes the HTML file.
        /// </summary>
        public static void getmessages(Aspose.Email.MailMessage mailmessage, Aspose.Email.Mapi.MapiMessage mapiMsg, string filename, string destPath)
        {
            // A substring test, so ".eml" matches here. It runs before the exact comparisons
            // below.
            if (variables.ext.Contains("eml"))
            {
                mailmessage.Save(filename, Aspose.Email.SaveOptions.DefaultEml);
            }
            else if (variables.ext == ".msg")
            {
                mailmessage.Save(filename, Aspose.Email.SaveOptions.DefaultMsg);
            }
            else if (variables.ext == ".mht")
            {
                var mht_option = new Aspose.Email.MhtSaveOptions();
                // Writes the header block into the MHT output and uses the Outlook-style display
                // option.
                mht_option.MhtFormatOptions = Aspose.Email.MhtFormatOptions.WriteHeader | Aspose.Email.MhtFormatOptions.DisplayAsOutlook;
                mht_option.CheckBodyContentEncoding = true;
                mailmessage.Save(filename, mht_option);
            }
            else if (variables.ext == ".html")
            {
                var html_option = new Aspose.Email.HtmlSaveOptions();
                // Writes the header block and renders calendar events. This HTML is the final
                // output for the HTML type and the source for the PDF, DOC and TXT conversions.
                html_option.HtmlFormatOptions = Aspose.Email.HtmlFormatOptions.WriteHeader | Aspose.Email.HtmlFormatOptions.RenderCalendarEvent;
                html_option.CheckBodyContentEncoding = true;
                mailmessage.Save(filename, html_option);

                // Collects every non-empty attachment name followed by "; ". Later it decides
                // whether the second extraction pass runs and whether attachments are embedded
                // into the PDF.
                String attachmentsNames = String.Empty;
                // One Attachments folder per destination folder, shared by all messages written
                // there. Name collisions are resolved below by adding a number.
                string destinationDir = Path.Combine(destPath, "Attachments");

                try
                {
                    // The message is converted again with Unicode conversion options for
                    // attachment extraction, separate from the mapiMsg argument.
                    foreach (Aspose.Email.Mapi.MapiAttachment attach in Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailmessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat).Attachments)
                    {
                        String attachmentName = String.Empty;

                        // Picks the first non-null of LongFileName, DisplayName and FileName. If
                        // all three are null the name stays empty, which skips the name list below
                        // but still reaches Save.
                        if (attach.LongFileName != null)
                        {
                            attachmentName = attach.LongFileName;
                        }
                        else if (attach.DisplayName != null)
                        {
                            attachmentName = attach.DisplayName;
                        }
                        else if (attach.FileName != null)
                        {
                            attachmentName = attach.FileName;
                        }

                        // For example, attachments "a.pdf" and "b.txt" leave attachmentsNames as
                        // "a.pdf; b.txt; ".
                        if (attachmentName.Length > 0)
                        {
                            attachmentsNames += attachmentName;
                            attachmentsNames += "; ";
                        }

                        // Trims the name and replaces characters that Windows does not allow in
                        // file names, plus tab and newline, with '_'. For example, "Q3:
                        // plan?.xlsx" becomes "Q3_ plan_.xlsx".
                        attachmentName = attachmentName.Trim();
                        attachmentName = attachmentName.Replace(':', '_');
                        attachmentName = attachmentName.Replace('*', '_');
                        attachmentName = attachmentName.Replace('?', '_');
                        attachmentName = attachmentName.Replace('>', '_');
                        attachmentName = attachmentName.Replace('<', '_');
                        attachmentName = attachmentName.Replace('|', '_');
                        attachmentName = attachmentName.Replace('"', '_');
                        attachmentName = attachmentName.Replace("\\", "_");
                        attachmentName = attachmentName.Replace("/", "_");
                        attachmentName = attachmentName.Replace("\t", "_");
                        attachmentName = attachmentName.Replace("\n", "_");

                        if (!Directory.Exists(destinationDir))
                        {
                            Directory.CreateDirectory(destinationDir);
                        }

                        String attachFullName = Path.Combine(destinationDir, attachmentName);
                        // Splits off the extension so a counter can go before it. For
                        // "report.pdf", foundName is "report" and exten is ".pdf". A name with no
                        // extension keeps foundName whole and exten empty.
                        var exten = new FileInfo(attachFullName).Extension;
                        var foundName = attachmentName;

                        if (exten.Length > 0)
                        {
                            foundName = attachmentName.Substring(0, attachmentName.Length - exten.Length);
                        }
                        else
                        {
                            exten = "";
                        }

                        int i = 0;

                        // Picks the first free name. If report.pdf exists, it tries report_0.pdf,
                        // then report_1.pdf and so on, joining the folder with "/".
                        while (File.Exists(attachFullName))
                        {
                            attachFullName = destinationDir + "/" + foundName + "_" + i + exten;
                            i++;
                        }

                        // Any exception in this loop ends the extraction for this message and is
                        // ignored. Attachments saved before it stay on disk.
                        attach.Save(attachFullName);
                    }
                }
                catch (Exception) { }

                // A second, identical extraction pass runs only when the first one collected no
                // names. That happens when it threw before reaching a named attachment or when no
                // attachment had a name.
                if (attachmentsNames.Length == 0)
                {
                    try
                    {
                        foreach (Aspose.Email.Mapi.MapiAttachment attach in Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailmessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat).Attachments)
                        {
                            String attachmentName = String.Empty;

                            if (attach.LongFileName != null)
                            {
                                attachmentName = attach.LongFileName;
                            }
                            else if (attach.DisplayName != null)
                            {
                                attachmentName = attach.DisplayName;
                            }
                            else if (attach.FileName != null)
                            {
                                attachmentName = attach.FileName;
                            }

                            if (attachmentName.Length > 0)
                            {
                                attachmentsNames += attachmentName;
                                attachmentsNames += "; ";
                            }

                            attachmentName = attachmentName.Trim();
                            attachmentName = attachmentName.Replace(':', '_');
                            attachmentName = attachmentName.Replace('*', '_');
                            attachmentName = attachmentName.Replace('?', '_');
                            attachmentName = attachmentName.Replace('>', '_');
                            attachmentName = attachmentName.Replace('<', '_');
                            attachmentName = attachmentName.Replace('|', '_');
                            attachmentName = attachmentName.Replace('"', '_');
                            attachmentName = attachmentName.Replace("\\", "_");
                            attachmentName = attachmentName.Replace("/", "_");
                            attachmentName = attachmentName.Replace("\t", "_");
                            attachmentName = attachmentName.Replace("\n", "_");

                            if (!Directory.Exists(destinationDir))
                            {
                                Directory.CreateDirectory(destinationDir);
                            }

                            String attachFullName = Path.Combine(destinationDir, attachmentName);
                            var exten = new FileInfo(attachFullName).Extension;
                            var foundName = attachmentName;

                            if (exten.Length > 0)
                            {
                                foundName = attachmentName.Substring(0, attachmentName.Length - exten.Length);
                            }
                            else
                            {
                                exten = "";
                            }

                            int i = 0;

                            while (File.Exists(attachFullName))
                            {
                                attachFullName = destinationDir + "/" + foundName + "_" + i + exten;
                                i++;
                            }

                            attach.Save(attachFullName);
                        }
                    }
                    catch (Exception) { }
                }

                // PDF path: converts the saved HTML to PDF with Aspose.Words, reopens it with
                // iText to embed attachments if requested, then stamps a watermark for productType
                // "1".
                if (variables.exportType == "PDF")
                {
                    var pdfName = "";
                    try
                    {
                        // Derives the PDF name from the HTML path. For example, "x[3].html"
                        // becomes "x[3].pdf". If that exists, it tries "x[3].html_0.pdf", then
                        // "x[3].html_1.pdf" and so on.
                        pdfName = filename.Replace(".html", ".pdf");
                        int k = 0;
                        while (File.Exists(pdfName))
                        {
                            pdfName = filename + "_" + k + ".pdf";
                            k++;
                        }
                    }
                    catch
                    {
                        // If deriving the name fails, the intermediate HTML is deleted. Reading it
                        // back on the next step will then throw out of this method.
                        if (File.Exists(filename))
                        { File.Delete(filename); }
                    }
                    var htmlText = File.ReadAllBytes(filename);
                    try
                    {
                        // The HTML bytes are decoded as UTF-8 and placed in an in-memory stream,
                        // which Aspose.Words loads with UTF-8 as the declared encoding and saves
                        // as PDF.
                        var html = System.Text.Encoding.UTF8.GetString(htmlText);
                        var streamFile = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));

                        var writer = new StreamWriter(streamFile);
                        writer.Write(html);
                        writer.Flush();

                        var loadOptions = new Aspose.Words.LoadOptions { Encoding = System.Text.Encoding.UTF8 };
                        Aspose.Words.Document doc = new Aspose.Words.Document(streamFile, loadOptions);
                        doc.Save(pdfName, Aspose.Words.SaveFormat.Pdf);
                    }
                    catch (Exception e)
                    {
                        // If conversion fails, the error is logged, the intermediate HTML is
                        // deleted and the method returns, so no PDF post-processing or watermark
                        // happens for this message.
                        Log.WriteErrorLog(e.Message);
                        if (File.Exists(filename))
                        {
                            File.Delete(filename);
                        }
                        return;
                    }

                    // Temporary name for the edited copy, made by dropping ".pdf" and adding
                    // "1.pdf". For example, "x[3].pdf" becomes "x[3]1.pdf".
                    var pdf_edit_Name = pdfName.Remove(pdfName.Length - 4);
                    pdf_edit_Name = pdf_edit_Name + "1" + ".pdf";
                    // The HTML is no longer needed once the PDF exists.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }

                    var readFile = new PdfReader(pdfName);
                    // iText reads the converted PDF and writes a PDF 2.0 copy to the temporary
                    // file. Reading and writing use separate files, and the copy replaces the
                    // original later.
                    var writerFile = new PdfWriter(pdf_edit_Name, new WriterProperties().SetPdfVersion(PdfVersion.PDF_2_0));

                    var pdfDocument = new PdfDocument(readFile, writerFile);

                    var docFile = new iText.Layout.Document(pdfDocument);


                    try
                    {
                        // Embedding needs the embedAttach setting and at least one named
                        // attachment from the extraction passes above.
                        if (variables.embedAttach && attachmentsNames.Length > 0)
                        {
                            // Each file the enumeration returns from the Attachments folder is
                            // embedded under its own file name and then deleted. Because of this,
                            // the folder does not carry files over to the next message when
                            // embedding is on.
                            foreach (String fileattach in Directory.EnumerateFiles(destinationDir, ".", SearchOption.AllDirectories))
                            {

                                var fileInfo = new FileInfo(fileattach);

                                var bytes = File.ReadAllBytes(fileattach);

                                var fileSpec = PdfFileSpec.CreateEmbeddedFileSpec(pdfDocument, bytes, null, fileInfo.Name, null, null, null);

                                pdfDocument.AddFileAttachment(fileInfo.Name, fileSpec);

                                if (File.Exists(fileattach))
                                {
                                    File.Delete(fileattach);
                                }
                            }

                            if (Directory.Exists(destinationDir))
                            {
                                // Removes the Attachments folder after its files have been
                                // embedded and deleted.
                                System.IO.Directory.Delete(destinationDir);
                            }
                        }
                        // Closing writes the edited copy. The original PDF is then deleted and the
                        // copy is moved into its name, so the final file keeps the name chosen
                        // earlier.
                        pdfDocument.Close();
                        File.Delete(pdfName); File.Move(pdf_edit_Name, pdfName); File.Delete(pdf_edit_Name);
                        // productType "1" adds a semi-transparent text watermark to every page of
                        // the final PDF.
                        if (variables.productType == "1")
                        {
                            WaterMarkPdf(pdfName);
                        }
                    }
                    catch { }
                }

                // DOC path: the same naming scheme as PDF with ".doc", conversion through
                // Aspose.Words, and the HTML deleted whether or not the conversion succeeded.
                if (variables.exportType == "DOC")
                {
                    var wordName = "";
                    try
                    {
                        // For example, "x[3].html" becomes "x[3].doc". If that is taken, the next
                        // names tried are "x[3].html_0.doc", "x[3].html_1.doc" and so on.
                        wordName = filename.Replace(".html", ".doc");
                        int k = 0;
                        while (File.Exists(wordName))
                        {
                            wordName = filename + "_" + k + ".doc";
                            k++;
                        }
                    }
                    catch
                    {
                        if (File.Exists(filename))
                        { File.Delete(filename); }

                    }

                    var htmlText = File.ReadAllBytes(filename);
                    try
                    {
                        var html = System.Text.Encoding.UTF8.GetString(htmlText);
                        var streamFile = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));

                        var writer = new StreamWriter(streamFile);
                        writer.Write(html);
                        writer.Flush();

                        var loadOptions = new Aspose.Words.LoadOptions { Encoding = System.Text.Encoding.UTF8 };
                        Aspose.Words.Document doc = new Aspose.Words.Document(streamFile, loadOptions);
                        // A conversion failure is logged and the method goes on, so the HTML is
                        // still deleted and no DOC file is left for this message.
                        doc.Save(wordName, Aspose.Words.SaveFormat.Doc);
                    }
                    catch (Exception e) { Log.WriteErrorLog(e.Message); }
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                    }
                }
                // TXT path: the same naming scheme with ".txt". It saves plain text through
                // Aspose.Words, ignores conversion failures without logging them, and deletes the
                // intermediate HTML.
                if (variables.exportType == "TXT")
                {
                    var textName = "";
                    try
                    {
                        // For example, "x[3].html" becomes "x[3].txt". If that is taken, the next
                        // names tried are "x[3].html_0.txt" and so on.
                        textName = filename.Replace(".html", ".txt");
                        int k = 0;
                        while (File.Exists(textName))
                        {
                            textName = filename + "_" + k + ".txt";
                            k++;
                        }
                    }
                    catch
                    {
                        if (File.Exists(filename))
                        { File.Delete(filename); }
                    }

                    var htmlText = File.ReadAllBytes(filename);
                    try
                    {
                        var html = System.Text.Encoding.UTF8.GetString(htmlText);
                        var streamFile = new MemoryStream(System.Text.Encoding.UTF8.GetBytes(html));

                        var writer = new StreamWriter(streamFile);
                        writer.Write(html);
                        writer.Flush();

                        var loadOptions = new Aspose.Words.LoadOptions { Encoding = System.Text.Encoding.UTF8 };
                        Aspose.Words.Document doc = new Aspose.Words.Document(streamFile, loadOptions);
                        doc.Save(textName, Aspose.Words.SaveFormat.Text);
                    }
                    catch { }

                    // The HTML is removed in every case once conversion has been attempted.
                    if (File.Exists(filename))
                    {
                        File.Delete(filename);
                        return;
                    }

                }
            }
            else if (variables.ext == ".csv")
            {
                String attachmentsNames = string.Empty;
                string destinationDir = Path.Combine(destPath, "Attachments");
                try
                {
                    // The same name selection and cleaning as the HTML path. Here the collected
                    // names are not used afterwards, because GetCSVStringFromEmail builds its own
                    // list.
                    foreach (Aspose.Email.Mapi.MapiAttachment attach in Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailmessage, Aspose.Email.Mapi.MapiConversionOptions.UnicodeFormat).Attachments)
                    {
                        String attachmentName = String.Empty;

                        if (attach.LongFileName != null)
                        {
                            attachmentName = attach.LongFileName;
                        }
                        else if (attach.DisplayName != null)
                        {
                            attachmentName = attach.DisplayName;
                        }
                        else if (attach.FileName != null)
                        {
                            attachmentName = attach.FileName;
                        }

                        if (attachmentName.Length > 0)
                        {
                            attachmentsNames += attachmentName;
                            attachmentsNames += "; ";
                        }

                        attachmentName = attachmentName.Trim();
                        attachmentName = attachmentName.Replace(':', '_');
                        attachmentName = attachmentName.Replace('*', '_');
                        attachmentName = attachmentName.Replace('?', '_');
                        attachmentName = attachmentName.Replace('>', '_');
                        attachmentName = attachmentName.Replace('<', '_');
                        attachmentName = attachmentName.Replace('|', '_');
                        attachmentName = attachmentName.Replace('"', '_');
                        attachmentName = attachmentName.Replace("\\", "_");
                        attachmentName = attachmentName.Replace("/", "_");
                        attachmentName = attachmentName.Replace("\t", "_");
                        attachmentName = attachmentName.Replace("\n", "_");

                        if (!Directory.Exists(destinationDir))
                        {
                            Directory.CreateDirectory(destinationDir);
                        }

                        String attachFullName = Path.Combine(destinationDir, attachmentName);
                        var exten = new FileInfo(attachFullName).Extension;
                        var foundName = attachmentName;

                        if (exten.Length > 0)
                        {
                            foundName = attachmentName.Substring(0, attachmentName.Length - exten.Length);
                        }
                        else
                        {
                            exten = "";
                        }

                        int i = 0;

                        while (File.Exists(attachFullName))
                        {
                            attachFullName = destinationDir + "/" + foundName + "_" + i + exten;
                            i++;
                        }

                        attach.Save(attachFullName);
                    }
                }
                catch (Exception) { }

                string csvFilePath = null;

                // The CSV file has a fixed name in destPath. Single-file nodes share the one in
                // the destination root, and each dir node gets its own in its mirrored folder.
                csvFilePath = Path.Combine(destPath, "BelvoTo" + variables.ext);

                // The header is written only when the file does not exist yet. An existing file
                // from an earlier run is appended to, so rows build up over runs.
                if (!File.Exists(csvFilePath))
                {
                    //Date,Subject,Content,From,To,Cc,Attachments,Attachment path
                    string header = "\"Date\",\"Subject\",\"Body\",\"From:\",\"To:\",\"CC:\",\"Attachments:\",\"Attachments Path:\"";
                    File.WriteAllText(csvFilePath, header, System.Text.Encoding.UTF8);
                }

                string data = string.Empty;
                try
                {
                    data = GetCSVStringFromEmail(mapiMsg, mailmessage, destinationDir);
                    // The line break goes before each row, so the header line has no trailing
                    // break and the file never ends with one.
                    File.AppendAllText(csvFilePath, "\r\n");
                    // A failure while building or appending the row is ignored, and the message
                    // simply has no row.
                    File.AppendAllText(csvFilePath, data);
                }
                catch
                {

                }

            }


        }

        /// <summary>
        /// Writes messages into mbox files through MboxrdStorageWriter. For exportType "MBOX" the
        /// files sit in a plain folder tree. For any other type each level is an extensionless mbox
        /// file next to a same-named ".sbd" directory holding its children. One writer is open at a
        /// time: it is disposed after each node and again in the finally block.
        /// </summary>
        public static void savetoMBOX()
        {
            // Declared outside the loop so the finally block can dispose a writer left open by a
            // break or an exception.
            MboxrdStorageWriter mw = null;
            try
            {
                variables.emailCount = 0;
                foreach (Node files in variables.selectedFiles)
                {
                    if (variables.stopExport)
                        break;

                    variables.exportStatus = "In Progress";
                    variables.emailperfolderCount = 0;
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.totItemCountlist.Insert(variables.fileCount, files.MSGCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.pstfilesList.Insert(variables.fileCount, files.FullPath);
                    variables.fileCountdisp++;

                    Aspose.Email.MailMessage mailMessage = null;
                    // Here the extension is always the lower-cased export type. For "MBOX" it is
                    // ".mbox".
                    variables.ext = "." + variables.exportType.ToLower();

                    string subfolder = null;
                    if (files.Type == "file")
                    {
                        if (variables.stopExport)
                            break;

                        if (variables.productType == "1" && variables.emailCount >= 25)
                            break;

                        Log.WriteLog("\n");
                        Log.WriteLog("File : " + files.FullPath);
                        variables.item = files.FullPath;
                        if (variables.exportType == "MBOX")
                        {
                            // All single-file nodes append to one mbox file with a fixed name in
                            // the destination root. It is created on first use and opened in
                            // append mode afterwards.
                            string new_mbox_path = variables.destination + Path.DirectorySeparatorChar.ToString() + "BelvoTo" + variables.ext;

                            if (!File.Exists(new_mbox_path))
                            {
                                mw = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new FileStream(new_mbox_path, System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite), false);
                            }
                            else
                            {
                                // If opening for append fails, the exception goes to the console
                                // instead of the log, and mw is not reassigned.
                                try
                                {
                                    mw = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new FileStream(new_mbox_path, FileMode.Append, FileAccess.Write), false);

                                }
                                catch (Exception e)
                                {
                                    Console.WriteLine(e);
                                }
                            }
                        }
                        else
                        {
                            // For other types, a ".sbd" directory named with a fixed prefix plus
                            // the destination's last path segment is created. For example,
                            // destination "out" gives out\<prefix>_out.sbd.
                            subfolder = Path.Combine(variables.destination, "MSGWizard_" + Path.GetFileName(variables.destination) + ".sbd");
                            if (!Directory.Exists(subfolder))
                                Directory.CreateDirectory(subfolder);

                            // The mbox file is the same path with ".sbd" removed, for example
                            // out\<prefix>_out, so the file and its directory sit side by side.
                            string new_mbox_path = subfolder.Replace(".sbd", "");
                            if (!File.Exists(new_mbox_path))
                            {
                                mw = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new FileStream(new_mbox_path, System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite), false);
                            }
                            else
                            {

                                mw = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new FileStream(new_mbox_path, FileMode.Append, FileAccess.Write), false);

                            }
                        }

                        mailMessage = Aspose.Email.MailMessage.Load(files.FullPath);
                        // The MAPI form is created but not used. The writer takes the MailMessage.
                        Aspose.Email.Mapi.MapiMessage mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                        mw.WriteMessage(mailMessage);
                        variables.emailCount++;
                        variables.emailperfolderCount++;
                        variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                        Log.WriteLog("Conversion Status : Success");

                    }
                    else if (files.Type == "dir")
                    {
                            Log.WriteLog("\n");
                            Log.WriteLog("Folder : " + files.FullPath);
                            subfolder = variables.destination;

                            string[] tag = files.Tag.Split(Path.DirectorySeparatorChar);
                            string subfolder2 = null;
                            if (variables.exportType == "MBOX")
                            {
                                foreach (var item in tag)
                                {
                                    subfolder = Path.Combine(subfolder, item);

                                    if (!Directory.Exists(subfolder))
                                        Directory.CreateDirectory(subfolder);
                                }
                                // In MBOX mode the file sits inside the deepest folder and is
                                // named after the source folder. For example, Tag "Inbox\Work"
                                // with source folder ...\Work gives out\Inbox\Work\Work.mbox.
                                subfolder2 = subfolder + Path.DirectorySeparatorChar.ToString() + Path.GetFileName(files.FullPath) + variables.ext;
                            }
                            else
                            {
                                foreach (var item in tag)
                                {
                                    // Each Tag segment gets a ".sbd" directory. For example, Tag
                                    // "Inbox\Work" creates out\Inbox.sbd and then
                                    // out\Inbox.sbd\Work.sbd.
                                    subfolder = Path.Combine(subfolder, item + ".sbd");
                                    if (!Directory.Exists(subfolder))
                                        Directory.CreateDirectory(subfolder);
                                }
                                // Removes the last directory's name to get its parent, then adds
                                // that name without ".sbd". For example, out\Inbox.sbd\Work.sbd
                                // gives the mbox file out\Inbox.sbd\Work.
                                subfolder2 = Path.Combine(subfolder.Replace(Path.GetFileName(subfolder), ""), Path.GetFileNameWithoutExtension(subfolder));
                            }


                            // A new file is created with read-write access. An existing one is
                            // opened in append mode, so rerunning adds messages to it.
                            if (!File.Exists(subfolder2))
                            {
                                mw = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new FileStream(subfolder2, System.IO.FileMode.OpenOrCreate, FileAccess.ReadWrite), false);
                            }
                            else
                            {

                                mw = new Aspose.Email.Storage.Mbox.MboxrdStorageWriter(new FileStream(subfolder2, FileMode.Append, FileAccess.Write), false);

                            }
                            foreach (string file in Directory.GetFiles(files.FullPath, "*.eml", SearchOption.TopDirectoryOnly))
                            {

                                if (variables.stopExport)
                                    break;

                                // With productType "1" each dir node writes at most 25 messages.
                                if (variables.productType == "1" && variables.emailperfolderCount >= 25)
                                    break;


                                variables.item = file;
                                mailMessage = Aspose.Email.MailMessage.Load(file);
                                Aspose.Email.Mapi.MapiMessage mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                                mw.WriteMessage(mailMessage);
                                variables.emailCount++;
                                variables.emailperfolderCount++;
                                variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);

                        }

                        Log.WriteLog("Total Files : " + files.MSGCount);
                            // As in save(), this is the running total for the whole run, not the
                            // folder's count.
                            Log.WriteLog("Converted Files : " + variables.emailCount);
                    }

                    if (variables.stopExport)
                    {
                        variables.exportStatus = "Aborted";
                        break;
                    }

                    variables.exportStatus = "Completed";
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.fileCount++;
                    // Disposing the writer here closes this node's file before the next node opens
                    // another one.
                    if (mw != null)
                    {
                        mw.Dispose();
                    }


                }
                Log.WriteLog("\n\n");
                Log.WriteLog("Destination Path : " + variables.destination);
                variables.exportStatus = "";

            }
            catch (Exception e)
            {
                Log.WriteErrorLog(e.Message);
                variables.exportStatus = "Failed";
                variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
            }
            finally
            {
                // Covers the break paths and exceptions, where the per-node dispose above is
                // skipped.
                if (mw != null)
                {
                    mw.Dispose();
                }
            }
        }


        /// <summary>
        /// Adds all selected messages to one PST store. Folders in the store mirror each node's
        /// Tag, and the store is disposed at the end or on failure. Messages that fail to load are
        /// logged and skipped but still counted as processed.
        /// </summary>
        public static void savetoPST()
        {
            Aspose.Email.Storage.Pst.PersonalStorage pst = null;
            try
            {
                variables.emailCount = 0;

                // The store name joins the destination, one entry from the current time's list of
                // date-time formats with ':' and '/' turned into '_' so it fits in a file name,
                // and a fixed suffix. A file with the same name is opened and added to instead of
                // replaced.
                string pstFile = variables.destination +
                                           Path.DirectorySeparatorChar.ToString() + DateTime.Now.GetDateTimeFormats()[15].Replace(':', '_').Replace('/', '_') + "_BelvoTo.pst";
                if (!File.Exists(pstFile))
                {
                    // A new store is created in Unicode PST format.
                    pst = Aspose.Email.Storage.Pst.PersonalStorage.Create(pstFile, FileFormatVersion.Unicode);

                }
                else
                {
                    pst = Aspose.Email.Storage.Pst.PersonalStorage.FromFile(pstFile);
                }
                foreach (Node files in variables.selectedFiles)
                {
                    if (variables.stopExport)
                        break;

                    variables.exportStatus = "In Progress";
                    variables.emailperfolderCount = 0;
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.totItemCountlist.Insert(variables.fileCount, files.MSGCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.pstfilesList.Insert(variables.fileCount, files.FullPath);
                    variables.fileCountdisp++;

                    Aspose.Email.MailMessage mailMessage = null;
                    Aspose.Email.Mapi.MapiMessage mapiMsg = null;
                    variables.ext = "." + variables.exportType.ToLower();

                    if (files.Type == "file")
                    {
                        if (variables.stopExport)
                            break;

                        if (variables.productType == "1" && variables.emailCount >= 25)
                            break;

                        Log.WriteLog("\n");
                        Log.WriteLog("File : " + files.FullPath);
                        variables.item = files.FullPath;

                        // A single-file node goes into a folder under the store root named after
                        // the last segment of its Tag. The folder is reused if it exists and
                        // created otherwise. For example, Tag "Inbox\Work" gives root/Work.
                        FolderInfo temproot = pst.RootFolder.GetSubFolder(Path.GetFileName(files.Tag));
                        if (temproot == null)
                        {
                            rootfolder = pst.RootFolder.AddSubFolder(Path.GetFileName(files.Tag));
                        }
                        else
                        {
                            rootfolder = temproot;
                        }
                        parentfolder = rootfolder;
                        try
                        {
                            // A message that fails to load or convert is logged, counted as
                            // processed, and skipped with continue. That moves to the next node
                            // without setting "Completed" or advancing fileCount for this node.
                            mailMessage = Aspose.Email.MailMessage.Load(files.FullPath);
                            mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                        }
                        catch (Exception e)
                        {

                            Log.WriteErrorLog(e.Message);

                            if (mailMessage != null)
                            {
                                mailMessage.Dispose();
                            }
                            if (mapiMsg != null)
                            {
                                mapiMsg.Dispose();
                            }
                            variables.emailCount++;
                            variables.emailperfolderCount++;
                            variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                            continue;
                        }
                        // Not wrapped, so a failure to add the message goes to the outer catch and
                        // ends the whole run.
                        parentfolder.AddMessage(mapiMsg);
                        variables.emailCount++;
                        variables.emailperfolderCount++;
                        variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                        Log.WriteLog("Conversion Status : Success");
                    }
                    else if (files.Type == "dir")
                    {
                        // Errors inside a dir node are logged here and do not stop the run. The
                        // node is still marked "Completed" below.
                        try
                        {
                            Log.WriteLog("\n");
                            Log.WriteLog("Folder : " + files.FullPath);
                            var tag = files.Tag;

                            String[] folderNames = tag.Split(Path.DirectorySeparatorChar);
                            int i = 0;
                            FolderInfo temporaryfolder = new FolderInfo();
                            // Walks the Tag segments and finds or creates each folder under the
                            // previous one. For example, "Inbox\Work\2021" resolves root/Inbox,
                            // then Inbox/Work, then Work/2021, and parentfolder ends at the last
                            // one.
                            foreach (String fold in folderNames)
                            {
                                if (i == 0)
                                {
                                    FolderInfo temproot1 = pst.RootFolder.GetSubFolder(Path.GetFileName(fold));
                                    if (temproot1 == null)
                                    {
                                        rootfolder = pst.RootFolder.AddSubFolder(Path.GetFileName(fold));
                                    }
                                    else
                                    {
                                        rootfolder = temproot1;
                                    }
                                    parentfolder = rootfolder;
                                    i++;

                                }
                                else
                                {
                                    temporaryfolder = parentfolder.GetSubFolder(fold);
                                    if (temporaryfolder == null)
                                    {
                                        parentfolder = parentfolder.AddSubFolder(fold);
                                    }
                                    else
                                    {
                                        parentfolder = temporaryfolder;
                                    }
                                    i++;
                                }
                            }

                            foreach (string file in System.IO.Directory.GetFiles(files.FullPath, "*.eml", System.IO.SearchOption.TopDirectoryOnly))
                            {

                                if (variables.stopExport)
                                    break;

                                if (variables.productType == "1" && variables.emailperfolderCount >= 25)
                                    break;

                                variables.item = file;
                                // A message that fails to load is logged, counted as processed and
                                // skipped, leaving the rest of the folder to continue.
                                try
                                {
                                    mailMessage = Aspose.Email.MailMessage.Load(file);
                                     mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                                }
                                catch (Exception e)
                                {

                                    Log.WriteErrorLog(e.Message);

                                    if (mailMessage != null)
                                    {
                                        mailMessage.Dispose();
                                    }
                                    if (mapiMsg != null)
                                    {
                                        mapiMsg.Dispose();
                                    }
                                    variables.emailCount++;
                                    variables.emailperfolderCount++;
                                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                                    continue;
                                }
                                try
                                {
                                    // A failure while adding to the store is logged only. The
                                    // counters below still count the message.
                                    parentfolder.AddMessage(mapiMsg);
                                }
                                catch (Exception e)
                                {
                                    Log.WriteErrorLog(e.Message);
                                }
                                variables.emailCount++;
                                variables.emailperfolderCount++;
                                variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);

                            }
                            Log.WriteLog("Total Files : " + files.MSGCount);
                            Log.WriteLog("Converted Files : " + variables.emailCount);
                        }
                        catch (Exception e)
                        {
                            Log.WriteErrorLog(e.Message);
                        }
                    }

                    if (variables.stopExport)
                    {
                        variables.exportStatus = "Aborted";
                        break;
                    }

                    variables.exportStatus = "Completed";
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.fileCount++;
                }

                Log.WriteLog("\n\n");
                Log.WriteLog("Destination Path : " + variables.destination);
                variables.exportStatus = "";


                // pst is disposed here on the normal path and in the catch on failure, so the
                // store is released either way.
                if (pst != null)
                {
                    pst.Dispose();
                }

            }
            catch (Exception e)
            {
                Log.WriteErrorLog(e.Message);
                variables.exportStatus = "Failed";
                variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                if (pst != null)
                {
                    pst.Dispose();
                }
            }
        }


        /// <summary>
        /// Uploads messages to an IMAP server through variables.imapClient. It makes sure the root
        /// folder named by variables.rootname exists, then appends each node's messages to a folder
        /// path built from its Tag under that root. Folder names use "/" between levels, and runs
        /// of two spaces are shortened.
        /// </summary>
        public static void savetoImap()
        {
            try
            {
                variables.emailCount = 0;
                String imapRootFolder = null;

                imapRootFolder = variables.rootname;

                Aspose.Email.Clients.Imap.ImapFolderInfo imapFolderInfo;
                // The out parameter comes back null when the folder is absent. In that case the
                // root is created and its own name is used as the parent.
                variables.imapClient.ExistFolder(imapRootFolder, out imapFolderInfo);
                if (imapFolderInfo == null)
                {
                    variables.imapClient.CreateFolder(imapRootFolder);
                    variables.imapClient.ListFolders(imapRootFolder);
                    imapParent = imapRootFolder;
                }
                else
                {
                    // For an existing root, the name reported by the server is used as the parent
                    // path.
                    imapParent = imapFolderInfo.Name;
                }

                foreach (Node files in variables.selectedFiles)
                {
                    if (variables.stopExport)
                        break;

                    variables.exportStatus = "In Progress";
                    variables.emailperfolderCount = 0;
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.totItemCountlist.Insert(variables.fileCount, files.MSGCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.pstfilesList.Insert(variables.fileCount, files.FullPath);
                    variables.fileCountdisp++;

                    Aspose.Email.MailMessage mailMessage = null;
                    variables.ext = "." + variables.exportType.ToLower();

                    if (files.Type == "file")
                    {
                        if (variables.stopExport)
                            break;

                        if (variables.productType == "1" && variables.emailCount >= 25)
                            break;

                        Log.WriteLog("\n");
                        Log.WriteLog("File : " + files.FullPath);
                        variables.item = files.FullPath;

                        imapSubParent = imapParent;

                        Aspose.Email.Clients.Imap.ImapFolderInfo imapFolderInfo2 = null;
                        string imapFolderName = null;


                        // Every pair of spaces in the Tag becomes one space. For example, "A  B"
                        // becomes "A B", and three spaces become two. The whole Tag is added under
                        // the root with "/", for example root "Backup" and Tag "Inbox" give
                        // "Backup/Inbox".
                        if (files.Tag.Contains("  "))
                        {
                            string subtag = files.Tag.Replace("  ", " ");
                            imapFolderName = imapSubParent + "/" + subtag;
                        }
                        else
                        {
                            imapFolderName = imapSubParent + "/" + files.Tag;
                        }
                        variables.imapClient.ExistFolder(imapFolderName, out imapFolderInfo2);
                        if (imapFolderInfo2 == null)
                        {
                            // The root is selected before the subfolder is created, and the new
                            // folder's path becomes the append target.
                            variables.imapClient.SelectFolder(imapRootFolder);
                            variables.imapClient.CreateFolder(imapFolderName);
                            imapSubParent = imapFolderName;

                        }
                        else
                        {
                            imapSubParent = imapFolderInfo2.Name;
                        }



                        mailMessage = Aspose.Email.MailMessage.Load(files.FullPath);
                        Aspose.Email.Mapi.MapiMessage mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                        // The original MailMessage is uploaded. The MAPI form created above is not
                        // used.
                        variables.imapClient.AppendMessage(imapSubParent, mailMessage);
                        variables.emailCount++;
                        variables.emailperfolderCount++;
                        variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                        Log.WriteLog("Conversion Status : Success");
                    }
                    else if (files.Type == "dir")
                    {
                            Log.WriteLog("\n");
                            Log.WriteLog("Folder : " + files.FullPath);

                            Aspose.Email.Clients.Imap.ImapFolderInfo imapFolderInfo2 = null;
                            imapSubParent = imapParent;

                            // The Tag is split on a literal backslash, whatever the platform's
                            // separator. Each segment adds one level, for example "Inbox\Work"
                            // gives Backup/Inbox and then Backup/Inbox/Work. Levels are created in
                            // order, so a parent exists before its child.
                            string[] tag = files.Tag.Split(@"\");

                            foreach (string fold in tag)
                            {
                                string imapFolderName = null;
                                if (fold.Contains("  "))
                                {
                                    string subfold = fold.Replace("  ", " ");
                                    imapFolderName = imapSubParent + "/" + subfold;
                                }
                                else
                                {
                                    imapFolderName = imapSubParent + "/" + fold;
                                }

                                variables.imapClient.ExistFolder(imapFolderName, out imapFolderInfo2);
                                if (imapFolderInfo2 == null)
                                {
                                    variables.imapClient.SelectFolder(imapRootFolder);
                                    variables.imapClient.CreateFolder(imapFolderName);
                                    imapSubParent = imapFolderName;
                                }
                                else
                                {
                                    // When the folder already exists, its reported name becomes
                                    // the base for the next level and the append target.
                                    imapSubParent = imapFolderInfo2.Name;
                                }


                            }


                            foreach (string file in System.IO.Directory.GetFiles(files.FullPath, "*.eml", System.IO.SearchOption.TopDirectoryOnly))
                            {
                                if (variables.stopExport)
                                    break;

                                // With productType "1" each dir node uploads at most 25 messages.
                                if (variables.productType == "1" && variables.emailperfolderCount >= 25)
                                    break;

                                variables.item = file;
                                mailMessage = Aspose.Email.MailMessage.Load(file);
                                Aspose.Email.Mapi.MapiMessage mapiMsg = Aspose.Email.Mapi.MapiMessage.FromMailMessage(mailMessage);
                                variables.imapClient.AppendMessage(imapSubParent, mailMessage);
                                variables.emailCount++;
                                variables.emailperfolderCount++;
                                variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                            }
                            Log.WriteLog("Total Files : " + files.MSGCount);
                            Log.WriteLog("Converted Files : " + variables.emailCount);
                    }


                    if (variables.stopExport)
                    {
                        variables.exportStatus = "Aborted";
                        break;
                    }

                    variables.exportStatus = "Completed";
                    variables.totExportedCountlist.Insert(variables.fileCount, variables.emailperfolderCount);
                    variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
                    variables.fileCount++;
                }


                Log.WriteLog("\n\n");
                Log.WriteLog("Destination Path : " + variables.destination);
                variables.exportStatus = "";
            }
            catch (Exception e)
            {
                Log.WriteErrorLog(e.Message);
                variables.exportStatus = "Failed";
                variables.exportStatlist.Insert(variables.fileCount, variables.exportStatus);
            }

        }



        /// <summary>
        /// Stamps a semi-transparent red text line on every page of the PDF at strFile. It writes
        /// to a temporary copy whose name ends in "1.pdf" and then swaps it in under the original
        /// name.
        /// </summary>
        public static void WaterMarkPdf(string strFile)
        {
            var working_namepdf = strFile.Remove(strFile.Length - 4);
            working_namepdf = working_namepdf + "1" + ".pdf";

            PdfDocument pdf_doc = new PdfDocument(new PdfReader(strFile), new PdfWriter(working_namepdf));
            PdfCanvas part = new PdfCanvas(pdf_doc.GetFirstPage().NewContentStreamBefore(), new PdfResources(), pdf_doc);
            // Helvetica is one of the standard PDF fonts, so the font is created without any font
            // file.
            PdfFont font = PdfFontFactory.CreateFont(iText.IO.Font.FontProgramFactory.CreateFont("Helvetica"));

            int totalpage = pdf_doc.GetNumberOfPages();
            for (int i = 1; i <= totalpage; i++)
            {
                // Each page gets a canvas on top of its existing content, so the text is drawn
                // over the page.
                PdfCanvas over = new PdfCanvas(pdf_doc.GetPage(i));
                over.SetFillColor(iText.Kernel.Colors.ColorConstants.RED);
                var water_text = new iText.Layout.Element.Paragraph("BelvoTo Demo Version").SetFont(font).SetFontSize(35);
                // The 50% fill opacity is set inside SaveState and RestoreState, so it does not
                // carry over to anything drawn later on the page.
                over.SaveState();
                PdfExtGState gs1 = new PdfExtGState();
                gs1.SetFillOpacity(0.50f);
                over.SetExtGState(gs1);
                iText.Layout.Canvas canvas = new iText.Layout.Canvas(over, pdf_doc, pdf_doc.GetDefaultPageSize());
                // Places the 35-point paragraph centred at fixed coordinates x 297 and y 450 with
                // no rotation, at the same spot on every page whatever the page size.
                canvas.ShowTextAligned(water_text, 297, 450, 1, TextAlignment.CENTER, VerticalAlignment.TOP, 0);
                over.RestoreState();
            }
            // Closing writes the copy. The original is deleted and the copy is moved into its
            // name.
            pdf_doc.Close(); File.Delete(strFile); File.Move(working_namepdf, strFile); File.Delete(working_namepdf);
        }
        /// <summary>
        /// Builds one CSV row for a message with columns for date, subject, body, sender, To, Cc,
        /// attachment names and attachment path. Each value is quoted after its double quotes are
        /// removed. Each column is built in its own try block, so a missing value such as a null
        /// subject yields an empty quoted field and keeps the columns aligned. Every field ends
        /// with a comma, so the row ends with one too.
        /// </summary>
        public static String GetCSVStringFromEmail(Aspose.Email.Mapi.MapiMessage mapiMessageObj, Aspose.Email.MailMessage mailMessageObj, string strFolderPath)
        {
            string csvData = string.Empty;
            try
            {

                char quote = '\"';
                char comma = ',';
                try
                {
                    DateTime deliveryTime = mapiMessageObj.DeliveryTime;
                    // DeliveryTime is formatted with the current culture's default date-time
                    // format.
                    csvData += quote + deliveryTime.ToString() + quote + comma;//Date
                }
                catch { csvData += quote.ToString() + quote + comma; }
                try
                {
                    csvData += quote + mapiMessageObj.Subject.Replace("\"", "") + quote + comma;//Subject
                }
                catch { csvData += quote.ToString() + quote + comma; }
                try
                {
                    string body = mapiMessageObj.Body;
                    body = body.Replace("\"", "");
                    // The body is cut to its first 32500 characters. For example, a
                    // 40000-character body keeps 32500. Commas stay in the body, since the field
                    // is quoted.
                    if (body.Length > 32500) { body = body.Remove(32500); }
                    csvData += quote + body + quote + comma;
                }
                catch { csvData += quote.ToString() + quote + comma; }
                try
                {
                    string senderaddress = mapiMessageObj.SenderEmailAddress;
                    senderaddress = senderaddress.Replace("\"", "");
                    // Commas inside addresses become ';', so a list such as "a@x, b@y" ends up as
                    // "a@x; b@y" in one field. The To and Cc fields below follow the same rule.
                    senderaddress = senderaddress.Replace(",", ";");
                    csvData += quote + senderaddress + quote + comma;
                }
                catch { csvData += quote.ToString() + quote + comma; }

                try
                {
                    string to = mapiMessageObj.DisplayTo;
                    to = to.Replace("\"", "");
                    to = to.Replace(",", ";");
                    csvData += quote + to + quote + comma;
                }
                catch { csvData += quote.ToString() + quote + comma; }

                try
                {
                    string cc = mapiMessageObj.DisplayCc;
                    cc = cc.Replace("\"", "");
                    cc = cc.Replace(",", ";");
                    csvData += quote + cc + quote + comma;
                }
                catch { csvData += quote.ToString() + quote + comma; }

                string attachmentsNames = string.Empty;
                try
                {
                    // Uses the same name order and cleaning as getmessages. Each named attachment
                    // is also saved straight into strFolderPath under its cleaned name, without
                    // numbered alternatives, and a failed save is ignored.
                    foreach (Aspose.Email.Mapi.MapiAttachment attach in mapiMessageObj.Attachments)
                    {

                        String attachmentName = string.Empty;

                        if (attach.LongFileName != null)
                        {
                            attachmentName = attach.LongFileName;
                        }
                        else if (attach.DisplayName != null)
                        {
                            attachmentName = attach.DisplayName;
                        }
                        else if (attach.FileName != null)
                        {
                            attachmentName = attach.FileName;
                        }

                        if (attachmentName.Length > 0)
                        {
                            attachmentsNames += attachmentName;
                            attachmentsNames += "; ";
                            attachmentName = attachmentName.Trim();
                            attachmentName = attachmentName.Replace(':', '_');
                            attachmentName = attachmentName.Replace('*', '_');
                            attachmentName = attachmentName.Replace('?', '_');
                            attachmentName = attachmentName.Replace('>', '_');
                            attachmentName = attachmentName.Replace('<', '_');
                            attachmentName = attachmentName.Replace('|', '_');
                            attachmentName = attachmentName.Replace('"', '_');
                            attachmentName = attachmentName.Replace("\\", "_");
                            attachmentName = attachmentName.Replace("/", "_");
                            attachmentName = attachmentName.Replace("\t", "_");
                            attachmentName = attachmentName.Replace("\n", "_");

                            try
                            {
                                string destinationDir = strFolderPath + "/" + attachmentName;

                                attach.Save(destinationDir);
                            }
                            catch (Exception e) { }
                        }

                    }
                    // The names column keeps the original, uncleaned names, for example "a.pdf;
                    // b.txt; ".
                    csvData += quote + attachmentsNames + quote + comma;//AttachmentsNames
                }
                catch (Exception e) { csvData += quote.ToString() + quote + comma; }


                try
                {
                    // The path column is written only when at least one attachment name was found.
                    // Without attachments the row stops after the names column.
                    if (attachmentsNames.Length > 0)
                    {
                        csvData += quote + (strFolderPath) + quote + comma;//AttachmentPath
                        return csvData;
                    }
                    else
                    {
                        return csvData;
                    }

                }
                catch (Exception e) { return csvData; }




            }
            catch (Exception e)
            {
                return csvData;
            }
        }
        /// <summary>
        /// Builds the full output path for one message: folder, then a name made from sender,
        /// subject and date according to variables.nameType, then "[n]" and the current extension.
        /// For example, message 3 with ext ".eml", nameType 0 and subject "Re: Q3" gives folder\Re_
        /// Q3-&lt;dd-MM-yyyy&gt;[3].eml.
        /// </summary>
        public static string get_email_file_path_using_message(Aspose.Email.Mapi.MapiMessage msg, int message_num, string folder_name)
        {

            char[] invalid_chars = Path.GetInvalidFileNameChars();
            // The number suffix keeps names unique within a run even when sender, subject and date
            // repeat. For n = 3 and ".eml", pad_file is "[3].eml" (7 characters), passed on as 8
            // to also count the separator.
            var pad_num = "[" + message_num.ToString() + "]";
            String pad_file = pad_num + variables.ext;

            String msg_from = "";
            String msg_subject = "";
            // A null sender or subject becomes an empty string, so get_email_file_name can always
            // take their lengths.
            if (msg.SenderSmtpAddress != null)
                msg_from = msg.SenderSmtpAddress;
            if (msg.Subject != null)
                msg_subject = msg.Subject;

            var name_emailFile = get_email_file_name(msg_from, msg_subject, msg.DeliveryTime, folder_name.Length, pad_file.Length + 1, message_num);
            // Every character that is invalid in a file name on the current platform becomes '_'.
            // This includes the separators and, on Windows, ':' from the time formats. Only the
            // generated base name is cleaned; the number suffix and extension are added
            // afterwards.
            foreach (char invalid in invalid_chars)
            {

                name_emailFile = name_emailFile.Replace(invalid.ToString(), "_");
            }
            return folder_name + Path.DirectorySeparatorChar.ToString() + name_emailFile + pad_file;
        }

        /// <summary>
        /// Joins sender, subject and a formatted date in the order chosen by variables.nameType,
        /// cutting the subject when an estimated path length passes win_path_len. Any nameType not
        /// listed, and 9, returns an empty base, so the file name is just "[n].ext".
        /// </summary>
        public static string get_email_file_name(string msg_from, string msg_subject, DateTime msg_date, int folder_name_len, int pad_len, int count)
        {
            string result_filename = "";
            int subject_len = msg_subject.Length;
            int from_len = 10;
            //Windows PATH LENGTH is 260 chars including NULL which is the string terminator. hence 259. for some reason Directory.CreateDirectory uses this windows API function.
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa365247(v=vs.85).aspx#maxpath
            // https://msdn.microsoft.com/en-us/library/windows/desktop/aa363954(v=vs.85).aspx
            int win_path_len = 259;

            // subject :: date
            if (variables.nameType == 0)
            {
                // Excess length for layout 0. For example, folder length 100, pad 8 and subject
                // 200 give 100 + 8 + 200 - 259 = 49, so the subject keeps its first 151
                // characters.
                int extra_len = folder_name_len + pad_len + subject_len - win_path_len;
                String string_msgdate = "";
                string_msgdate = msg_date.ToString("dd-MM-yyyy");
                if (extra_len <= 0)
                {
                    result_filename = msg_subject + "-" + string_msgdate;
                }
                else
                {
                    // Math.Max stops a negative length when the excess is larger than the subject.
                    // For example, subject 30 and excess 40 give an empty subject followed by "-"
                    // and the date.
                    result_filename = msg_subject.Substring(0, Math.Max(0, subject_len - extra_len)) + "-" + string_msgdate;

                }
            }
            // from :: subject :: date
            else if (variables.nameType == 1)
            {
                // Layout 1 adds the fixed from_len of 10 plus one joining character in place of
                // the sender's real length. For example, 100 + 8 + 200 + 10 + 1 - 259 = 60 keeps
                // 140 subject characters. The date here is in year-month-day order.
                int extra_len = folder_name_len + pad_len + subject_len + from_len + 1 - win_path_len;
                String string_msgdate = "";
                string_msgdate = msg_date.ToString("yyyy-MM-dd");
                if (extra_len <= 0)
                {
                    result_filename = msg_from + "-" + msg_subject + "-" + string_msgdate;
                }
                else
                {
                    result_filename = msg_from + "-" + msg_subject.Substring(0, Math.Max(0, subject_len - extra_len)) + "-" + string_msgdate;
                }
            }

            // from :: subject :: date
            else if (variables.nameType == 2)
            {
                // Layouts 2 to 8 count the sender's real length, from_len and two joining
                // characters. For example, folder 100, pad 8, sender 20 and subject 150 give 100 +
                // 8 + 20 + 150 + 10 + 2 - 259 = 31, so the subject keeps 119 characters.
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                string_msgdate = msg_date.ToString("dd-MM-yyyy");
                if (extra_len <= 0)
                {
                    result_filename = msg_from + "-" + msg_subject + "-" + string_msgdate;
                }
                else
                {
                    result_filename = msg_from + "-" + msg_subject.Substring(0, Math.Max(0, subject_len - extra_len)) + "-" + string_msgdate;
                }
            }

            // date :: from :: subject
            else if (variables.nameType == 3)
            {
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                string_msgdate = msg_date.ToString("dd-MM-yyyy");

                if (extra_len <= 0)
                {
                    // Layout 3 puts the date first, then sender, then subject. Only the subject is
                    // shortened when the excess is positive.
                    result_filename = string_msgdate + "-" + msg_from + "-" + msg_subject;
                }
                else
                {
                    result_filename = string_msgdate + "-" + msg_from + "-" + msg_subject.Substring(0, Math.Max(0, subject_len - extra_len));
                }
            }

            // date :: from :: subject
            else if (variables.nameType == 4)
            {
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                // "hh" is the 12-hour clock and the format has no AM/PM marker. The ':' characters
                // are replaced by '_' in the caller on platforms where they are invalid in file
                // names.
                string_msgdate = msg_date.ToString("yyyy-MM-dd hh:mm:ss");
                if (extra_len <= 0)
                {
                    result_filename = string_msgdate + "-" + msg_from + "-" + msg_subject;
                }
                else
                {
                    result_filename = string_msgdate + "-" + msg_from + "-" + msg_subject.Substring(0, Math.Max(0, subject_len - extra_len));
                }
            }

            // date
            else if (variables.nameType == 5)
            {
                // Both branches give the same name, so for layout 5 the computed excess does not
                // affect the result and the name is just the date and time.
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                string_msgdate = msg_date.ToString("yyyy-MM-dd-hhmm");
                if (extra_len <= 0)
                {
                    result_filename = string_msgdate;
                }
                else
                {
                    result_filename = string_msgdate;
                }
            }

            // from :: date
            else if (variables.nameType == 6)
            {
                // As in layout 5, both branches match, so the sender and date are never shortened
                // here.
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                string_msgdate = msg_date.ToString("yyyy-MM-dd-hhmm");
                if (extra_len <= 0)
                {
                    result_filename = msg_from + "-" + string_msgdate;
                }
                else
                {
                    result_filename = msg_from + "-" + string_msgdate;
                }
            }

            // date :: subject :: from
            else if (variables.nameType == 7)
            {
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                // Layout 7 uses month-day-year order and puts the sender last, after the possibly
                // shortened subject.
                string_msgdate = msg_date.ToString("MM-dd-yyyy");
                if (extra_len <= 0)
                {
                    result_filename = string_msgdate + "-" + msg_subject + "-" + msg_from;
                }
                else
                {
                    result_filename = string_msgdate + "-" + msg_subject.Substring(0, Math.Max(0, subject_len - extra_len)) + "-" + msg_from;
                }
            }

            // date :: from :: subject
            else if (variables.nameType == 8)
            {
                int extra_len = folder_name_len + pad_len + msg_from.Length + subject_len + from_len + 2 - win_path_len;
                String string_msgdate = "";
                // Layout 8 is built the same way as layout 3 but formats the date as
                // year-month-day.
                string_msgdate = msg_date.ToString("yyyy-MM-dd");
                if (extra_len <= 0)
                {
                    result_filename = string_msgdate + "-" + msg_from + "-" + msg_subject;
                }
                else
                {
                    result_filename = string_msgdate + "-" + msg_from + "-" + msg_subject.Substring(0, Math.Max(0, subject_len - extra_len));
                }
            }

            else if (variables.nameType == 9)
            {
                // Layout 9 gives no base name. The caller's number suffix then makes the whole
                // file name, for example "[3].eml".
                result_filename = "";
            }
            return result_filename;
        }



    }
}
