// Stand-in for Microsoft.Office.Interop.Outlook.Application (the running Outlook with its mail accounts).
// Outlook is not installed where this stand-in is used, so making the application fails as it does
// without Outlook: FileNotFoundException, which callers treat as "Outlook is not installed".
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public class Application
    {
        public Application()
        {
            throw new FileNotFoundException("Microsoft Outlook is niet geïnstalleerd.", "OUTLOOK.EXE");
        }

        public NameSpace Session { get; } = new NameSpace();
    }

    public class NameSpace
    {
        public Accounts Accounts { get; } = new Accounts();
    }

    public class Account
    {
        public string DisplayName { get; set; } = string.Empty;
        public string SmtpAddress { get; set; } = string.Empty;
    }

    public class Accounts : IEnumerable<Account>
    {
        private readonly List<Account> _accounts = new List<Account>();

        public int Count => _accounts.Count;

        public IEnumerator<Account> GetEnumerator() => _accounts.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
