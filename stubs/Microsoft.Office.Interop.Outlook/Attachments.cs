// Stand-in for Microsoft.Office.Interop.Outlook (Outlook, the add-in's host): attachments and recipients of a mail item.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Office.Interop.Outlook
{
    public enum OlMailRecipientType { olOriginator = 0, olTo = 1, olCC = 2, olBCC = 3 }

    /// <summary>A file attached to a mail item; it holds the file's bytes.</summary>
    public class Attachment
    {
        private readonly byte[] _data;

        public Attachment(string fileName, byte[] data)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentException("An attachment needs a file name.", nameof(fileName));
            FileName = fileName;
            DisplayName = fileName;
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        public string FileName { get; }
        public string DisplayName { get; set; }
        public int Size => _data.Length;
        /// <summary>Position in the mail item's Attachments, counted from 1 as in Outlook.</summary>
        public int Index { get; internal set; }

        public void SaveAsFile(string path) => File.WriteAllBytes(path, _data);

        internal byte[] GetData() => _data;
    }

    /// <summary>The attachments of a mail item; the indexer counts from 1 as in Outlook.</summary>
    public class Attachments : IEnumerable<Attachment>
    {
        private readonly List<Attachment> _items = new List<Attachment>();

        public int Count => _items.Count;

        public Attachment this[int index] => _items[index - 1];

        /// <summary>Attaches a copy of the file at source.</summary>
        public Attachment Add(string source, string displayName = null)
        {
            var attachment = new Attachment(Path.GetFileName(source), File.ReadAllBytes(source));
            if (!string.IsNullOrEmpty(displayName)) attachment.DisplayName = displayName;
            return Add(attachment);
        }

        public Attachment Add(Attachment attachment)
        {
            _items.Add(attachment ?? throw new ArgumentNullException(nameof(attachment)));
            Renumber();
            return attachment;
        }

        public void Remove(int index)
        {
            _items.RemoveAt(index - 1);
            Renumber();
        }

        private void Renumber()
        {
            for (int i = 0; i < _items.Count; i++) _items[i].Index = i + 1;
        }

        public IEnumerator<Attachment> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class Recipient
    {
        public Recipient(string address, string name = null, OlMailRecipientType type = OlMailRecipientType.olTo)
        {
            Address = address;
            Name = string.IsNullOrEmpty(name) ? address : name;
            Type = type;
        }

        public string Address { get; }
        public string Name { get; }
        public OlMailRecipientType Type { get; set; }
    }

    /// <summary>The recipients of a mail item; the indexer counts from 1 as in Outlook.</summary>
    public class Recipients : IEnumerable<Recipient>
    {
        private readonly List<Recipient> _items = new List<Recipient>();

        public int Count => _items.Count;

        public Recipient this[int index] => _items[index - 1];

        public Recipient Add(string address) => Add(new Recipient(address));

        public Recipient Add(Recipient recipient)
        {
            _items.Add(recipient ?? throw new ArgumentNullException(nameof(recipient)));
            return recipient;
        }

        public void Remove(int index) => _items.RemoveAt(index - 1);

        public IEnumerator<Recipient> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
