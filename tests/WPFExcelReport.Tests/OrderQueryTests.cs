/*
 * Checks the order query GetABPOS against the orders that Orders puts in the database: the
 * positions of an existing order, an order with no rows, and a client whose database cannot be
 * reached.
 */
using System.Data;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class OrderQueryTests : Orders
    {
        [Fact]
        public void GetABPOS_gives_the_positions_of_the_order_in_order_with_quantity_and_name()
        {
            ALVOTOData data = NewData();
            // Right keeps the last six characters, so "000000123" gives order AA's LFD "000123".
            DataRow dwUI = UIRow("AA", data.Right("000000" + "123", 6));
            dwUI["POS"] = "000";

            DataSet ds = data.GetABPOS(dwUI);

            Assert.Equal(new[] { "001", "002" }, Column(ds, "ABPOS", "ABPAUFPOS"));
            // The stored quantities 12345.0 and 2000.0 come back as one hundredth of themselves.
            Assert.Equal(new[] { "123.45", "20" }, Column(ds, "ABPOS", "QTY"));
            Assert.Equal(new[] { "全棉平纹", "涤棉斜纹" }, Column(ds, "ABPOS", "BEZ"));
        }

        [Fact]
        public void GetABPOS_of_an_order_that_does_not_exist_gives_no_rows()
        {
            DataSet ds = NewData().GetABPOS(UIRow("AA", "000999"));

            Assert.Empty(ds.Tables["ABPOS"].Rows);
        }

        [Fact]
        public void GetABPOS_only_logs_a_statement_that_fails_and_gives_an_empty_set()
        {
            ALVOTOData data = NewData();
            // The later Database key points the client at a database that isn't there, so the
            // statement fails instead of answering.
            data.proxy = new IntexReptServBLClient(ConnectionString + ";Database=nosuchdb");

            Assert.Empty(data.GetABPOS(UIRow("AA", "000123")).Tables);
        }
    }
}
