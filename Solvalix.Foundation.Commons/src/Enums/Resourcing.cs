using System;

namespace Solvalix.Foundation.Commons.Enums
{
    /// <summary>
    /// How a resource text is looked up and shaped. The shaping flags (Lower, Upper, Title, Bold,
    /// EllipsisEnd, ColonEnd) are applied by the resource manager; the others name the kind of
    /// text asked for. None and Standard return the text as it is stored.
    /// </summary>
    [Flags]
    public enum Resourcing
    {
        None = 0,
        Standard = None,
        Lower = 1,
        Lowercase = Lower,
        Upper = 2,
        Title = 4,
        Bold = 8,
        EllipsisEnd = 16,
        ColonEnd = 32,
        Internal = 64,
        Layout = 128,
        Resources = 256,
        System = 512,
        Record = 1024,
        MessageOrError = 2048,
        TaxonomyNoOverride = 4096
    }
}
