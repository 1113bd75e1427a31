/*
 * Holds the in-memory shapes of SLA rule groups. CompiledRulesActions pairs a RulesActions record
 * with lists of CompiledRule and CompiledAction. Each rule carries an operator, a comparison
 * value, typed value lists, field flags and an issue filter. Each action carries a delegate that
 * takes issue event args and a string list and returns a bool. SLAs is the plain BaseBusiness
 * wrapper for SLAData records.
 */
using Solvalix.Foundation.Business;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Entity.SLA;
using System;
using System.Collections.Generic;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Contracts.Data;
using Solvalix.Gemini.Contracts.Business;

namespace Solvalix.Gemini.Business.SLA
{
    public class CompiledRulesActions
    {
        /// <summary>
        /// the original rule actions group
        /// </summary>
        public RulesActions RulesActions { get; set; }

        /// <summary>
        /// compiled rules
        /// </summary>
        public List<CompiledRule> Rules { get; set; }

        /// <summary>
        /// compiled actions
        /// </summary>
        public List<CompiledAction> Actions { get; set; }
    }

    public class CompiledAction
    {
        /// <summary>
        /// The stored action that this compiled form was built from; the Func below holds its
        /// runnable form.
        /// </summary>
        public Commons.Entity.SLA.Action Action;

        /// <summary>
        /// compiled function to be run on issues
        /// </summary>
        public Func<Extensibility.Events.IssueDtoEventArgs, List<string>, bool> Func { get; set; }
    }

    public class CompiledActionArgs
    {
        public IssueDto Issue { get; set; }

        public User User { get; set; }
    }

    public class CompiledRule
    {
        /// <summary>
        /// the original rule
        /// </summary>
        public Rule Rule;

        /// <summary>
        /// compiled operator
        /// </summary>
        public OperatorType Operator { get; set; }

        /// <summary>
        /// compiled value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Integer form of the comparison values; one list exists per value kind, and it starts
        /// empty via the constructor.
        /// </summary>
        public List<int> IntValues { get; set; }

        public List<DateTime> DateValues { get; set; }

        public List<string> StringValues { get; set; }

        /// <summary>
        /// Flags marking which issue field or SLA measure the rule tests; each is false unless set.
        /// </summary>
        public bool IsType;

        public bool IsStatus;

        public bool IsResultion;

        public bool IsPriority;

        public bool IsSeverity;

        public bool IsInSLA { get; set; }

        public bool IsSLATimePassed { get; set; }

        public bool IsSLATimeLeft { get; set; }

        public bool IsStartDate;

        public bool IsDueDate;

        public bool IsEmailsCount;

        public bool IsTitle;
        public bool IsDescription;
        
        public bool IsSource;

        public bool IsSourceType;

        /// <summary>
        /// Issue filter for the rule, created empty by the constructor so it is not null.
        /// </summary>
        public IssuesFilter Filter { get; set; }

        /// <summary>
        /// Starts every value list and the filter as empty instances, so a rule can be filled in
        /// step by step without null checks.
        /// </summary>
        public CompiledRule()
        {
            this.IntValues = new List<int>();
            this.DateValues = new List<DateTime>();
            this.StringValues = new List<string>();
            Filter = new IssuesFilter();
        }
    }

    /// <summary>
    /// Standard BaseBusiness operations for SLAData, with no additions.
    /// </summary>
    public class SLAs : BaseBusiness<SLAData, ISLARepository, UserContext>, ISLAs
    {
        public SLAs(ISLARepository repository, UserContext userContext) : base(repository, userContext) { }
    }
}
