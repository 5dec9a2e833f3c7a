namespace WPFExcelReport
{
    using System.IO;
    using NPOI.HSSF.UserModel;
    using NPOI.SS.UserModel;

    /// <summary>
    /// The Excel agent of a report: it makes an .xls workbook from a template sheet and fills its
    /// cells, with NPOI. Rows and columns count from 1, as Excel's cells do.
    /// </summary>
    public class ExcelAgent
    {
        public Microsoft.Office.Interop.Excel.Application _app = new Microsoft.Office.Interop.Excel.Application();

        public string Company;

        public string strExcelFile;

        /// <summary>
        /// The work file that Save writes.
        /// </summary>
        public string FileName;

        private HSSFWorkbook workbook;

        private ISheet sheet;

        public void Open(string path)
        {
            using (FileStream stream = File.OpenRead(path))
            {
                workbook = new HSSFWorkbook(stream);
            }
        }

        /// <summary>
        /// Keeps the template's sheet named standard as the new workbook's only sheet, to be saved
        /// as the work file fileName in the temporary folder.
        /// </summary>
        public void CreateNewSheet(string fileName, string standard, string title, string version, string AUFK_KUNNR_AG)
        {
            for (int i = workbook.NumberOfSheets - 1; i >= 0; i--)
            {
                if (workbook.GetSheetName(i) != standard)
                {
                    workbook.RemoveSheetAt(i);
                }
            }
            FileName = Path.Combine(Path.GetTempPath(), fileName);
        }

        public void SetCurrentSheet(int index)
        {
            sheet = workbook.GetSheetAt(index - 1);
        }

        public void SetCellValue(int row, int col, string value)
        {
            IRow sheetRow = sheet.GetRow(row - 1) ?? sheet.CreateRow(row - 1);
            (sheetRow.GetCell(col - 1) ?? sheetRow.CreateCell(col - 1)).SetCellValue(value);
        }

        /// <summary>
        /// Closes the workbook of that title if the agent still holds it.
        /// </summary>
        public void CheckWorkBook(string title)
        {
            if (workbook != null && Path.GetFileNameWithoutExtension(FileName) == title)
            {
                Close();
            }
        }

        /// <summary>
        /// Writes the workbook to path, or to FileName when path is empty.
        /// </summary>
        public void Save(string path)
        {
            using (FileStream stream = File.Create(string.IsNullOrEmpty(path) ? FileName : path))
            {
                workbook.Write(stream);
            }
        }

        /// <summary>
        /// Lets go of the workbook, if Open got one.
        /// </summary>
        public void Close()
        {
            workbook?.Close();
            workbook = null;
            sheet = null;
        }
    }
}
