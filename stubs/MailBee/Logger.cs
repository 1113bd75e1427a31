// Stand-in for the MailBee.NET mail library (not served by any registry), handing on to MailKit/MimeKit.
// The session log of a client, written by MailKit's protocol logger into memory.
using System.IO;
using System.Text;
using MailKit;

namespace MailBee
{
    /// <summary>
    /// A client's log. It records when both Enabled (on unless a caller turns it off) and MemoryLog
    /// are set by the time the client connects.
    /// </summary>
    public class Logger
    {
        private readonly MemoryStream memory = new MemoryStream();

        public Logger()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public bool MemoryLog { get; set; }

        public LogFormatOptions Format { get; set; }

        public void Clear()
        {
            memory.SetLength(0);
        }

        public string GetMemoryLog()
        {
            return Encoding.UTF8.GetString(memory.ToArray());
        }

        internal IProtocolLogger CreateProtocolLogger()
        {
            if (!Enabled || !MemoryLog)
                return new NullProtocolLogger();
            var logger = new ProtocolLogger(memory, true);
            logger.LogTimestamps = (Format & LogFormatOptions.NoDate) == 0;
            return logger;
        }
    }
}
