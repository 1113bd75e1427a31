/*
 * Wraps an issue watcher entity with display fields for name, username and email, and orders
 * watchers by Fullname through both the comparer and the comparable interfaces. The constructor
 * sets Fullname to an empty string and copies Email only under a condition; Username is left for
 * callers to set.
 */
using System;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueWatcherDto : BaseDto, IComparer<IssueWatcherDto>, global::System.Collections.IComparer, IComparable<IssueWatcherDto>, IComparable
    {
       
        public string Fullname { get; set; }

       
        public string Username { get; set; }

      
        public string Email { get; set; }


        [JsonProperty("BaseEntity")]
        public new IssueWatcher Entity
        {
            get
            {
                return (IssueWatcher)base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public IssueWatcherDto(IssueWatcher watcher) : base(watcher)
        {
            Entity = watcher;

            Fullname = string.Empty;

            // Email is copied only when the entity's address passes IsEmail; otherwise it stays
            // null.
            if (watcher.Email.IsEmail())
            {
                Email = watcher.Email;
            }
        }

        public IssueWatcherDto() : this(new IssueWatcher()) { }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueWatcherDto, y as IssueWatcherDto);
        }

        public int Compare(IssueWatcherDto x, IssueWatcherDto y)
        {
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

            // Fullname starts empty, so watchers whose name is never set sort before named ones; a
            // null x sorts last, then a null y sorts after x.
            return x.Fullname.CompareTo(y.Fullname);
        }


        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueWatcherDto);
        }

        public int CompareTo(IssueWatcherDto other)
        {
            return Compare(this, other);
        }
    }
}
