/*
 * Describes a logged system message with its type, text, source, user name and creation time.
 */
using System;

namespace SolvaLix.Gemini.Commons.Entity
{
	public class SystemMessageEN : BaseEN
	{
		public enum SystemMessageType
		{
			Error = 0,
			Debug,
			Information
		}

		public const string MessageSourceGemini = "Gemini";
		public int Id { get; set; }
		public SystemMessageType MessageType { get; set; }
		public string Message { get; set; }
		public string MessageSource { get; set; }
		public string Username { get; set; }
		public DateTime Created { get; set; }

		/// <summary>
		/// Error is the enum's 0 value and so its default, which is why this constructor sets
		/// Information explicitly. Id stays 0 and Created stays the default DateTime.
		/// </summary>
		public SystemMessageEN()
		{
			MessageType = SystemMessageType.Information;
			MessageSource = MessageSourceGemini;
			Username = "";
			Message = "";
		}
	}
}
