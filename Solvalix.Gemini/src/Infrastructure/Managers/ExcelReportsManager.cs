/*
 * Keeps the Excel report list from FileHelper on a singleton and deletes report files from disk.
 * After a delete, the next Instance access re-reads the list.
 */
using System;
using System.IO;
using System.Collections.Generic;

using Solvalix.Gemini.Commons.Dto;
using Solvalix.Gemini.Commons.Entity;
using Solvalix.Gemini.Infrastructure.Helpers;
using Solvalix.Gemini.Commons;

namespace Solvalix.Gemini.Infrastructure.Managers
{
    public class ExcelReportsManager : Singleton<ExcelReportsManager>
    {
        #region "Properties"
        public List<Pair<string, string>> Reports { get; set; }
        #endregion

        #region "Constructors"
        public ExcelReportsManager()
        {
            Initialise();
        }
        #endregion

        #region "Methods"
        private void Initialise()
        {
            Reports = FileHelper.GetExcelReports();
        }

        /// <summary>
        /// Deletes every file in App_Data\reports under the application base directory that matches
        /// filename plus ".xls*". For example "sales" matches sales.xls and sales.xlsx.
        /// ReInitialize only drops the shared instance, so a caller still holding the old instance
        /// keeps its old Reports list.
        /// </summary>
        public void Delete(string filename)
        {
            var reportDir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory + "App_Data\\reports");
            var reports = reportDir.GetFiles(filename + ".xls*");

            foreach (var report in reports)
            {
                report.Delete();
            }

            ReInitialize();
        }
        #endregion
    }
}
