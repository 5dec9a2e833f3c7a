namespace INTEX.DataBase.Tools
{
    using System.Data.OracleClient;

    /// <summary>
    /// The database tools of the document; the screen makes one in SetUp and calls none of them.
    /// </summary>
    public class INTEXDBC
    {
        public INTEXDBC(OracleConnection OracleDB, IntexReptServBLClient proxy)
        {
        }
    }
}
