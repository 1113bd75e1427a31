using System;
using System.Reflection;

namespace Solvalix.Foundation.Utility
{
    public class AppVersionHelper
    {
        #region Static Methods

        /// <summary>
        /// Get environment assembly full app version number including 'build xxxx'
        /// </summary>
        public static string GetAppFullVersionNumber()
        {
            // Assembly.GetExecutingAssembly is the assembly holding this helper, so the label
            // shows this library's version, not the calling program's.
            return string.Format("{0} Build {1}", GetAppVersionNumber(Assembly.GetExecutingAssembly()), GetAppBuildNumber(Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// Get environment assembly full app version number including 'build xxxx'
        /// </summary>
        public static string GetAppFullVersionNumber(String preReleaseLabel)
        {
            // A null label is formatted as empty, which leaves a double space before "Build".
            return string.Format("{0} {1} Build {2}", GetAppVersionNumber(Assembly.GetExecutingAssembly()), preReleaseLabel, GetAppBuildNumber(Assembly.GetExecutingAssembly()));
        }

        /// <summary>
        /// Get full app version number
        /// </summary>
        public static string GetAppFullVersionNumber(Assembly assembly)
        {
            return string.Format("{0} Build {1}", GetAppVersionNumber(assembly), GetAppBuildNumber(assembly));
        }

        public static string GetAppFullVersionNumber(Assembly assembly, string preReleaseLabel)
        {
            return string.Format("{0} {1} Build {2}", GetAppVersionNumber(assembly), preReleaseLabel, GetAppBuildNumber(assembly));
        }

        /// <summary>
        /// Get only app part of version number as x.x.x
        /// </summary>
        public static string GetAppVersionNumber(Assembly assembly)
        {
            try
            {
                return string.Format("{0}.{1}.{2}", assembly.GetName().Version.Major, assembly.GetName().Version.Minor, assembly.GetName().Version.Build);
            }
            catch
            {
                return "0.0.0";
            }
        }

        /// <summary>
        /// Get only app part of version number as xxxx
        /// </summary>
        public static string GetAppBuildNumber(Assembly assembly)
        {
            try
            {
                return string.Format("{0}", assembly.GetName().Version.Revision);
            }
            catch
            {
                return "0";
            }
        }

        /// <summary>
        /// Get product information (major.minor.revision.build)
        /// </summary>
        public static ProductInformation GetProductInformation(Assembly assembly)
        {
            try
            {
                // PreReleaseLabel is left null here; on failure every field is zero and both
                // labels are null.
                return new ProductInformation()
                {
                    VersionMajor = assembly.GetName().Version.Major,
                    VersionMinor = assembly.GetName().Version.Minor,
                    VersionRevision = assembly.GetName().Version.Revision,
                    VersionBuild = assembly.GetName().Version.Build,
                    VersionLabel = GetAppFullVersionNumber(assembly)
                };
            }
            catch
            {
                return new ProductInformation();
            }
        }

        #endregion
    }
}
