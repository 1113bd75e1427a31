/*
 * Declares the dispatcher's report-permission hooks: before-events for create, update and delete
 * using its own delegate type, after-events passing ReportPermissionEventArgs, and one
 * before-event for permission set deletion.
 */
using System;
using System.Collections.Generic;

namespace Solvalix.Gemini.Infrastructure.Managers
{
	public sealed partial class GeminiEventDispatcher
	{
		public event GeminiEventDispatcher.BeforePermissionSetDelegate BeforePermissionSetDeletedEvent;

		/// <summary>
		/// After-events are plain Action handlers, so subscribers return nothing to whoever raises
		/// them.
		/// </summary>
		public event Action<Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs> AfterReportPermissionCreatedEvent;

		public event Action<Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs> AfterReportPermissionUpdatedEvent;

		public event Action<Solvalix.Gemini.Extensibility.Events.ReportPermissionEventArgs> AfterReportPermissionDeletedEvent;

		public event GeminiEventDispatcher.BeforeReportPermissionDelegate BeforeReportPermissionCreatedEvent;

		public event GeminiEventDispatcher.BeforeReportPermissionDelegate BeforeReportPermissionUpdatedEvent;

		public event GeminiEventDispatcher.BeforeReportPermissionDelegate BeforeReportPermissionDeletedEvent;

		/// <summary>
		/// Only this class can replace the dictionary, but callers can still add or remove
		/// listeners through the getter.
		/// </summary>
		public Dictionary<string, Solvalix.Gemini.Extensibility.Events.IGeminiListener> LoadedPlugins { get; private set; }
	}
}
