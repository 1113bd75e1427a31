/*
 * Builds a version string from the version of the assembly that contains this code.
 */
using System.Reflection;

namespace Solvalix.Gemini.Commons
{
    public static class GeminiVersion
    {
        public static string Version
        {
            get
            {
                if (PreReleaseLabel.Length > 0)
                {
                    return string.Format("{0}.{1} ({2})", VersionNumber, RevisionNumber, PreReleaseLabel);
                }

                return string.Format("{0}.{1}", VersionNumber, RevisionNumber);
            }
        }

        public static string PreReleaseLabel
        {
            get
            {
                return "";
            }
        }

        public static string VersionNumber
        {
            get
            {
                // If reading the assembly version throws, a fixed string is returned instead.
                try
                {
                    return string.Format("{0}.{1}.{2}",
                        Assembly.GetExecutingAssembly().GetName().Version.Major,
                        Assembly.GetExecutingAssembly().GetName().Version.Minor,
                        Assembly.GetExecutingAssembly().GetName().Version.Build);
                }
                catch
                {
                    return "5.2.0";
                }
            }
        }

        public static string RevisionNumber
        {
            get
            {
                // The revision is the fourth part of the assembly version. On any exception a
                // fixed string is returned.
                try
                {
                    return string.Format("{0}", Assembly.GetExecutingAssembly().GetName().Version.Revision);
                }
                catch
                {
                    return "5.1.3";
                }
            }
        }
    }
}
