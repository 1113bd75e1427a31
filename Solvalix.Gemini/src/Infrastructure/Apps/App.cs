/*
 * Holds the description of one installed app: its id, name, version, publisher, release date,
 * script file, assets, widgets and icon. The constructor sets the id and starts Widgets and Assets
 * as empty lists, so callers can add to them without a null check. PathSafeName and Version are
 * not stored; they are computed again from Name and the three version numbers on every read.
 */
using System;
using System.Runtime;
using Solvalix.Gemini.Extensibility.Apps;
using System.Collections.Generic;
using Solvalix.Gemini.Infrastructure.Helpers;

using System.Web.Mvc;

namespace Solvalix.Gemini.Infrastructure.Apps
{
	public class App
    {
        public string AppId { get; set; }
        public string Name { get; set; }
        public string PathSafeName
        {
            // Recomputed from Name on each read, so it follows any later change to Name.
            get { return FileHelper.ToValidFileName(Name, "_", "_"); }
        }
        public string Description { get; set; }
        public int VersionMajor { get; set; }
        public int VersionMinor { get; set; }
        public int VersionPatch { get; set; }
        public bool  Debug { get; set; }
        public string Version 
        { 
            get
            { 
                // Joins the three parts with dots, e.g. major 2, minor 1, patch 0 gives "2.1.0".
                return string.Format("{0}.{1}.{2}", VersionMajor, VersionMinor, VersionPatch);
            }
        }
        public string Publisher { get; set; }
        public DateTime ReleaseDate { get; set; }
        public string JavascriptFile { get; set; }
        public List<string> Assets { get; set; }

        public List<IWidget> Widgets { get; set; }

        public string Icon { get; set; }

        public App(string appId)
        {
            AppId = appId;
            Widgets = new List<IWidget>();
            Assets = new List<string>();
        }
    }
}
