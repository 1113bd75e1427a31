/*
 * Records a source control commit against an issue, with the committer's name, a comment, a Data
 * string and the provider, which defaults to TFS2010. The plain changeset and file classes beside
 * it hold a revision, a repository URL and, for each file, its names, URL, id and workspace.
 */
using Solvalix.Foundation.Commons.Entity;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlIncludeAttribute(typeof(CodeCommit))]
    public class CodeCommit : BaseEntity
    {
        public int IssueId { get; set; }

        public string Fullname { get; set; }

        public string Comment { get; set; }

        public string Data { get; set; }

        public SourceControlProvider Provider { get; set; }

        /// <summary>
        /// Strings start empty rather than null, and Provider starts as TFS2010 until the caller
        /// sets another provider.
        /// </summary>
        public CodeCommit()
        {
            Fullname = string.Empty;
            Comment = string.Empty;
            Data = string.Empty;
            Provider = SourceControlProvider.TFS2010;
        }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }

    public class CodeCommitTfs2012Changeset
    {
        public string RevisionId { get; set; }

        public string RepositoryUrl { get; set; }

        public List<CodeCommitTfs2012File> Files { get; set; }

        /// <summary>
        /// Files starts as an empty list, so callers can add to it without a null check.
        /// </summary>
        public CodeCommitTfs2012Changeset()
        {
            Files = new List<CodeCommitTfs2012File>();
        }
    }

    public class CodeCommitTfs2012File
    {
        public string Filename { get; set; }

        public string FullFilename { get; set; }

        public string Url { get; set; }

        public int FileId { get; set; }

        public string Workspace { get; set; }
    }

    public class CodeCommitTfs2010Changeset
    {
        public string RevisionId { get; set; }

        public string RepositoryUrl { get; set; }

        public List<CodeCommitTfs2012File> Files { get; set; }

        /// <summary>
        /// As in the 2012 changeset, Files starts as an empty list.
        /// </summary>
        public CodeCommitTfs2010Changeset()
        {
            Files = new List<CodeCommitTfs2012File>();
        }
    }

    public class CodeCommitTfs2010File
    {
        public string Filename { get; set; }

        public string FullFilename { get; set; }

        public string Url { get; set; }

        public int FileId { get; set; }

        public string Workspace { get; set; }
    }
}
