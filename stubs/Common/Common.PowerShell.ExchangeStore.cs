// Stand-in for the Exchange Management Shell of Common.PowerShell: runs the DumpPublicFoldersInfo script over the in-memory Exchange store.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Exchange.WebServices.Data.Server;

namespace Common.PowerShell
{
    /// <summary>
    /// A shell that knows one script, DumpPublicFoldersInfo (its first line names it): it writes the records the script
    /// writes, from the public folders of <see cref="ExchangeStore.Current"/>. A folder's content mailbox and owner is the
    /// store's public folder mailbox; a folder without items is skipped with "No items", every folder when there is no
    /// such mailbox with "Wrong permissions". Other scripts fail.
    /// </summary>
    public sealed class ExchangeStorePowerShellHost : IExchangePowerShellHost
    {
        public const string DumpPublicFoldersInfoScriptName = "DumpPublicFoldersInfo";

        public void Run(string script, string arguments, PowershellVersion version)
        {
            if (!script.TrimStart('\uFEFF', ' ', '\r', '\n').StartsWith("# " + DumpPublicFoldersInfoScriptName + ":", StringComparison.Ordinal))
            {
                throw new PowerShellScriptExecutionException("This shell runs only the " + DumpPublicFoldersInfoScriptName + " script.");
            }

            var files = Regex.Matches(arguments, "\"([^\"]*)\"|(\\S+)").Cast<Match>()
                .Select(match => match.Groups[1].Success ? match.Groups[1].Value : match.Groups[2].Value).ToArray();
            if (files.Length != 2)
            {
                throw new PowerShellScriptExecutionException("The script takes the folders file and the skipped folders file: " + arguments);
            }

            var folders = new List<string>();
            var skipped = new List<string>();
            var store = ExchangeStore.Current;
            lock (store.SyncRoot)
            {
                var owner = store.PublicFolderMailbox;
                foreach (var folder in store.PublicFolders)
                {
                    var mailboxName = owner?.SmtpAddress ?? "Unknown";
                    var storeName = owner?.DatabaseName ?? "Unknown";
                    if (owner == null)
                    {
                        skipped.Add(Record(folder.Path, mailboxName, storeName, "Wrong permissions"));
                    }
                    else if (folder.Items.Count == 0)
                    {
                        skipped.Add(Record(folder.Path, mailboxName, storeName, "No items"));
                    }
                    else
                    {
                        folders.Add(Record(folder.HexEntryId, owner.Sid, folder.Path, mailboxName, storeName));
                    }
                }
            }

            File.WriteAllText(files[0], string.Join("\r\n\r\n", folders), Encoding.UTF8);
            File.WriteAllText(files[1], string.Join("\r\n\r\n", skipped), Encoding.UTF8);
        }

        private static string Record(params string[] fields)
        {
            return string.Join("\r\n", fields);
        }
    }
}
