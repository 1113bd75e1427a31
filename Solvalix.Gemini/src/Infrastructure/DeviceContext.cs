namespace Solvalix.Gemini.Infrastructure
{
    /// <summary>
    /// What the request's user agent tells about the device: desktop or mobile, tablet, family
    /// and operating system. BaseController fills it for every request and hands it to the views.
    /// </summary>
    public class DeviceContext
    {
        public bool IsDesktop { get; set; }

        public bool IsMobile { get; set; }

        public bool IsTablet { get; set; }

        /// <summary>
        /// Null when the user agent names no known family or system.
        /// </summary>
        public DeviceFamily? Family { get; set; }

        public DeviceOS? OperatingSystem { get; set; }
    }
}
