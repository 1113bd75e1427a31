/*
 * Holds the product's version numbers and compares them with a pipe-separated version string.
 * HasNewerVersion splits the string into six fields, builds a readable version and the notes from
 * them, and returns true when any compared field differs from the stored one.
 */
using System;
using System.Xml.Serialization;
using System.Web.Script.Serialization;
using SolvaLix.Gemini.Commons.Extensions;

namespace SolvaLix.Gemini.Commons.Entity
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

        /// <summary>
        /// Both outputs start empty, so a string without exactly six fields returns false with
        /// empty outputs. Example: "5|1|3|120|Beta|Fixes" gives version "5.1.3 Beta Build 120" and
        /// notes "Fixes".
        /// </summary>
        public bool HasNewerVersion(string check, out string version, out string notes)
        {
            version = "";
            notes = "";

            // A null check string throws NullReferenceException here.
            string[] items = check.Split('|');
            if (items.Length == 6)
            {
                int major = items[0].ToInt();
                int minor = items[1].ToInt();
                int build = items[2].ToInt();
                int rev = items[3].ToInt();
                string label = items[4];
                notes = items[5];

                version = String.Format("{0}.{1}.{2} {3} Build {4}", major, minor, build, label, rev);

                // The fields are compared for inequality only, so a lower number also returns
                // true. VersionLabel is never compared.
                if (major != VersionMajor)
                    return true;

                if (minor != VersionMinor)
                    return true;

                if (rev != VersionRevision)
                    return true;

                if (build != VersionBuild)
                    return true;

                if (label != PreReleaseLabel)
                    return true;
            }

            return false;
        }
    }
}
