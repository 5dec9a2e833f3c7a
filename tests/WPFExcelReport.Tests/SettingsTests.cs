/*
 * Checks the settings queries and the two writes, COPY and SAVE, on the orders that Orders stores.
 * Position finds a position's ABPOS row through GetABPOS, and that row is the input of GetABFOLGE,
 * GetABARTE and GetABE. Settings turns each settings row into one line that can be compared, and
 * Temperature reads the stored value straight from abarte so that padding and rows the writes must
 * skip can be seen.
 */
using System.Data;
using System.Linq;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class SettingsTests : Orders
    {
        private readonly ALVOTOData data = NewData();

        /// <summary>The order query's ABPOS row of position pos, of order AA-000123 unless named.</summary>
        private DataRow Position(string pos, string KRS = "AA", string LFD = "000123")
        {
            // The [0] throws if the order has no such position.
            return data.GetABPOS(UIRow(KRS, LFD)).Tables["ABPOS"].Select("ABPAUFPOS = '" + pos + "'")[0];
        }

        private static string[] Settings(DataSet ds, string table)
        {
            // Each row becomes step, step name, setting name, trimmed value and unit, for example
            // "010 定型 温度 180 度".
            return ds.Tables[table].Rows.Cast<DataRow>()
                .Select(row => row["ABEAFOLGE"] + " " + row["STEP"] + " " + row["AMEBEZ"] + " " + row["ABEWERTX"].ToString().Trim() + " " + row["AMEMASS"])
                .ToArray();
        }

        /// <summary>ABEWERTX of AA-000123 001's temperature at step 010 under ABEAEVOR version.</summary>
        private static object Temperature(string version)
        {
            // Untrimmed, so the sixteen-character padding that SAVE writes shows.
            return Run("SELECT abewertx FROM abarte WHERE abeaufkrs = 'AA' AND abeaufpos = '001' AND abeafolge = '010' AND abeeinstnr = '001' AND abeaevor = $1", version);
        }

        [Fact]
        public void GetABFOLGE_gives_the_steps_of_the_position_in_step_order()
        {
            DataSet ds = data.GetABFOLGE(Position("001"));

            Assert.Equal(new[] { "010", "020", "030" }, Column(ds, "ABFOLGE", "ABFAFOLGE"));
            Assert.Equal(new[] { "定型", "预缩", "烘干" }, Column(ds, "ABFOLGE", "STEP"));
        }

        [Fact]
        public void GetABARTE_gives_the_settings_of_step_kind_0001_whose_machine_has_a_master_row()
        {
            DataSet ds = data.GetABARTE(Position("001"));

            // Step kind 0002's 777 and step 030's 99 are absent: the first is of another kind, the
            // second's machine M99 has no amstamm row.
            Assert.Equal(new[] { "010 定型 温度 180 度", "010 定型 车速 30 m/min", "020 预缩 超喂 5 %" }, Settings(ds, "ABARTE"));
        }

        [Fact]
        public void GetABP_finds_the_positions_of_every_order_with_the_same_article_and_padded_variant()
        {
            DataRow dwUI = UIRow("AA", "000123");
            dwUI["ART"] = "ART1";
            // Left cuts "A   " to "A  ", the three-character variant as stored.
            dwUI["VAR"] = data.Left("A" + "   ", 3);
            dwUI["FARBE"] = "RED";
            dwUI["BESCHICH"] = "F1";

            DataSet ds = data.GetABP(dwUI);

            // Both orders match, shown as KRS-LFD-POS without leading zeros.
            Assert.Equal(new[] { "AA-123-1", "BB-456-1" }, Column(ds, "ABP", "ORDERNO"));
            Assert.Equal(new[] { "ART1-RED-F1", "ART1-RED-F1" }, Column(ds, "ABP", "ART"));

            dwUI["ART"] = "ART9";
            Assert.Empty(data.GetABP(dwUI).Tables["ABP"].Rows);
        }

        [Fact]
        public void GetABE_takes_ABEIWERTX_in_the_place_of_ABEWERTX_where_it_is_not_blank()
        {
            DataSet ds = data.GetABE(Position("001", "BB", "000456"));

            // 176 replaces 175; the blank second value of the speed keeps 35.
            Assert.Equal(new[] { "010 定型 温度 176 度", "010 定型 车速 35 m/min", "020 预缩 超喂 6 %" }, Settings(ds, "ABE"));
        }

        [Fact]
        public void COPY_puts_the_recipe_settings_on_every_position_of_the_order()
        {
            // As btnCOPY_Click merges them: the screen's setUI (order, steps and settings of the
            // chosen position) and setDB (recipe search and the chosen recipe's settings).
            DataSet setUI = new DataSet();
            setUI.Merge(data.GetABPOS(UIRow("AA", "000123")));
            setUI.Merge(data.GetABFOLGE(Position("001")));
            setUI.Merge(data.GetABARTE(Position("001")));
            DataSet setDB = new DataSet();
            setDB.Merge(data.GetABE(Position("001", "BB", "000456")));
            DataSet setREPORT = new DataSet();
            setREPORT.Merge(setUI);
            setREPORT.Merge(setDB);

            data.COPY(setREPORT);

            string[] copied = { "010 定型 温度 176 度", "010 定型 车速 35 m/min", "020 预缩 超喂 6 %" };
            // Position 001 took BB's 176, 35 and 6, and position 002, which held 190 before, took
            // the same values.
            Assert.Equal(copied, Settings(data.GetABARTE(Position("001")), "ABARTE"));
            Assert.Equal(copied, Settings(data.GetABARTE(Position("002")), "ABARTE"));
            // The step kind 0002 row is left as it was.
            Assert.Equal("777", Temperature("0002"));
        }

        [Fact]
        public void SAVE_writes_the_edited_values_back_padded_or_cut_to_16_characters()
        {
            DataSet setUI = new DataSet();
            setUI.Merge(data.GetABARTE(Position("001")));
            setUI.Tables["ABARTE"].Rows[0]["ABEWERTX"] = "200";
            // Rows follow GetABARTE's order: temperature, speed, then overfeed.
            setUI.Tables["ABARTE"].Rows[2]["ABEWERTX"] = "12345678901234567890";

            data.SAVE(setUI);

            DataSet ds = data.GetABARTE(Position("001"));
            // The 20-character value was cut to its first 16 characters, and ABEWERTN stays
            // sixteen zeros.
            Assert.Equal(new[] { "010 定型 温度 200 度", "010 定型 车速 30 m/min", "020 预缩 超喂 1234567890123456 %" }, Settings(ds, "ABARTE"));
            Assert.All(Column(ds, "ABARTE", "ABEWERTN"), value => Assert.Equal("0000000000000000", value));
            // "200" is stored padded with blanks to 16 characters.
            Assert.Equal("200             ", Temperature("0001"));
            Assert.Equal("777", Temperature("0002"));
        }
    }
}
