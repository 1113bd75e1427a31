/*
 * Carries one email attachment: its file name, raw bytes, content type, and whether it is embedded
 * under a content id.
 */
namespace Solvalix.Gemini.Commons.Breeze
{
    public class EmailAttachment
    {
        public string FileName { get; set; }

        public byte[] Data { get; set; }

        public string ContentType { get; set; }

        public bool Embedded { get; set; }

        public string ContentID { get; set; }
    }
}
