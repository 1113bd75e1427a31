using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Contracts;

namespace Solvalix.Gemini.Extensibility.Events
{
    /// <summary>
    /// What every Gemini event hands its listeners: the services, the user who made the change and the
    /// addresses of the Gemini site. A "before" listener can stop the change by setting Cancel; the
    /// dispatcher then throws with CancelMessage.
    /// </summary>
    public class GeminiEventArgs : EventArgs
    {
        public GeminiEventArgs()
        {
            GeminiUrls = new List<Pair<string, List<int>>>();
        }

        public GeminiEventArgs(GeminiContext context, User user) : this()
        {
            Context = context;
            User = user;
        }

        public GeminiContext Context { get; set; }

        /// <summary>
        /// The user who made the change
        /// </summary>
        public User User { get; set; }

        /// <summary>
        /// Site addresses the event was raised from, each with the kinds of URL it serves
        /// </summary>
        public List<Pair<string, List<int>>> GeminiUrls { get; set; }

        public bool Cancel { get; set; }

        public string CancelMessage { get; set; }
    }

    /// <summary>
    /// Event data for a change to one entity: the entity as it is now and as it was before.
    /// </summary>
    public class GeminiEventArgs<T> : GeminiEventArgs
    {
        public GeminiEventArgs()
        {
        }

        public GeminiEventArgs(GeminiContext context, User user, T entity, T previous) : base(context, user)
        {
            Entity = entity;
            Previous = previous;
        }

        public T Entity { get; set; }

        public T Previous { get; set; }
    }
}
