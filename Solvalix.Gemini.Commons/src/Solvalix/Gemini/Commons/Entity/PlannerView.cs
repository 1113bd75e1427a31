/*
 * Holds one user's saved planner board settings: the two axis properties and their sort
 * directions, the ordering and colour properties, lane limits, zoom level and paging. The
 * hand-arranged order of cards lives in an object graph that runs from PlannerItemSequence to
 * PlannerCellInfo to PlannerCellSequence. Per-cell paging lives in PagingInfo. Both objects are
 * mirrored as strings through the protected *_Persist properties, which convert with the ToJson
 * and FromJson extensions. The constructor gives every string setting an empty value and both
 * sequence objects fresh instances, so the persist getters have something to convert even on a new
 * view.
 */
using System;
using System.Collections.Generic;
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Permissions;
using System.Xml.Serialization;

namespace Solvalix.Gemini.Commons.Entity
{
    [Serializable]
    [XmlInclude(typeof(PlannerView))]
    public class PlannerView : BaseEntity
    {
        public PlannerView()
        {
            Axis1Property = string.Empty;
            Axis1SortDirection = string.Empty;
            Axis2Property = string.Empty;
            Axis2SortDirection = string.Empty;
            OrderByProperty = string.Empty;
            OrderBySortDirection = string.Empty;
            ThenByProperty = string.Empty;
            ThenBySortDirection = string.Empty;
            ColorByProperty = string.Empty;
            ItemSequence = new PlannerItemSequence();
            PagingInfo = new PlannerPagingInfoSequence();
            TottingModeProperty = "";
            DateRangeProperty = "";
        }

        /// <summary>
        /// String form of ItemSequence. Setting it replaces the whole ItemSequence object with the
        /// parsed one rather than merging into the existing one.
        /// </summary>
        protected string ItemSequence_Persist
        {
            get
            {
                return this.ItemSequence.ToJson();
            }
            set
            {
                this.ItemSequence = value.FromJson<PlannerItemSequence>();
            }
        }

        /// <summary>
        /// Same round-trip for PagingInfo: the getter converts the current object and the setter
        /// swaps in a newly parsed one.
        /// </summary>
        protected string PagingInfo_Persist
        {
            get
            {
                return this.PagingInfo.ToJson();
            }
            set
            {
                this.PagingInfo = value.FromJson<PlannerPagingInfoSequence>();
            }
        }

        public int UserId { get; set; }

        public string Axis1Property { get; set; }

        public string Axis1SortDirection { get; set; }

        public string Axis2Property { get; set; }

        public string Axis2SortDirection { get; set; }

        public string OrderByProperty { get; set; }

        public string OrderBySortDirection { get; set; }

        public string ThenByProperty { get; set; }

        public string ThenBySortDirection { get; set; }

        public string ColorByProperty { get; set; }        

        public int SwimLaneLimit { get; set; }

        public int LanesLimit { get; set; }

        public int ZoomLevel { get; set; }

        public string TottingModeProperty { get; set; }

        public int AutoLimit { get; set; }

        public string DateRangeProperty { get; set; }

        public PlannerPagingInfoSequence PagingInfo { get; set; }
        public PlannerItemSequence ItemSequence { get; set; }

        public override bool IsValidForCreate()
        {
            return true;
        }

        public override bool IsValidForEdit()
        {
            return true;
        }
    }

    public class PlannerPagingInfoSequence
    {
        /// <summary>
        /// Cells is null on a new instance; nothing here creates the list, including the instance
        /// built by the PlannerView constructor.
        /// </summary>
        public List<CellPageOffset> Cells { get; set; }
    }

    public class CellPageOffset
    {
        public int Cell { get; set; }
        public int PageOffset { get; set; }
    }

    public class PlannerItemSequence
    {
        public string Axis1Selected { get; set; }
        public string Axis1Sort { get; set; }
        public string Axis2Selected { get; set; }
        public string Axis2Sort { get; set; }
        public List<PlannerCellInfo> Cells { get; set; }
    }

    /// <summary>
    /// One cell of the planner grid, located by its key on each axis. The keys are typed object, so
    /// any value can serve as an axis key, and Sequence lists the cards placed in that cell.
    /// </summary>
    public class PlannerCellInfo
    {
        private object _axis1Key;
        private object _axis2Key;

        public object Axis1Key
        {
            get { return _axis1Key; }
            set
            {
                this._axis1Key = value;
            }
        }
        public object Axis2Key
        {
            get { return _axis2Key; }
            set
            {
                this._axis2Key = value;
            }
        }
        public int Cell { get; set; }
        public List<PlannerCellSequence> Sequence { get; set; }        
    }

    /// <summary>
    /// Pairs an issue id with its position inside one cell.
    /// </summary>
    public class PlannerCellSequence
    {
        public int IssueId { get; set; }
        public int Sequence { get; set; }
    }

}
