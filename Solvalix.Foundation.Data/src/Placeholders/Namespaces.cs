// Namespaces that callers import but take no type from (a using of 003 or 007). One internal type
// each lets those usings compile.

namespace Solvalix.Foundation.Data.Entity
{
    internal static class NamespaceMarker
    {
    }
}

namespace Solvalix.Foundation.Data.Model
{
    internal static class NamespaceMarker
    {
    }
}

namespace Solvalix.Foundation.Data.NHibernateExtensions
{
    internal static class NamespaceMarker
    {
    }
}

namespace Solvalix.Foundation.NHibernate.FutureQueries
{
    internal static class NamespaceMarker
    {
    }
}
