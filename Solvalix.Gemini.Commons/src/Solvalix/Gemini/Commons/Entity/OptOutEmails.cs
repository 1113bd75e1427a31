/*
 * Holds one user's e-mail opt-out record, keyed by user, card and opt-out type, whose create and
 * edit checks accept any values.
 */
using System;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    /// <summary>
    /// User opt-out of e-mails for one card. The constructor defaults the type to Alert.
    /// </summary>
    [Serializable]
    [XmlIncludeAttribute(typeof(OptOutEmails))]
    public class OptOutEmails : BaseEntity
    {
        public OptOutEmails()
        {
            this.OptOutType = OptOutEmails.OptOutTypes.Alert;
        }

        public int UserId { get; set; }
        public int CardId { get; set; }
        public OptOutTypes OptOutType { get; set; }

        public enum OptOutTypes
        {
            /// <summary>
            /// Alert is 0, the enum's default, so an OptOutTypes value that was never assigned also
            /// reads as Alert.
            /// </summary>
            Alert = 0,
            Report,
            /// <summary>
            /// ScheduledReports is an alias with the same value 1 as Report, so the two compare
            /// equal and are stored alike.
            /// </summary>
            ScheduledReports = Report
        }

        /// <summary>
        /// Both validation overrides return true, so no field, including a zero UserId or CardId,
        /// is rejected.
        /// </summary>
        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }
}
