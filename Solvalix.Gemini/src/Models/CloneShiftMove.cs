/*
 * Four operation choices; None is 0 and is therefore the default value.
 */
namespace Solvalix.Gemini.Models
{
    public enum CloneShiftMove
    {
        None, Move, Shift, Clone
    }
}
