/*
 * A WPF document view for looking up order positions and their finishing technique rows, then
 * saving, copying or printing them. It only works after SetUp has run, because SetUp supplies the
 * Oracle connection, the proxy, m_Data and the tableUI schema. Window_Loaded then creates dwUI,
 * the single row that carries the query keys into every ALVOTOData call. Order-side results are
 * merged into setUI and technique-side results into setDB, and each grid is bound to one table of
 * those sets. Save writes setUI, copy hands both sets over through setREPORT, and three report
 * buttons fill setREPORT from REPORT and pass it to ALVOTOReport with layout "1", "2" or "3".
 */
#pragma warning disable 1591

namespace WPFExcelReport {
    
    
    /// <summary>
    /// ALVOTO
    /// </summary>
    public partial class ALVOTO : ReflectionStudio.Components.UserControls.DocumentBase {
        
        /// <summary>
        /// SetUp takes this from the "OracleDB" entry of the parameter dictionary, and it is handed
        /// on to m_Data, m_DataX and INTEXDBC.
        /// </summary>
        public System.Data.OracleClient.OracleConnection OracleDB;
        
        /// <summary>
        /// SetUp takes this from the "proxy" entry of the parameter dictionary, and it is passed to
        /// each data object together with the connection.
        /// </summary>
        public global::IntexReptServBLClient proxy;
        
        /// <summary>
        /// Kept from SetUp so that each report button can build fresh ALVOTOData and ALVOTOReport
        /// instances with the same settings.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, object> dicParamater;
        
        /// <summary>
        /// SetUp replaces this initial command with one created from the connection, carrying a
        /// single NVarChar parameter "OrdNum".
        /// </summary>
        public System.Data.OracleClient.OracleCommand orlReadCommand = new System.Data.OracleClient.OracleCommand();
        
        /// <summary>
        /// Holds the order-side tables ABPOS, ABFOLGE and ABARTE, and is the set that btnSAVE_Click
        /// saves.
        /// </summary>
        public System.Data.DataSet setUI = new System.Data.DataSet();
        
        /// <summary>
        /// Holds the technique-side tables ABP and ABE, which the technique query and the ABP
        /// selection fill.
        /// </summary>
        public System.Data.DataSet setDB = new System.Data.DataSet();
        
        /// <summary>
        /// Report source, filled from REPORT by the three report buttons and from setUI plus setDB
        /// by the copy button.
        /// </summary>
        public System.Data.DataSet setREPORT = new System.Data.DataSet();
        
        public System.Data.DataSet dsResult;
        
        /// <summary>
        /// Data object for all queries, save and copy, created once in SetUp.
        /// </summary>
        private ALVOTOData m_Data;
        
        /// <summary>
        /// Recreated on every report click so that each report gets its own exAgent.
        /// </summary>
        private ALVOTOData m_DataX;
        
        public System.Data.DataSet dsParamaters;

        /// <summary>
        /// Last ABPOS row picked in the position grid, and the key source for the ABFOLGE and
        /// ABARTE reloads.
        /// </summary>
        public System.Data.DataRow dwABPOS;

        public System.Data.DataRow dwABFOLGE;

        public System.Data.DataRow dwABP;
        
        public INTEX.DataBase.Tools.INTEXDBC INTEXDBC;        
        
        /// <summary>
        /// A detached row from tableUI, created in Window_Loaded, that the handlers overwrite with
        /// the current keys before each data call.
        /// </summary>
        private System.Data.DataRow dwUI;
        
        /// <summary>
        /// Only a schema for dwUI; its rows are never added to it, so its column list sets which
        /// keys dwUI can carry.
        /// </summary>
        private System.Data.DataTable tableUI;

        /// <summary>
        /// 初始化界面
        /// </summary>
        public ALVOTO() {
            InitializeComponent();
            this.Name = "后整理单证";
        }

