/*
 * Two device families as enum members; iPhone has value 0 and iPad has value 1.
 */
namespace Solvalix.Gemini
{
    public enum DeviceFamily
    {
        iPhone,
        iPad
    }
}
