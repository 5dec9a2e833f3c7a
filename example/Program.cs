// The start: what the host shell does for a document, and no more. It builds the parameters that
// the document reads from the settings in App.config, sets the document up and shows it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.OracleClient;
using System.Windows;

namespace WPFExcelReport.Host
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection(ConfigurationManager.ConnectionStrings["OracleDB"].ConnectionString);
            dicParamater["proxy"] = new IntexReptServBLClient(ConfigurationManager.ConnectionStrings["ReportService"].ConnectionString);
            foreach (string key in new[] { "Company", "ExcelFile", "ROOTDRIVE" })
            {
                dicParamater[key] = ConfigurationManager.AppSettings[key];
            }
            ALVOTO document = new ALVOTO();
            document.SetUp(dicParamater);
            new Application().Run(new Window { Title = document.Name, Content = document });
        }
    }
}
