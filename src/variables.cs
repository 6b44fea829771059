/*
 * Keeps the export's shared state in mutable static fields, so every caller reads and writes the
 * same values for the life of the process: the selected nodes, the export type, extension and
 * destination, the counters, the stop and attachment flags, per-item result lists and one IMAP
 * client. Nothing here resets them between exports.
 */
using System.Collections.Generic;
using dev_datatree.Nodes;

namespace QuaveLix
{
    static class variables
    {
        public static List<Node> selectedFiles = new List<Node>();
        public static string exportType;
        public static string ext;
        public static string destination;
        public static string item;
        public static string exportStatus;
        public static string rootname;
        // The demo edition: Export limits each item to 25 messages and stamps PDFs.
        public static readonly string productType = "1";
        public static int emailCount;
        public static int emailperfolderCount;
        public static int fileCount;
        public static int fileCountdisp;
        public static int nameType;
        public static bool stopExport;
        public static bool embedAttach;
        /// <summary>
        /// These per-item lists are independent. Code that pairs them by index must add to each one
        /// in the same order.
        /// </summary>
        public static List<int> totExportedCountlist = new List<int>();
        public static List<int> totItemCountlist = new List<int>();
        public static List<string> exportStatlist = new List<string>();
        public static List<string> pstfilesList = new List<string>();
        public static Aspose.Email.Clients.Imap.ImapClient imapClient;
    }
}
