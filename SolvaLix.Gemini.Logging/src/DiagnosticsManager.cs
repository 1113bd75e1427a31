/*
 * Writes diagnostic text to the .NET Trace listeners or the Windows event log, tagged with
 * ApplicationName. The exception variants append each exception's message, source and stack trace,
 * and every public method discards any failure so logging never throws to its caller.
 */
using System;
using System.Diagnostics;

namespace SolvaLix.Gemini.Logging
{
	public class DiagnosticsManager
	{
		/// <summary>
		/// Used as the Trace category and the event log source, so reassigning it changes both for
		/// all later calls.
		/// </summary>
		public static string ApplicationName = "SolvaLix Gemini";


		private static string FormatMessage(string message, Exception ex)
		{
			string formatMessage = string.Format("{0}. {1}", message, FormatException(ex));
			return formatMessage;
		}

		private static string FormatException(Exception ex)
		{
			string formatMessage = string.Format("{0} :: {1} :: {2}", ex.Message, ex.Source, ex.StackTrace);
			return formatMessage;
		}

		public static void TraceMessage(string message)
		{
			try
			{
				Trace.AutoFlush = true;
				Trace.Write(message, ApplicationName);
			}
			catch
			{
			}
		}

		public static void TraceException(string message, Exception ex)
		{
			try
			{
				Trace.AutoFlush = true;
				Trace.Write(FormatMessage(message, ex), ApplicationName);

				// Walks the InnerException chain, writing one entry per inner exception, each
				// prefixed with the same caller message.
				while (ex.InnerException != null)
				{
					Trace.Write(FormatMessage(message, ex.InnerException), ApplicationName);
					ex = ex.InnerException;
				}
			}
			catch
			{
			}
		}
		
		public static void EventLogMessage(string message)
		{
			try
			{
				EventLog.WriteEntry(ApplicationName, message);
			}
			catch
			{
			}
		}

		public static void EventLogException(string message, Exception ex)
		{
			try
			{
				EventLog.WriteEntry(ApplicationName, FormatMessage(message, ex));
			}
			catch
			{
			}
		}
	}
}
