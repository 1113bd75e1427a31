/*
 * Shared constants: special user, project and group ids, filter sentinels for any or none, custom
 * field type, lookup and limiter codes, SLA status numbers and the default workspace. Each is a
 * compile-time constant, so its value is copied into every assembly that uses it, and changing one
 * requires rebuilding those assemblies.
 */
namespace Solvalix.Gemini.Commons
{
    public class Constants
    {
        public Constants()
        {
        }

        /// <summary>
        /// Kinds of link to the site handed to listeners together with a url.
        /// </summary>
        public enum UrlType
        {
            Home
        }

        /// <summary>
        /// Planner date ranges by the values the planner options offer and store.
        /// </summary>
        public static class PlannerDateRanges
        {
            public const string DAILY = "Daily";
            public const string WEEKLY = "Weekly";
            public const string MONTHLY = "Monthly";
        }

        public const int AnonymousUserId = -1;
        public const int SystemAccountUserId = -2;
        public const int AllProjectsId = 0;

        public const int UlabelledProjectLabelId = -3;

        /// <summary>
        /// Among versions, resources and components, zero means unscheduled, unaffected, unassigned
        /// or none, while -1 means any. The two values must stay distinct.
        /// </summary>
        public const int VersionUnscheduled = 0;

        public const int VersionUnaffected = 0;

        public const int VersionAny = -1;

        public const int ResourcesAny = -1;

        public const int ResourcesUnassigned = 0;

        public const int ComponentAny = -1;

        public const int ComponentNone = 0;

        /// <summary>
        /// For users, types, visibility, priority, severity, status and resolution, zero is the any
        /// value, unlike the -1 used for versions, resources, components and SLA status.
        /// </summary>
        public const int UsersAny = 0;

        public const int TypeAny = 0;

        public const int VisibilityAny = 0;

        public const int SLAStatusAny = -1;

        public const int PriorityAny = 0;

        public const int SeverityAny = 0;

        public const int StatusAny = 0;

        public const int ResolutionAny = 0;

        public const int AutocompleteCount = 100;
        /// <summary>
        /// The two any markers differ only by a trailing '|', so a string match against one does
        /// not match the other.
        /// </summary>
        public const string CustomFieldAny = "-|1";
        public const string CustomFieldAny2 = "-|1|";



        public const string CustomFieldPopulated = "-|2";

        public const string CustomFieldEmpty = "-|3";

        public const string CustomFieldNot = "~!";

        public const string NoChange = "NO_CHANGE";

        public const int GlobalGroupEveryone = 1;

        public const int GlobalGroupAdministrators = 2;

        public const int GlobalGroupEveryoneAuthenticated = 3;

        /// <summary>
        /// The type codes are single letters, all distinct within the group, as are the three
        /// lookup codes below.
        /// </summary>
        public const string CUSTOM_FIELD_TYPE_TEXT = "T";

        public const string CUSTOM_FIELD_TYPE_RICHTEXT = "R";

        public const string CUSTOM_FIELD_TYPE_COMBO = "C";

        public const string CUSTOM_FIELD_TYPE_LIST = "L";

        public const string CUSTOM_FIELD_TYPE_CHECK = "Y";

        public const string CUSTOM_FIELD_TYPE_DATE = "D";

        public const string CUSTOM_FIELD_TYPE_ATTACHMENT = "A";

        public const string CUSTOM_FIELD_TYPE_NUMERIC = "N";

        public const string CUSTOM_FIELD_TYPE_VERSION = "V";

        public const string CUSTOM_FIELD_TYPE_COMPONENT = "M";

        public const string CUSTOM_FIELD_TYPE_USER = "U";

        public const string CUSTOM_FIELD_LOOKUP_SQL = "Q";

        public const string CUSTOM_FIELD_LOOKUP_STATIC = "S";

        public const string CUSTOM_FIELD_LOOKUP_CASCADING = "G";

        public const string CUSTOM_FIELD_LIMITER_ALL = "ALL";
        public const string CUSTOM_FIELD_LIMITER_UNARCHIVEDUNRELEASED = "UU";

        public const string CUSTOM_FIELD_LIMITER_UNARCHIVEDRELEASED = "UR";

        public const string CUSTOM_FIELD_LIMITER_ARCHIVEDRELEASED = "AR";

        public const string CUSTOM_FIELD_LIMITER_ARCHIVEDUNRELEASED = "AU";
        /// <summary>
        /// L and U repeat the LIST and USER type codes, so a bare letter does not show which group
        /// it belongs to.
        /// </summary>
        public const string CUSTOM_FIELD_LIMITER_LOCKED = "L";
        public const string CUSTOM_FIELD_LIMITER_UNLOCKED = "U";

        /// <summary>
        /// The stop, pause and out-of-hours values all lie above the 0 to 3 colour range.
        /// </summary>
        public const int SLAStatusStopClock = 999;

        public const int SLAStatusPauseClock = 998;

        public const int SLAStatusOutHoursClock = 100;

        /// <summary>
        /// Breach, Red, Amber and Green run 0 to 3 in that order.
        /// </summary>
        public const int SLAStatusBreach = 0;

        public const int SLAStatusRed = 1;

        public const int SLAStatusAmber = 2;

        public const int SLAStatusGreen = 3;
        public const string DefaultWorkspaceKey = "WSP";

        public const string DefaultWorkspaceTitle = "Default Workspace";
        public const int DefaultWorkspaceId = -1;
    }
}
