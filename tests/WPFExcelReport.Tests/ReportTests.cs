/*
 * Runs the report chain end to end for each of the three layouts and reads back the .xls that it
 * writes, checking that only the template sheet of the layout is kept and that its cells are
 * filled from order AA-000123. Each test gets its own random folder under the temporary folder as
 * ROOTDRIVE, and Dispose removes it with everything written there. Cells are read by Excel's
 * 1-based row and column, as the Excel agent writes them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;
using Xunit;

namespace WPFExcelReport.Tests
{
    public class ReportTests : Orders, IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        /// <summary>
        /// Taken when the test object is made, to match the date that the report writes.
        /// </summary>
        private readonly string today = DateTime.Today.ToString("yyyy-MM-dd");

        public void Dispose()
        {
            // xUnit calls Dispose after each test; the folder exists only if the report got as far
            // as making it.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        /// <summary>
        /// Runs a report button's chain for order AA-000123 and reads back the only sheet of the
        /// workbook that it leaves as ROOTDRIVE/后整理/title.xls.
        /// </summary>
        private ISheet Report(string layout, string title, string standard)
        {
            Dictionary<string, object> dicParamater = new Dictionary<string, object>();
            dicParamater["OracleDB"] = new OracleConnection();
            dicParamater["proxy"] = new IntexReptServBLClient(ConnectionString);
            dicParamater["Company"] = "EVBEREL";
            dicParamater["ExcelFile"] = "EVBEREL\\EVBERELProduction.xls";
            dicParamater["ROOTDRIVE"] = root;
            ALVOTOData m_Data = NewData();
            DataSet setREPORT = new DataSet();
            // REPORT's answer for order AA-000123 is the dsSource that the report writes from.
            setREPORT.Merge(m_Data.REPORT(UIRow("AA", "000123")));
            // Built from dicParamater, this data object makes the Excel agent that the report is
            // handed.
            ALVOTOData m_DataX = new ALVOTOData(dicParamater);
            m_DataX.exAgent._app.Visible = false;
            m_DataX.OracleDB = m_Data.OracleDB;
            m_DataX.proxy = m_Data.proxy;
            ALVOTOReport reportTool = new ALVOTOReport(dicParamater);
            reportTool.dsSource = setREPORT;
            reportTool.PrintType = "OpenExcel";
            reportTool.exAgent = m_DataX.exAgent;
            reportTool.LAYOUTTYPE = layout;
            // The file name is the layout's title followed by KRS, LFD and POS, so a different
            // layout writes a different file.
            reportTool.WriteExcelReport("OpenExcel");

            using (FileStream stream = File.OpenRead(Path.Combine(root, "后整理", title + ".xls")))
            {
                HSSFWorkbook workbook = new HSSFWorkbook(stream);
                Assert.Equal(1, workbook.NumberOfSheets);
                Assert.Equal(standard, workbook.GetSheetName(0));
                return workbook.GetSheetAt(0);
            }
        }

        private static string Cell(ISheet sheet, int row, int col)
        {
            // A cell that the report left empty has no cell object and makes the test fail here.
            return sheet.GetRow(row - 1).GetCell(col - 1).StringCellValue;
        }

        /// <summary>
        /// Position 001's step rows: the two settings of step 010 side by side, then step 020.
        /// </summary>
        private static void AssertSteps(ISheet sheet)
        {
            // Row 10 puts step 010's two settings side by side, each value joined to its unit.
            Assert.Equal(new[] { "定型", "温度", "180 度", "车速", "30 m/min" },
                new[] { Cell(sheet, 10, 1), Cell(sheet, 10, 5), Cell(sheet, 10, 13), Cell(sheet, 10, 21), Cell(sheet, 10, 29) });
            // Row 11 holds step 020; step 030 has no row because its machine has no master row.
            Assert.Equal(new[] { "预缩", "超喂", "5 %" }, new[] { Cell(sheet, 11, 1), Cell(sheet, 11, 5), Cell(sheet, 11, 13) });
        }

        [Theory]
        [InlineData("1", "整理工艺AA000123001", "AB05TECH")]
        [InlineData("3", "机台工艺卡AA000123001", "AB05MACHINE")]
        public void Layouts_1_and_3_write_the_process_sheet_and_the_machine_card(string layout, string title, string standard)
        {
            ISheet sheet = Report(layout, title, standard);

            // The order shows as AA-123 without LFD's leading zeros; the last cell names position
            // 002's colour BLUE and its temperature 190 at step 定型, the one setting where it
            // differs from 001's 180.
            Assert.Equal(new[] { "AA-123", "ART1", today, "全棉平纹", "COLOR-BLUE定型-温度/190" },
                new[] { Cell(sheet, 4, 5), Cell(sheet, 4, 19), Cell(sheet, 4, 33), Cell(sheet, 6, 5), Cell(sheet, 32, 1) });
            AssertSteps(sheet);
        }

        [Fact]
        public void Layout_2_writes_the_production_sample_card_with_width_yarn_and_SS()
        {
            ISheet sheet = Report("2", "生产样工艺卡AA000123001", "AB05PS");

            // Layout 2 also fills the width from vaart, the yarn text from txtkon and the SS13
            // range from qpstep, and its difference line sits at row 23 instead of 32.
            Assert.Equal(new[] { "AA-123", "ART1", today, "148.7-149.7", "40支棉纱", "3.8~4.3", "全棉平纹", "COLOR-BLUE定型-温度/190" },
                new[] { Cell(sheet, 4, 5), Cell(sheet, 4, 18), Cell(sheet, 4, 36), Cell(sheet, 5, 5), Cell(sheet, 5, 16), Cell(sheet, 5, 32), Cell(sheet, 6, 5), Cell(sheet, 23, 1) });
            AssertSteps(sheet);
        }
    }
}
