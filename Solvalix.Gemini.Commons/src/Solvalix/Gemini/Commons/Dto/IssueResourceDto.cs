/*
 * Presents a user as an issue resource. The base DTO gets the user's entity, the given UserDto is
 * kept privately, and a second UserDto built from it is exposed as User. Fullname and the ordering
 * read the private one, so replacing User changes neither.
 */
using System;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Solvalix.Gemini.Commons.Dto
{
    public class IssueResourceDto : BaseDto, IComparer<IssueResourceDto>, global::System.Collections.IComparer, IComparable<IssueResourceDto>, IComparable
    {
        UserDto _dto;

        public UserDto User { get; set; }

        /// <summary>
        /// A null user throws NullReferenceException when user.Entity is read for the base call.
        /// </summary>
        public IssueResourceDto(UserDto user) : base(user.Entity)
        {
            _dto = user;
            User = new UserDto(user);
        }

        public IssueResourceDto() : this(new UserDto()) { }

        [JsonProperty("BaseEntity")]
        public new Entity.User Entity
        {
            get
            {
                return (Entity.User)base.Entity;
            }
            set
            {
                base.Entity = value;
            }
        }

        public string Fullname
        {
            get
            {
                return _dto.Fullname;
            }
        }

        public int Compare(object x, object y)
        {
            return Compare(x as IssueResourceDto, y as IssueResourceDto);
        }

        public int Compare(IssueResourceDto x, IssueResourceDto y)
        {
            if (x == null)
            {
                return 1;
            }

            if (y == null)
            {
                return -1;
            }

           
            // Names compare with string.CompareTo, which is culture-sensitive; a null x sorts
            // last, then a null y sorts after x.
            return x._dto.Fullname.CompareTo(y._dto.Fullname);            
        }


        public int CompareTo(object obj)
        {
            return CompareTo(obj as IssueResourceDto);
        }

        public int CompareTo(IssueResourceDto other)
        {
            return Compare(this, other);
        }
    }
}
