/*
 * Plain data holders for message headers: raw header text alone, or that text with a list of
 * name/value pairs; nothing here parses or fills them.
 */
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Breeze
{
    public class Message
    {
        public string RawHeader { get; set; }        
    }

    public class Header
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class MessageHeader
    {
        public string RawHeader { get; set; }
        public List<Header> Headers { get; set; }
    }
}
