namespace Solvalix.Foundation.Commons
{
    /// <summary>
    /// Names of the item fields a planner axis or a filter can be keyed on, as stored in a
    /// planner view (the type field is stored as "Type").
    /// </summary>
    public static class IssueFilterFieldName
    {
        public const string IssueType = "Type";
        public const string Status = "Status";
        public const string Priority = "Priority";
        public const string Severity = "Severity";
        public const string Project = "Project";
        public const string Resource = "Resource";
        public const string Component = "Component";
        public const string FixedInVersion = "FixedInVersion";
        public const string DueDate = "DueDate";
        public const string StartDate = "StartDate";
        public const string Revised = "Revised";
        public const string Points = "Points";
        public const string Votes = "Votes";
        public const string Custom1 = "Custom1";
        public const string Custom2 = "Custom2";
        public const string Custom3 = "Custom3";
        public const string Custom4 = "Custom4";
    }
}
