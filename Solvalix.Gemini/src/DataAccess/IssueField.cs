using Solvalix.Gemini.Commons.Permissions;

namespace DataAccess
{
    /// <summary>
    /// Item fields as the import names them. Each value is the id of the grid column that carries
    /// the field (<see cref="ItemAttributeVisibility"/>), the id the import's column lists use:
    /// the import offers <see cref="Dependency"/> as the parent column and leaves out the rest,
    /// which it cannot write.
    /// </summary>
    public enum IssueField
    {
        Id = ItemAttributeVisibility.ID,
        ProjectId = ItemAttributeVisibility.ProjectId,
        ReferenceNumber = ItemAttributeVisibility.IssueKey,
        SubmittedDate = ItemAttributeVisibility.DateCreated,
        ModifiedDate = ItemAttributeVisibility.DateRevised,
        ClosedDate = ItemAttributeVisibility.ClosedDate,
        CommentDate = ItemAttributeVisibility.LatestComment,
        EstimatedRemaining = ItemAttributeVisibility.CalculatedTimeRemaining,
        Attachments = ItemAttributeVisibility.AssociatedAttachments,
        Dependency = ItemAttributeVisibility.ParentId
    }
}