        /// <summary>
        /// 当窗口初始化完成之后，用于SET UP参数
        /// </summary>
        /// <param name="dicParamater"></param>
        public override void SetUp(System.Collections.Generic.Dictionary<string, object> dicParamater)
        {
            base.SetUp(dicParamater);
            this.InitializeComponent();
            //Get Paramaters and DB Connection
            this.dicParamater = dicParamater;
            // The dictionary indexer throws if the key is missing, and the cast throws if the
            // stored object has another type, so SetUp fails before any member is set.
            OracleDB = (System.Data.OracleClient.OracleConnection)dicParamater["OracleDB"];
            proxy = (IntexReptServBLClient)dicParamater["proxy"];
            orlReadCommand = this.OracleDB.CreateCommand();
            orlReadCommand.Parameters.Add("OrdNum", System.Data.OracleClient.OracleType.NVarChar).Value = "";
            this.m_Data = new ALVOTOData();
            this.m_Data.OracleDB = this.OracleDB;
            this.m_Data.proxy = proxy;
            INTEXDBC = new INTEX.DataBase.Tools.INTEXDBC(OracleDB, proxy);
            //UI设定
            this.tableUI = new System.Data.DataTable("UIData");
            this.tableUI.Columns.Add("KRS", typeof(string));
            this.tableUI.Columns.Add("LFD", typeof(string));
            this.tableUI.Columns.Add("POS", typeof(string));
            this.tableUI.Columns.Add("LOT", typeof(string));
            this.tableUI.Columns.Add("FOLGE", typeof(string));
            this.tableUI.Columns.Add("ART", typeof(string));
            this.tableUI.Columns.Add("VAR", typeof(string));
            this.tableUI.Columns.Add("FARBE", typeof(string));
            this.tableUI.Columns.Add("BESCHICH", typeof(string));
        }

        private void InitDataBinding() {
            
        }

        /// <summary>
        /// 当窗口初始化完成之后
        /// </summary>
        private void Window_Loaded(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // Until this runs, dwUI is null, and a query handler would throw into its own
                // catch block and only trace the error.
                this.dwUI = this.tableUI.NewRow();
                this.InitDataBinding();
                txtKRS.Focus();
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }
        
