namespace WPFExcelReport
{
    using System.Collections.Generic;
    using System.Data;
    using System.IO;

    /// <summary>
    /// Base of the Excel report classes: where the workbook comes from and goes to, its data and
    /// the Excel agent that writes it.
    /// </summary>
    public class BaseReport
    {
        public string Root;

        public string TemplatePath;

        public string destfolder;

        public string filename;

        public string Standard;

        public string PrintType;

        public DataSet dsSource;

        public ExcelAgent exAgent;

        public string date;

        public string year;

        public string month;

        public string day;

        public BaseReport()
        {
        }

        public BaseReport(Dictionary<string, object> dicParamater)
        {
        }

        /// <summary>
        /// Makes the folder name under root, if it isn't there, and returns its path.
        /// </summary>
        public string SetFolder(string root, string name)
        {
            return Directory.CreateDirectory(Path.Combine(root, name)).FullName;
        }

        public virtual void WriteExcelReport(string fileType)
        {
        }
    }
}
