/*
 * Holds an assembly's version numbers and labels as public fields, and compares them with a
 * pipe-separated version string, reporting that string's formatted version and notes whenever any
 * compared field differs.
 */
using Solvalix.Foundation.Commons.Extensions;
using System;
using System.Xml.Serialization;

namespace Solvalix.Foundation.Utility
{
    [Serializable]
    [XmlInclude(typeof(ProductInformation))]
    public class ProductInformation
    {
        public int VersionMajor;
        public int VersionMinor;
        public int VersionRevision;
        public int VersionBuild;
        public string VersionLabel;
        public string PreReleaseLabel;

        public bool HasNewerVersion(string check, out string version, out string notes)
        {
            version = "";
            notes = "";

            var parts = check.Split('|');

            // Only a string with exactly six fields is compared; any other count returns false
            // with version and notes left empty.
            if (parts.Length == 6)
            {
                var major = parts[0].ToInt();
                var minor = parts[1].ToInt();
                var revision = parts[2].ToInt();
                var build = parts[3].ToInt();
                var preReleaseLabel = parts[4];
                notes = parts[5];

                version = String.Format("{0}.{1}.{2} {3} Build {4}", major, minor, revision, preReleaseLabel, build);

                // Any mismatch counts, not just a higher number, so remote major 1 against local
                // major 2 still returns true.
                if (major != VersionMajor)
                    return true;
                if (minor != VersionMinor)
                    return true;
                if (build != VersionRevision)
                    return true;
                if (revision != VersionBuild)
                    return true;
                if (preReleaseLabel != PreReleaseLabel)
                    return true;
            }

            return false;
        }
    }
}
