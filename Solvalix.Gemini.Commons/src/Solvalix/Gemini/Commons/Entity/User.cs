/*
 * Holds one user account: identity, contact and locale fields, login timestamps and addresses,
 * password bytes, notification flags and the project group memberships that tie the user to
 * project roles. The parameterless constructor puts an empty value in most strings and takes the
 * culture and time zone from the running process. The copy constructor carries over each User
 * property declared here, plus the base Active, Created, Revised, Timestamp and Id. ToString
 * writes the compact form Id|Username, and FromString reads it back. Experience is an integer bit
 * set over UserExperience: AddExperience sets bits and HasExperienced tests them.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity.Security;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Globalization;
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(User))]
    public class User : BaseEntity
    {
        #region User Experience

        /// <summary>
        /// Apart from Empty, each distinct value is a single power of two, so several experiences
        /// can be OR-ed into the one Experience integer without clashing; for example, AddProject
        /// and AddItem together give 2 | 4 = 6.
        /// </summary>
        public enum UserExperience
        {
            Empty = 0,
            WhatsNew = 1,
            AddProject = 2,
            AddItem = 4,
            AddWorkspace = 8,
            AddCoWorker = 16,
            AddMailbox = 32,
            SeenComment = 64,
            SeenTime = 128,
            SeenDependecies = 256,
            SeenCodeReview = 512,
            SeenLucidChart = 1024,
            SeenTFSPicker = 2048,
            CWClosed = 4096,
            CWOpened = 8192,
            Welcome = 16384,
            /// <summary>
            /// These aliases reuse existing bits rather than adding new ones, so setting Created
            /// also makes HasExperienced(AddItem) and HasExperienced(CreatedIssue) true.
            /// </summary>
            AddedCoworker = AddCoWorker,
            Created = AddItem,
            CreatedIssue = AddItem,
            CreatedProject = AddProject,
            UsedWorkspaces = AddWorkspace
        }

        #endregion

        private string _username;
        public string Username { get { return _username; } set { _username = value; } }

        public string OpenId { get; set; }

        public string Firstname { get; set; }

        public string Surname { get; set; }

        public string Email { get; set; }

        public string Culture { get; set; }

        public string Timezone { get; set; }

        public string Language { get; set; }

        public string Theme { get; set; }

        public string IpLastLogin { get; set; }

        public string IpRegisterLogin { get; set; }

        public DateTime PreviouslyLoggedIn { get; set; }

        public DateTime LastLoggedIn { get; set; }

        public byte[] Password { get; set; }

        public byte[] PasswordReset { get; set; }

        public string ApiKey { get; set; }

        public bool EmailMe { get; set; }

        public bool EmailMeMyChanges { get; set; }

        public string Settings { get; set; }

        public string PreviousPasswords { get; set; }

        public bool Locked { get; set; }

        public int Experience { get; set; }

        public int? DefaultOrganizationId { get; set; }

        [JsonIgnore]
        public string Url { get; set; }

        /// <summary>
        /// Joins the two names with one space and nothing else, so Firstname "Ann" with an empty
        /// Surname gives "Ann " with a trailing space.
        /// </summary>
        public string Fullname { get { return string.Format("{0} {1}", Firstname, Surname); } }

        /// <summary>
        /// These are project role bound groups
        /// </summary>
        public IList<ProjectGroupMembership> ProjectGroups { get; set; }

        /// <summary>
        /// Adds to the live list, so it relies on ProjectGroups not having been replaced with null;
        /// both constructors assign a list.
        /// </summary>
        public void AddProjectGroup(ProjectGroupMembership p)
        {
            ProjectGroups.Add(p);
        }

        /// <summary>
        /// Returns a new list, so adding or removing entries on the result leaves ProjectGroups
        /// unchanged, although the membership objects themselves are shared.
        /// </summary>
        public List<ProjectGroupMembership> GetProjectGroups()
        {
            return new List<ProjectGroupMembership>(ProjectGroups);
        }

        //Return a list of PreviousPasswords from JSON
        public PreviousPasswords GetPreviousPasswords()
        {
            // PreviousPasswords holds JSON text; when deserializing yields null, an empty
            // PreviousPasswords is returned instead, so callers never receive null from this
            // method.
            var passwords = this.PreviousPasswords.FromJson<PreviousPasswords>();
            return passwords ?? new PreviousPasswords();
        }

        public string ADFSSID { get; set; }

        public bool LockUserValuesFromADSync { get; set; }

        /// <summary>
        /// Instantiate a new instance of the User Class
        /// </summary>
        public User()
        {
            Username = string.Empty;
            OpenId = string.Empty;
            Firstname = string.Empty;
            Surname = string.Empty;
            Email = string.Empty;
            Culture = string.Empty;

            // Reading the current culture is wrapped so that any exception leaves Culture as the
            // empty string set just above, instead of failing the construction.
            try
            {
                if (CultureInfo.CurrentCulture != null && CultureInfo.CurrentCulture.Name.HasValue())
                    Culture = CultureInfo.CurrentCulture.Name;
            }
            catch { }

            if (TimeZoneInfo.Local != null)
                Timezone = TimeZoneInfo.Local.Id;

            Language = "en-US";
            Theme = "default";
            // Both login timestamps start at the same UTC instant at construction, so a new user
            // looks as if they had logged in at the moment the object was made.
            LastLoggedIn = DateTime.UtcNow;
            PreviouslyLoggedIn = DateTime.UtcNow;
            IpLastLogin = string.Empty;
            IpRegisterLogin = string.Empty;
            // A zero-length array rather than null, so code reading the length of Password on a
            // fresh user gets 0. PasswordReset and DefaultOrganizationId are not assigned here and
            // stay null; Experience stays 0, which equals UserExperience.Empty.
            Password = new byte[0];
            ApiKey = string.Empty;
            EmailMe = true;
            EmailMeMyChanges = true;
            Settings = string.Empty;
            PreviousPasswords = string.Empty;
            ProjectGroups = new List<ProjectGroupMembership>();
            Locked = false;
            ADFSSID = string.Empty;
            LockUserValuesFromADSync = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source"></param>
        public User(User source)
        {
            Active = source.Active;

            Created = source.Created;

            Revised = source.Revised;

            Timestamp = source.Timestamp;

            Url = source.Url;

            Id = source.Id;

            Username = source.Username;

            OpenId = source.OpenId;

            Firstname = source.Firstname;

            Surname = source.Surname;

            Email = source.Email;

            Culture = source.Culture;

            Timezone = source.Timezone;

            Language = source.Language;

            Theme = source.Theme;

            LastLoggedIn = source.LastLoggedIn;

            PreviouslyLoggedIn = source.PreviouslyLoggedIn;

            IpLastLogin = source.IpLastLogin;

            IpRegisterLogin = source.IpRegisterLogin;

            // Array assignment copies the reference, so the copy and the source share one Password
            // byte array, and likewise one PasswordReset array.
            Password = source.Password;

            ApiKey = source.ApiKey;

            EmailMe = source.EmailMe;

            EmailMeMyChanges = source.EmailMeMyChanges;

            Settings = source.Settings;

            // The copy gets its own list container, so adding groups to one user does not change
            // the other, but both lists point to the same membership objects.
            ProjectGroups = new List<ProjectGroupMembership>(source.ProjectGroups);

            PasswordReset = source.PasswordReset;

            PreviousPasswords = source.PreviousPasswords;

            Locked = source.Locked;

            ADFSSID = source.ADFSSID;

            LockUserValuesFromADSync = source.LockUserValuesFromADSync;

            Experience = source.Experience;

            DefaultOrganizationId = source.DefaultOrganizationId;
        }

        /// <summary>
        /// Validation you are able to create.
        /// </summary>
        /// <returns>true or false</returns>
        public override bool IsValidForCreate()
        {
            // A user can be created only when Email, Firstname and Surname all pass HasValue;
            // Username is not checked here.
            return Email.HasValue() && Firstname.HasValue() && Surname.HasValue();
        }

        /// <summary>
        /// Validation you are able to edit.
        /// </summary>
        /// <returns>true or false</returns>
        public override bool IsValidForEdit()
        {
            return true;
        }

        /// <summary>
        /// A user with Id 42 and Username "jdoe" becomes "42|jdoe"; FromString parses this form.
        /// </summary>
        public override string ToString()
        {
            return string.Join("|", Id.ToString(), Username);
        }

        /// <summary>
        /// Returns false and leaves the object untouched for null, empty or pipe-free input.
        /// Otherwise it sets Id from the first segment and Username from the second only, so for
        /// "42|a|b" the Username becomes "a".
        /// </summary>
        public bool FromString(string userString)
        {
            if (string.IsNullOrEmpty(userString))
                return false;

            string[] user = userString.Split('|');

            if (user.Length < 2)
                return false;

            Id = user[0].ToInt();

            Username = user[1];

            return true;
        }

        public bool HasExperienced(UserExperience experience)
        {
            return HasExperienced((int)experience);
        }

        public bool HasExperienced(int experience)
        {
            // Empty is value 0 and cannot be tested with a bit mask, because x & 0 is always 0. It
            // is therefore treated as asking whether no experience has been recorded at all.
            if (experience == (int)UserExperience.Empty)
                return Experience == (int)UserExperience.Empty;

            // True when any bit in the argument is also set in Experience. For example, with
            // Experience 6, HasExperienced(4) is true, HasExperienced(8) is false, and a combined
            // mask of 9 is false.
            return (Experience & experience) > 0;
        }

        public void AddExperience(UserExperience userExperience)
        {
            // Bitwise OR only adds bits, so calling it twice with the same value changes nothing,
            // and no method here clears a bit.
            Experience = Experience | (int)userExperience;
        }

    }
}