        /// <summary>
        /// Loads the positions of one order into setUI and shows them in ABPOSDg, after clearing
        /// every earlier result.
        /// </summary>
        private void btnQuery_Click(object sender, System.EventArgs e) {
            try {
                System.Data.DataSet dsResult = new System.Data.DataSet();
                // The LongOperation is disposed in the inner finally, so it also ends on the early
                // returns after a failed input check.
                ReflectionStudio.Core.Helpers.LongOperation longOperation = new ReflectionStudio.Core.Helpers.LongOperation(this, "读取符合条件的记录");
                try {
                    // All three sets are emptied so that Merge below does not mix rows from an
                    // earlier order with the new ones.
                    this.setUI.Clear();
                    this.setUI.AcceptChanges();
                    this.setDB.Clear();
                    this.setDB.AcceptChanges();
                    this.setREPORT.Clear();
                    this.setREPORT.AcceptChanges();
                    txtART.Text = "";
                    txtVAR.Text = "";
                    txtFARBE.Text = "";
                    txtBESCHICH.Text = "";
                    string KRS = txtKRS.Text.Trim();
                    // Right-pads with zeros to six digits: "123" becomes "000000123" and then
                    // "000123"; an empty box gives "000000".
                    string LFD = this.m_Data.Right("000000" + txtLFD.Text.Trim(), 6);
                    // Same padding to three digits: "5" gives "005", and an empty box gives "000",
                    // which passes through unchecked.
                    string POS = this.m_Data.Right("000" + tbPOS.Text.Trim(), 3);
                    if(KRS == "") {
                        System.Windows.MessageBox.Show("请输入订单号！");
                        return;
                    }
                    // The check runs on the padded value, because an empty LFD box has already
                    // become "000000" here.
                    if(LFD == "000000") {
                        System.Windows.MessageBox.Show("请输入订单号！");
                        return;
                    }
                    this.dwUI["KRS"] = KRS;
                    this.dwUI["LFD"] = LFD;
                    this.dwUI["POS"] = POS;
                    dsResult = this.m_Data.GetABPOS(this.dwUI);
                    this.setUI.Merge(dsResult);
                    // The grid binds to the table itself, so later merges into ABPOS show up
                    // without binding again.
                    this.ABPOSDg.DataContext = this.setUI.Tables["ABPOS"];
                    this.ABPOSDg.Items.MoveCurrentToFirst();
                } finally {
                    if(longOperation != null) {
                        longOperation.Dispose();
                    }
                }
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Builds the layout "2" report from whatever KRS and LFD are typed now, not from the last
        /// query; dwUI still holds the POS of the last query.
        /// </summary>
        private void btnEXCEL_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                System.Data.DataSet dsResult = new System.Data.DataSet();
                this.setREPORT.Clear();
                this.setREPORT.AcceptChanges();
                string KRS = txtKRS.Text.Trim();
                string LFD = this.m_Data.Right("000000" + txtLFD.Text.Trim(), 6);
                this.dwUI["KRS"] = KRS;
                this.dwUI["LFD"] = LFD;
                dsResult = this.m_Data.REPORT(this.dwUI);
                this.setREPORT.Merge(dsResult);
                // The data object is built from the parameter dictionary to obtain an exAgent, and
                // its application window stays hidden while the report is written.
                this.m_DataX = new ALVOTOData(this.dicParamater);
                this.m_DataX.exAgent._app.Visible = false;
                this.m_DataX.OracleDB = this.OracleDB;
                this.m_DataX.proxy = proxy;
                ALVOTOReport reportTool = new ALVOTOReport(this.dicParamater);
                reportTool.dsSource = this.setREPORT;
                reportTool.PrintType = "OpenExcel";
                // The report tool writes through the same agent that m_DataX created.
                reportTool.exAgent = this.m_DataX.exAgent;
                reportTool.LAYOUTTYPE = "2";  
                reportTool.WriteExcelReport("OpenExcel");
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }
        
        /// <summary>
        /// Pressing Enter in the LFD box runs the order query.
        /// </summary>
        private void txtLFD_KeyUp(object sender, System.Windows.Input.KeyEventArgs e) {
            if(e.Key != System.Windows.Input.Key.Return) {
                return;
            }
            // btnQuery_Click ignores its arguments, so passing null is enough to run the query.
            this.btnQuery_Click(null, null);
        }        

        /// <summary>
        /// Same as btnEXCEL_Click except that it asks ALVOTOReport for layout "3".
        /// </summary>
        private void btnMACHINE_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                System.Data.DataSet dsResult = new System.Data.DataSet();
                this.setREPORT.Clear();
                this.setREPORT.AcceptChanges();
                string KRS = txtKRS.Text.Trim();
                string LFD = this.m_Data.Right("000000" + txtLFD.Text.Trim(), 6);
                this.dwUI["KRS"] = KRS;
                this.dwUI["LFD"] = LFD;
                dsResult = this.m_Data.REPORT(this.dwUI);
                this.setREPORT.Merge(dsResult);
                this.m_DataX = new ALVOTOData(this.dicParamater);
                this.m_DataX.exAgent._app.Visible = false;
                this.m_DataX.OracleDB = this.OracleDB;
                this.m_DataX.proxy = proxy;
                ALVOTOReport reportTool = new ALVOTOReport(this.dicParamater);
                reportTool.dsSource = this.setREPORT;
                reportTool.PrintType = "OpenExcel";
                reportTool.exAgent = this.m_DataX.exAgent;
                reportTool.LAYOUTTYPE = "3";  
                reportTool.WriteExcelReport("OpenExcel");
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        private void btnSAVE_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The success message appears only if SAVE returns without throwing; otherwise the
                // error is traced and no message is shown.
                this.m_Data.SAVE(this.setUI);
                System.Windows.MessageBox.Show("保存成功！");
            }
            catch (System.Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Shows the chosen position's key fields in the text boxes and loads its ABFOLGE and
        /// ABARTE rows.
        /// </summary>
        private void ABPOSDg_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                // Clearing the selection or rebinding the grid raises this event with no added
                // items, which is ignored.
                if (e.AddedItems.Count == 0) return;
                this.dwABPOS = (e.AddedItems [0] as System.Data.DataRowView).Row;
                // Filling these boxes sets up btnQueryTech_Click, which reads the article,
                // variant, colour and finishing from them.
                this.tbPOS.Text = this.dwABPOS ["ABPAUFPOS"].ToString();
                this.txtART.Text = this.dwABPOS ["ABPART"].ToString();
                this.txtVAR.Text = this.dwABPOS ["ABPVAR"].ToString();
                this.txtFARBE.Text = this.dwABPOS ["ABPFARBE"].ToString();
                this.txtBESCHICH.Text = this.dwABPOS ["ABPBESCHICH"].ToString();
                this.ReloadABFOLGE(this.dwABPOS);
                this.ReloadABARTE(this.dwABPOS);
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }
        
