/*
 * Per-user settings entity covering the profile picture, recent and pinned action links, tour
 * state, page size, navigation card email text and avatar choice. It also holds the password
 * change time, a salt and MFA secret string, and the failed sign-in count. The constructor gives
 * each list and the nested AppNavSettings a fresh instance and sets starting defaults, so a new
 * object holds no null collections.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Foundation.Commons.Enums;
using Solvalix.Foundation.Commons.Extensions;

namespace Solvalix.Gemini.Commons.Entity
{
    [global::System.Xml.Serialization.XmlInclude(typeof(UserSettings))]
    [Serializable]
    public class UserSettings : Foundation.Commons.Entity.BaseEntity
    {
        /// <summary>
        /// One link entry, an entity id with a label and URL; the same type fills both the Actions
        /// and Pinned lists.
        /// </summary>
        public class Action
        {
            public int EntityId { get; set; }

            public string Label { get; set; }

            public string Url { get; set; }
        }
        
        public UserSettings()
        {
            PictureUploaded = false;

            // A new user starts with no picture bytes and PictureUploaded false.
            // NewsletterSubscriber and LoginAttempts are left at false and 0.
            Picture = null; 

            Actions = new List<UserSettings.Action>();
            Pinned = new List<UserSettings.Action>();
            ShowTourPopup = true;
            Salt = string.Empty;
            PageSize = 50;
            TourStatus = new List<string>();
            // new DateTime() equals DateTime.MinValue, earlier than any real update time.
            // PasswordChangedOn stays null until a change is recorded.
            LastUpdateDate = new DateTime();
            AppNavSettings = new AppNavSettings();
            UseGravatar = true;
            PasswordChangedOn = null;
            IndividualFollowerAlerts = false;
            MFASecret = string.Empty;
        }

        public byte[] Picture { get; set; }

        public bool PictureUploaded { get; set; }
        /// <summary>
        /// Recents
        /// </summary>
        public List<Action> Actions { get; set; }
        /// <summary>
        /// Pinned
        /// </summary>
        public List<Action> Pinned { get; set; }
        /// <summary>
        /// Used to hide new to Gemini tour on dashboard
        /// </summary>
        public bool ShowTourPopup { get; set; }

        public string Salt { get; set; }

        public int PageSize { get; set; }

        public List<string> TourStatus { get; set; }

        public bool NewsletterSubscriber { get; set; }

        public DateTime LastUpdateDate { get; set; }

        public AppNavSettings AppNavSettings { get; set; }

        public bool UseGravatar { get; set; }

        public DateTime? PasswordChangedOn { get; set; }
        
        public bool IndividualFollowerAlerts { get; set; }

        public string MFASecret { get; set; }

        /// <summary>
        /// Failed sign-ins since the last one that succeeded or locked the account, kept with the user so a new session
        /// does not start the count again.
        /// </summary>
        public int LoginAttempts { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
        
    }

    /// <summary>
    /// Holds the subject and message text for the navigation card email; both start empty rather
    /// than null.
    /// </summary>
    public class AppNavSettings
    {
        public AppNavSettings()
        {
            AppNavCardEmailSubject = string.Empty;
            AppNavCardEmailMessage = string.Empty;
        }

        public string AppNavCardEmailSubject { get; set; }

        public string AppNavCardEmailMessage { get; set; }


    }
}
