/*
 * Four device operating systems as enum members, numbered from 0 for iOS up to 3 for RIM.
 */
namespace Solvalix.Gemini
{
    public enum DeviceOS
    {
        iOS,
        Android,
        Windows,
        RIM
    }
}
