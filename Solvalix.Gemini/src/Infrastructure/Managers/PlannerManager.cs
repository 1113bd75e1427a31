/*
 * Builds and keeps up a planner board in which filtered issues are placed into cells and ordered,
 * with paging per cell, and stores that layout as a planner view reached through a shared view.
 * Every shown operation that takes a view id follows the same path. It loads the shared view by
 * id, loads its planner view, and filters issues (for one cell, or for all of them in
 * DeleteIssue). It then arranges the cards, applies the change and saves the planner view. The
 * shared view must be loaded before the planner view, because the planner view id is read from
 * `_sharedView.Entity.Value`. The navigation card hooks give each added card its own copy of a
 * planner view and delete that copy once no other card refers to it.
 */
using Solvalix.Foundation.Commons.Entity;
using Solvalix.Foundation.Commons.Extensions;
using Solvalix.Gemini.Commons;
using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Commons.Permissions;
using Solvalix.Gemini.Contracts.Business;
using Solvalix.Gemini.Infrastructure.Api;
using Solvalix.Gemini.Infrastructure.Helpers;
using MvcMiniProfiler;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Web;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    using Solvalix.Foundation.Contracts;
    using Solvalix.Gemini.Models;
    using Solvalix.Gemini.Contracts.Caching;

    public partial class PlannerManager : BaseManager
    {
        /// <summary>
        /// Collaborating managers, created in the constructor from this manager so they share its
        /// cache, user and Gemini context.
        /// </summary>
        private MetaManager _metaManager;
        private IssueManager _issueManager;
        private SharedViewManager _sharedViewManager;
        private ProjectManager _projectManager;
        /// <summary>
        /// Optional request model; it is null when the BaseManager overload is used, and both
        /// LoadViewLastUsedByUI and GetSequencedIssueData check it before use.
        /// </summary>
        private PlannerModel _model;
        private HttpSessionManager _sessionManager;
        private ComponentManager _componentManager;
        private VersionManager _versionManager;
        /// <summary>
        /// Replaced by each operation before ArrangeCards runs, usually with the issues of a single
        /// cell only.
        /// </summary>
        private List<IssueDto> _filteredIssues;
        private List<IssueSortKey> _contentKeys;
        private SharedViewDto<int> _sharedView;
        private IEnumerable<GroupResult> _grouped;
        /// <summary>
        /// Set by GetDefaultConfiguration to mark a newly built planner view as changed.
        /// </summary>
        private bool _plannerIsDirty;
        /// <summary>
        /// Card action flags: clone and shift come from the write-only CtrlHeld and ShiftHeld
        /// properties, and CreateIssue sets the create flag before SetAxisUpdateFlags.
        /// </summary>
        private bool _cloneCard;
        private bool _shiftCard;
        private bool _createCard;
        private int _viewPortWidth;
        private int _viewPortHeight;
        private int _columnWidth;
        private int _tottedUpLimit;
        private bool _adjustingLimits;
        private CloneShiftMove _updateOfProperty1Allowed;
        private CloneShiftMove _updateOfProperty2Allowed;
        /// <summary>
        /// CellsToBeUpdated wraps this list, so it must be assigned before that method is called;
        /// CreateIssue assigns a fresh list.
        /// </summary>
        private List<int> _cellsToUpdate;
        public int NavigationCardView { get; set; }
        public bool IsCardFilter { get; set; }
        public PlannerView PlannerView { get; private set; }
        public IssuesFilter Filter { get; set; }
        public IssuesFilter TransformedFilter { get; set; }
        public List<LabelIndex> Axis1Labels { get; private set; }
        public List<LabelIndex> Axis2Labels { get; private set; }
        public List<PlannerIssueDto> SequencedIssues { get; private set; }
        public string SelectedView { get; private set; }
        public string DefaultOrderValue { get { return "Revised"; } }
        public string NameFormat { get { return "Formal"; } }
        public int ViewPortHeight { get { return _viewPortHeight; } set { _viewPortHeight = value; } }
        /// <summary>
        /// Counts the cards placed in one cell, giving 0 until SequencedIssues has been built.
        /// </summary>
        public int SwimLaneHeight(int cell)
        {
            int swimLaneHeight = 0;
            if (this.SequencedIssues != null)
                swimLaneHeight = this.SequencedIssues.Count(x => x.PlannerCell == cell);
            return swimLaneHeight;
        }
        /// <summary>
        /// Without a second axis the board has a single row of swimlanes.
        /// </summary>
        public int NumberOfRows { get { return HasAxis2 ? Axis2Labels.Count : 1; } }
        /// <summary>
        /// Cells with no paging entry start at offset 0; SingleOrDefault throws if a cell has more
        /// than one entry.
        /// </summary>
        public int PageOffset(int cellId)
        {
            CellPageOffset pageInfo = PlannerView.PagingInfo.Cells.SingleOrDefault(x => x.Cell == cellId);
            return (pageInfo == null) ? 0 : pageInfo.PageOffset;
        }
        /// <summary>
        /// Cells are numbered row by row, so row r covers cells r*N to r*N+N-1 with N swimlanes.
        /// For example, N=4 and row 2 gives cells 8 to 11. The tallest cell in that range sets the
        /// height, and an empty row passes 0 to CalculateHeight.
        /// </summary>
        public int GetRowHeight(int row)
        {
            int firstCell = row * this.NumberOfSwimlanes;
            int lastCell = firstCell + this.NumberOfSwimlanes - 1;
            int rowHeight = 0;
            if (this.SequencedIssues != null)
            {
                IEnumerable<GroupResult> result = Ext.GroupByMany(this.SequencedIssues.Where(x => x.PlannerCell >= firstCell && x.PlannerCell <= lastCell), "PlannerCell");
                foreach (GroupResult g in result)
                    rowHeight = g.Count > rowHeight ? g.Count : rowHeight;
            }
            return CalculateHeight(rowHeight);
        }
        private const int BENCH_INT = int.MinValue;
        private const long BENCH_LONG = 0;
        private const string BENCH_STRING = " ! ";
        public int ViewPortWidth { set { _viewPortWidth = value; } }
        public bool CtrlHeld { set { _cloneCard = value; } }
        public bool ShiftHeld { set { _shiftCard = value; } }
        /// <summary>
        /// LanesLimit 0 means no limit. With 7 labels, a limit of 5 gives 5 lanes and a limit of 10
        /// gives 7.
        /// </summary>
        public int NumberOfSwimlanes
        {
            get
            {
                int available = Axis1Labels.Count;
                return PlannerView.LanesLimit == 0 ? available : Math.Min(PlannerView.LanesLimit, available);
            }
        }
        public int ColumnWidth { get { return _columnWidth; } }
        /// <summary>
        /// These axis and sort checks return false while no PlannerView is loaded, and a property
        /// that is only whitespace counts as absent.
        /// </summary>
        public bool HasAxis1 { get { if (PlannerView == null) return false; return !string.IsNullOrWhiteSpace(PlannerView.Axis1Property); } }
        public bool HasAxis2 { get { if (PlannerView == null) return false; return !string.IsNullOrWhiteSpace(PlannerView.Axis2Property); } }
        public bool HasOrderBy { get { if (PlannerView == null) return false; return !string.IsNullOrWhiteSpace(PlannerView.OrderByProperty); } }
        public bool HasThenBy { get { if (PlannerView == null) return false; return !string.IsNullOrWhiteSpace(PlannerView.ThenByProperty); } }
        /// <summary>
        /// Any value other than "desc" in any letter case, including the empty string, counts as
        /// ascending; a null argument throws.
        /// </summary>
        public bool IsAscending(string sortDirection)
        {
            return !sortDirection.Equals("desc", StringComparison.OrdinalIgnoreCase);
        }
        public ReadOnlyCollection<int> CellsToBeUpdated()
        {
            // Read-only view over the live list, so later additions show through it.
            return _cellsToUpdate.AsReadOnly();
        }
        /// <summary>
        /// Takes the context of an existing manager and runs without a request model.
        /// </summary>
        public PlannerManager(BaseManager manager) : this(manager.Cache, manager.UserContext, manager.GeminiContext, null){}
        /// <summary>
        /// Captured once at construction and used for the profiling steps around view loading.
        /// </summary>
        MiniProfiler _profiler = MiniProfilerHelper.Current;
        public PlannerManager(ICacheContainer cache, UserContext userContext, IGeminiContext geminiContext, PlannerModel model = null) : base(cache, userContext, geminiContext)
        {
            this._metaManager = new MetaManager(this);
            this._issueManager = new IssueManager(this);
            this._sharedViewManager = new SharedViewManager(this);
            this._projectManager = new ProjectManager(this);
            this._sessionManager = new HttpSessionManager();
            this._componentManager = new ComponentManager(this);
            this._versionManager = new VersionManager(this);
            this._model = model;
        }
        /// <summary>
        /// The card option under the Planner key holds a shared view id. The settings of that
        /// shared view's planner view are copied into a new planner view owned by the current user.
        /// A new shared view is then created for it and the card option is rewritten to the new id,
        /// so the card no longer shares the source's view.
        /// </summary>
        public override void OnNavigationCardAdded(NavigationCard card)
        {
            // ToInt parses the stored option value to the shared view id.
            this._sharedView = this._sharedViewManager.Get<int>(card.Options[ProjectTemplatePageType.Planner.ToString()].ToInt());
            PlannerView pv = GeminiContext.PlannerViews.Get(this._sharedView.Entity.Value);
            this.PlannerView = new PlannerView();
            this.PlannerView.UserId = this.UserContext.User.Entity.Id;
            this.PlannerView.ZoomLevel = pv.ZoomLevel;
            this.PlannerView.LanesLimit = pv.LanesLimit;
            this.PlannerView.SwimLaneLimit = pv.SwimLaneLimit;
            this.PlannerView.AutoLimit = pv.AutoLimit;
            this.PlannerView.DateRangeProperty = pv.DateRangeProperty;
            this.PlannerView.TottingModeProperty = pv.TottingModeProperty;
            this.PlannerView.PagingInfo = pv.PagingInfo;
            this.PlannerView.Axis1Property = pv.Axis1Property;
            this.PlannerView.Axis1SortDirection = pv.Axis1SortDirection;
            this.PlannerView.Axis2Property = pv.Axis2Property;
            this.PlannerView.Axis2SortDirection = pv.Axis2SortDirection;
            this.PlannerView.OrderByProperty = pv.OrderByProperty;
            this.PlannerView.OrderBySortDirection = pv.OrderBySortDirection;
            this.PlannerView.ThenByProperty = pv.ThenByProperty;
            this.PlannerView.ThenBySortDirection = pv.ThenBySortDirection;
            this.PlannerView.ColorByProperty = pv.ColorByProperty;
            // The filter comes from the card, not from the source planner view.
            this.Filter = card.Filter;
            this.TransformedFilter = new ItemFilterManager(this).TransformFilter(card.Filter);
            this.PlannerView.ItemSequence = pv.ItemSequence;
            PlannerView view = GeminiContext.PlannerViews.Create(this.PlannerView);
            SharedView<int> s = new SharedView<int>()
            {
                PageType = ProjectTemplatePageType.Planner,
                ProjectId = card.ProjectId,
                UserId = this.UserContext.User.Entity.Id,
                Name = string.Empty,
                Value = view.Id
            };
            card.Options[ProjectTemplatePageType.Planner.ToString()] = this._sharedViewManager.Create<int>(s).Entity.Id.ToString();
            NavigationCardsManager navigationCardManager = new NavigationCardsManager(this);
            // The card is saved so the rewritten option is kept.
            navigationCardManager.Update(card, true, true);
        }
        /// <summary>
        /// Deletes the card's planner view and shared view only when no other card's Planner option
        /// holds the same shared view id, so views still used elsewhere are kept.
        /// </summary>
        public override void OnNavigationCardRemoved(NavigationCard card)
        {
            NavigationCardsManager navigationCardManager = new NavigationCardsManager(this);
            List<NavigationCard> cards = navigationCardManager.GetAll();
            // Cards without a Planner option have nothing to clean up.
            if (!card.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()))
                return;
            // The card itself is excluded by Id, so it never counts as another user of its own
            // view.
            bool foundAnother = cards.Any(X => X.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()) && (X.Options[ProjectTemplatePageType.Planner.ToString()].Equals(card.Options[ProjectTemplatePageType.Planner.ToString()])) && X.Id != card.Id);
            if (!foundAnother)
            {
                this._sharedViewManager = new SharedViewManager(this);
                var prevId = card.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()) ? card.Options[ProjectTemplatePageType.Planner.ToString()] : string.Empty;
                // Returns false when the option is not a number, is 0 or less, or names no
                // existing shared view; nothing is deleted then.
                var success = LoadSharedViewFromCardOptions(prevId);
                if (success)
                {
                    PlannerView pv = GeminiContext.PlannerViews.Get(this._sharedView.Entity.Value);
                    // The shared view is still deleted when its planner view is already gone.
                    if (pv != null)
                        GeminiContext.PlannerViews.Delete(pv.Id);
                    this._sharedViewManager.Delete(card.ProjectId, this.UserContext.User.Entity.Id, ProjectTemplatePageType.Planner, card.Options.ContainsKey(ProjectTemplatePageType.Planner.ToString()) ? card.Options[ProjectTemplatePageType.Planner.ToString()] : string.Empty);
                }
            }
        }
        /// <summary>
        /// Moves an issue from one cell to a position in another. Only the target cell's issues are
        /// filtered and arranged before the change, and an unknown view id leaves everything
        /// untouched.
        /// </summary>
        public void Resequence(int issueId, int oldCellId, int newCellId, int index, int viewId)
        {
            this._sharedView = this._sharedViewManager.Get<int>(viewId);
            if (this._sharedView != null)
            {
                LoadPlannerViewForCurrentSharedView();
                this._filteredIssues = GetFilteredCellIssues(newCellId);
                this.ArrangeCards();
                this.MakeTheChanges(issueId, oldCellId, newCellId, index);
                this.SavePlannerView();
            }
        }
        /// <summary>
        /// Reorders an issue inside one cell, passing the same cell as old and new. It filters and
        /// arranges again after saving so SequencedIssues reflects the stored order.
        /// </summary>
        public void ResequenceCell(int issueId, int cellId, int index, int viewId)
        {
            this._sharedView = this._sharedViewManager.Get<int>(viewId);
            if (this._sharedView != null)
            {
                LoadPlannerViewForCurrentSharedView();
                this._filteredIssues = GetFilteredCellIssues(cellId);
                this.ArrangeCards();
                this.MakeTheChanges(issueId, cellId, cellId, index);
                this.SavePlannerView();
                this._filteredIssues = GetFilteredCellIssues(cellId);
                this.ArrangeCards();
            }
        }
        /// <summary>
        /// The page offset is updated before ArrangeCards so the arrangement already uses the new
        /// page.
        /// </summary>
        public void PageCellContents(int cell, bool pageUp, int viewId)
        {
            this._sharedView = this._sharedViewManager.Get<int>(viewId);
            if (this._sharedView != null)
            {
                LoadPlannerViewForCurrentSharedView();
                this._filteredIssues = GetFilteredCellIssues(cell);
                this.UpdateCellPageInfo(cell, pageUp);
                this.ArrangeCards();
                this.SavePlannerView();
            }
        }
        /// <summary>
        /// Creates an issue dropped into a cell and places it in that cell's sequence. It returns
        /// null when the user may not create items in the chosen project or of the cell's issue
        /// type.
        /// </summary>
        public Solvalix.Gemini.Commons.Entity.Issue CreateIssue(int cell, int viewId, string title, int dropIndex)
        {
            var issue = new Solvalix.Gemini.Commons.Entity.Issue();
            this._sharedView = this._sharedViewManager.Get<int>(viewId);
            if (this._sharedView != null)
            {
                LoadPlannerViewForCurrentSharedView();
                this._cellsToUpdate = new List<int>();
                this._filteredIssues = GetFilteredCellIssues(cell);
                int projectId = 0;
                IssueTypeDto issueType;
                if (this._filteredIssues.Count > 0)
                {
                    PlannerCellInfo sequenced = this.PlannerView.ItemSequence.Cells.FirstOrDefault(x => x.Cell == cell);
                    if (sequenced != null)
                    {
                        // The project is taken from the card just above the drop point. For
                        // example, dropIndex 3 reads sequence position 2, and dropIndex 0 or 1
                        // reads position 0.
                        int index = (dropIndex > 0) ? dropIndex - 1 : 0;
                        // An index past the end of the stored sequence yields no issue, which
                        // leads to the fallback below.
                        IssueDto ndx = (index < sequenced.Sequence.Count) ? this._filteredIssues.Find(i => i.Id == sequenced.Sequence[index].IssueId) : null;
                        if (ndx != null)
                            projectId = ndx.Entity.ProjectId;
                    }
                    // The fallback uses the filtered issue at dropIndex, or the first one when
                    // dropIndex is past the end of the list.
                    if (projectId == 0)
                    {
                        if (dropIndex < this._filteredIssues.Count)
                            projectId = _filteredIssues[dropIndex].Entity.ProjectId;
                        else
                            projectId = _filteredIssues[0].Entity.ProjectId;
                    }
                    // Called here only for the issue type; the project it returns is ignored
                    // because an existing card already set it.
                    GetCellProject(cell, out issueType);
                }
                else
                {
                    // An empty cell has no card to copy from, so the project comes from the cell
                    // itself.
                    projectId = GetCellProject(cell, out issueType).Entity.Id;
                }
                // Both checks must pass: creating items in the project and, when the cell gives an
                // issue type, creating that type there.
                if (!this.UserContext.PermissionsManager.CanCreateItem(this._projectManager.Get(projectId).Entity)
                 || (issueType != null && !this.UserContext.PermissionsManager.CanDoItemTypeAction(ItemAction.Create, issueType, projectId)))
                {
                    return null;
                }
                issue.Title = title;
                issue.ProjectId = projectId;
                // The issue is saved first, and only then are its axis properties set from the
                // cell, using the same cell as source and target.
                issue = this._issueManager.Create(issue, true).Entity;
                this._createCard = true;
                this.SetAxisUpdateFlags(issue, cell, cell);
                // The returned DTO's entity replaces the local issue so the caller gets the values
                // as they stand after the properties were set.
                IssueDto issueDto = SetIssueProperty(issue, cell, dropIndex);
                issue = issueDto.Entity;
            }
            return issue;
        }
        /// <summary>
        /// Arranges all filtered issues so every cell showing the issue is marked for update. It
        /// removes the issue from every sequence and saves the planner view, and only then deletes
        /// the issue itself.
        /// </summary>
        public void DeleteIssue(int issueId, int viewId)
        {
            this._sharedView = this._sharedViewManager.Get<int>(viewId);
            if (this._sharedView != null)
            {
                LoadPlannerViewForCurrentSharedView();
                GetFilteredIssues();
                ArrangeCards();
                var cellMatches = SequencedIssues.Where(x => x.Entity.Id == issueId);
                foreach (var cellMatch in cellMatches)
                    AddCellUpdate(cellMatch.PlannerCell);
                var issue = _issueManager.Get(issueId);
                RemoveIssueFromAllSequences(issue);
                SavePlannerView();
                _issueManager.Delete(issueId);
            }
        }
        /// <summary>
        /// Full board load: resolve the view, apply any settings posted in the model, then filter,
        /// arrange and save.
        /// </summary>
        public void GetSequencedIssueData()
        {
            LoadSharedViewForPlanner();
            LoadPlannerViewForCurrentSharedView();
            SetSelectedView();
            if (_model != null)
            {
                // Records whether the posted swimlane limit differs from the stored one before
                // UpdatePlannerView overwrites it.
                _adjustingLimits = _model.SwimLaneLimits != this.PlannerView.SwimLaneLimit;
                UpdatePlannerView(_model);
            }
            GetFilteredIssues();
            ArrangeCards();
            SavePlannerView();
        }
        /// <summary>
        /// Tries each source in turn and stops at the first found: the navigation card's view id,
        /// then the view last selected in the UI, then the user's newest planner shared view for
        /// the project. If none is found it builds a default.
        /// </summary>
        public void LoadSharedViewForPlanner()
        {
            using (_profiler.Step("Get SharedViews", ProfileLevel.Info))
            {
                bool viewFound = false;
                viewFound = LoadSharedView(NavigationCardView);
                if (!viewFound)
                    viewFound = LoadViewLastUsedByUI();
                if (!viewFound)
                    viewFound = LoadLatestSharedView();
                if (!viewFound)
                    BuildDefaultSharedAndPlannerViews();
                // For a default view this reloads the planner view just stored in place of the one
                // built in memory.
                LoadPlannerViewForCurrentSharedView();
                SetSelectedView();
            }
        }
        public void GetCellContents(int cell, int viewId)
        {
            this._sharedView = this._sharedViewManager.Get<int>(viewId);
            if (this._sharedView != null)
            {
                LoadPlannerViewForCurrentSharedView();
                this._filteredIssues = GetFilteredCellIssues(cell);
                ArrangeCards();
            }
        }
        public List<SwimLaneTotals> ColumnInfoForRow(int rowNumber)
        {
            return GetColumnInformationByRow(rowNumber);
        }
        /// <summary>
        /// Delegates to the shared ScriptManager instance using the view's colour-by property.
        /// </summary>
        public string MapColor(IssueDto item)
        {
            return Singleton<ScriptManager>.Instance.MapColor(item, this.PlannerView.ColorByProperty);
        }
        bool LoadSharedViewFromCardOptions(string value)
        {
            int card = 0;
            // A missing or non-numeric option counts as no view.
            if (!int.TryParse(value, out card))
                return false;
            return LoadSharedView(card);
        }
        bool LoadSharedView(int viewId)
        {
            bool viewFound = false;
            // Ids of 0 or less are treated as no view without a lookup; NavigationCardView is 0
            // unless set.
            if (viewId > 0)
            {
                this._sharedView = this._sharedViewManager.Get<int>(viewId);
                viewFound = this._sharedView != null;
            }
            return viewFound;
        }
        bool LoadViewLastUsedByUI()
        {
            bool viewFound = false;
            int selectedViewId;
            // The model field holds the view id as text, so a missing or non-numeric value falls
            // through to the next source.
            if (_model != null && Int32.TryParse(_model.SaveViewSelected, out selectedViewId))
            {
                this._sharedView = this._sharedViewManager.Get<int>(selectedViewId);
                viewFound = this._sharedView != null;
            }
            return viewFound;
        }
        bool LoadLatestSharedView()
        {
            bool viewFound = false;
            // Only shared views of the current project and user on the Planner page are
            // considered.
            var sharedViews = this._sharedViewManager.Get<int>(UserContext.Project.Entity.Id, UserContext.User.Entity.Id, ProjectTemplatePageType.Planner);
            if (sharedViews != null && sharedViews.Count > 0)
            {
                // The highest entity id is taken as the most recent view.
                this._sharedView = sharedViews.OrderByDescending(x => (x.Entity.Id)).First();
                viewFound = true;
            }
            return viewFound;
        }
        void BuildDefaultSharedAndPlannerViews()
        {
            using (_profiler.Step("Make a new default SharedView", ProfileLevel.Info))
            {
                GetDefaultConfiguration();
                // The planner view must be stored first so its id can be recorded as the shared
                // view's value.
                var plannerView = this.GeminiContext.PlannerViews.Create(this.PlannerView);
                SharedView<int> s = new SharedView<int>()
                {
                    PageType = ProjectTemplatePageType.Planner,
                    ProjectId = this.UserContext.Project.Entity.Id,
                    UserId = this.UserContext.User.Entity.Id,
                    Name = string.Empty,
                    Value = plannerView.Id
                };
                this._sharedView = this._sharedViewManager.Create(s);
            }
        }
        /// <summary>
        /// Default layout: Status as the single axis in ascending order, ordered by Revised
        /// descending and coloured by Type. It uses 10 cards per swimlane, no lanes limit, and
        /// empty item sequence and paging lists.
        /// </summary>
        void GetDefaultConfiguration()
        {
            this.PlannerView = new PlannerView();
            this.PlannerView.UserId = this.UserContext.User.Entity.Id;
            this.PlannerView.ZoomLevel = 2;
            this.PlannerView.LanesLimit = 0;
            this.PlannerView.SwimLaneLimit = 10;
            this.PlannerView.AutoLimit = 0;
            this.PlannerView.TottingModeProperty = "Count";
            this.PlannerView.DateRangeProperty = "AsIs";
            this.PlannerView.Axis1Property = "Status";
            this.PlannerView.Axis1SortDirection = "asc";
            this.PlannerView.Axis2Property = string.Empty;
            this.PlannerView.Axis2SortDirection = string.Empty;
            this.PlannerView.OrderByProperty = "Revised";
            this.PlannerView.OrderBySortDirection = "desc";
            this.PlannerView.ThenByProperty = string.Empty;
            this.PlannerView.ThenBySortDirection = string.Empty;
            this.PlannerView.ColorByProperty = "Type";
            // Uses the filter held in the session for the current card, falling back to a project
            // filter for the current user and project.
            this.Filter = new HttpSessionManager().GetFilter(this.UserContext.Card.Id, null);
            if (Filter == null)
                Filter = IssuesFilter.CreateProjectFilter(this.UserContext.User.Entity.Id, this.UserContext.Project.Entity.Id);
            this.TransformedFilter = new ItemFilterManager(this).TransformFilter(this.Filter);
            // The sequence records the axis it was built for, here matching Axis1Property and
            // Axis1SortDirection.
            this.PlannerView.ItemSequence = new PlannerItemSequence()
            {
                Axis1Selected = "Status",
                Axis1Sort = "asc",
                Axis2Selected = string.Empty,
                Axis2Sort = string.Empty,
                Cells = new List<PlannerCellInfo>()
            };
            this.PlannerView.PagingInfo = new PlannerPagingInfoSequence()
            {
                Cells = new List<CellPageOffset>()
            };
            _plannerIsDirty = true;
        }
        /// <summary>
        /// The shared view's value is the planner view id. With no shared view loaded this does
        /// nothing and leaves PlannerView as it was.
        /// </summary>
        void LoadPlannerViewForCurrentSharedView()
        {
            using (_profiler.Step("Get PlannerViews", ProfileLevel.Info))
            {
                if (this._sharedView != null)
                {
                    this.PlannerView = this.GeminiContext.PlannerViews.Get(this._sharedView.Entity.Value);
                    SetTransformFilter();
                }
            }
        }
    }    
}
