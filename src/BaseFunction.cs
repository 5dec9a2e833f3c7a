namespace WPFExcelReport
{
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OracleClient;

    /// <summary>
    /// Base of the data classes: the database connection, the report service's client that runs
    /// their commands, and the Excel agent of a report.
    /// </summary>
    public class BaseFunction
    {
        public OracleConnection OracleDB;

        public IntexReptServBLClient proxy;

        public OracleCommand orlReadCommand = new OracleCommand();

        public DataSet dsResult;

        public ExcelAgent exAgent;

        public BaseFunction()
        {
        }

        /// <summary>
        /// For a report: the Excel agent is made here; connection and client are set by the caller.
        /// </summary>
        public BaseFunction(Dictionary<string, object> DicGlobalPara)
        {
            exAgent = new ExcelAgent();
        }

        /// <summary>
        /// Hands the command's text and its parameter values by name to the report service, which
        /// runs it on the database, and returns the DataSet that it answers.
        /// </summary>
        public DataSet Connect2Proxy(OracleCommand orlCommand)
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            foreach (OracleParameter parameter in orlCommand.Parameters)
            {
                dicParamater[parameter.ParameterName] = parameter.Value;
            }
            return proxy.RunCommand(orlCommand.CommandText, dicParamater);
        }

        /// <summary>
        /// The first length characters, or the whole string if it is shorter.
        /// </summary>
        public string Left(string strValue, int length)
        {
            return strValue.Length <= length ? strValue : strValue.Substring(0, length);
        }

        /// <summary>
        /// The last length characters, or the whole string if it is shorter.
        /// </summary>
        public string Right(string strValue, int length)
        {
            return strValue.Length <= length ? strValue : strValue.Substring(strValue.Length - length);
        }
    }
}
