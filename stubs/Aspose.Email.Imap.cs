// Working replacement for Aspose.Email's ImapClient (Aspose.Email needs a paid licence): only the members
// Export.cs calls and the constructor the start needs, handed on to MailKit's ImapClient.
using System.Collections.Generic;
using System.Linq;
using MailKit;
using MailKit.Security;

namespace Aspose.Email.Clients.Imap
{
    public class ImapFolderInfo
    {
        // The folder's full name.
        public string Name;
    }

    public class ImapClient
    {
        readonly MailKit.Net.Imap.ImapClient client = new MailKit.Net.Imap.ImapClient();

        public ImapClient(string host, int port, string username, string password)
        {
            client.Connect(host, port, SecureSocketOptions.Auto);
            client.Authenticate(username, password);
        }

        public bool ExistFolder(string name, out ImapFolderInfo info)
        {
            info = null;
            try
            {
                info = new ImapFolderInfo { Name = client.GetFolder(name).FullName };
            }
            catch (FolderNotFoundException)
            {
            }
            return info != null;
        }

        // Creates each missing level of a '/'-separated path.
        public void CreateFolder(string path)
        {
            IMailFolder folder = client.GetFolder(client.PersonalNamespaces[0]);
            foreach (string name in path.Split('/'))
            {
                folder = folder.GetSubfolders().FirstOrDefault(f => f.Name == name) ?? folder.Create(name, true);
            }
        }

        public List<ImapFolderInfo> ListFolders(string path)
        {
            return client.GetFolder(path).GetSubfolders().Select(f => new ImapFolderInfo { Name = f.FullName }).ToList();
        }

        public void SelectFolder(string path)
        {
            client.GetFolder(path).Open(FolderAccess.ReadWrite);
        }

        public void AppendMessage(string folder, MailMessage message)
        {
            client.GetFolder(folder).Append(message.mime);
        }
    }
}
