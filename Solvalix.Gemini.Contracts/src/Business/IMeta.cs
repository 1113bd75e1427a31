/*
 * Declares the lookup-data contract for issue statuses, types, priorities, severities,
 * resolutions, link types, time types and test types. Unlike the other interfaces here, it does
 * not extend IBusiness. Instead, each lookup repeats its own get-by-id, get-all, create, update
 * and delete members. The settable Context property carries the UserContext those members run
 * under.
 */
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Meta;
using System.Collections.Generic;

namespace Solvalix.Gemini.Contracts.Business
{
    public interface IMeta
    {
        /// <summary>
        /// Context has both a getter and a setter on the interface, so a caller can assign the
        /// UserContext before using the lookup members.
        /// </summary>
        UserContext Context { get; set; }

        IssueStatus StatusGet(int id);

        List<IssueStatus> StatusGet();

        IssueStatus StatusCreate(IssueStatus entity);

        IssueStatus StatusUpdate(IssueStatus entity);

        void StatusDelete(int id);

        IssueType TypeGet(int id);

        List<IssueType> TypeGet();

        IssueType TypeCreate(IssueType entity);

        IssueType TypeUpdate(IssueType entity);

        void TypeDelete(int id);

        IssuePriority PriorityGet(int id);

        List<IssuePriority> PriorityGet();

        IssuePriority PriorityCreate(IssuePriority entity);

        IssuePriority PriorityUpdate(IssuePriority entity);

        void PriorityDelete(int id);

        IssueSeverity SeverityGet(int id);

        List<IssueSeverity> SeverityGet();

        IssueSeverity SeverityCreate(IssueSeverity entity);

        IssueSeverity SeverityUpdate(IssueSeverity entity);

        void SeverityDelete(int id);

        IssueResolution ResolutionGet(int id);

        List<IssueResolution> ResolutionGet();

        IssueResolution ResolutionCreate(IssueResolution entity);

        IssueResolution ResolutionUpdate(IssueResolution entity);

        void ResolutionDelete(int id);

        /// <summary>
        /// Link types follow the same five-member pattern, with Create declared before the two Get
        /// overloads.
        /// </summary>
        IssueLinkType LinkTypeCreate(IssueLinkType entity);

        IssueLinkType LinkTypeGet(int id);

        List<IssueLinkType> LinkTypeGet();

        IssueLinkType LinkTypeUpdate(IssueLinkType entity);

        void LinkTypeDelete(int id);

        TimeType TimeTypeGet(int id);

        List<TimeType> TimeTypeGet();

        TimeType TimeTypeCreate(TimeType entity);

        TimeType TimeTypeUpdate(TimeType entity);

        void TimeTypeDelete(int id);

        /// <summary>
        /// Test type members use the TestTypeOLD entity.
        /// </summary>
        TestTypeOLD TestTypeGet(int id);

        List<TestTypeOLD> TestTypeGet();

        TestTypeOLD TestTypeCreate(TestTypeOLD entity);

        TestTypeOLD TestTypeUpdate(TestTypeOLD entity);

        void TestTypeDelete(int id);
    }
}
