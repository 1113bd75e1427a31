/*
 * Extends IWidget with field import: one method lists the offered fields, the other takes item
 * arguments and id/value string pairs.
 */
using System.Collections.Generic;
using Solvalix.Gemini.Commons.Entity;

namespace Solvalix.Gemini.Extensibility.Apps
{
    public interface IWidgetImportField : IWidget
    {
        List<WidgetImportField> GetImportFields();

        bool ImportField(ItemWidgetArguments args, List<Pair<string, string>> idValue);
    }
}
