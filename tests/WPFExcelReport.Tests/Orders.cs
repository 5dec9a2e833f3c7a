/*
 * Gives every test class a known database: the constructor empties eleven tables and stores two
 * orders with their names, steps, machine settings, width, yarn text and SS range, through Insert
 * and Run, which open their own connection per statement. xUnit makes a new instance for each
 * test, so each test starts from the same rows. NewData and UIRow build the data class and the
 * screen row as the document does, and Column reads a result table back as strings. Parallel runs
 * are turned off because every class truncates and refills the same tables.
 */
using System;
using System.Data;
using System.Data.OracleClient;
using System.Linq;
using System.Text;
using Npgsql;
using WPFExcelReport;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WPFExcelReport.Tests
{
    /// <summary>
    /// Puts two orders in the database before each test: AA-000123 with positions 001 (RED) and
    /// 002 (BLUE), and BB-000456 with position 001 of the same article, variant, colour and finish
    /// as AA's 001. Chinese text is stored as the database stores it.
    /// </summary>
    public abstract class Orders
    {
        /// <summary>
        /// The environment variable wins; without it a local database is used.
        /// </summary>
        public static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("REPORT_SERVICE_DB") ?? "Host=localhost;Database=intex;Username=intex;Password=intex";

        protected Orders()
        {
            // Clears every table the fixtures write so that rows from an earlier test never add to
            // the results.
            Run("TRUNCATE abpos, apkopf, abfolge, abarte, amstamm, ameinst, vaart, txtind, txtkon, qpzuord, qpstep");
            // The 20260101.0 and 20260201.0 figures and the AN keys go in as the columns take
            // them; the last value links each position to its apkopf name.
            Insert("abpos", "00", "AA", "000123", "001", "ART1", "A  ", "RED", "F1", 12345.0, 20260101.0, 20260201.0, "AN", "000001");
            Insert("abpos", "00", "AA", "000123", "002", "ART1", "A  ", "BLUE", "F1", 2000.0, 20260101.0, 20260201.0, "AN", "000002");
            Insert("abpos", "00", "BB", "000456", "001", "ART1", "A  ", "RED", "F1", 500.0, 20250101.0, 20250201.0, "AN", "000003");
            // The first name keeps two trailing blanks, which the order query answers without.
            Insert("apkopf", "00", "AN", "000001", Stored("全棉平纹  "));
            Insert("apkopf", "00", "AN", "000002", Stored("涤棉斜纹"));
            Insert("apkopf", "00", "AN", "000003", Stored("全棉平纹"));
            foreach (string[] position in new[] { new[] { "AA", "000123", "001" }, new[] { "AA", "000123", "002" }, new[] { "BB", "000456", "001" } })
            {
                // Steps go in out of order, 020 before 010, so the queries' step ordering is what
                // puts them in sequence.
                Insert("abfolge", "00", position[0], position[1], position[2], "020", "G2", Stored("预缩"), "K1", "M02", "T2", 0.0, 0.0);
                Insert("abfolge", "00", position[0], position[1], position[2], "010", "G1", Stored("定型"), "K1", "M01", "T1", 0.0, 0.0);
                // Step 030 uses machine M99, which has no amstamm row, so the settings queries
                // leave it out.
                Insert("abfolge", "00", position[0], position[1], position[2], "030", "G3", Stored("烘干"), "K1", "M99", "T1", 0.0, 0.0);
            }
            // Each amstamm row links a machine to the N1 group and a number, which ameinst uses to
            // give each setting its name and unit.
            Insert("amstamm", "00", "K1", "M01", "T1", "N1", "001", "01");
            Insert("amstamm", "00", "K1", "M02", "T2", "N1", "002", "01");
            Insert("ameinst", "00", "N1", "001", "01", "MOD1", "001", Stored("温度"), Stored("度"));
            Insert("ameinst", "00", "N1", "001", "01", "MOD1", "002", Stored("车速"), "m/min");
            Insert("ameinst", "00", "N1", "002", "01", "MOD2", "001", Stored("超喂"), "%");
            // Position 001 of AA has temperature 180 and speed 30 at step 010 and overfeed 5 at
            // step 020.
            Setting("AA", "000123", "001", "010", "0001", "MOD1", "001", "180", "");
            Setting("AA", "000123", "001", "010", "0001", "MOD1", "002", "30", "");
            Setting("AA", "000123", "001", "020", "0001", "MOD2", "001", "5", "");
            // Step kind 0002 and step 030 carry values that the settings queries must not show and
            // COPY and SAVE must not touch.
            Setting("AA", "000123", "001", "010", "0002", "MOD1", "001", "777", "");
            Setting("AA", "000123", "001", "030", "0001", "MOD1", "001", "99", "");
            // Position 002 differs from 001 only in its temperature, 190 against 180.
            Setting("AA", "000123", "002", "010", "0001", "MOD1", "001", "190", "");
            Setting("AA", "000123", "002", "010", "0001", "MOD1", "002", "30", "");
            Setting("AA", "000123", "002", "020", "0001", "MOD2", "001", "5", "");
            // BB's temperature has a non-blank second value, 176, that GetABE answers in place of
            // 175; the blank one for speed leaves 35.
            Setting("BB", "000456", "001", "010", "0001", "MOD1", "001", "175", "176");
            Setting("BB", "000456", "001", "010", "0001", "MOD1", "002", "35", "   ");
            Setting("BB", "000456", "001", "020", "0001", "MOD2", "001", "6", "");
            // The reports show this width as 148.7-149.7.
            Insert("vaart", "00", "ART1", 14970.0);
            // txtind's key is the article padded to nine characters, and its P1 links to the yarn
            // text in txtkon.
            Insert("txtind", "00", "VAD", "P1", "00000ART1");
            Insert("txtkon", "00", "P1", Stored("40支棉纱"));
            Insert("qpzuord", "00", "Q", "001", "F", "ART1");
            // Layout 2's card shows these three figures as the SS13 range 3.8~4.3.
            Insert("qpstep", "00", "Q", "001", "SS13", 4000.0, -200.0, 300.0);
        }

        /// <summary>Text as the database stores it: its GB2312 bytes read as ISO-8859-1.</summary>
        public static string Stored(string text)
        {
            // The GB2312 bytes of the text, kept as ISO-8859-1 characters one byte each, which the
            // queries are expected to answer as the readable text again.
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.GetEncoding("gb2312").GetBytes(text));
        }

        /// <summary>The data class as ALVOTO.SetUp sets it up.</summary>
        public static ALVOTOData NewData()
        {
            ALVOTOData data = new ALVOTOData();
            // The connection is never opened: every query goes through proxy.
            data.OracleDB = new OracleConnection();
            data.proxy = new IntexReptServBLClient(ConnectionString);
            return data;
        }

        /// <summary>The screen's dwUI row, a row of the table that ALVOTO.SetUp builds.</summary>
        public static DataRow UIRow(string KRS, string LFD)
        {
            DataTable tableUI = new DataTable("UIData");
            // Every column is a string; the ones not set here stay DBNull until a test fills them.
            foreach (string column in new[] { "KRS", "LFD", "POS", "LOT", "FOLGE", "ART", "VAR", "FARBE", "BESCHICH" })
            {
                tableUI.Columns.Add(column, typeof(string));
            }
            DataRow dwUI = tableUI.NewRow();
            dwUI["KRS"] = KRS;
            dwUI["LFD"] = LFD;
            return dwUI;
        }

        public static string[] Column(DataSet ds, string table, string column)
        {
            // DBNull values come back as empty strings.
            return ds.Tables[table].Rows.Cast<DataRow>().Select(row => row[column].ToString()).ToArray();
        }

        /// <summary>Runs one statement with positional values ($1, $2, ...) and returns its first value.</summary>
        protected static object Run(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                foreach (object value in values)
                {
                    // Parameters without names are bound in order to $1, $2 and so on.
                    command.Parameters.Add(new NpgsqlParameter { Value = value });
                }
                connection.Open();
                // ExecuteScalar answers the first column of the first row, or null when there is
                // no row.
                return command.ExecuteScalar();
            }
        }

        private static void Setting(string krs, string lfd, string pos, string folge, string evor, string modnr, string einstnr, string wertx, string iwertx)
        {
            // ABEWERTN is always stored as sixteen zeros.
            Insert("abarte", "00", krs, lfd, pos, folge, evor, modnr, einstnr, wertx, "0000000000000000", iwertx);
        }

        private static void Insert(string table, params object[] values)
        {
            // One placeholder per value, in the table's column order, so the values must list
            // every column.
            Run("INSERT INTO " + table + " VALUES (" + string.Join(",", values.Select((v, i) => "$" + (i + 1))) + ")", values);
        }
    }
}
