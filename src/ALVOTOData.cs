/*
 * Reads order data from Oracle through Connect2Proxy into DataSets and writes setting values back
 * into ABARTE. Each reader builds a parameterized command on the inherited orlReadCommand, renames
 * the first returned table, re-decodes selected text columns from Latin-1 bytes into GB2312
 * strings, and merges that table into a fresh DataSet it returns. Rows from GetABPOS carry
 * ABPAUFKRS, ABPAUFLFD and ABPAUFPOS, which GetABFOLGE, GetABE and GetABARTE take as their keys.
 * COPY and SAVE expect one DataSet holding the "ABE" and "ABARTE" tables those two readers name.
 * REPORT reads position '001' of an order and fills each row's DIFF column through GetDIFF.
 * Failures inside each try block are logged through Tracer, not rethrown.
 */
namespace WPFExcelReport
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OracleClient;
    using System.Text;
    using ReflectionStudio.Core.Events;

    /// <summary>
    /// The class declares no fields of its own. Each query method replaces the inherited
    /// orlReadCommand with a new command from OracleDB, so concurrent calls on one instance would
    /// share and overwrite that member.
    /// </summary>
    public class ALVOTOData : BaseFunction
    {
        /// <summary>
        /// Leaves all setup to the parameterless base constructor.
        /// </summary>
        public ALVOTOData()
        {
        }

        /// <summary>
        /// Hands the global parameter dictionary to the base constructor; no method shown here
        /// reads it directly.
        /// </summary>
        public ALVOTOData(Dictionary<string, object> DicGlobalPara)
            : base(DicGlobalPara)
        {
        }

        /// <summary>
        /// Returns every ABPOS row of the order whose KRS and LFD come from the input row, ordered
        /// by ABPAUFPOS. It joins APKOPF on mandant and ABPANRKR/ABPALFDNR so that each row carries
        /// the trimmed APKSPEZIF as BEZ. The result's ABPAUFKRS, ABPAUFLFD and ABPAUFPOS columns
        /// are the keys GetABFOLGE, GetABE and GetABARTE read.
        /// </summary>
        public DataSet GetABPOS(DataRow dwABPOS)
        {
            // This DataSet is filled only by the Merge at the end, so any exception inside the try
            // leaves the caller with an empty DataSet.
            DataSet __functionReturnValue = new DataSet();
            DataSet dsResult = new DataSet();
            string __strTableName = "ABPOS";
            // These column reads run before the try block, so a null row or a missing KRS, LFD or
            // POS column throws to the caller instead of being logged. A DBNull value becomes ""
            // through ToString.
            string __strABPOSABPAUFKRS = dwABPOS["KRS"].ToString().Trim();
            string __strABPOSABPAUFLFD = dwABPOS["LFD"].ToString().Trim();
            string __strABPOSABPAUFPOS = dwABPOS["POS"].ToString().Trim();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // QTY scales ABPSOLLMENGE1 by 0.01, so a stored 12345 becomes 123.45. The comma
                // join to APKOPF is an inner join, so an ABPOS row without a matching APKOPF row
                // is left out.
                orlReadCommand.CommandText = "select ABPAUFKRS,ABPAUFLFD,ABPAUFPOS,ABPART,ABPVAR,ABPFARBE,"
                                             +
                                             "  ABPBESCHICH,ABPSOLLMENGE1*0.01 as QTY,ABPSTARTDATA,ABPENDDATA,ABPANRKR,ABPALFDNR,TRIM(B.APKSPEZIF) AS BEZ "
                                             +
                                             " from abpos A,APKOPF B " + "  where abpaufkrs = :ABPAUFKRS" +
                                             " AND ABPAUFLFD = :ABPAUFLFD " +
                                             " AND A.ABPMANDANT = B.APKMANDANT AND A.ABPANRKR = B.APKANRKRS AND A.ABPALFDNR = B.APKALFDNR "
                                             + " ORDER BY ABPAUFPOS ";
                // The names match the :ABPAUFKRS and :ABPAUFLFD placeholders. The trimmed strings
                // must equal the stored values exactly, including any leading zeros.
                orlReadCommand.Parameters.Add("ABPAUFKRS", OracleType.NVarChar).Value = __strABPOSABPAUFKRS;
                orlReadCommand.Parameters.Add("ABPAUFLFD", OracleType.NVarChar).Value = __strABPOSABPAUFLFD;
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    // The rename must come before the loop, because the loop looks the table up by
                    // the name "ABPOS".
                    dsResult.Tables[0].TableName = __strTableName;
                    byte[] bBEZ;
                    string strBEZ;
                    foreach (DataRow __dwRow in dsResult.Tables[__strTableName].Rows)
                    {
                        // ISO-8859-1 maps each character from U+0000 to U+00FF to one byte of the
                        // same value, so this recovers the raw bytes that arrived as single-byte
                        // characters. GB2312 then reads those bytes, so a pair of high bytes
                        // becomes one double-byte character. Trim runs first, so trailing blanks
                        // are dropped.
                        bBEZ = Encoding.GetEncoding("ISO-8859-1").GetBytes(__dwRow["BEZ"].ToString().Trim());
                        strBEZ = Encoding.GetEncoding("gb2312").GetString(bBEZ);
                        __dwRow["BEZ"] = strBEZ;
                    }
                }
                // If the proxy returned no table, nothing is merged and the caller gets an empty
                // DataSet.
                __functionReturnValue.Merge(dsResult);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }

        /// <summary>
        /// Returns the ABFOLGE rows of one position, ordered by ABFAFOLGE, with the trimmed
        /// ABFBZAGANG exposed as STEP. The keys are the ABPAUFKRS, ABPAUFLFD and ABPAUFPOS columns
        /// of the input row, the names GetABPOS selects.
        /// </summary>
        public DataSet GetABFOLGE(DataRow dwABPOS)
        {
            DataSet __functionReturnValue = new DataSet();
            DataSet dsResult = new DataSet();
            string __strTableName = "ABFOLGE";
            // As in GetABPOS, these reads run outside the try, so a row lacking any of the three
            // columns throws to the caller.
            string __strABFOLGEABFAUFKRS = dwABPOS["ABPAUFKRS"].ToString().Trim();
            string __strABFOLGEABFAUFLFD = dwABPOS["ABPAUFLFD"].ToString().Trim();
            string __strABFOLGEABFAUFPOS = dwABPOS["ABPAUFPOS"].ToString().Trim();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // The STEP alias must stay as it is, because the loop below reads and rewrites the
                // column by that name.
                orlReadCommand.CommandText = "select ABFAUFKRS,ABFAUFLFD,ABFAUFPOS,ABFAFOLGE,ABFAGANG," +
                                             "  TRIM(ABFBZAGANG)AS STEP,ABFMTYP,ABFSOLLSTART,ABFSOLLDAT " +
                                             "   from ABFOLGE " + "  WHERE ABFAUFKRS = :ABFAUFKRS" +
                                             " AND ABFAUFLFD = :ABFAUFLFD " +
                                             "  AND ABFAUFPOS = :ABFAUFPOS " +
                                             "  ORDER BY ABFAFOLGE ";
                orlReadCommand.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = __strABFOLGEABFAUFKRS;
                orlReadCommand.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = __strABFOLGEABFAUFLFD;
                orlReadCommand.Parameters.Add("ABFAUFPOS", OracleType.NVarChar).Value = __strABFOLGEABFAUFPOS;
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = __strTableName;
                    byte[] bSTEP;
                    string strSTEP;
                    foreach (DataRow __dwRow in dsResult.Tables[__strTableName].Rows)
                    {
                        // Only STEP is re-decoded here; every other column is returned as
                        // delivered.
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(__dwRow["STEP"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["STEP"] = strSTEP;
                    }
                }
                __functionReturnValue.Merge(dsResult);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }

        /// <summary>
        /// Finds every ABPOS row, across all orders, whose ART, FARBE, BESCHICH and VAR match the
        /// input row, ordered by ABPAUFKRS, ABPAUFLFD and ABPAUFPOS through ORDER BY 1,2,3. No text
        /// column is re-decoded in this method.
        /// </summary>
        public DataSet GetABP(DataRow dwABPOS)
        {
            DataSet __functionReturnValue = new DataSet();
            DataSet dsResult = new DataSet();
            string __strTableName = "ABP";
            string __strABPART = dwABPOS["ART"].ToString().Trim();
            // VAR is not trimmed, and the SQL compares ABPVAR without TRIM, so the input value
            // must carry the same padding as the stored column. ART, FARBE and BESCHICH are
            // trimmed on both sides.
            string __strABPVAR = dwABPOS["VAR"].ToString();
            string __strABPFARBE = dwABPOS["FARBE"].ToString().Trim();
            string __strABPBESCHICH = dwABPOS["BESCHICH"].ToString().Trim();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // to_number drops leading zeros, so ABPAUFKRS 'K1', ABPAUFLFD '000123' and
                // ABPAUFPOS '005' give ORDERNO 'K1-123-5'. A non-numeric LFD or POS makes Oracle
                // reject the query, and the catch logs it. ART joins the trimmed article, colour
                // and BESCHICH columns with dashes.
                orlReadCommand.CommandText = "select ABPAUFKRS,ABPAUFLFD,ABPAUFPOS," +
                                             "  ABPAUFKRS||'-'||to_number(ABPAUFLFD)||'-'||to_number(ABPAUFPOS) as ORDERNO,"
                                             +
                                             "  TRIM(ABPART)||'-'||TRIM(ABPFARBE)||'-'||TRIM(ABPBESCHICH) AS ART,"
                                             +
                                             "  ABPSOLLMENGE1*0.01 as QTY,  ABPSTARTDATA,ABPENDDATA,ABPANRKR,ABPALFDNR "
                                             + "  from abpos " + "  where TRIM(abpart) = :ABPART"
                                             + " AND TRIM(abpfarbe) = :ABPFARBE "
                                             + "  AND ABPVAR = :ABPVAR " +
                                             " and TRIM(abpbeschich) = :ABPBESCHICH"
                                             + "  ORDER BY 1,2,3 ";
                orlReadCommand.Parameters.Add("ABPART", OracleType.NVarChar).Value = __strABPART;
                orlReadCommand.Parameters.Add("ABPFARBE", OracleType.NVarChar).Value = __strABPFARBE;
                orlReadCommand.Parameters.Add("ABPVAR", OracleType.NVarChar).Value = __strABPVAR;
                orlReadCommand.Parameters.Add("ABPBESCHICH", OracleType.NVarChar).Value = __strABPBESCHICH;
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    // The table reaches the caller under the name "ABP".
                    dsResult.Tables[0].TableName = __strTableName;
                }
                __functionReturnValue.Merge(dsResult);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }

        /// <summary>
        /// Returns the ABARTE rows of one position that have ABEAEVOR '0001', ordered by ABEAFOLGE,
        /// ABEMODNR and ABEEINSTNR. Each row is joined to its ABFOLGE step, to AMEINST on
        /// ABEMODNR/ABEEINSTNR, and to the AMSTAMM row matched by the step's ABFKSTKRS, ABFKST and
        /// ABFMTYP. The keys are read from the input row exactly as in GetABFOLGE.
        /// </summary>
        public DataSet GetABE(DataRow dwABPOS)
        {
            DataSet __functionReturnValue = new DataSet();
            DataSet dsResult = new DataSet();
            string __strTableName = "ABE";
            string __strABEAUFKRS = dwABPOS["ABPAUFKRS"].ToString().Trim();
            string __strABEAUFLFD = dwABPOS["ABPAUFLFD"].ToString().Trim();
            string __strABEAUFPOS = dwABPOS["ABPAUFPOS"].ToString().Trim();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // NVL(TRIM(ABEIWERTX),ABEWERTX) prefers ABEIWERTX. Oracle treats the empty string
                // left by trimming a blank value as NULL, so ABEIWERTX '   ' with ABEWERTX '25'
                // gives '25'. The ABEWERTN expression uses one column on both sides: it returns
                // the trimmed value, or the untrimmed one when the column is blank. The
                // AMSTAMM–AMEINST conditions also require AMNRKRS, AMLFDNR and AMPOS to match.
                // DISTINCT collapses identical joined rows.
                orlReadCommand.CommandText = "SELECT DISTINCT ABEAUFKRS,ABEAUFLFD,ABEAUFPOS,ABEAFOLGE,TRIM(ABFBZAGANG)AS STEP,"
                                             +
                                             "  ABFKSTKRS,ABFKST,ABFMTYP,ABEMODNR,ABEEINSTNR,TRIM(AMEBEZ) AS AMEBEZ,NVL(TRIM(ABEIWERTX),ABEWERTX) AS ABEWERTX,"
                                             +
                                             "  NVL(TRIM(ABEWERTN),ABEWERTN) AS ABEWERTN,AMEMASS " +
                                             "  FROM ABARTE A,ABFOLGE B,AMEINST C,AMSTAMM D " +
                                             "  where A.ABEMANDANT = B.ABFMANDANT AND A.ABEAUFKRS = B.ABFAUFKRS "
                                             + "  AND A.ABEAUFLFD = B.ABFAUFLFD AND A.ABEAUFPOS = B.ABFAUFPOS " +
                                             "  AND A.ABEAFOLGE = B.ABFAFOLGE AND A.ABEMANDANT = C.AMEMANDANT "
                                             + "  AND A.ABEMODNR = C.AMEMODNR AND A.ABEEINSTNR = C.AMEEINSTNR " +
                                             "  AND B.ABFMANDANT = D.AMMANDANT " +
                                             "  AND B.ABFKSTKRS = D.AMKSTKRS " +
                                             "  AND B.ABFKST = D.AMKST AND B.ABFMTYP = D.AMTYP " +
                                             "  AND D.AMMANDANT = C.AMEMANDANT AND D.AMNRKRS = C.AMENRKRS "
                                             + "  AND D.AMLFDNR = C.AMELFDNR AND D.AMPOS = C.AMEPOS " +
                                             "  AND ABEAEVOR= '0001' " + "  AND abeaufkrs = :ABEAUFKRS" +
                                             " AND abeauflfd = :ABEAUFLFD " +
                                             "  AND ABEAUFPOS = :ABEAUFPOS " +
                                             "  ORDER BY ABEAFOLGE,ABEMODNR,ABEEINSTNR  ";
                orlReadCommand.Parameters.Add("ABEAUFKRS", OracleType.NVarChar).Value = __strABEAUFKRS;
                orlReadCommand.Parameters.Add("ABEAUFLFD", OracleType.NVarChar).Value = __strABEAUFLFD;
                orlReadCommand.Parameters.Add("ABEAUFPOS", OracleType.NVarChar).Value = __strABEAUFPOS;
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = __strTableName;
                    byte[] bSTEP;
                    string strSTEP;
                    foreach (DataRow __dwRow in dsResult.Tables[__strTableName].Rows)
                    {
                        // Four columns are re-decoded per row: STEP, ABEWERTX, AMEBEZ and AMEMASS.
                        // ABEWERTN is left as delivered. bSTEP and strSTEP are reused as scratch
                        // for each column.
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["STEP"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["STEP"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["ABEWERTX"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["ABEWERTX"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["AMEBEZ"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["AMEBEZ"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["AMEMASS"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["AMEMASS"] = strSTEP;
                    }
                }
                __functionReturnValue.Merge(dsResult);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }

        /// <summary>
        /// Runs the same join, filter and ordering as GetABE, but ABEWERTX and ABEWERTN come
        /// straight from ABARTE without the ABEIWERTX fallback. Its result table, named "ABARTE",
        /// is the one SAVE writes back and the one COPY takes its target key from.
        /// </summary>
        public DataSet GetABARTE(DataRow dwABPOS)
        {
            DataSet __functionReturnValue = new DataSet();
            DataSet dsResult = new DataSet();
            string __strTableName = "ABARTE";
            string __strABARTEABEAUFKRS = dwABPOS["ABPAUFKRS"].ToString().Trim();
            string __strABARTEABEAUFLFD = dwABPOS["ABPAUFLFD"].ToString().Trim();
            string __strABARTEABEAUFPOS = dwABPOS["ABPAUFPOS"].ToString().Trim();
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // AMEBEZ is trimmed in SQL while ABEWERTX and ABEWERTN are not. ABEWERTX is
                // trimmed later by the C# re-decoding, but ABEWERTN keeps its stored padding.
                orlReadCommand.CommandText = "SELECT DISTINCT ABEAUFKRS,ABEAUFLFD,ABEAUFPOS,ABEAFOLGE,TRIM(ABFBZAGANG)AS STEP,"
                                             +
                                             "  ABFKSTKRS,ABFKST,ABFMTYP,ABEMODNR,ABEEINSTNR,TRIM(AMEBEZ) AS AMEBEZ,ABEWERTX,ABEWERTN,AMEMASS "
                                             +
                                             "  FROM ABARTE A,ABFOLGE B,AMEINST C,AMSTAMM D " +
                                             "  where A.ABEMANDANT = B.ABFMANDANT AND A.ABEAUFKRS = B.ABFAUFKRS "
                                             + "  AND A.ABEAUFLFD = B.ABFAUFLFD AND A.ABEAUFPOS = B.ABFAUFPOS " +
                                             "  AND A.ABEAFOLGE = B.ABFAFOLGE AND A.ABEMANDANT = C.AMEMANDANT "
                                             + "  AND A.ABEMODNR = C.AMEMODNR AND A.ABEEINSTNR = C.AMEEINSTNR " +
                                             "  AND B.ABFMANDANT = D.AMMANDANT " +
                                             "  AND B.ABFKSTKRS = D.AMKSTKRS " +
                                             "  AND B.ABFKST = D.AMKST AND B.ABFMTYP = D.AMTYP " +
                                             "  AND D.AMMANDANT = C.AMEMANDANT AND D.AMNRKRS = C.AMENRKRS "
                                             + "  AND D.AMLFDNR = C.AMELFDNR AND D.AMPOS = C.AMEPOS " +
                                             "  AND ABEAEVOR= '0001' " + "  AND abeaufkrs = :ABEAUFKRS" +
                                             " AND abeauflfd = :ABEAUFLFD " +
                                             "  AND ABEAUFPOS = :ABEAUFPOS " +
                                             "  ORDER BY ABEAFOLGE,ABEMODNR,ABEEINSTNR  ";
                orlReadCommand.Parameters.Add("ABEAUFKRS", OracleType.NVarChar).Value = __strABARTEABEAUFKRS;
                orlReadCommand.Parameters.Add("ABEAUFLFD", OracleType.NVarChar).Value = __strABARTEABEAUFLFD;
                orlReadCommand.Parameters.Add("ABEAUFPOS", OracleType.NVarChar).Value = __strABARTEABEAUFPOS;
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = __strTableName;
                    byte[] bSTEP;
                    string strSTEP;
                    foreach (DataRow __dwRow in dsResult.Tables[__strTableName].Rows)
                    {
                        // The same four columns are re-decoded as in GetABE, in the same order.
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["STEP"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["STEP"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["ABEWERTX"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["ABEWERTX"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["AMEBEZ"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["AMEBEZ"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["AMEMASS"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["AMEMASS"] = strSTEP;
                    }
                }
                __functionReturnValue.Merge(dsResult);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }

        /// <summary>
        /// Copies setting values in one UPDATE. The source position is given by the first "ABE"
        /// row's ABEAUFKRS, ABEAUFLFD and ABEAUFPOS. The targets are all positions of the KRS/LFD
        /// in the first "ABARTE" row. A missing table gives a null lookup and an empty table makes
        /// Rows[0] throw; in both cases the catch logs it and no update is sent.
        /// </summary>
        public void COPY(DataSet setREPORT)
        {
            try
            {
                // Only the first row of each table is read, so the other rows have no effect on
                // what is copied.
                DataRow dwABARTE = setREPORT.Tables["ABARTE"].Rows[0];
                DataRow dwABE = setREPORT.Tables["ABE"].Rows[0];
                string __strABEAUFKRS = dwABE["ABEAUFKRS"].ToString().Trim();
                string __strABEAUFLFD = dwABE["ABEAUFLFD"].ToString().Trim();
                string __strABEAUFPOS = dwABE["ABEAUFPOS"].ToString().Trim();
                // The target key is taken from the ABARTE row's ABEAUFKRS and ABEAUFLFD but bound
                // as the ABF* parameters. No position is taken, so the update spans every position
                // of that target.
                string __strABFAUFKRS = dwABARTE["ABEAUFKRS"].ToString().Trim();
                string __strABFAUFLFD = dwABARTE["ABEAUFLFD"].ToString().Trim();
                OracleCommand orlUpdCommand = OracleDB.CreateCommand();
                // Every version '0001' setting of the target order (all positions, step number
                // not '000') gets the largest value found in the source position for the same
                // model and setting number, on a step whose machine group, machine and type
                // match the target's step. If no source row matches, the subquery returns no
                // row and Oracle sets both columns to NULL for that target row.
                orlUpdCommand.CommandText = "UPDATE ABARTE T " + "  SET (T.ABEWERTX,T.ABEWERTN) =("
                                            + "  SELECT MAX(NVL(TRIM(A.ABEIWERTX),A.ABEWERTX)) AS ABEWERTX,"
                                            +
                                            "  MAX(NVL(TRIM(A.ABEWERTN),A.ABEWERTN)) AS ABEWERTN" +
                                            "  FROM ABARTE A,ABFOLGE B,ABFOLGE X" +
                                            "  where A.ABEMANDANT = B.ABFMANDANT AND A.ABEAUFKRS = B.ABFAUFKRS "
                                            + "  AND A.ABEAUFLFD = B.ABFAUFLFD AND A.ABEAUFPOS = B.ABFAUFPOS "
                                            + "  AND A.ABEAFOLGE = B.ABFAFOLGE " + "  AND A.ABEAEVOR= '0001' "
                                            + "  AND A.abeaufkrs = :ABEAUFKRS "
                                            + "  AND A.abeauflfd = :ABEAUFLFD "
                                            + "  AND A.ABEAUFPOS = :ABEAUFPOS "
                                            + "  AND A.ABEMANDANT = T.ABEMANDANT AND A.ABEMODNR = T.ABEMODNR AND A.ABEEINSTNR = T.ABEEINSTNR "
                                            + "  AND B.ABFKSTKRS = X.ABFKSTKRS AND B.ABFKST = X.ABFKST "
                                            + "  AND B.ABFMTYP = X.ABFMTYP AND T.ABEMANDANT = X.ABFMANDANT "
                                            + "  AND T.ABEAUFKRS = X.ABFAUFKRS AND T.ABEAUFLFD = X.ABFAUFLFD "
                                            + "  AND T.ABEAUFPOS = X.ABFAUFPOS AND T.ABEAFOLGE = X.ABFAFOLGE "
                                            + "  AND X.ABFAUFKRS = :ABFAUFKRS "
                                            + "  AND X.ABFAUFLFD = :ABFAUFLFD)" +
                                            "  WHERE T.ABEAUFKRS = :ABFAUFKRS "
                                            + "  AND T.ABEAUFLFD = :ABFAUFLFD "
                                            + "   AND T.ABEEINSTNR <>'000' "
                                            + "   AND T.ABEAEVOR = :ABEAEVOR ";
                orlUpdCommand.Parameters.Add("ABEAUFKRS", OracleType.NVarChar).Value = __strABEAUFKRS;
                orlUpdCommand.Parameters.Add("ABEAUFLFD", OracleType.NVarChar).Value = __strABEAUFLFD;
                orlUpdCommand.Parameters.Add("ABEAUFPOS", OracleType.NVarChar).Value = __strABEAUFPOS;
                // :ABFAUFKRS and :ABFAUFLFD each appear twice in the statement, once in the
                // subquery and once in the outer WHERE. System.Data.OracleClient binds by name, so
                // one parameter each serves both places.
                orlUpdCommand.Parameters.Add("ABFAUFKRS", OracleType.NVarChar).Value = __strABFAUFKRS;
                orlUpdCommand.Parameters.Add("ABFAUFLFD", OracleType.NVarChar).Value = __strABFAUFLFD;
                // The outer filter binds ABEAEVOR while the subquery uses the literal '0001'. Both
                // must stay equal for source and target rows to share the same ABEAEVOR.
                orlUpdCommand.Parameters.Add("ABEAEVOR", OracleType.NVarChar).Value = "0001";
                // The statement is sent once, and the return of Connect2Proxy is not inspected, so
                // an update touching zero rows goes unreported.
                Connect2Proxy(orlUpdCommand);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Writes back each row of the "ABARTE" table in setREPORT with one UPDATE per row.
        /// ABEWERTX comes from the row, and ABEWERTN is reset. Rows are sent in table order, and an
        /// exception ends the loop: earlier rows have already been sent and later ones are not
        /// written.
        /// </summary>
        public void SAVE(DataSet setREPORT)
        {
            try
            {
                // One command object serves every row, and its text and parameters are rebuilt on
                // each iteration.
                OracleCommand orlUpdCommand = OracleDB.CreateCommand();
                string __strABEAUFKRS = "";
                string __strABEAUFLFD = "";
                string __strABEAUFPOS = "";
                string __strABEAFOLGE = "";
                string __strABEMODNR = "";
                string __strABEEINSTNR = "";
                string __strABEWERTX = "";
                string __strABEWERTN = "";
                foreach (DataRow __dwRow in setREPORT.Tables["ABARTE"].Rows)
                {
                    __strABEAUFKRS = __dwRow["ABEAUFKRS"].ToString().Trim();
                    __strABEAUFLFD = __dwRow["ABEAUFLFD"].ToString().Trim();
                    __strABEAUFPOS = __dwRow["ABEAUFPOS"].ToString().Trim();
                    __strABEAFOLGE = __dwRow["ABEAFOLGE"].ToString().Trim();
                    __strABEMODNR = __dwRow["ABEMODNR"].ToString().Trim();
                    __strABEEINSTNR = __dwRow["ABEEINSTNR"].ToString().Trim();
                    // After Trim, sixteen spaces are appended, so the string passed to Left is
                    // always at least 16 characters long. For example, '25' becomes '25' followed
                    // by 16 spaces before Left(…, 16) is applied.
                    __strABEWERTX = Left(__dwRow["ABEWERTX"].ToString().Trim() + "                ", 16);
                    // ABEWERTN is always written as sixteen '0' characters, whatever value the row
                    // holds.
                    __strABEWERTN = "0000000000000000";
                    // Clear is needed because the command is reused; without it, each pass would
                    // add another set of parameters with the same names.
                    orlUpdCommand.Parameters.Clear();
                    // Rows are matched on the full key of order, position, step, version
                    // '0001' (the only one read), model and setting number, so each report row
                    // updates at most the one setting it was read from.
                    orlUpdCommand.CommandText = "UPDATE ABARTE SET " + "  ABEWERTX = :ABEWERTX"
                                                + "," + "  ABEWERTN = :ABEWERTN "
                                                + "  WHERE ABEAUFKRS = :ABEAUFKRS "
                                                + "  AND ABEAUFLFD = :ABEAUFLFD "
                                                + "  AND ABEAUFPOS = :ABEAUFPOS "
                                                + "  AND ABEAFOLGE = :ABEAFOLGE "
                                                + "  AND ABEAEVOR = :ABEAEVOR "
                                                + "  AND ABEMODNR = :ABEMODNR "
                                                + "  AND ABEEINSTNR = :ABEEINSTNR ";
                    orlUpdCommand.Parameters.Add("ABEWERTX", OracleType.NVarChar).Value = __strABEWERTX;
                    orlUpdCommand.Parameters.Add("ABEWERTN", OracleType.NVarChar).Value = __strABEWERTN;
                    orlUpdCommand.Parameters.Add("ABEAUFKRS", OracleType.NVarChar).Value = __strABEAUFKRS;
                    orlUpdCommand.Parameters.Add("ABEAUFLFD", OracleType.NVarChar).Value = __strABEAUFLFD;
                    orlUpdCommand.Parameters.Add("ABEAUFPOS", OracleType.NVarChar).Value = __strABEAUFPOS;
                    orlUpdCommand.Parameters.Add("ABEAFOLGE", OracleType.NVarChar).Value = __strABEAFOLGE;
                    orlUpdCommand.Parameters.Add("ABEAEVOR", OracleType.NVarChar).Value = "0001";
                    orlUpdCommand.Parameters.Add("ABEMODNR", OracleType.NVarChar).Value = __strABEMODNR;
                    orlUpdCommand.Parameters.Add("ABEEINSTNR", OracleType.NVarChar).Value = __strABEEINSTNR;
                    // Each row is its own round trip through Connect2Proxy.
                    Connect2Proxy(orlUpdCommand);
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }
        }

        /// <summary>
        /// Builds the report rows for position '001' of the order given by the input row's KRS and
        /// LFD. Settings with ABEAEVOR '0001' are joined to ABFOLGE, AMEINST, AMSTAMM, ABPOS and
        /// APKOPF. Computed WIDTH, YARN and SS columns are added, along with DIFF text from
        /// GetDIFF. The result table is named "ABPOS", the same name GetABPOS gives its table.
        /// </summary>
        public DataSet REPORT(DataRow dwABPOS)
        {
            DataSet __functionReturnValue = new DataSet();
            DataSet dsResult = new DataSet();
            string __strTableName = "ABPOS";
            // As in the other readers, these reads run before the try, so a missing KRS or LFD
            // column throws to the caller.
            string __strABARTEABEAUFKRS = dwABPOS["KRS"].ToString().Trim();
            string __strABARTEABEAUFLFD = dwABPOS["LFD"].ToString().Trim();
            try
            {
                // '' AS DIFF yields an empty column, which the loop after decoding fills. Position
                // '001' is fixed in this query, and GetDIFF compares the other positions against
                // that same position.
                orlReadCommand = OracleDB.CreateCommand();
                // With VAABRTBIS 15000, WIDTH gives '149-150': * binds before - and ||, which
                // evaluate left to right. YARN takes the MAX trimmed TXTKTEXT whose TXTISIND,
                // trimmed from character 6 onward, equals the trimmed ABPART, with txtitxtart
                // 'VAD'. SS is (QPSNSWERT+QPSNSUG)*0.001~(QPSNSWERT+QPSNSOG)*0.001 for QPSMERKM
                // 'SS13', so 5000, -200 and 300 give '4.8~5.3'. WIDTH and SS have no aggregate, so
                // more than one match makes Oracle reject the query. No match yields NULL.
                orlReadCommand.CommandText = "SELECT DISTINCT A.ABEAUFKRS,A.ABEAUFLFD,A.ABEAUFPOS," +
                                             "  P.ABPART,P.ABPFARBE,P.ABPBESCHICH,  TRIM(F.APKSPEZIF) AS BEZ,"
                                             +
                                             "  B.ABFAFOLGE,B.ABFAGANG,TRIM(B.ABFBZAGANG)AS STEP,  A.ABEMODNR,ABEEINSTNR,TRIM(C.AMEBEZ) AS AMEBEZ,"
                                             +
                                             "  A.ABEWERTX,C.AMEMASS,'' AS DIFF,  " +
                                             "  (SELECT VAABRTBIS*0.01-1||'-'||VAABRTBIS*0.01 FROM VAART V  WHERE V.VAAMANDANT = P.ABPMANDANT AND V.VAADART = P.ABPART) AS WIDTH,"
                                             +
                                             "  (select MAX(TRIM(T2.TXTKTEXT)) AS YARN " +
                                             "  from txtind T1,TXTKON T2 where T1.txtitxtart = 'VAD'  "
                                             + "  AND T1.TXTIMANDANT = T2.TXTKMANDANT AND T1.TXTIPIND = T2.TXTKPIND "
                                             +
                                             "  AND TRIM(SUBSTR(T1.TXTISIND,6,20)) = TRIM(P.ABPART)) AS YARN,"
                                             +
                                             "  (SELECT (QPSNSWERT+QPSNSUG)*0.001||'~'||(QPSNSWERT+QPSNSOG)*0.001 " +
                                             "  FROM QPZUORD A,QPSTEP B  WHERE A.QPZMANDANT = B.QPSMANDANT AND A.QPZPNRKRS = B.QPSPNRKRS "
                                             + "  AND A.QPZPLFDNR = B.QPSPLFDNR AND B.QPSMERKM = 'SS13'  AND A.QPZARTST = 'F' "
                                             + "  AND QPZART = P.ABPART) AS SS " +
                                             "  FROM ABARTE A,ABFOLGE B,AMEINST C,AMSTAMM D,ABPOS P,APKOPF F "
                                             + "  where A.ABEMANDANT = B.ABFMANDANT AND A.ABEAUFKRS = B.ABFAUFKRS "
                                             + "  AND A.ABEAUFLFD = B.ABFAUFLFD AND A.ABEAUFPOS = B.ABFAUFPOS " +
                                             "  AND A.ABEAFOLGE = B.ABFAFOLGE AND A.ABEMANDANT = C.AMEMANDANT "
                                             + "  AND A.ABEMODNR = C.AMEMODNR AND A.ABEEINSTNR = C.AMEEINSTNR " +
                                             "  AND B.ABFMANDANT = D.AMMANDANT " +
                                             "  AND B.ABFKSTKRS = D.AMKSTKRS " +
                                             "  AND B.ABFKST = D.AMKST AND B.ABFMTYP = D.AMTYP " +
                                             "  AND D.AMMANDANT = C.AMEMANDANT AND D.AMNRKRS = C.AMENRKRS "
                                             + "  AND D.AMLFDNR = C.AMELFDNR AND D.AMPOS = C.AMEPOS " +
                                             "  AND A.ABEMANDANT = P.ABPMANDANT AND A.ABEAUFKRS = P.ABPAUFKRS "
                                             + "  AND A.ABEAUFLFD = P.ABPAUFLFD AND A.ABEAUFPOS = P.ABPAUFPOS " +
                                             "  AND P.ABPMANDANT = F.APKMANDANT AND P.ABPANRKR = F.APKANRKRS "
                                             + "  AND P.ABPALFDNR = F.APKALFDNR AND ABEAEVOR= '0001' " +
                                             "  AND abeaufkrs = :ABEAUFKRS "
                                             + "  AND abeauflfd = :ABEAUFLFD " +
                                             "  AND ABEAUFPOS = '001' " + "  ORDER BY ABFAFOLGE,ABEMODNR,ABEEINSTNR ";
                orlReadCommand.Parameters.Add("ABEAUFKRS", OracleType.NVarChar).Value = __strABARTEABEAUFKRS;
                orlReadCommand.Parameters.Add("ABEAUFLFD", OracleType.NVarChar).Value = __strABARTEABEAUFLFD;
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    // If the proxy returns no table, the DIFF loop below still indexes Tables[0].
                    // That throws, the catch logs it, and the caller receives an empty DataSet.
                    dsResult.Tables[0].TableName = __strTableName;
                    byte[] bSTEP;
                    string strSTEP;
                    foreach (DataRow __dwRow in dsResult.Tables[__strTableName].Rows)
                    {
                        // Five columns are re-decoded: BEZ, STEP, AMEBEZ, AMEMASS and YARN.
                        // ABEWERTX is left as delivered here, unlike in GetABE and GetABARTE.
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(__dwRow["BEZ"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["BEZ"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(__dwRow["STEP"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["STEP"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["AMEBEZ"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["AMEBEZ"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(
                            __dwRow["AMEMASS"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["AMEMASS"] = strSTEP;
                        bSTEP = Encoding.GetEncoding("ISO-8859-1").GetBytes(__dwRow["YARN"].ToString().Trim());
                        strSTEP = Encoding.GetEncoding("gb2312").GetString(bSTEP);
                        __dwRow["YARN"] = strSTEP;
                    }
                }

                // DIFF内容
                // GetDIFF is called once per report row with the same order key, so every row
                // gets the same DIFF text. Each call is a separate database round trip.
                foreach (DataRow __dwRow in dsResult.Tables[0].Rows)
                {
                    // GetDIFF reads ABEAUFKRS and ABEAUFLFD from the report row, which this query
                    // selects under exactly those names. Each call reassigns orlReadCommand after
                    // REPORT's own query has already run.
                    __dwRow["DIFF"] = GetDIFF(__dwRow);
                }

                // The merge runs only after every DIFF is filled, so the caller receives completed
                // rows.
                __functionReturnValue.Merge(dsResult);
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }

        /// <summary>
        /// Returns one text listing the settings from positions other than '001' of the row's
        /// ABEAUFKRS/ABEAUFLFD (ABEAEVOR '0001'). A setting is listed only if position '001' of the
        /// same order has a setting with the same ABFAGANG, ABEMODNR and AMEBEZ but a different
        /// ABEWERTX. Because the check uses &lt;&gt;, a NULL ABEWERTX on either side never counts
        /// as different.
        /// </summary>
        public string GetDIFF(DataRow dwABPOS)
        {
            // Stays "" unless the loop below assigns a value.
            string __functionReturnValue = "";
            string __strTableName = "DIFF";
            try
            {
                orlReadCommand = OracleDB.CreateCommand();
                // For each row, the inner query builds 'COLOR-' plus the trimmed ABPFARBE,
                // followed by STRAGG over distinct ABFBZAGANG-AMEBEZ/ABEWERTX entries of the same
                // ABPFARBE. For example, ABPFARBE 'R1' with 'S1', 'T' and '30' contributes
                // 'S1-T/30' to the 'COLOR-R1' text. The outer STRAGG has no GROUP BY, so exactly
                // one row comes back.
                orlReadCommand.CommandText = "select distinct stragg(diff) AS DIFF from (" +
                                             "  SELECT distinct 'COLOR-'||TRIM(ABPFARBE)||" +
                                             "  STRAGG(DISTINCT trim(ABFBZAGANG)||'-'||TRIM(AMEBEZ)||'/'||TRIM(ABEWERTX))"
                                             + "  OVER(PARTITION BY ABPFARBE) diff " + "  FROM ABARTE A,ABFOLGE B,"
                                             + "  AMEINST C,AMSTAMM D,ABPOS P  where A.ABEMANDANT = B.ABFMANDANT AND A.ABEAUFKRS = B.ABFAUFKRS "
                                             + "  AND A.ABEAUFLFD = B.ABFAUFLFD AND A.ABEAUFPOS = B.ABFAUFPOS " +
                                             "  AND A.ABEAFOLGE = B.ABFAFOLGE AND A.ABEMANDANT = C.AMEMANDANT "
                                             + "  AND A.ABEMODNR = C.AMEMODNR AND A.ABEEINSTNR = C.AMEEINSTNR " +
                                             "  AND B.ABFMANDANT = D.AMMANDANT " +
                                             "  AND B.ABFKSTKRS = D.AMKSTKRS " +
                                             "  AND B.ABFKST = D.AMKST AND B.ABFMTYP = D.AMTYP " +
                                             "  AND D.AMMANDANT = C.AMEMANDANT AND D.AMNRKRS = C.AMENRKRS "
                                             + "  AND D.AMLFDNR = C.AMELFDNR AND D.AMPOS = C.AMEPOS " +
                                             "  AND A.ABEMANDANT = P.ABPMANDANT AND A.ABEAUFKRS = P.ABPAUFKRS "
                                             + "  AND A.ABEAUFLFD = P.ABPAUFLFD AND A.ABEAUFPOS = P.ABPAUFPOS " +
                                             "  AND ABEAEVOR= '0001'" +
                                             "  AND ABEAUFPOS <> '001' AND abeaufkrs = :ABEAUFKRS" +
                                             " AND abeauflfd = :ABEAUFLFD" +
                                             " AND EXISTS (SELECT '1' " +
                                             " FROM ABARTE A1,ABFOLGE B1,AMEINST C1,AMSTAMM D1 " +
                                             " where A1.ABEMANDANT = B1.ABFMANDANT AND A1.ABEAUFKRS = B1.ABFAUFKRS "
                                             + " AND A1.ABEAUFLFD = B1.ABFAUFLFD AND A1.ABEAUFPOS = B1.ABFAUFPOS " +
                                             " AND A1.ABEAFOLGE = B1.ABFAFOLGE AND A1.ABEMANDANT = C1.AMEMANDANT " +
                                             " AND A1.ABEMODNR = C1.AMEMODNR AND A1.ABEEINSTNR = C1.AMEEINSTNR " +
                                             " AND B1.ABFMANDANT = D1.AMMANDANT " +
                                             " AND B1.ABFKSTKRS = D1.AMKSTKRS " +
                                             " AND B1.ABFKST = D1.AMKST AND B1.ABFMTYP = D1.AMTYP " +
                                             " AND D1.AMMANDANT = C1.AMEMANDANT AND D1.AMNRKRS = C1.AMENRKRS "
                                             + " AND D1.AMLFDNR = C1.AMELFDNR AND D1.AMPOS = C1.AMEPOS " +
                                             " AND A1.ABEAEVOR= '0001' AND A1.ABEAUFPOS = '001' " +
                                             " AND A1.abeaufkrs = A.ABEAUFKRS AND A1.abeauflfd = A.ABEAUFLFD " +
                                             " AND B1.ABFAGANG = B.ABFAGANG AND A1.ABEMODNR = A.ABEMODNR " +
                                             " AND C1.AMEBEZ = C.AMEBEZ AND A1.ABEWERTX <> A.ABEWERTX ))";
                // The keys are read inside the try here, so a report row lacking these columns is
                // logged rather than thrown.
                orlReadCommand.Parameters.Add("ABEAUFKRS", OracleType.NVarChar).Value =
                    dwABPOS["ABEAUFKRS"].ToString().Trim();
                orlReadCommand.Parameters.Add("ABEAUFLFD", OracleType.NVarChar).Value =
                    dwABPOS["ABEAUFLFD"].ToString().Trim();
                dsResult = Connect2Proxy(orlReadCommand);
                if (dsResult.Tables.Count > 0)
                {
                    dsResult.Tables[0].TableName = __strTableName;
                    byte[] bDIFF;
                    string strDIFF;
                    // With the single aggregate row, this loop runs once. A NULL aggregate arrives
                    // as DBNull, whose ToString is "", so an order without differences gets an
                    // empty DIFF.
                    foreach (DataRow __dwRow in dsResult.Tables[__strTableName].Rows)
                    {
                        bDIFF = Encoding.GetEncoding("ISO-8859-1").GetBytes(__dwRow["DIFF"].ToString().Trim());
                        strDIFF = Encoding.GetEncoding("gb2312").GetString(bDIFF);
                        __functionReturnValue = strDIFF;
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.Error(ex.StackTrace, ex);
            }

            return __functionReturnValue;
        }
    }
}
