/*
 * Extends the visibility-aware issue model with an issue list, per-key column data, grid columns,
 * options and grouping flags. Only Issues is created empty; DisplayData, Columns and Options stay
 * null until assigned.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Dto;

namespace Solvalix.Gemini.Models
{
    public class BaseIssuesModel : BaseIssueModel
    {
        public List<IssueDto> Issues { get; set; }
        public Dictionary<int, List<ColumnInfoModel>> DisplayData { get; set; }
        public bool GroupDependencies { get; set; }
        public bool GroupDependenciesOpen { get; set; }
        public bool Ajax { get; set; }
        public List<ColumnInfoModel> Columns { get; set; }
        public GridOptionsModel Options { get; set; }

        public BaseIssuesModel()
        {
            Issues = new List<IssueDto>();

        }

    }
}
