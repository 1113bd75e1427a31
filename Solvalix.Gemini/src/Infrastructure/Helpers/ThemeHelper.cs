/*
 * Lists installed theme names as the subdirectories of assets\styles under the application base
 * directory, skipping "apps" in any case.
 */
using System.Collections.Generic;
using System.IO;
using System;

namespace Solvalix.Gemini.Infrastructure.Helpers
{
    public class ThemeHelper
    {
        public static List<string> GetInstalledThemes()
        {
            var themes = new List<string>();

            var theme = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + @"assets\styles");

            // GetDirectories throws if the styles directory does not exist.
            foreach (var themeDir in theme.GetDirectories())
            {
                if (String.Compare(themeDir.Name, "apps", StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    themes.Add(themeDir.Name);
                }
            }

            return themes;
        }
    }
}
