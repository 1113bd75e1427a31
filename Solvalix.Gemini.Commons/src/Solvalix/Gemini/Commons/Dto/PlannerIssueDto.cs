/*
 * Extends the issue DTO with a planner cell and an order inside that cell. Its copy constructors
 * start from the empty base object and copy a chosen set of display fields and lists across.
 * Entity assignment recomputes the relative dates and creation time.
 */
namespace Solvalix.Gemini.Commons.Dto
{
    using Entity;

    public class PlannerIssueDto : IssueDto
    {
        public int CellSequence { get; set; }

        public int PlannerCell { get; set; }

        public PlannerIssueDto() : base()
        {
        }

        /// <summary>
        /// -1 in both fields marks an issue not yet placed; the parameterless constructor leaves
        /// them at 0.
        /// </summary>
        public PlannerIssueDto(Issue issue, Project project) : base(issue, project)
        {
            CellSequence = -1;
            PlannerCell = -1;
        }

        /// <summary>
        /// Lists are appended into the fresh empty lists from base(), sharing their elements with
        /// dto. Creator, Sequence, Organization, the SLA values, Hierarchy, Links, History,
        /// ChangeLog and Components are not copied and keep their defaults from base().
        /// </summary>
        public PlannerIssueDto(PlannerIssueDto dto) : base()
        {
            Entity = dto.Entity;

            AffectedVersionNumbers = dto.AffectedVersionNumbers;
            ComponentNames = dto.ComponentNames;
            FixedInVersion = dto.FixedInVersion;
            IsClosed = dto.IsClosed;
            IsResolved = dto.IsResolved;
            Project = dto.Project;
            Priority = dto.Priority;
            PriorityImage = dto.PriorityImage;
            Reporter = dto.Reporter;
            Reviser = dto.Reviser;
            ResourceNames = dto.ResourceNames;
            Status = dto.Status;
            StatusImage = dto.StatusImage;
            Resolution = dto.Resolution;
            Severity = dto.Severity;
            SeverityImage = dto.SeverityImage;
            Type = dto.Type;
            TypeImage = dto.TypeImage;
            Visibility = dto.Visibility;
            Attachments.AddRange(dto.Attachments);
            Comments.AddRange(dto.Comments);
            CustomFields.AddRange(dto.CustomFields);
            Resources.AddRange(dto.Resources);
            SourceControlFiles.AddRange(dto.SourceControlFiles);
            TimeEntries.AddRange(dto.TimeEntries);
            Watchers.AddRange(dto.Watchers);

            PlannerCell = dto.PlannerCell;
            CellSequence = dto.CellSequence;
        }

        /// <summary>
        /// A null dto yields an empty issue placed at the given cell and sequence; otherwise the
        /// same subset of fields as the planner copy constructor is taken.
        /// </summary>
        public PlannerIssueDto(IssueDto dto, int cell, int sequence) : base()
        {

            if (dto != null)
            {
                Entity = dto.Entity;

                AffectedVersionNumbers = dto.AffectedVersionNumbers;
                ComponentNames = dto.ComponentNames;
                FixedInVersion = dto.FixedInVersion;
                IsClosed = dto.IsClosed;
                IsResolved = dto.IsResolved;
                Project = dto.Project;
                Priority = dto.Priority;
                PriorityImage = dto.PriorityImage;
                Reporter = dto.Reporter;
                Reviser = dto.Reviser;
                ResourceNames = dto.ResourceNames;
                Status = dto.Status;
                StatusImage = dto.StatusImage;
                Resolution = dto.Resolution;
                Severity = dto.Severity;
                SeverityImage = dto.SeverityImage;
                Type = dto.Type;
                TypeImage = dto.TypeImage;
                Visibility = dto.Visibility;
                Attachments.AddRange(dto.Attachments);
                Comments.AddRange(dto.Comments);
                CustomFields.AddRange(dto.CustomFields);
                Resources.AddRange(dto.Resources);
                SourceControlFiles.AddRange(dto.SourceControlFiles);
                TimeEntries.AddRange(dto.TimeEntries);
                Watchers.AddRange(dto.Watchers);
            }

            PlannerCell = cell;
            CellSequence = sequence;
        }
    }
}
