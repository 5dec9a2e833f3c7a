/*
 * Builds one of three process cards as an Excel workbook from the ABPOS table of the base report's
 * data set. WriteExcelReport is the entry point: it fixes the template and target folder and
 * derives a title from the first row's order key and LAYOUTTYPE. It then hands off to
 * ServerShareFile, which calls CreateFile to open the template, create a sheet and run the
 * matching fill method, then moves the saved workbook into the target folder. LAYOUTTYPE must be
 * "1", "2" or "3" before WriteExcelReport runs, since it selects both the title prefix and the
 * fill method. AB05PS differs from the other two fill methods only in its header cells, and
 * AB05TECH and AB05MACHINE write identical cells.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using ReflectionStudio.Core;
using Events = ReflectionStudio.Core.Events;
namespace WPFExcelReport
{
    class ALVOTOReport : BaseReport
    {
        public OracleConnection OracleDB;
        public OracleCommand orlReadCommand = new OracleCommand();
        public IntexReptServBLClient proxy = null;
        Dictionary<string, object> dicParamater = null;
        public DataSet setUI = new DataSet();
        public DataSet dsResult;

        private string ABPAUFFKRS;
        private string ABPAUFFLFD;
        private string ABPAUFFPOS;
        private string DocType, strCompany, strExcelFile;
        string CellName = "";
        string CellValue = "";

        /// <summary>
        /// Selects the layout: "1" runs AB05TECH, "2" AB05PS and "3" AB05MACHINE. Any other value
        /// leaves the title empty, so the file is named ".xls", and no fill method runs.
        /// </summary>
        public string LAYOUTTYPE = "";
        private Dictionary<string, int> qpplan = new Dictionary<string, int>();

        public ALVOTOReport()
            : base()
        {
            
        }

        /// <summary>
        /// Company and ExcelFile must be present, or the indexer throws KeyNotFoundException; a
        /// null value throws on ToString. WriteExcelReport later overwrites both with fixed values.
        /// </summary>
        public ALVOTOReport(Dictionary<string, object> dicParamater)
            : base(dicParamater)
        {
            
            strCompany = dicParamater["Company"].ToString().Trim();
            strExcelFile = dicParamater["ExcelFile"].ToString().Trim();
            // Root is what WriteExcelReport passes to SetFolder; without ROOTDRIVE it falls back
            // to the fixed local path.
            if (dicParamater.ContainsKey("ROOTDRIVE"))
            {
                this.Root = dicParamater["ROOTDRIVE"].ToString();
            }
            else
            {
                this.Root = @"C:\IntexReport";
            }
        }

        /// <summary>
        /// Fills the current sheet: header cells from the first ABPOS row, then detail lines from
        /// row 10 down. Any exception, such as Rows[0] on an empty table or a non-numeric
        /// ABEAUFLFD, is logged and ends the filling with whatever cells were already written.
        /// </summary>
        public void AB05TECH(DataSet setSource)
        {
            try
            {
                int rowNo = 0;
                int colNo = 0;

                DataTable dtSource = setSource.Tables["ABPOS"];
                DataRow dr = dtSource.Rows[0];
                // Convert.ToInt64 drops leading zeros from the running number, so ABEAUFKRS "AB"
                // with ABEAUFLFD "000123" shows as "AB-123".
                string order = dr["ABEAUFKRS"].ToString().Trim() + "-" + Convert.ToInt64(dr["ABEAUFLFD"].ToString().Trim());
                string part = dr["ABPART"].ToString().Trim();
                // GetDate fills the date, year, month and day fields by ref; only date is written
                // here.
                WPFExcelReport.Helpers.Helper.GetDate(ref date, ref year, ref month, ref day);
                string abmenge = dr["BEZ"].ToString().Trim();
                string diff = dr["DIFF"].ToString().Trim();

                exAgent.SetCellValue(4, 5, order);
                exAgent.SetCellValue(4, 19, part);
                exAgent.SetCellValue(4, 33, date);
                exAgent.SetCellValue(6, 5, abmenge);
                exAgent.SetCellValue(32, 1, diff);
                
                string ABEWERTXContent = "";
                string StepContent = "";
                string AMEBEZContent = "";
                string PrevABFAFOLGEContent = "";
                string AMEMASSContent = "";
                string ABFAFOLGEContent = "";

                // Each detail line takes a pair of cells: the AMEBEZ name in column 5 or 21, and
                // ABEWERTX plus AMEMASS in column 13 or 29, so two lines of one step share a sheet
                // row. blSecondRow is 1 while the current row has its left pair used and its right
                // pair free, and 0 when the row is fresh. blFirstRow ends every pass at 1, so
                // after the first row only blSecondRow decides.
                rowNo = 10;
                int blFirstRow = 0;
                int blSecondRow = 0;
                foreach (DataRow drDetail in dtSource.Rows)
                {
                    colNo = 5;
                    ABFAFOLGEContent = drDetail["ABFAFOLGE"].ToString().Trim();
                    StepContent = drDetail["STEP"].ToString().Trim();
                    AMEBEZContent = drDetail["AMEBEZ"].ToString().Trim();
                    ABEWERTXContent = drDetail["ABEWERTX"].ToString().Trim();
                    AMEMASSContent = drDetail["AMEMASS"].ToString().Trim();
                    // PrevABFAFOLGEContent starts empty, so a first row whose ABFAFOLGE is blank
                    // also takes this branch and gets no step label.
                    if (ABFAFOLGEContent == PrevABFAFOLGEContent) // 该步骤有多条记录
                    {
                        blFirstRow = 0;
                        if (blSecondRow == 0) 
                        {
                            exAgent.SetCellValue(rowNo, colNo, AMEBEZContent);
                            exAgent.SetCellValue(rowNo, colNo + 8, ABEWERTXContent + " " + AMEMASSContent);
                            blSecondRow = 1;
                        }
                        else
                        {
                            // The right pair fills the row, so blSecondRow resets and the
                            // increment below moves to a fresh row.
                            exAgent.SetCellValue(rowNo, colNo + 16, AMEBEZContent);
                            exAgent.SetCellValue(rowNo, colNo + 24, ABEWERTXContent + " " + AMEMASSContent);
                            blSecondRow = 0;
                            blFirstRow = 1;
                        }

                        // blFirstRow was zeroed above, so this advances only when the right pair
                        // was just written.
                        if (blFirstRow == 1)
                        {
                            rowNo++;
                        }
                        blFirstRow = 1;
                    }
                    else
                    {
                        // A new step moves down only if the current row has just its left pair
                        // used. Example: step A with one line sits on row 10, so step B goes to
                        // row 11; if step A had two lines, rowNo is already 11 and B stays there.
                        if (blFirstRow == 1 && blSecondRow == 1)
                        {
                            rowNo++;
                        }
                        // Only the first line of a step gets the STEP label in column 1.
                        exAgent.SetCellValue(rowNo, 1, StepContent);
                        blFirstRow = 1;
                        exAgent.SetCellValue(rowNo, colNo, AMEBEZContent);
                        exAgent.SetCellValue(rowNo, colNo+8, ABEWERTXContent + " " + AMEMASSContent);
                        if (blSecondRow == 0)
                        {
                            blSecondRow = 1;
                        }
                    }
                    // Remembers this row's ABFAFOLGE for the comparison on the next row.
                    PrevABFAFOLGEContent = ABFAFOLGEContent;

                }
            }
            catch (Exception ex)
            {
                Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Same header-then-detail fill as AB05TECH, but with width, yarn and SS added on row 5,
        /// different columns for part and date, and DIFF on row 23 instead of row 32.
        /// </summary>
        public void AB05PS(DataSet setSource)
        {
            try
            {
                int rowNo = 0;
                int colNo = 0;

                DataTable dtSource = setSource.Tables["ABPOS"];
                DataRow dr = dtSource.Rows[0];
                
                string order = dr["ABEAUFKRS"].ToString().Trim() + "-" + Convert.ToInt64(dr["ABEAUFLFD"].ToString().Trim());
                string part = dr["ABPART"].ToString().Trim();
                WPFExcelReport.Helpers.Helper.GetDate(ref date, ref year, ref month, ref day);
                string abmenge = dr["BEZ"].ToString().Trim();
                string diff = dr["DIFF"].ToString().Trim();
                string width = dr["WIDTH"].ToString().Trim();
                string yarn = dr["YARN"].ToString().Trim();
                string ss = dr["SS"].ToString().Trim();
                
                exAgent.SetCellValue(4, 5, order);
                exAgent.SetCellValue(4, 18, part);
                exAgent.SetCellValue(4, 36, date);
                exAgent.SetCellValue(5, 5, width);                
                exAgent.SetCellValue(5, 16, yarn);
                exAgent.SetCellValue(5, 32, ss);
                exAgent.SetCellValue(6, 5, abmenge);
                exAgent.SetCellValue(23, 1, diff);

                string ABEWERTXContent = "";
                string StepContent = "";
                string AMEBEZContent = "";
                string PrevABFAFOLGEContent = "";
                string AMEMASSContent = "";
                string ABFAFOLGEContent = "";

                rowNo = 10;
                int blFirstRow = 0;
                int blSecondRow = 0;
                // Same packing as in AB05TECH: starting at row 10, a sheet row holds at most two
                // lines of one step, and each new step starts on its own row.
                foreach (DataRow drDetail in dtSource.Rows)
                {
                    colNo = 5;
                    ABFAFOLGEContent = drDetail["ABFAFOLGE"].ToString().Trim();
                    StepContent = drDetail["STEP"].ToString().Trim();
                    AMEBEZContent = drDetail["AMEBEZ"].ToString().Trim();
                    ABEWERTXContent = drDetail["ABEWERTX"].ToString().Trim();
                    AMEMASSContent = drDetail["AMEMASS"].ToString().Trim();
                    if (ABFAFOLGEContent == PrevABFAFOLGEContent) // 该步骤有多条记录
                    {
                        blFirstRow = 0;
                        if (blSecondRow == 0)
                        {
                            exAgent.SetCellValue(rowNo, colNo, AMEBEZContent);
                            exAgent.SetCellValue(rowNo, colNo + 8, ABEWERTXContent + " " + AMEMASSContent);
                            blSecondRow = 1;
                        }
                        else
                        {
                            exAgent.SetCellValue(rowNo, colNo + 16, AMEBEZContent);
                            exAgent.SetCellValue(rowNo, colNo + 24, ABEWERTXContent + " " + AMEMASSContent);
                            blSecondRow = 0;
                            blFirstRow = 1;
                        }

                        if (blFirstRow == 1)
                        {
                            rowNo++;
                        }
                        blFirstRow = 1;
                    }
                    else
                    {
                        if (blFirstRow == 1 && blSecondRow == 1)
                        {
                            rowNo++;
                        }
                        exAgent.SetCellValue(rowNo, 1, StepContent);
                        blFirstRow = 1;
                        exAgent.SetCellValue(rowNo, colNo, AMEBEZContent);
                        exAgent.SetCellValue(rowNo, colNo + 8, ABEWERTXContent + " " + AMEMASSContent);
                        if (blSecondRow == 0)
                        {
                            blSecondRow = 1;
                        }
                    }
                    PrevABFAFOLGEContent = ABFAFOLGEContent;

                }
            }
            catch (Exception ex)
            {
                Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Writes exactly the same cells as AB05TECH; it differs only in the Standard name that
        /// CreateFile passes to CreateNewSheet and in the title prefix for LAYOUTTYPE 3.
        /// </summary>
        public void AB05MACHINE(DataSet setSource)
        {
            try
            {
                int rowNo = 0;
                int colNo = 0;

                DataTable dtSource = setSource.Tables["ABPOS"];
                DataRow dr = dtSource.Rows[0];
                string order = dr["ABEAUFKRS"].ToString().Trim() + "-" + Convert.ToInt64(dr["ABEAUFLFD"].ToString().Trim());
                string part = dr["ABPART"].ToString().Trim();
                WPFExcelReport.Helpers.Helper.GetDate(ref date, ref year, ref month, ref day);
                string abmenge = dr["BEZ"].ToString().Trim();
                string diff = dr["DIFF"].ToString().Trim();

                exAgent.SetCellValue(4, 5, order);
                exAgent.SetCellValue(4, 19, part);
                exAgent.SetCellValue(4, 33, date);
                exAgent.SetCellValue(6, 5, abmenge);
                exAgent.SetCellValue(32, 1, diff);

                string ABEWERTXContent = "";
                string StepContent = "";
                string AMEBEZContent = "";
                string PrevABFAFOLGEContent = "";
                string AMEMASSContent = "";
                string ABFAFOLGEContent = "";

                rowNo = 10;
                int blFirstRow = 0;
                int blSecondRow = 0;
                foreach (DataRow drDetail in dtSource.Rows)
                {
                    colNo = 5;
                    ABFAFOLGEContent = drDetail["ABFAFOLGE"].ToString().Trim();
                    StepContent = drDetail["STEP"].ToString().Trim();
                    AMEBEZContent = drDetail["AMEBEZ"].ToString().Trim();
                    ABEWERTXContent = drDetail["ABEWERTX"].ToString().Trim();
                    AMEMASSContent = drDetail["AMEMASS"].ToString().Trim();
                    if (ABFAFOLGEContent == PrevABFAFOLGEContent) // 该步骤有多条记录
                    {
                        blFirstRow = 0;
                        if (blSecondRow == 0)
                        {
                            exAgent.SetCellValue(rowNo, colNo, AMEBEZContent);
                            exAgent.SetCellValue(rowNo, colNo + 8, ABEWERTXContent + " " + AMEMASSContent);
                            blSecondRow = 1;
                        }
                        else
                        {
                            exAgent.SetCellValue(rowNo, colNo + 16, AMEBEZContent);
                            exAgent.SetCellValue(rowNo, colNo + 24, ABEWERTXContent + " " + AMEMASSContent);
                            blSecondRow = 0;
                            blFirstRow = 1;
                        }

                        if (blFirstRow == 1)
                        {
                            rowNo++;
                        }
                        blFirstRow = 1;
                    }
                    else
                    {
                        if (blFirstRow == 1 && blSecondRow == 1)
                        {
                            rowNo++;
                        }
                        exAgent.SetCellValue(rowNo, 1, StepContent);
                        blFirstRow = 1;
                        exAgent.SetCellValue(rowNo, colNo, AMEBEZContent);
                        exAgent.SetCellValue(rowNo, colNo + 8, ABEWERTXContent + " " + AMEMASSContent);
                        if (blSecondRow == 0)
                        {
                            blSecondRow = 1;
                        }
                    }
                    PrevABFAFOLGEContent = ABFAFOLGEContent;

                }
            }
            catch (Exception ex)
            {
                Events.Tracer.Error(ex.StackTrace, ex);
            }
        }
       
        /// <summary>
        /// The company and template values from the constructor are replaced with fixed ones here.
        /// The title needs the first ABPOS row, so an empty table throws at Rows[0] and is logged
        /// before any file is created.
        /// </summary>
        public override void WriteExcelReport(string fileType)
        {
            try
            {
                strCompany = "EVBEREL";
                strExcelFile = "EVBEREL\\EVBERELProduction.xls";
                TemplatePath = System.IO.Path.Combine(ReflectionStudio.Core.PathHelper.ApplicationPath, "Report\\EVBEREL\\EVBERELProduction.xls");
                // destfolder comes from SetFolder on Root and a fixed subfolder name, and is where
                // ServerShareFile puts the final file.
                destfolder = this.SetFolder(Root, "后整理");

                DataRow dr = this.dsSource.Tables["ABPOS"].Rows[0];
                string ABEAUFKRS = dr["ABEAUFKRS"].ToString().Trim();
                string ABEAUFLFD = dr["ABEAUFLFD"].ToString().Trim();
                string ABEAUFPOS = dr["ABEAUFPOS"].ToString().Trim();
                // Unlike the sheet header, the key joins the raw trimmed fields with no separator
                // and keeps leading zeros, e.g. "AB" + "000123" + "001" gives "AB000123001".
                string ordernumber = ABEAUFKRS + ABEAUFLFD + ABEAUFPOS;
                
                string title = "";
                if (LAYOUTTYPE == "1")
                {
                    title = "整理工艺" + ordernumber;
                }
                if (LAYOUTTYPE == "2")
                {
                    title = "生产样工艺卡" + ordernumber;
                }
                if (LAYOUTTYPE == "3")
                {
                    title = "机台工艺卡" + ordernumber;
                }
                
                //检查是否打印过
                exAgent.CheckWorkBook(title);
                // year and month hold whatever the base fields contain at this point, because the
                // fill methods that call GetDate run later, inside ServerShareFile.
                this.ServerShareFile("", year, month, title, fileType);
            }
            catch (Exception ex)
            {
                Events.Tracer.Error(ex.StackTrace, ex);
            }
        }     

        /// <summary>
        /// Has CreateFile build and save the workbook, then moves that file to
        /// destfolder\title.xls, replacing an older file of the same name. If CreateFile returned
        /// an empty string, File.Move throws and the error is logged.
        /// </summary>
        private void ServerShareFile(string KRS, string year, string month, string title, string fileType)
        {
            string finalFileName = "";
            try
            {
                filename = destfolder + "\\" + title + ".xls";
                finalFileName = this.CreateFile(title);
                // File.Move fails if the target exists, so an older report for the same order is
                // deleted first, once a new workbook is there to replace it.
                if (File.Exists(filename) && File.Exists(finalFileName))
                {
                    File.Delete(filename);
                }
                File.Move(finalFileName, filename);
                // Only fileType "OpenExcel" launches Excel on the moved file; other values just
                // leave it in destfolder.
                if (fileType == "OpenExcel")
                {
                    System.Diagnostics.Process.Start("EXCEL.EXE", filename);
                }
            }
            catch (Exception ex)
            {
                Events.Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {
                // After a successful move nothing remains at the saved path, so this deletes the
                // saved workbook only when the move did not happen.
                if (File.Exists(finalFileName))
                {
                    File.Delete(finalFileName);
                }
            }
        }

        /// <summary>
        /// Returns the path of the saved workbook, or an empty string if opening the template or
        /// saving failed. Errors in filling are logged inside the layout methods, so the file is
        /// still saved. The workbook is closed either way.
        /// </summary>
        private string CreateFile(string title)
        {
            string file = "";
            try
            {
                // Standard names the layout passed to CreateNewSheet; for an unknown LAYOUTTYPE it
                // keeps its previous value and no fill method runs below.
                switch (LAYOUTTYPE)
                {
                    case "1":
                        this.Standard = "AB05TECH";
                        break;
                    case "2":
                        this.Standard = "AB05PS";
                        break;
                    case "3":
                        this.Standard = "AB05MACHINE";
                        break;
                    default:
                        break;
                }
                string version ="";
                string AUFK_KUNNR_AG = "";
                // The template is opened and the agent gets the fixed company and file values
                // before the sheet is created; SetCurrentSheet(1) then selects the sheet the fill
                // methods write to.
                this.exAgent.Open(this.TemplatePath);
                this.exAgent.Company = strCompany; this.exAgent.strExcelFile = strExcelFile;
                exAgent.CreateNewSheet(title + ".xls", this.Standard, title, version, AUFK_KUNNR_AG);
                exAgent.SetCurrentSheet(1);
                if (LAYOUTTYPE == "1")
                {
                    AB05TECH(this.dsSource);
                }
                if (LAYOUTTYPE == "2")
                {
                    AB05PS(this.dsSource);
                }
                if (LAYOUTTYPE == "3")
                {
                    AB05MACHINE(this.dsSource);
                }
                // exAgent.FileName, read after Save, is the path that ServerShareFile moves into
                // place.
                exAgent.Save(string.Empty); file = exAgent.FileName;
            }
            catch (Exception ex)
            {
                Events.Tracer.Error(ex.StackTrace, ex);
            }
            finally
            {
                exAgent.Close();
            }
            return file;
        }
    }   
}
