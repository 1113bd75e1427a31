/*
 * Wraps the current HTTP session and stores typed values under string keys. Project- and
 * card-specific entries add suffixes to a SessionKey name. For example, projectId 12 with cardId
 * null gives "DisplayColumns-12-0", and a null or 0 project gives "ItemsFilter-0". Reads return a
 * default value instead of failing.
 */
using System.Collections.Generic;
using System.Web;

using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Extensibility.Apps;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class HttpSessionManager
    {
        /// <summary>
        /// Stays null when the manager is built outside a request or without session state. Set and
        /// Remove then have no session to use, while Get falls back to its default.
        /// </summary>
        HttpSessionStateBase _session = null;

        public HttpSessionManager()
        {
            if (HttpContext.Current != null && HttpContext.Current.Session != null)
            {
                _session = new HttpSessionStateWrapper(HttpContext.Current.Session);
            }
        }

        /// <summary>
        /// Maps null and 0 to 0, so both share the same key.
        /// </summary>
        private int GetProject(int? projectId)
        {
            var local = 0;

            if (projectId != null && projectId.Value != 0)
            {
                local = projectId.Value;
            }

            return local;
        }

        public void Set<T>(T obj, string key)
        {
            _session[key] = obj;
        }

        public void Set<T>(T obj, SessionKey key)
        {
            Set(obj, key.ToString());
        }

        public void SetFilter(int? projectId, IssuesFilter filter)
        {
            Set(filter, SessionKey.ItemsFilter + "-" + GetProject(projectId));
        }

        public void SetDisplayColumns(int? projectId, int? cardId, List<UserIssuesView> displayColumns)
        {
            Set(displayColumns, SessionKey.DisplayColumns + "-" + GetProject(projectId) + "-" + cardId.GetValueOrDefault(0));
        }

        public void Remove(SessionKey key)
        {
            _session.Remove(key.ToString());
        }

        /// <summary>
        /// Returns defaultValue when the key is missing, the stored value is null, or the cast to T
        /// throws. The catch also covers a null _session.
        /// </summary>
        public T Get<T>(string key, T defaultValue = default(T))
        {
            try
            {
                var test = _session[key];

                if (test == null)
                {
                    return defaultValue;
                }

                var value = (T)test;

                if (value == null)
                {
                    value = defaultValue;
                }

                return value;
            }
            catch
            {
                return defaultValue;
            }
        }

        public T Get<T>(SessionKey key, T defaultValue = default(T))
        {
            return Get(key.ToString(), defaultValue);
        }

        public List<UserIssuesView> GetDisplayColumns(int? projectId, int? cardId)
        {
            return Get<List<UserIssuesView>>(SessionKey.DisplayColumns + "-" + GetProject(projectId) + "-" + cardId.GetValueOrDefault(0));
        }

        public IssuesFilter GetFilter(int? projectId, IssuesFilter defaultValue = null)
        {
            return Get(SessionKey.ItemsFilter + "-" + GetProject(projectId), defaultValue);
        }

        /// <summary>
        /// Reads the same key that SetFilter writes and clears Tranformed on the stored object. A
        /// plain IssuesFilter is wrapped in a new IssuesGridFilter, but that wrapper is not written
        /// back to the session.
        /// </summary>
        public IssuesGridFilter GetFilter(int? projectId, IssuesGridFilter defaultValue)
        {
            var issueFilter = Get(SessionKey.ItemsFilter + "-" + GetProject(projectId), (IssuesFilter)defaultValue);

            if (issueFilter != null)
            {
                issueFilter.Tranformed = false;
            }

            if (issueFilter is IssuesGridFilter)
            {
                return issueFilter as IssuesGridFilter;
            }
            else if (issueFilter != null)
            {
                return new IssuesGridFilter(issueFilter);
            }

            return defaultValue;
        }
    }
}