        /// <summary>
        /// Replaces the ABFOLGE table in setUI with the rows for the given position.
        /// </summary>
        private void ReloadABFOLGE(System.Data.DataRow dwABPOS) {
            System.Data.DataSet dsResult = new System.Data.DataSet();
            if(this.setUI.Tables.Contains("ABFOLGE")) {
                // The old table is dropped first, because Merge would otherwise add the new rows
                // to the existing table and keep the old ones.
                this.setUI.Tables.Remove("ABFOLGE");
                setUI.AcceptChanges();
            }
            dsResult = this.m_Data.GetABFOLGE(dwABPOS);
            this.setUI.Merge(dsResult);
            this.ABFOLGEDg.DataContext = this.setUI.Tables["ABFOLGE"];
        }

        private void ABFOLGEDg_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e) {
            try {
                if(e.AddedItems.Count == 0) return;
                this.dwABFOLGE = (e.AddedItems[0] as System.Data.DataRowView).Row;
                // The step number only goes into the tbFOLGE box; no other data is reloaded for
                // it.
                this.tbFOLGE.Text = this.dwABFOLGE["ABFAFOLGE"].ToString();
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Same replace-then-merge pattern as ReloadABFOLGE, but on the ABE table in setDB.
        /// </summary>
        private void ReloadABE(System.Data.DataRow dwABPOS) {
            System.Data.DataSet dsResult = new System.Data.DataSet();
            if(this.setDB.Tables.Contains("ABE")) {
                this.setDB.Tables.Remove("ABE");
                setDB.AcceptChanges();
            }
            dsResult = this.m_Data.GetABE(dwABPOS);
            this.setDB.Merge(dsResult);
            this.ABEDg.DataContext = this.setDB.Tables["ABE"];
        }

        /// <summary>
        /// Picking an ABP row loads the ABE rows that belong to it.
        /// </summary>
        private void ABPDg_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                if (e.AddedItems.Count == 0) return;
                this.dwABP = (e.AddedItems[0] as System.Data.DataRowView).Row;
                this.ReloadABE(this.dwABP);
            }
            catch (System.Exception ex)
            {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Same replace-then-merge pattern for the ABARTE table in setUI.
        /// </summary>
        private void ReloadABARTE(System.Data.DataRow dwABPOS) {
            System.Data.DataSet dsResult = new System.Data.DataSet();
            if(this.setUI.Tables.Contains("ABARTE")) {
                this.setUI.Tables.Remove("ABARTE");
                setUI.AcceptChanges();
            }
            dsResult = this.m_Data.GetABARTE(dwABPOS);
            this.setUI.Merge(dsResult);
            this.ABARTEDg.DataContext = this.setUI.Tables["ABARTE"];
        }

        /// <summary>
        /// Looks up ABP rows by article, variant, colour and finishing, for the current order keys,
        /// into setDB.
        /// </summary>
        private void btnQueryTech_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                System.Data.DataSet dsResult = new System.Data.DataSet();
                ReflectionStudio.Core.Helpers.LongOperation longOperation = new ReflectionStudio.Core.Helpers.LongOperation(this, "读取符合条件的记录");
                try {
                    // Only setDB is cleared, so the order-side tables in setUI stay in place for a
                    // later copy.
                    this.setDB.Clear();
                    this.setDB.AcceptChanges();
                    string ART = txtART.Text.Trim();
                    // Pads and cuts to three characters: "A" becomes "A  ", and an empty box gives
                    // three spaces, so the variant is never rejected as empty.
                    string VAR = this.m_Data.Left(txtVAR.Text.Trim() + "   ", 3);
                    string FARBE = txtFARBE.Text.Trim();
                    string BESCHICH = txtBESCHICH.Text.Trim();
                    string KRS = txtKRS.Text.Trim();
                    string LFD = this.m_Data.Right("000000" + txtLFD.Text.Trim(), 6);
                    string POS = this.m_Data.Right("000" + tbPOS.Text.Trim(), 3);
                    if (KRS == "")
                    {
                        // With no order number entered, "AA" is sent as KRS, so a technique lookup
                        // still works without an order.
                        KRS = "AA";
                    }
                    if(ART == "") {
                        System.Windows.MessageBox.Show("请输入品种号！");
                        return;
                    }
                    if(FARBE == "") {
                        System.Windows.MessageBox.Show("请输入颜色！");
                        return;
                    }
                    if(BESCHICH == "") {
                        System.Windows.MessageBox.Show("请输入后整理方式！");
                        return;
                    }                    
                    // All seven keys are set here because GetABP receives the whole dwUI row.
                    this.dwUI["KRS"] = KRS;
                    this.dwUI["LFD"] = LFD;
                    this.dwUI["POS"] = POS;
                    this.dwUI["ART"] = ART;
                    this.dwUI["VAR"] = VAR;
                    this.dwUI["FARBE"] = FARBE;
                    this.dwUI["BESCHICH"] = BESCHICH;
                    dsResult = this.m_Data.GetABP(this.dwUI);
                    this.setDB.Merge(dsResult);
                    this.ABPDg.DataContext = this.setDB.Tables["ABP"];
                    this.ABPDg.Items.MoveCurrentToFirst();
                } finally {
                    if(longOperation != null) {
                        longOperation.Dispose();
                    }
                }
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Copies the technique rows onto the order by passing both sets to COPY through setREPORT.
        /// </summary>
        private void btnCOPY_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                // Merge adds copies of the tables from setUI and setDB, so setREPORT holds the
                // order rows and the ABP and ABE rows together.
                this.setREPORT.Merge(this.setUI);
                this.setREPORT.Merge(this.setDB);
                this.m_Data.COPY(this.setREPORT);
                System.Windows.MessageBox.Show("工艺参数已成功拷贝！");
                // Running the order query again reloads the positions, so the grid shows the
                // copied data.
                this.btnQuery_Click(null,null);
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Same as btnEXCEL_Click except that it asks ALVOTOReport for layout "1".
        /// </summary>
        private void btnFPTECH_Click(object sender, System.Windows.RoutedEventArgs e) {
            try {
                System.Data.DataSet dsResult = new System.Data.DataSet();
                this.setREPORT.Clear();
                this.setREPORT.AcceptChanges();
                string KRS = txtKRS.Text.Trim();
                string LFD = this.m_Data.Right("000000" + txtLFD.Text.Trim(), 6);
                this.dwUI["KRS"] = KRS;
                this.dwUI["LFD"] = LFD;
                dsResult = this.m_Data.REPORT(this.dwUI);
                this.setREPORT.Merge(dsResult);
                this.m_DataX = new ALVOTOData(this.dicParamater);
                this.m_DataX.exAgent._app.Visible = false;
                this.m_DataX.OracleDB = this.OracleDB;
                this.m_DataX.proxy = proxy;
                ALVOTOReport reportTool = new ALVOTOReport(this.dicParamater);
                reportTool.dsSource = this.setREPORT;
                reportTool.PrintType = "OpenExcel";
                reportTool.exAgent = this.m_DataX.exAgent;
                reportTool.LAYOUTTYPE = "1";  
                reportTool.WriteExcelReport("OpenExcel");
            } catch (System.Exception ex) {
                ReflectionStudio.Core.Events.Tracer.Error(ex.StackTrace, ex);
            }
        }
    }
}

#pragma warning restore 1591
