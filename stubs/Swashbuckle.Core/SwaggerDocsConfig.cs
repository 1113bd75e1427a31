// Placeholder for Swashbuckle's Web API 2 library (Swashbuckle.Core; not served by any package
// registry), written for this code base. The callers import Swashbuckle.Application but use none of
// its types; a using of a namespace needs one type in it to compile, and this is that type.

namespace Swashbuckle.Application
{
    public class SwaggerDocsConfig
    {
    }
}
