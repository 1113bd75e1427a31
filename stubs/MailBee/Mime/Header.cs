// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// Message headers (name and value); a serialized message carries them as a list and as RawHeader.
using System;
using System.Collections.Generic;
using System.Text;

namespace MailBee.Mime
{
    public class Header
    {
        internal Header(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public string Value { get; private set; }
    }

    public class HeaderCollection : List<Header>
    {
        /// <summary>
        /// Adds a header; with replaceIfExists, headers of the same name are dropped first.
        /// </summary>
        public void Add(string name, string value, bool replaceIfExists)
        {
            if (replaceIfExists)
                RemoveAll(h => string.Equals(h.Name, name, StringComparison.OrdinalIgnoreCase));
            Add(new Header(name, value));
        }

        /// <summary>
        /// The headers as they stand in a message: one "Name: Value" line each.
        /// </summary>
        public override string ToString()
        {
            var text = new StringBuilder();
            foreach (var header in this)
                text.Append(header.Name).Append(": ").Append(header.Value).Append("\r\n");
            return text.ToString();
        }
    }
}
