/*
 * Exception type that passes only a caller-supplied message to its base.
 */
using System;

namespace Solvalix.Foundation.Utility.Templating
{
    public class TemplateCompilerException : Exception
    {
        public TemplateCompilerException(String msg)
            : base(msg)
        {
        }
    }
}
