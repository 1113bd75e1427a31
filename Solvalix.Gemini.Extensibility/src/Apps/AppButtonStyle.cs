/*
 * Visual styles an app can give its buttons, with fixed numbers zero to four.
 */
namespace Solvalix.Gemini.Extensibility.Apps
{
    public enum AppButtonStyle
    {
        Default = 0,
        Action = 1,
        WarnAction = 2,
        Success = 3,
        Cancel = 4
    }
}
