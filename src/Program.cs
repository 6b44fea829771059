using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using dev_datatree.Nodes;

namespace QuaveLix
{
    static class Program
    {
        static readonly string[] types = { "EML", "MSG", "HTML", "MHT", "PDF", "DOC", "TXT", "CSV", "MBOX", "THUNDERBIRD", "PST", "IMAP" };

        public static int Main(string[] args)
        {
            if (args.Length < 3 || !types.Contains(args[0].ToUpper())
                || args.Where((arg, i) => arg == "-name" && (i + 1 == args.Length || !int.TryParse(args[i + 1], out _))).Any())
            {
                Console.WriteLine("usage: QuaveLix TYPE DESTINATION SOURCE... [-name N] [-embed]");
                Console.WriteLine("  TYPE: " + string.Join(", ", types));
                Console.WriteLine("  for IMAP, DESTINATION is imap://USER:PASSWORD@HOST:PORT/ROOTFOLDER");
                return 1;
            }

            variables.exportType = args[0].ToUpper();
            variables.nameType = 0;
            variables.embedAttach = false;
            variables.stopExport = false;
            variables.fileCount = 0;
            variables.fileCountdisp = 0;
            variables.selectedFiles = new List<Node>();
            variables.totExportedCountlist = new List<int>();
            variables.totItemCountlist = new List<int>();
            variables.exportStatlist = new List<string>();
            variables.pstfilesList = new List<string>();

            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "-name")
                {
                    variables.nameType = int.Parse(args[++i]);
                }
                else if (args[i] == "-embed")
                {
                    variables.embedAttach = true;
                }
                else if (Directory.Exists(args[i]))
                {
                    addFolder(Path.GetFullPath(args[i]));
                }
                else
                {
                    string file = Path.GetFullPath(args[i]);
                    variables.selectedFiles.Add(new Node { Type = "file", FullPath = file, Tag = Path.GetFileName(Path.GetDirectoryName(file)), MSGCount = 1 });
                }
            }

            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                variables.stopExport = true;
            };

            if (variables.exportType == "IMAP")
            {
                Uri account = new Uri(args[1]);
                string[] user = account.UserInfo.Split(':', 2);
                try
                {
                    variables.imapClient = new Aspose.Email.Clients.Imap.ImapClient(account.Host, account.Port, Uri.UnescapeDataString(user[0]), Uri.UnescapeDataString(user[1]));
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    return 1;
                }
                variables.rootname = Uri.UnescapeDataString(account.AbsolutePath.Trim('/'));
                variables.destination = account.Host;
                Export.savetoImap();
            }
            else
            {
                variables.destination = Path.GetFullPath(args[1]);
                Directory.CreateDirectory(variables.destination);
                if (variables.exportType == "MBOX" || variables.exportType == "THUNDERBIRD")
                    Export.savetoMBOX();
                else if (variables.exportType == "PST")
                    Export.savetoPST();
                else
                    Export.save();
            }

            for (int i = 0; i < variables.pstfilesList.Count; i++)
            {
                Console.WriteLine(variables.pstfilesList[i] + " : " + variables.exportStatlist[i] + " : " + variables.totExportedCountlist[i] + " of " + variables.totItemCountlist[i]);
            }
            return 0;
        }

        // A source folder and each folder below it that holds .eml files, tagged by their path from the source's parent.
        static void addFolder(string folder)
        {
            string parent = Path.GetDirectoryName(folder);
            foreach (string dir in new[] { folder }.Concat(Directory.GetDirectories(folder, "*", SearchOption.AllDirectories).OrderBy(d => d, StringComparer.Ordinal)))
            {
                int count = Directory.GetFiles(dir, "*.eml", SearchOption.TopDirectoryOnly).Length;
                if (dir == folder || count > 0)
                {
                    variables.selectedFiles.Add(new Node { Type = "dir", FullPath = dir, Tag = Path.GetRelativePath(parent, dir), MSGCount = count });
                }
            }
        }
    }
}
