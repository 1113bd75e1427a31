/*
 * Wraps a User entity and derives formatting, time-zone and organisation data from it.
 * CultureInfo, TimeZone and DefaultOrganization are resolved from the entity on first read and
 * cached in private fields. A cached value ignores later changes to the entity's Culture, Timezone
 * or DefaultOrganizationId, or to Organizations. Assigning null to CultureInfo or TimeZone clears
 * that cache. GeminiDateFormat, DateFormat and NumberFormatRegEx all derive from CultureInfo, and
 * users compare by Fullname.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Solvalix.Foundation.Commons.Dto;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.Security;
using Newtonsoft.Json;
using Base = Solvalix.Foundation.Commons.Entity.Base;

namespace Solvalix.Gemini.Commons.Dto
{
    public class UserDto : BaseDto, IComparer<UserDto>, global::System.Collections.IComparer, IComparable<UserDto>, IComparable
    {
        private TimeZoneInfo _timeZone;
        private CultureInfo _cultureInfo;

        [JsonProperty("BaseEntity")]
        public new User Entity
        {
            get { return (User)base.Entity; }
            set { base.Entity = value; }
        }

        /// <summary>
        /// Parses the entity's Settings JSON on every call and substitutes a new UserSettings when
        /// parsing yields null; the result is a fresh object, so edits to it do not reach
        /// Entity.Settings.
        /// </summary>
        public UserSettings GetSettings()
        {
            UserSettings settings = Entity.Settings.FromJson<UserSettings>();

            if (settings == null) settings = new UserSettings();

            return settings;
        }

        public string GeminiDateFormat
        {
            get
            {
                // Lower-cases the pattern, then shortens each part; yyyy is replaced before yy so
                // a four-digit year becomes one Y, not YY. Example: "dd/MM/yyyy" becomes
                // "dd/mm/yyyy" and then "d/m/Y", and "M/d/yyyy" becomes "m/d/Y".
                return CultureInfo.DateTimeFormat.ShortDatePattern.ToLower()
                    .Replace("dd", "d")
                    .Replace("mm", "m")
                    .Replace("yyyy", "Y")
                    .Replace("yy", "Y");
            }
        }

        public string DateFormat
        {
            get
            {
                return CultureInfo.DateTimeFormat.ShortDatePattern;
            }
        }

        public string NumberFormatRegEx 
        {
            get
            {
                // A "." separator is escaped because it would match any character in the regex;
                // other separators are inserted unescaped.
                var nds = CultureInfo.NumberFormat.NumberDecimalSeparator == "." ? "\\." : CultureInfo.NumberFormat.NumberDecimalSeparator;
                var ngs = CultureInfo.NumberFormat.NumberGroupSeparator == "." ? "\\." : CultureInfo.NumberFormat.NumberGroupSeparator;

                // Doubled braces survive String.Format as literal quantifier braces. With ","
                // grouping and "." decimals this accepts "1234", "-1,234.50" and ".5"; since every
                // part is optional, an empty string or a lone "-" also matches.
                return String.Format(@"^-?(?:\d+|\d{{1,3}}(?:{0}\d{{3}})+)?(?:{1}\d+)?$", ngs, nds);
            }
        }

        [JsonIgnore]
        public CultureInfo CultureInfo 
        {
            get
            {
                if (_cultureInfo == null)
                {
                    try
                    {
                        if (Entity.Culture.HasValue())
                        {
                            _cultureInfo = new CultureInfo(Entity.Culture);
                        }
                        else
                        {
                            _cultureInfo = CultureInfo.CurrentCulture;
                        }
                    }
                    catch
                    {
                        // An unrecognised culture name makes the CultureInfo constructor throw,
                        // and the catch falls back to the current culture instead.
                        _cultureInfo = CultureInfo.CurrentCulture;
                    }
                }

                return _cultureInfo;
            }

            set
            {
                _cultureInfo = value;
            }
        }

        [JsonIgnore]
        public TimeZoneInfo TimeZone
        {
            get
            {
                if (_timeZone == null)
                {
                    try {
                        if (Entity.Timezone.HasValue())
                        {
                            // FindSystemTimeZoneById throws for an unknown id, which the catch
                            // turns into the local time zone.
                            _timeZone = TimeZoneInfo.FindSystemTimeZoneById(Entity.Timezone);
                        }
                        else
                        {
                            _timeZone = TimeZoneInfo.Local;
                        }
                    } catch
                    {
                        _timeZone = TimeZoneInfo.Local;
                    }
                }

                return _timeZone;
            }

            set
            {
                _timeZone = value;
            }
        }

        public bool IsGlobalAdmin { get; set; }

        public string Fullname { get; set; }

        public List<ProjectDto> RecentProjects { get; set; }
        public List<NavigationCard> NavigationCards { get; set; }

        public List<ProjectGroup> ProjectGroups { get; set; }

        [JsonIgnore]
        public List<Organization> Organizations { get; set; }

        private Organization _defaultOrganization;
        [JsonIgnore]
        public Organization DefaultOrganization
        {
            get
            {
                if (_defaultOrganization == null)
                {
                    // If the stored id matches none of Organizations, Find leaves null and the
                    // code falls through to the first organisation or, with none, to a new unsaved
                    // placeholder named "Default".
                    if (Entity.DefaultOrganizationId.HasValue)
                    {
                        _defaultOrganization = Organizations.Find(o => o.Id == Entity.DefaultOrganizationId.Value);
                        
                        if (_defaultOrganization != null)
                        {
                            return _defaultOrganization;
                        }
                    }

                    if (Organizations.Any())
                    {
                        _defaultOrganization = Organizations.First();
                    }
                    else
                    {
                        _defaultOrganization = new Organization() { Name = "Default" };
                    }
                }

                return _defaultOrganization;
            }
        }

        public UserDto() : this(new User())
        {
        }

        public UserDto(User user)
        {
            Entity = user;

            // Assigning null leaves the zone unresolved, so the first read of TimeZone resolves it
            // from the entity.
            TimeZone = null;

            RecentProjects = new List<ProjectDto>();

            NavigationCards = new List<NavigationCard>();

            ProjectGroups = new List<ProjectGroup>();

            Organizations = new List<Organization>();

            IsGlobalAdmin = false;

            Fullname = string.Empty;
        }

        /// <summary>
        /// Copy constructor. The entity is copied through User's copy constructor, but the lists
        /// are shared with the source, so changes to one list show in both. IsGlobalAdmin is
        /// copied from the source.
        /// </summary>
        public UserDto(UserDto user)
        {
            Entity = new User(user.Entity);
            // Reading the source's TimeZone and CultureInfo forces their lazy resolution on the
            // source, so the copy starts with those resolved values.
            TimeZone = user.TimeZone;
            RecentProjects = user.RecentProjects;
            NavigationCards = user.NavigationCards;
            ProjectGroups = user.ProjectGroups;
            Organizations = user.Organizations;
            IsGlobalAdmin = user.IsGlobalAdmin;
            Fullname = user.Fullname;
            CultureInfo = user.CultureInfo;
        }

        public int Compare(object x, object y)
        {
            return Compare(x as UserDto, y as UserDto);
        }

        public int Compare(UserDto x, UserDto y)
        {
            // A null x gives 1 and a null y gives -1; otherwise Fullnames are compared with the
            // current culture's string comparison.
            if (x == null)
            {
                return 1;
            }

            return y == null ? -1 : x.Fullname.CompareTo(y.Fullname);
        }

        public int CompareTo(object obj)
        {
            return CompareTo(obj as UserDto);
        }

        public int CompareTo(UserDto other)
        {
            return Compare(this, other);
        }
    }
}
