/*
 * Builds a flattened bill of materials for one product in the CadBom table, then fills a report's
 * head and detail tables from it. What it builds is driven by report definitions in RptDesc,
 * RptFld, RptFrom, RptType* and related tables, all over one OleDb connection and one shared
 * command. SumReport is the entry point after ConnectToDb: it reads the report settings, loads the
 * detail field set with GetRptFldInfo, expands the BOM with GenDesignBom, gets a report number
 * from GenRptNo, writes detail rows through the FillReport* family, then loads the head field set
 * and computes head values. Most steps pass their results through instance fields (field list,
 * table lists, join strings, row and serial counters), so the order of calls inside SumReport
 * matters. Each method catches its own failures, records a distinct number in gErrorCode and
 * returns 0, -1 or an empty string. ExportXMLFile and ExportReportInterfaceFile read a finished
 * report back out as XML files.
 */
namespace CydaTix {
	using System;
	using System.Data.OleDb;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.Data;
	
	/// <summary>
	/// AutoDual exposes the public members to COM clients: ConnectToDb, SumReport, the export
	/// methods, gErrorCode and gAttachReportId. One instance keeps the connection and all state of
	/// the report run in progress in its fields.
	/// </summary>
	[ClassInterfaceAttribute(ClassInterfaceType.AutoDual)]
	public class CSumJet {
		/// <summary>
		/// Opened by ConnectToDb and closed by DisConnect. Every command in the class is created
		/// from this connection.
		/// </summary>
		public OleDbConnection Cn;
		/// <summary>
		/// One command object shared by nearly every method; SumReport and GenDesignBom replace it
		/// with a fresh one. Each reader must be closed before CommandText changes. Loops that
		/// issue further statements while iterating therefore copy their rows into a DataSet first,
		/// so no reader is open on this command during the inner statements.
		/// </summary>
		OleDbCommand cmd;
		/// <summary>
		/// Report fields loaded by GetRptFldInfo in RptFld OrderFld order. Each CDItem holds the
		/// expression, column name, query type (QType), data type (nType), flags and the running
		/// Value and subtotal values used while rows are written.
		/// </summary>
		CDHash ContentFlds;
		/// <summary>
		/// Maps each S-list table name to the ' and ...' conditions read from TabShip. The join
		/// builders append them to that table's ON clause.
		/// </summary>
		Hashtable htSList;
		/// <summary>
		/// Maps a BOM level number, as a string taken from RptJianHao.Layer, to the sign put in
		/// front of item numbers at that level.
		/// </summary>
		Hashtable htJianHao;
		/// <summary>
		/// Expressions from the RptSet process-name list that also occur among the report fields.
		/// They feed the GxCost join condition.
		/// </summary>
		ArrayList GxFld;
		/// <summary>
		/// Same as GxFld, for the RptSet device list and the DevCost join.
		/// </summary>
		ArrayList DevFld;
		/// <summary>
		/// Report tables whose name has a capital H at a position after the first character
		/// (IndexOf greater than 0). Each is left-joined on ItemRegu.ReguNo.
		/// </summary>
		ArrayList HList;
		/// <summary>
		/// Tables classified by an R when they have no H. It also holds Tab2 tables pulled in from
		/// TabShip for S-list tables that had no link to the report's own tables. Each is joined on
		/// ItemRegu.ReguNo.
		/// </summary>
		ArrayList RList;
		/// <summary>
		/// Tables classified by an S or T, or one of the five fixed names checked in GetRptFldInfo.
		/// Each is joined on ItemRegu.ReguNo plus its htSList conditions.
		/// </summary>
		ArrayList SList;
        /// <summary>
        /// CPart objects created during BOM expansion when a field is summed by component: one per
        /// distinct part ID, each holding up to five rolled-up attribute totals. SumReport creates
        /// the list anew at the start of each run.
        /// </summary>
        ArrayList m_cPartList;
        /// <summary>
        /// 0 while no step has failed; otherwise the code of the last failing step: 1 for
        /// connecting, 101 to 125, 206 or 207 for the other methods. SumReport returns 1 only if
        /// this is still 0 at its end.
        /// </summary>
        public int gErrorCode = 0;
        /// <summary>
        /// When not empty, SumReport writes into the head and detail tables of this other report
        /// and files the report number under its ID. It also keeps that report's existing rows and
        /// appends after them instead of deleting them.
        /// </summary>
        public string gAttachReportId = "";
		
		/// <summary>
		/// BOM ID under which CadBom rows are written and queried. GenDesignBom sets it to the
		/// product ID.
		/// </summary>
		string mBomId = "";
		/// <summary>
		/// Item ID whose occurrences, and their subtrees, are stored with SFlag 1 in CadBom.
		/// </summary>
		string mSumId = "";
        /// <summary>
        /// Product whose CadBom rows every joined query is limited to through CadBom.BomId.
        /// SumReport sets it to PaperId.
        /// </summary>
        string mProdId = "";
		/// <summary>
		/// Report type from RptDesc. The code branches on 8 (the rows of one child are merged into
		/// one row with separators), 12 (every result row starts its own group), 15 (product,
		/// children, then component subtrees) and 19 (level-by-level tree expansion).
		/// </summary>
		int RptType = 1;
		int SerialType = 1;
		/// <summary>
		/// When 1, a blank spacer row is inserted before each new group and each heading row.
		/// </summary>
		int ISpaceRow = 0;
		/// <summary>
		/// How type headings appear. 0 writes a separate heading row and later the type subtotals
		/// into it; 2 shows nothing; 3 only a spacer row. Any other value puts the type name into
		/// the SortCol column of the first data row of the type.
		/// </summary>
		int SortDisp = 0;
		/// <summary>
		/// When 1, the serial number mNh restarts at every type. Otherwise numbering runs across
		/// types and, for an attached report, continues from its last SerialNo.
		/// </summary>
		int SortSerial = 1;
		/// <summary>
		/// Detail column, resolved to a FldName, that receives the type heading text.
		/// </summary>
		string SortCol = "";
		/// <summary>
		/// Same meaning as SortDisp, applied to sub-type headings and sub-type subtotals.
		/// </summary>
		int SubSortDisp = 0;
		/// <summary>
		/// Column for sub-type headings. SumReport first reads it from RptSortDisp as a field ID,
		/// then replaces it with that field's FldName.
		/// </summary>
		string SubSortCol = "";

		/// <summary>
		/// WHERE-clause join conditions from GetTabConnect, used by every detail query of the run.
		/// </summary>
		string TabConnect = "";
		/// <summary>
		/// Report-wide condition from RptCondDesc. It is passed down as the base RptCond of the
		/// content queries.
		/// </summary>
		string TableCond = "";
		/// <summary>
		/// Head table (DescTab) and detail table (DetlTab), stored with square brackets so they can
		/// be spliced straight into SQL.
		/// </summary>
		string DescTab = "";
		string DetlTab = "";
		/// <summary>
		/// Last detail row number written. Every inserted row, spacers and headings included, first
		/// increments it.
		/// </summary>
		int mRowNo = 0;
		/// <summary>
		/// Serial number shown in the SerialNo column of a group's first row. It is incremented
		/// whenever a new group starts.
		/// </summary>
		int mNh = 0;
		
		/// <summary>
		/// Comma list of ORDER BY terms, with DESC where a field asks for it, built from the report
		/// fields.
		/// </summary>
		string RptOrderFlds = "";
		/// <summary>
		/// Comma list of GROUP BY expressions. It is only used when some field has a sum query
		/// type.
		/// </summary>
		string RptGroupFlds = "";
		/// <summary>
		/// Comma list of source tables. GetTabConnect then replaces it with the full joined FROM
		/// text.
		/// </summary>
		string RptFrom = "";
		/// <summary>
		/// Comma list of 'expression as FldName' select terms for the detail query.
		/// </summary>
		string ItemReportFlds = "";
		/// <summary>
		/// 1 when any field carries a column condition (Cond). SumReport then runs RemoveSameData,
		/// and continuation rows carry more columns.
		/// </summary>
		int nExistColCond = 0;
		/// <summary>
		/// 1 when the field set reads ItemDetl, CadBom or ItemDesc, or ItemRegu part code or name.
		/// It steers FillReportData toward per-child rows.
		/// </summary>
		int nExistCadInfo = 0;
		/// <summary>
		/// 1 when a field uses parent code, name, quantity, item number or Nh. GenChildDesignBom
		/// then keeps one CadBom row per parent-child pair instead of one per child.
		/// </summary>
		int nExistAssembInfo = 0;
		/// <summary>
		/// Separator put between merged values for report type 8. SetRptRouteFld replaces this
		/// default at the start of every run.
		/// </summary>
		string RouteSign = " - ";
		/// <summary>
		/// 1 when some field has QType 2 or 102. Every report query then gets a GROUP BY clause.
		/// </summary>
		int nExistSumInfo=0;
        /// <summary>
        /// 1 for report type 19. GenChildDesignBom then inserts a CadBom row, with its SPath, for
        /// every occurrence of a child.
        /// </summary>
        int m_nIsLayerLayerExpand = 0;
        /// <summary>
        /// 1 when any field has DispName '1'. Such a field's value is rolled up through the BOM in
        /// CPart objects instead of being read per row.
        /// </summary>
        int m_nExistSumByComponent = 0;
        /// <summary>
        /// Join conditions, FROM text, GROUP BY list and select list used by QueryPartPlanData for
        /// component-summed fields. In component mode the select and group lists start with
        /// ItemDetl.ChildId.
        /// </summary>
        string m_sTabConnectByComponent = "";
        string m_sRptGroupFldsByComponent = "";
        string m_sRptFromByComponent = "";
        string m_sItemReportFldsByComponent = "";
		
		/// <summary>
		/// Type heading waiting to be written into the SortCol column of the next data row, used
		/// when SortDisp is not 0, 2 or 3. It is cleared once written.
		/// </summary>
		string ColTypeName="";
		/// <summary>
		/// Same as ColTypeName, for sub-type headings and SubSortCol.
		/// </summary>
		string SubColTypeName="";
		
		/// <summary>
		/// Each of these holds its table name when that table appears in the field set's table
		/// list, and is empty otherwise. The join builders add the matching join only when the
		/// value is set. ItemMaterial concatenates MatDetl and/or Material in the order they were
		/// read.
		/// </summary>
		string PartPrice = "";
		string GxCost = "";
		string DevCost = "";
		string ItemRegu = "";
		string ItemMaterial ="";
		
		
		public CSumJet() {
		}

		/// <summary>
		/// Opens the connection and creates the shared command. Returns 1 on success; if Open
		/// throws, it sets gErrorCode to 1 and returns 0. Every other method uses Cn or cmd, so
		/// this must come first.
		/// </summary>
		public int ConnectToDb(string ConnectionString) {
			
			Cn = new OleDbConnection();
			Cn.ConnectionString = ConnectionString;
			
			try {
				Cn.Open();
				cmd = Cn.CreateCommand();
				return(1);
			} catch {
				gErrorCode=1;
				return(0);
			}
		}

		/// <summary>
		/// Closes the connection opened by ConnectToDb.
		/// </summary>
		public void DisConnect() {
			Cn.Close();
		}

        /// <summary>
        /// Rebuilds the CadBom rows of BOM ProdId in four steps: delete the old rows, read the
        /// product's own ItemDetl entry, expand every descendant through GenChildDesignBom, then
        /// insert the product's own row. mQnty is the product quantity; SumReport passes 1. Returns
        /// 1 on success. Returns 0 if the expansion returns 0 (a cycle, or a failure recorded as
        /// 102), or with gErrorCode 101 if a statement here throws.
        /// </summary>
        private int GenDesignBom(string ProdId, string ItemId, double mQnty)
        {
            
            string ParentId = "";
            string ParentCode = "";
            string ParentName = "";
            string nh = "";
            double SWeight = 0;
            double STolWeight = 0;
            double ParentQnty = 0;
            int nLevel = 0;
            string JianHao = "";
            CPart cr_cPart = null;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            OleDbDataReader mReader;
            int SFlag = 0;
            int nResult;
            try
            {
                // A fresh command is created, so no text or parameters from an earlier call carry
                // over.
                cmd = Cn.CreateCommand();

                mBomId = ProdId;
                mSumId = ItemId;

                // SFlag marks the subtree of item mSumId. When the product itself is that item,
                // the whole tree starts flagged; SumReport passes the same ID twice, so its runs
                // always start with SFlag 1.
                if (ProdId == mSumId)
                {
                    SFlag = 1;
                }

                //delete all record of the mBomId
                cmd.CommandText = "delete from cadbom where BomId='" + SqlText(mBomId) + "'";
                // Clearing first makes the accumulation in GenChildDesignBom start from zero. That
                // method adds each occurrence onto whatever CadBom rows of the child already
                // exist.
                cmd.ExecuteNonQuery();


                // The Code and Name on the product's own ItemDetl row become ParentCode and
                // ParentName for its direct children. Only the first match is used. A product that
                // is nobody's child keeps ParentId '0' and an empty code and name.
                cmd.CommandText = "Select Code,Name,ItemId from itemdetl where ChildId='" + SqlText(ProdId) + "'";
                mReader = cmd.ExecuteReader();
                ParentCode = "";
                ParentName = "";
                ParentId = "0";
                if (mReader.Read())
                {
                    if (!mReader.IsDBNull(0))
                    {
                        ParentCode = mReader["Code"].ToString().Replace("'", "''");
                    }
                    if (!mReader.IsDBNull(1))
                    {
                        ParentName = mReader["Name"].ToString().Replace("'", "''");
                    }
                    ParentId = mReader["ItemId"].ToString();
                }
                mReader.Close();


                // In component mode the root part is registered first and loads its own values
                // through QueryPartPlanData. The children's totals are then rolled into it during
                // expansion.
                if (m_nExistSumByComponent == 1)
                {
                    cr_cPart = new CPart();
                    cr_cPart.m_csObjID = ProdId;
                    cr_cPart.m_csParentObjID = ParentId;
                    QueryPartPlanData(cr_cPart);
                    m_cPartList.Add(cr_cPart);
                }


                // Root item number: the level-0 sign from RptJianHao followed by '0', or just '0'
                // when no sign is defined. For example, sign 'A' gives 'A0'.
                if (htJianHao.ContainsKey(nLevel.ToString()))
                {
                    JianHao = htJianHao[nLevel.ToString()].ToString() + "0";
                }
                else
                {
                    JianHao = "0";
                }

                // Expands the whole tree below the product. The out parameters return the unit
                // weight and total weight summed over the product's direct children, and both are
                // stored on the root row.
                nResult = GenChildDesignBom(ProdId, mQnty, ParentCode, ParentName, ProdId, SFlag,
                    out SWeight, out STolWeight, nLevel, cr_cPart, ProdId, JianHao, nh);
                if (nResult == 0)
                {
                    return 0;
                }
                else
                {
                    //Generate Current Level Record
                    ParentCode = "";
                    ParentName = "";
                    ParentQnty = mQnty;
                    // The root row is written last, after all descendants. Its TolQnty, ParentQnty
                    // and TolPQnty all equal mQnty, LayerQnty is '1x1', parent code and name are
                    // empty, and SPath is the product ID, the prefix LayerLayerExpandChild starts
                    // from.
                    cmd.CommandText = "Insert Into CadBom(ItemId,ChildId,TolQnty,BomId,ParentCode,ParentName,Weight,TolWeight,SFlag,ParentQnty,nLevel,TolPQnty,JianHao,LayerQnty,SPath) " +
                        " VALUES( '" + SqlText(ParentId) + "', '" + SqlText(ProdId) + "'," + mQnty + ",'" + SqlText(mBomId) +
                        "','" + ParentCode + "','" + ParentName + "'," + SWeight + "," + STolWeight + "," + SFlag + "," + ParentQnty + "," + nLevel + "," + mQnty + ",'" + JianHao + "','1x1','" + SqlText(ProdId) + "')";
                    cmd.ExecuteNonQuery();
                    return 1;
                }
            }
            catch
            {
                gErrorCode = 101;
                return 0;
            }
        }

        /// <summary>
        /// Recursively writes one level of the BOM under ItemId into CadBom. Returns 1, or 0 as
        /// soon as any branch finds a cycle or fails. mQnty is ItemId's cumulative quantity within
        /// the product. pKey is the backslash-separated chain of IDs from the root, used for cycle
        /// detection; sPath is the same chain without separators, stored in SPath. The out
        /// parameters return Σ Qnty×Weight and Σ TolWeight over the direct children. A child met on
        /// several branches has its quantities added into its existing rows.
        /// </summary>
        private int GenChildDesignBom(string ItemId, double mQnty, string ParentCode, string ParentName, string pKey, int SFlag
            , out double SWeight, out double STolWeight, int nLevel, CPart cParentPartObj, string sPath, string ParentJianHao, string ParentNh)
        {
            
            string ChildId = "";
            string Code;
            string Name;
            double Qnty = 0;
            double Weight = 0;
            double TolWeight = 0;
            double SumTolWeight = 0;
            double TolQnty = 0;
            double TolPQnty = 0;
            double ParentQnty = 0;
            int nResult = 0;
            int nCount = 0;
            int nExistChild = 0;
            int nItemType = 0;
            // The flag as this call received it. A child equal to mSumId raises SFlag for that
            // child's row and subtree only; the value is restored at the end of each iteration.
            int nTSFlag = SFlag;

            CPart cr_cChildPart = null;

            
            
            int newNJianHao = 1;
            string sJianHao = "";
            string LayerQnty = "";
            string ChildSPath = "#";
            string nh = "";

            OleDbDataReader mChildReader;
            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            SWeight = 0;
            STolWeight = 0;
            
            // Children are one level below ItemId. The root product is level 0 in GenDesignBom.
            nLevel = nLevel + 1;

            //Must be in try...except clause
            try
            {
                // Child rows are copied into a DataSet so the shared command stays free for the
                // CadBom statements and recursive calls inside the loop.
                cmd.CommandText = "Select ChildId,Code,Qnty,ItemType,Name,Weight,TolWeight,Nh from itemdetl where itemId='" + SqlText(ItemId) + "'";
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "CadBom");
                foreach (DataRow mRow in mDataSet.Tables["CadBom"].Rows)
                {
                    ChildId = mRow["ChildId"].ToString();
                    // Cycle check. Wrapping the chain in backslashes makes only whole IDs match:
                    // with pKey P\A and child A, the text \P\A\ contains \A\. The whole expansion
                    // then returns 0 without setting gErrorCode.
                    if (("\\" + pKey + "\\").IndexOf("\\" + ChildId + "\\") >= 0)
                    {
                        return 0;
                    }
                    if (ChildId == mSumId)
                    {		//Special Parts
                        SFlag = 1;
                    }
                    
                    if (!mRow.IsNull("Code"))
                    {
                        // Single quotes are doubled here because code and name are later spliced
                        // into SQL literals as ParentCode and ParentName without going through
                        // SqlText.
                        Code = mRow["Code"].ToString().Replace("'", "''");
                    }
                    else
                    {
                        Code = "";
                    }

                    if (!mRow.IsNull("Name"))
                    {
                        Name = mRow["Name"].ToString().Replace("'", "''");
                    }
                    else
                    {
                        Name = "";
                    }

                    if (!mRow.IsNull("Nh"))
                    {
                        // Nh is the child's position number, and a null counts as 0. A non-numeric
                        // value throws and ends the expansion with gErrorCode 102.
                        newNJianHao = int.Parse(mRow["Nh"].ToString());
                    }
                    else
                    {
                        newNJianHao = 0;
                    }

                    if (!mRow.IsNull("Qnty"))
                    {
                        // A missing per-parent quantity counts as 1.
                        Qnty = double.Parse(mRow["Qnty"].ToString());
                    }
                    else
                    {
                        Qnty = 1;
                    }

                    if (!mRow.IsNull("Weight"))
                    {
                        Weight = double.Parse(mRow["Weight"].ToString());
                    }
                    else
                    {
                        Weight = 0;
                    }

                    if (!mRow.IsNull("TolWeight"))
                    {
                        TolWeight = double.Parse(mRow["TolWeight"].ToString());
                    }
                    else
                    {
                        TolWeight = 0;
                    }

                    // Provisional value; it is recomputed from CadBom further down before it is
                    // stored.
                    ParentQnty = mQnty * Qnty;

                    nh = newNJianHao.ToString();
                    // Pads the position to two digits: Nh 7 gives '07'; 12 and 123 stay as they
                    // are.
                    if (nh.Length == 1) nh = "0" + nh;

                    // The item number is this level's sign from RptJianHao, if one exists,
                    // followed by the padded Nh. For example, sign 'B' and Nh 7 give 'B07'.
                    if (htJianHao.ContainsKey(nLevel.ToString()))
                    {
                        sJianHao = htJianHao[nLevel.ToString()].ToString() + nh;
                    }
                    else
                    {
                        sJianHao = nh;
                    }

                    // Readable quantity chain for this occurrence. A cumulative parent quantity of
                    // 2 and a per-parent quantity of 3 give '2x3'.
                    LayerQnty = mQnty.ToString() + "x" + Qnty.ToString();

                    if (m_nExistSumByComponent == 1)
                    {
                        // A part already registered on another branch is reused, so each part ID
                        // has exactly one CPart and its own values are loaded only once.
                        cr_cChildPart = GetPart(ChildId);
                        if (cr_cChildPart == null)
                        {
                            cr_cChildPart = new CPart();
                            cr_cChildPart.m_csObjID = ChildId;
                            cr_cChildPart.m_csParentObjID = ItemId;
                            QueryPartPlanData(cr_cChildPart);
                            m_cPartList.Add(cr_cChildPart);
                        }
                    }

                    // Item type 3 is treated as a leaf: its children are not expanded, and its
                    // weights come straight from ItemDetl. A non-numeric type throws and ends with
                    // code 102.
                    nItemType = int.Parse(mRow["ItemType"].ToString());
                    if (nItemType != 3)
                    {
                        // For a non-leaf child, the recursion overwrites Weight and TolWeight with
                        // sums over the child's own children, per one unit of the child. Those
                        // sums replace the ItemDetl values. pKey is extended with a backslash,
                        // sPath without one.
                        nResult = GenChildDesignBom(ChildId, mQnty * Qnty, Code, Name, pKey + '\\' + ChildId, SFlag,
                            out Weight, out TolWeight, nLevel, cr_cChildPart, sPath + ChildId, sJianHao, newNJianHao.ToString());
                        if (nResult == 0)
                        {
                            return 0;
                        }
                        else
                        {
                            // Scales the child's per-unit total weight to one unit of ItemId. For
                            // example, 2.5 per unit times Qnty 4 gives 10.
                            TolWeight = TolWeight * Qnty;
                        }
                    }

                    //new branch
                    nExistChild = 0;
                    // First accumulation: the child's total quantity and total weight across the
                    // whole product. An existing row for the child, left by another branch, gets
                    // this occurrence added on. For example, 6 from an earlier branch plus mQnty 1
                    // × Qnty 4 gives 10.
                    cmd.CommandText = "Select * from cadbom where bomid='" + SqlText(mBomId) + "' and ChildId='" + SqlText(ChildId) + "'";
                    mChildReader = cmd.ExecuteReader();
                    if (mChildReader.Read())
                    {
                        TolQnty = double.Parse(mChildReader["TolQnty"].ToString()) + mQnty * Qnty;
                        SumTolWeight = double.Parse(mChildReader["TolWeight"].ToString()) + mQnty * TolWeight;
                        nExistChild = 1;
                    }
                    else
                    {
                        TolQnty = mQnty * Qnty;
                        SumTolWeight = mQnty * TolWeight;
                    }
                    mChildReader.Close();

                    //is a new Branch
                    if (nExistChild == 1)
                    {  //Update Data if exist
                        // All existing rows of this child get the new totals, so each of its rows
                        // carries the product-wide figures.
                        cmd.CommandText = "Update cadbom Set TolQnty=" + TolQnty + ",TolWeight=" + SumTolWeight + " where bomid='" + SqlText(mBomId) + "' and ChildId='" + SqlText(ChildId) + "'";
                        cmd.ExecuteNonQuery();
                    }


                    nCount = 0;

                    // Second accumulation: TolPQnty sums quantities over this child's flagged
                    // (SFlag 1) rows. Existing flagged rows are only updated while this occurrence
                    // is itself flagged.
                    cmd.CommandText = "Select * from cadbom where bomid='" + SqlText(mBomId) + "' and ChildId='" + SqlText(ChildId) + "' and SFlag=1";
                    mChildReader = cmd.ExecuteReader();
                    if (mChildReader.Read())
                    {
                        TolPQnty = double.Parse(mChildReader["TolPQnty"].ToString()) + mQnty * Qnty;
                        nCount = 1;
                    }
                    else
                    {
                        TolPQnty = mQnty * Qnty;
                    }
                    mChildReader.Close();

                    //is a new Branch
                    if (nCount == 1 && SFlag == 1)
                    {  //Update Data if exist
                        cmd.CommandText = "Update cadbom Set TolPQnty=" + TolPQnty + " where bomid='" + SqlText(mBomId) + "' and ChildId='" + SqlText(ChildId) + "' and SFlag=1";
                        cmd.ExecuteNonQuery();
                    }

                    nCount = 0;

                    // Third accumulation: ParentQnty sums this child's occurrences under parents
                    // that share the same code. For example, two parents both coded K,
                    // contributing 2×3 and 1×3, give 9 on those rows.
                    cmd.CommandText = "Select * from cadbom where bomid='" + SqlText(mBomId) + "' and ChildId='" + SqlText(ChildId) + "' and ParentCode='" + ParentCode + "'";
                    mChildReader = cmd.ExecuteReader();
                    if (mChildReader.Read())
                    {
                        ParentQnty = double.Parse(mChildReader["ParentQnty"].ToString()) + mQnty * Qnty;
                        nCount = 1;
                    }
                    else
                    {
                        ParentQnty = mQnty * Qnty;
                    }
                    mChildReader.Close();

                    //is a new Branch
                    if (nCount == 1)
                    {  //Update Data if exist
                        cmd.CommandText = "Update cadbom Set ParentQnty=" + ParentQnty + " where bomid='" + SqlText(mBomId) + "' and ChildId='" + SqlText(ChildId) + "' and ParentCode='" + ParentCode + "'";
                        cmd.ExecuteNonQuery();
                    }

                    // Looks for a row of this exact parent-child pair. Its existence decides the
                    // insert below.
                    cmd.CommandText = "Select * from cadbom where bomid='" + SqlText(mBomId) + "' and ItemId='" + SqlText(ItemId) + "' and ChildId='" + SqlText(ChildId) + "'";
                    mChildReader = cmd.ExecuteReader();
                    nCount = 0;
                    if (mChildReader.Read())
                    {
                        nCount = 1;
                    }
                    mChildReader.Close();

                    //is a new Record
                    if (m_nIsLayerLayerExpand == 1)
                    {
                        // Level-by-level mode inserts a row for every occurrence, with SPath,
                        // ParentJianHao and ParentNh. LayerLayerExpandChild can later walk the
                        // tree by SPath prefix.
                        ChildSPath = sPath + ChildId;
                        cmd.CommandText = "Insert Into CadBom(ItemId,ChildId,TolQnty,BomId,ParentCode,ParentName,Weight,TolWeight,SFlag,ParentQnty,nLevel,TolPQnty,JianHao,LayerQnty,SPath,ParentJianHao,ParentNh) " +
                            " VALUES( '" + SqlText(ItemId) + "', '" + SqlText(ChildId) + "'," + TolQnty + ",'" + SqlText(mBomId) +
                            "','" + ParentCode + "','" + ParentName + "'," + Weight + "," + SumTolWeight + "," + SFlag + "," + ParentQnty + "," + nLevel + "," + TolPQnty + ",'" + sJianHao + "','" + LayerQnty + "','" + SqlText(ChildSPath) + "','" + ParentJianHao + "','" + ParentNh + "')";
                        cmd.ExecuteNonQuery();
                    }
                    else if (nCount == 0)
                    {
                        // Otherwise a pair is inserted at most once. Without parent or assembly
                        // fields, only a child's first occurrence gets a row at all; later
                        // occurrences live only in the totals accumulated above.
                        if (nExistAssembInfo == 1 || nExistChild == 0)
                        {
                            cmd.CommandText = "Insert Into CadBom(ItemId,ChildId,TolQnty,BomId,ParentCode,ParentName,Weight,TolWeight,SFlag,ParentQnty,nLevel,TolPQnty,JianHao,LayerQnty,ParentJianHao,ParentNh) " +
                                " VALUES( '" + SqlText(ItemId) + "', '" + SqlText(ChildId) + "'," + TolQnty + ",'" + SqlText(mBomId) +
                                "','" + ParentCode + "','" + ParentName + "'," + Weight + "," + SumTolWeight + "," + SFlag + "," + ParentQnty + "," + nLevel + "," + TolPQnty + ",'" + sJianHao + "','" + LayerQnty + "','" + ParentJianHao + "','" + ParentNh + "')";
                            cmd.ExecuteNonQuery();
                        }
                    }

                    // Returned to the caller: Σ Qnty×Weight is the unit weight built from the
                    // direct children, and Σ TolWeight is their total weight per one unit of
                    // ItemId.
                    SWeight = SWeight + Qnty * Weight;
                    STolWeight = STolWeight + TolWeight;

                    // Rolls each child's attribute totals into the parent: the child's values,
                    // which already include its subtree because its expansion ran above, times the
                    // per-parent quantity. For example, a parent's own value 2 plus two of a child
                    // with 3 gives 8. m_nExpanded stops a parent met again on another branch from
                    // adding its children twice.
                    if (m_nExistSumByComponent == 1 && cParentPartObj.m_nExpanded == 0)
                    {
                        cParentPartObj.m_dPlanAttr1 += Qnty * cr_cChildPart.m_dPlanAttr1;
                        cParentPartObj.m_dPlanAttr2 += Qnty * cr_cChildPart.m_dPlanAttr2;
                        cParentPartObj.m_dPlanAttr3 += Qnty * cr_cChildPart.m_dPlanAttr3;
                        cParentPartObj.m_dPlanAttr4 += Qnty * cr_cChildPart.m_dPlanAttr4;
                        cParentPartObj.m_dPlanAttr5 += Qnty * cr_cChildPart.m_dPlanAttr5;
                    }
                    if (nTSFlag != SFlag)
                    {
                        SFlag = nTSFlag;
                    }
                }

                if (m_nExistSumByComponent == 1)
                {
                    // The flag is set only after the loop, so every child of this call is added
                    // before later calls are blocked.
                    cParentPartObj.m_nExpanded = 1;
                }
                return 1;
            }
            catch
            {
                gErrorCode = 102;
                return 0;
            }
        }


        /// <summary>
        /// Returns the report number that ItemRpt holds for this paper and report, creating one
        /// when none exists. A new number is the highest RptNo in ItemRpt plus one, or
        /// 1000000000000001 for an empty table. The queries use positional ? parameters, bound in
        /// AddWithValue order and cleared afterwards because the command is shared. Returns an
        /// empty string on failure (gErrorCode 103), which SumReport treats as a failed run.
        /// </summary>
        public string GenRptNo(string ProdId, string PaperId, string RptId)
        {
            
            string RptNo = "";
            string pCmd1 = "";
            string pCmd2 = "";
            int nResult = 0;
            long NextRptNo;

            OleDbDataReader mReader;
            try
            {
                //generate the RptNo,insert ItemRpt 
                pCmd1 = "SELECT RptNo from itemrpt where PaperId=? and RptId=?";
                cmd.CommandText = pCmd1;
                cmd.Parameters.Clear();
                cmd.Parameters.AddWithValue("@PaperId", PaperId);
                cmd.Parameters.AddWithValue("@RptId", RptId);
                mReader = cmd.ExecuteReader();
                if (mReader.Read())
                {
                    RptNo = mReader["RptNo"].ToString();
                    nResult = 1;
                }
                mReader.Close();
                // Parameters are cleared before the MAX query so none stay attached to it.
                cmd.Parameters.Clear();
                if (nResult == 0)
                {
                    cmd.CommandText = "SELECT MAX(RptNo) FROM  ItemRpt";
                    mReader = cmd.ExecuteReader();
                    if (mReader.Read() && (!mReader.IsDBNull(0)))
                    {
                        // RptNo is read as text and parsed as a 64-bit number: '1000000000000041'
                        // gives '1000000000000042'. A maximum that does not parse throws and ends
                        // with code 103.
                        NextRptNo = (long.Parse(mReader.GetString(0)) + 1);
                        RptNo = NextRptNo.ToString().Trim();
                    }
                    else
                    {
                        RptNo = "1000000000000001";
                    }
                    mReader.Close();
                    // The number is registered together with ProdId. The report-table conditions
                    // in GetTabConnect find it again through ItemRpt.ProdId.
                    pCmd1 = "Insert Into ItemRpt(RptNo,PaperId,ProdId,RptId)";
                    pCmd2 = "   VALUES(?,?,?,?)";
                    pCmd1 = pCmd1 + pCmd2;

                    cmd.CommandText = pCmd1;
                    cmd.Parameters.AddWithValue("@RptNo", RptNo);
                    cmd.Parameters.AddWithValue("@PaperId", PaperId);
                    cmd.Parameters.AddWithValue("@ProdId", ProdId);
                    cmd.Parameters.AddWithValue("@RptId", RptId);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }

                return RptNo;
            }
            catch
            {
                if (cmd != null)
                {
                    cmd.Parameters.Clear();
                }
                gErrorCode = 103;
                return "";
            }
        }


        /// <summary>
        /// Returns the text between the first and second dot of an expression. 'T.Col' gives 'Col'.
        /// 'A.B.C.D' gives 'B', because Split stops at three pieces. Text without a dot gives an
        /// empty string.
        /// </summary>
        string GetFld(string Expression)
        {
            
            string[] aFields;
            char[] delimiterChars = { '.' };

            aFields = Expression.Split(delimiterChars, 3);
            if (aFields.Length > 1)
            {
                return (aFields[1]);
            }
            else
            {
                return ("");
            }
        }

        /// <summary>
        /// Only for report type 8: loads the separator placed between merged values and widens the
        /// detail table's output columns so merged strings fit. Other types leave RouteSign empty
        /// and return 1. It needs RptType and DetlTab, so SumReport calls it after reading RptDesc.
        /// Returns 0 with gErrorCode 104 on failure.
        /// </summary>
        int SetRptRouteFld(string RptId)
        {
            int nType = 0;
            int nLength = 50;
            string DestType = "NVARCHAR(50)";
            string FldName = "";
            string FldId = "";
            int nPType = 0;
            int DestLength = 50;
            int nUpdate = 0;

            OleDbDataReader mReader;
            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            RouteSign = "";
            try
            {
                if (RptType != 8)
                {
                    return 1;
                }
                // The separator comes from an RptSet setting and gets one space on each side. A
                // missing or empty setting gives two spaces.
                cmd.CommandText = "select *  from RptSet   where attName='工艺路线连接符'";
                mReader = cmd.ExecuteReader();
                if (mReader.Read())
                {
                    RouteSign = mReader["attValue"].ToString();
                }
                mReader.Close();

                if (RouteSign != "")
                {
                    RouteSign = " " + RouteSign + " ";
                }
                else
                {
                    RouteSign = "  ";
                }

                // Target column length comes from another RptSet setting and stays 50 when that
                // setting is missing.
                cmd.CommandText = "select *  from RptSet   where attName='工艺路线长度'";
                mReader = cmd.ExecuteReader();
                if (mReader.Read())
                {
                    DestLength = int.Parse(mReader["attValue"].ToString());
                }
                mReader.Close();

                // Only detail output fields (TFlag 1, OutCol 1) with a non-zero PType are changed.
                // Text fields shorter than the target, and every non-text field, become NVARCHAR
                // of that length. RptFld is updated to Type 0 with the new length, so later
                // inserts quote these values as text.
                cmd.CommandText = "select *  from RptFld   where RptId='" + SqlText(RptId) + "' and TFlag=1 and OutCol=1 ";
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ReportFld");
                foreach (DataRow mRow in mDataSet.Tables["ReportFld"].Rows)
                {
                    nUpdate = 0;

                    // Length, Type and PType must be numeric; otherwise the call ends with
                    // gErrorCode 104.
                    nLength = int.Parse(mRow["Length"].ToString());
                    nType = int.Parse(mRow["Type"].ToString());
                    FldName = mRow["FldName"].ToString();
                    FldId = mRow["FldId"].ToString();
                    nPType = int.Parse(mRow["PType"].ToString());
                    if (nPType != 0)
                    {
                        if (nType == 0)
                        {
                            if (nLength < DestLength)
                            {
                                nUpdate = 1;
                            }
                        }
                        else
                        {
                            nUpdate = 1;
                        }

                        if (nUpdate == 1)
                        {
                            DestType = "NVARCHAR(" + DestLength + ")";
                            cmd.CommandText = "ALTER TABLE " + DetlTab + "  ALTER  COLUMN [" + FldName + "]   " + DestType;
                            cmd.ExecuteNonQuery();
                            cmd.CommandText = "Update RptFld Set Type=0, Length=" + DestLength + " where FldId='" + FldId + "'";
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 104;
                return 0;
            }
        }

        /// <summary>
        /// Loads the FldSplit rules for a comma list of quoted field IDs and attaches each rule, in
        /// FldId then OrderNo order, to the matching field in ContentFlds. Columns left null keep
        /// the CDFldSplit defaults. An empty list returns 0 at once. There is no catch here, so a
        /// failure surfaces in the calling GetRptFldInfo.
        /// </summary>
        int GetFldSplitInfo(string FldList)
        {
            if (FldList == "")
            {
                return 0;
            }
            string FldId = "";
            CDFldSplit cSplitObj;
            CDItem cFldObj;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            // FldList is spliced in as it stands, for example 'F1','F2'.
            cmd.CommandText = "select *  from FldSplit where FldId In(" + FldList + ")  order by FldId,OrderNo ";
            mAdapter.SelectCommand = cmd;
            mAdapter.Fill(mDataSet, "FldSplit");
            foreach (DataRow mRow in mDataSet.Tables["FldSplit"].Rows)
            {
                FldId = mRow["FldId"].ToString();

                cSplitObj = new CDFldSplit();
                cSplitObj.FldID = FldId;
                cSplitObj.SortID = mRow["SortID"].ToString();
                if (!mRow.IsNull("Sep"))
                {
                    cSplitObj.Sep = mRow["Sep"].ToString();
                }
                if (!mRow.IsNull("SepIndex"))
                {
                    cSplitObj.SepIndex = int.Parse(mRow["SepIndex"].ToString());
                }
                if (!mRow.IsNull("WithHead"))
                {
                    cSplitObj.WithHead = int.Parse(mRow["WithHead"].ToString());
                }
                if (!mRow.IsNull("WithTail"))
                {
                    cSplitObj.WithTail = int.Parse(mRow["WithTail"].ToString());
                }
                if (!mRow.IsNull("MoveHead"))
                {
                    cSplitObj.MoveHead = int.Parse(mRow["MoveHead"].ToString());
                }
                if (!mRow.IsNull("MoveTail"))
                {
                    cSplitObj.MoveTail = int.Parse(mRow["MoveTail"].ToString());
                }
                if (!mRow.IsNull("SplitLen"))
                {
                    cSplitObj.SplitLen = int.Parse(mRow["SplitLen"].ToString());
                }

                // A rule whose field ID is not in ContentFlds is dropped.
                cFldObj = ContentFlds.GetFldItem(FldId);
                if (cFldObj != null)
                {
                    cFldObj.mFldSplits.Add(cSplitObj);
                }
            }

            return 1;
        }

        /// <summary>
        /// Loads one field set of report RptId: SumReport passes 1 for the detail fields and 0 for
        /// the head fields. It fills ContentFlds plus the query-building fields: source tables and
        /// their classification, select, group and order lists, and flags such as nExistCadInfo and
        /// m_nExistSumByComponent. All that state is cleared first, so a second call replaces the
        /// first. Returns 0 with gErrorCode 105 if a query or parse fails, including a repeated
        /// Layer in RptJianHao.
        /// </summary>
        int GetRptFldInfo(string RptId, int TFlag)
        {

            int nQType;
            int nOrderFld;
            int nSortOrder;

            string pSNoExpression = "";

            string pTables = "";
            string FldList = "";
            string pExpression = "";
            string pFldName = "";
            string pConds = "";
            string pFieldName = "";
            string pCond = "";
            string pDispName = "";
            string pFldId = "";
            string psFldId = "";
            string pExpSep = "";
            int sumbycomponent;
            CDItem cFldObj;

            ArrayList GxTankList = new ArrayList();
            ArrayList DevTankList = new ArrayList();

            OleDbDataReader mReader;

            ContentFlds = new CDHash();
            GxFld = new ArrayList();
            DevFld = new ArrayList();
            HList = new ArrayList();
            RList = new ArrayList();
            SList = new ArrayList();

            htSList = new Hashtable();
            htJianHao = new Hashtable();

            RptFrom = "";
            RptOrderFlds = "";
            RptGroupFlds = "";
            ItemReportFlds = "";
            PartPrice = "";
            GxCost = "";
            DevCost = "";
            ItemRegu = "";
            ItemMaterial = "";
            nExistColCond = 0;
            nExistCadInfo = 0;
            nExistAssembInfo = 0;
            nExistSumInfo = 0;

            m_nExistSumByComponent = 0;
            m_sItemReportFldsByComponent = "";
            m_sRptFromByComponent = "";
            m_sRptGroupFldsByComponent = "";
            try
            {

                // RptSet lists of configured process-name and device expressions. Report fields
                // equal to one of them feed the GxCost and DevCost joins.
                cmd.CommandText = "select *  from RptSet   where attName='工序名称'";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    GxTankList.Add(mReader["attValue"].ToString());
                }
                mReader.Close();

                cmd.CommandText = "select *  from RptSet   where attName='设备'";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    DevTankList.Add(mReader["attValue"].ToString());
                }
                mReader.Close();

                // Level signs for item numbers. Hashtable.Add throws on a repeated Layer, which
                // fails the whole call.
                cmd.CommandText = "select *  from RptJianHao  ";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    htJianHao.Add(mReader["Layer"].ToString(), mReader["Sign"].ToString());
                }
                mReader.Close();

                // Tables used by this field set. Each name goes into RptFrom and, quoted, into
                // FldList for the TabShip lookups below.
                cmd.CommandText = "select distinct TabName from RptFrom   where RptId='" + SqlText(RptId) + "' and TFlag=" + TFlag;
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    pTables = mReader["TabName"].ToString();

                    if (pTables == "ItemDetl" || pTables == "CadBom" || pTables == "ItemDesc")
                    {
                        nExistCadInfo = 1;
                    }

                    RptFrom = LinkStringByLinker(RptFrom, pTables, ",");

                    // if not CadBom and ItemDetl
                    FldList = LinkStringByLinker(FldList, "'" + pTables + "'", ",");
                    // Fixed tables only set a marker read by the join builders. Other names are
                    // classified by where a capital H, R, S or T occurs after the first character,
                    // tested in that order, so a name with both H and R goes to HList.
                    if (!(pTables == "ItemDetl") && !(pTables == "CadBom") && !(pTables == "ItemDesc"))
                    {
                        if (pTables == "ItemRegu")
                        {
                            ItemRegu = "ItemRegu";
                        }
                        else if (pTables == "GxCost")
                        {
                            GxCost = "GxCost";
                        }
                        else if (pTables == "DevCost")
                        {
                            DevCost = "DevCost";
                        }
                        else if (pTables == "PartPrice")
                        {
                            PartPrice = "PartPrice";
                        }
                        else if (pTables == "MatDetl")
                        {
                            // ItemMaterial collects both names. It equals 'MatDetl' only when
                            // Material is absent, and GetTabConnect also joins Material in every
                            // other case.
                            ItemMaterial += pTables;
                        }
                        else if (pTables == "Material")
                        {
                            ItemMaterial += pTables;
                        }
                        else if (pTables.IndexOf("H") > 0)
                        {
                            HList.Add(pTables);
                        }
                        else if (pTables.IndexOf("R") > 0)
                        {
                            RList.Add(pTables);
                        }
                        else if (pTables.IndexOf("S") > 0 || pTables.IndexOf("T") > 0)
                        {
                            SList.Add(pTables);
                        }
                        else if (pTables == "刀具明细" || pTables == "夹具明细" || pTables == "量具明细" || pTables == "辅料明细" || pTables == "工装明细")
                        {
                            SList.Add(pTables);
                        }
                    }
                }
                mReader.Close();

                //Query and Create SString list
                for (int i = 0; i < SList.Count; i++)
                {
                    //S-SET,T-TOOL
                    pConds = "";
                    // For each S-list table, the join conditions are its TabShip links to tables
                    // already in the report, chained as ' and cond'. If there are none, all its
                    // TabShip links are used, and their other tables are added to RList and
                    // RptFrom so they get joined too. The chained result is stored in htSList.
                    cmd.CommandText = "select distinct Tab1, ConnectString,Tab2 from TabShip where Tab1='" + SList[i].ToString() + "'  and Tab2 In("
                     + FldList + ")";
                    mReader = cmd.ExecuteReader();
                    while (mReader.Read())
                    {
                        pConds = pConds + " and " + mReader["ConnectString"].ToString();
                    }
                    mReader.Close();
                    if (pConds == "")
                    {
                        cmd.CommandText = "select distinct Tab1, ConnectString,Tab2 from TabShip where Tab1='" + SList[i].ToString() + "'";
                        mReader = cmd.ExecuteReader();
                        while (mReader.Read())
                        {
                            pTables = mReader["Tab2"].ToString();
                            if (!RList.Contains(pTables))
                            {
                                RList.Add(pTables);
                                RptFrom = LinkStringByLinker(RptFrom, pTables, ",");
                                FldList = LinkStringByLinker(FldList, "'" + pTables + "'", ",");
                            }
                            pConds = pConds + " and " + mReader["ConnectString"].ToString();
                        }
                        mReader.Close();
                    }
                    htSList.Add(SList[i].ToString(), pConds);
                }

                // Field definitions in OrderFld order, each with its optional column condition
                // from RptCondDesc. That order becomes the order of the select list, the ORDER BY
                // terms and ContentFlds.
                cmd.CommandText = "select a.FieldName,a.FldId,a.FldName,a.Expression,a.QType,a.PType,a.OutCol,a.Type,a.DispName,a.TFlag,a.OrderFld,a.GroupFld,a.SortOrder,b.Cond " +
                    "  from RptFld a left join rptconddesc b on a.fldid=b.itemid " +
                    " where a.RptId='" + SqlText(RptId) + "' and a.TFlag=" + TFlag + " order by a.OrderFld ";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    nQType = int.Parse(mReader["QType"].ToString());
                    pFldName = mReader["FldName"].ToString();
                    pExpression = mReader["Expression"].ToString();
                    pCond = mReader["Cond"].ToString();
                    pDispName = mReader["DispName"].ToString();

                    //set re-calculation column to list
                    if (pDispName == "1")
                    {
                        // DispName '1' marks a field summed by component through the BOM instead
                        // of read per row.
                        m_nExistSumByComponent = 1;
                        sumbycomponent = 1;
                    }
                    else
                    {
                        sumbycomponent = 0;
                    }

                    nOrderFld = int.Parse(mReader["OrderFld"].ToString());
                    nSortOrder = int.Parse(mReader["SortOrder"].ToString());

                    if (RptType == 8)
                    {
                        // For type 8, an expression may begin with its own separator inside
                        // <SEP>..</SEP>, which is cut off. '<SEP>/</SEP>T.Col' gives separator '/'
                        // and expression 'T.Col'. Without that prefix the report separator
                        // RouteSign is used.
                        if (pExpression.IndexOf("<SEP>") >= 0 && pExpression.IndexOf("</SEP>") > 0)
                        {
                            pExpSep = pExpression.Substring(pExpression.IndexOf("<SEP>") + 5, pExpression.IndexOf("</SEP>") - pExpression.IndexOf("<SEP>") - 5);
                            pExpression = pExpression.Substring(pExpression.IndexOf("</SEP>") + 6);
                        }
                        else
                        {
                            pExpSep = RouteSign;
                        }
                    }

                    //set new data field
                    pFldId = mReader["FldId"].ToString();
                    // Every field ID is collected for GetFldSplitInfo, whatever its query type.
                    psFldId = LinkStringByLinker(psFldId, "'" + pFldId + "'", ",");

                    pFieldName = "";
                    // Column 0 is a.FieldName; a null leaves pFieldName empty.
                    if (!mReader.IsDBNull(0))
                    {
                        pFieldName = mReader["FieldName"].ToString();
                    }
                    cFldObj = ContentFlds.Add(pFldId, pExpression, mReader["FldName"].ToString(), int.Parse(mReader["QType"].ToString()),
                        int.Parse(mReader["PType"].ToString()), int.Parse(mReader["OutCol"].ToString()),
                        int.Parse(mReader["Type"].ToString()), int.Parse(mReader["OrderFld"].ToString()), int.Parse(mReader["GroupFld"].ToString()),
                        int.Parse(mReader["SortOrder"].ToString()), pCond, pExpSep, sumbycomponent, pFieldName);

                    if (pCond != "")
                    {
                        nExistColCond = 1;
                    }

                    // QType 2 and 102 are sum fields. Their presence makes every detail query use
                    // GROUP BY.
                    if (nQType == 2 || nQType == 102)
                    {
                        nExistSumInfo = 1;
                    }

                    if (pExpression.IndexOf("ItemRegu.PartCode") >= 0 || pExpression.IndexOf("ItemRegu.PartName") >= 0)
                    {
                        nExistCadInfo = 1;
                    }

                    // Only fields with a positive query type, an expression and no column
                    // condition enter the select list and get flag 1. Fields with a condition are
                    // filled afterwards by FillColData.
                    if (nQType > 0 && pExpression != "" && pCond == "")
                    {
                        // For an expression ending in R].SerialNo,''), a companion term with SNo
                        // in place of SerialNo is also selected, without an alias. It comes first
                        // in ORDER BY and GROUP BY.
                        if (pExpression.IndexOf("R].SerialNo") > 0 && pExpression.EndsWith("R].SerialNo,'')"))
                        {
                            pSNoExpression = pExpression;
                            pSNoExpression = pSNoExpression.Replace("R].SerialNo", "R].SNo");
                            ItemReportFlds = LinkStringByLinker(ItemReportFlds, pSNoExpression, ",");
                        }

                        ItemReportFlds = LinkStringByLinker(ItemReportFlds, pExpression + " as " + pFldName, ",");

                        cFldObj.flag = 1;

                        // Fields with OrderFld of 10000 or more stay out of ORDER BY.
                        if (nOrderFld < 10000)
                        {
                            // Such serial fields sort first by the SNo term, descending when
                            // SortOrder is 1, and then by the expression itself, always
                            // descending.
                            if (pExpression.IndexOf("R].SerialNo") > 0 && pExpression.EndsWith("R].SerialNo,'')"))
                            {
                                RptOrderFlds = LinkStringByLinker(RptOrderFlds, pSNoExpression, ",");
                                if (nSortOrder == 1)
                                {
                                    RptOrderFlds = LinkStringByLinker(RptOrderFlds, "DESC", " ");
                                }

                                RptOrderFlds = LinkStringByLinker(RptOrderFlds, pExpression, ",");
                                RptOrderFlds = LinkStringByLinker(RptOrderFlds, "DESC", " ");
                            }
                            else
                            {
                                RptOrderFlds = LinkStringByLinker(RptOrderFlds, pExpression, ",");
                                if (nSortOrder == 1)
                                {
                                    RptOrderFlds = LinkStringByLinker(RptOrderFlds, "DESC", " ");
                                }
                            }
                        }

                        // QType 1 and 101 are grouping fields.
                        if (nQType == 1 || nQType == 101)
                        {
                            if (pExpression.IndexOf("R].SerialNo") > 0 && pExpression.EndsWith("R].SerialNo,'')"))
                            {
                                RptGroupFlds = LinkStringByLinker(RptGroupFlds, pSNoExpression, ",");
                            }
                            RptGroupFlds = LinkStringByLinker(RptGroupFlds, pExpression, ",");
                        }

                        // Any parent or per-parent quantity column requires CadBom to keep a row
                        // per parent-child pair; see GenChildDesignBom.
                        if (pExpression.IndexOf("CadBom.ParentCode") >= 0 || pExpression.IndexOf("CadBom.ParentName") >= 0 ||
                        pExpression.IndexOf("CadBom.ParentQnty") >= 0 || pExpression.IndexOf("ItemDetl.Qnty") >= 0 ||
                        pExpression.IndexOf("CadBom.ParentJianHao") >= 0 || pExpression.IndexOf("CadBom.ParentNh") >= 0)
                        {
                            nExistAssembInfo = 1;
                        }

                        // Only exact text matches count, and an expression used by several fields
                        // is added once per field.
                        for (int i = 0; i < GxTankList.Count; i++)
                        {
                            if (pExpression == GxTankList[i].ToString())
                            {
                                GxFld.Add(GxTankList[i].ToString());
                            }
                        }

                        for (int i = 0; i < DevTankList.Count; i++)
                        {
                            if (pExpression == DevTankList[i].ToString())
                            {
                                DevFld.Add(DevTankList[i].ToString());
                            }
                        }
                    }
                }
                mReader.Close();

                // The component-mode copies are taken before ChildId is prepended to the main
                // lists; they get their own prefix below.
                m_sItemReportFldsByComponent = ItemReportFlds;
                m_sRptFromByComponent = RptFrom;
                m_sRptGroupFldsByComponent = RptGroupFlds;

                // Per-child output needs ItemDetl.ChildId as the first selected and grouped
                // column, because FillReportDetlData reads mRow["ChildId"] to detect groups.
                if (nExistCadInfo == 1 || m_nExistSumByComponent == 1)
                {
                    if (m_nExistSumByComponent == 1 || ItemReportFlds.IndexOf("ItemDetl.Code") >= 0 || ItemReportFlds.IndexOf("ItemDetl.Name") >= 0 ||
                    ItemReportFlds.IndexOf("ItemRegu.PartCode") >= 0 || ItemReportFlds.IndexOf("ItemRegu.PartName") >= 0 ||
                    ItemReportFlds.IndexOf("ItemDesc.Code") >= 0 || ItemReportFlds.IndexOf("ItemDesc.Name") >= 0)
                    {
                        ItemReportFlds = LinkStringByLinker("ItemDetl.ChildId", ItemReportFlds, ",");
                        RptGroupFlds = LinkStringByLinker("ItemDetl.ChildId", RptGroupFlds, ",");
                    }
                }

                if (m_nExistSumByComponent == 1)
                {
                    m_sItemReportFldsByComponent = LinkStringByLinker("ItemDetl.ChildId", m_sItemReportFldsByComponent, ",");
                    m_sRptGroupFldsByComponent = LinkStringByLinker("ItemDetl.ChildId", m_sRptGroupFldsByComponent, ",");
                }

                // Split rules need ContentFlds to be filled, so they are loaded last.
                GetFldSplitInfo(psFldId);

                return 1;
            }
            catch
            {
                gErrorCode = 105;
                return 0;
            }
        }

        /// <summary>
        /// Joins two pieces with a linker, leaving out the linker when either piece is empty.
        /// ('a','b',',') gives 'a,b'; ('','b') gives 'b'; ('a','') gives 'a'. The query builders
        /// rely on this to add ' and ', ' Group By ' or ' order by ' only when there is something
        /// to add.
        /// </summary>
        string LinkStringByLinker(string strObj, string strAdding, string strLinker)
        {
            string strResult = "";
            if (strObj == "")
                strResult = strAdding;
            else if (strAdding == "")
                strResult = strObj;
            else
                strResult = strObj + strLinker + strAdding;
            return strResult;
        }

        /// <summary>
        /// Prepares text for a single-quoted SQL literal by doubling quotes, so a'b becomes a''b;
        /// null becomes an empty string.
        /// </summary>
        string SqlText(string Value)
        {
            if (Value == null)
            {
                return "";
            }
            return Value.Replace("'", "''");
        }

        /// <summary>
        /// Produces report RptId for product PaperId. Returns 1 when gErrorCode is still 0 at the
        /// end, else 0. The order is fixed by shared state: RptDesc settings and tables, route
        /// separator, detail field set, component joins, BOM expansion, report number, row
        /// counters, removal of old rows, joins, content, column-condition cleanup, detail merge
        /// fields, then head field set, head values and head merge fields.
        /// </summary>
        public int SumReport(string PaperId, string RptId)
        {

            string RptNo = "";

            // Reset per run so the result reflects this call only. The part list starts empty
            // because GenDesignBom rebuilds it.
            gErrorCode = 0;
            m_nExistSumByComponent = 0;
            m_cPartList = new ArrayList();

            OleDbDataReader mReader;
            try
            {
                cmd = Cn.CreateCommand();

                //Read RptDesc Info
                cmd.CommandText="select c.SortDisp,c.SortSerial,c.SubSortDisp,c.SubSortCol,d.FldName,a.*,b.cond,b.usercond" +
                " from (((rptdesc a left join rptconddesc b on a.rptid=b.itemid) left join rptsortdisp c on a.rptid=c.rptid)" +
                " left join rptfld d on c.sortcol=d.fldid) where a.RptId='"+SqlText(RptId)+"'";
                // One row joins the report with its condition, its heading settings and the
                // FldName of the heading column. Column 0 (c.SortDisp) is null when RptSortDisp
                // has no row, and the defaults apply: with SortCol empty InsertTypeName writes
                // nothing, and SubSortDisp 2 hides sub-type headings.
                mReader=cmd.ExecuteReader();
                if(mReader.Read())
                {
                    // Cond is the report-wide condition from RptCondDesc. It becomes the base
                    // condition of the content queries.
                    TableCond=mReader["Cond"].ToString();
                    DescTab=mReader["DescTab"].ToString();
                    DetlTab=mReader["DetlTab"].ToString();
                    // The names are bracketed here so every later statement can splice them in
                    // unchanged.
                    DescTab="[" +DescTab+"]";
                    DetlTab="[" +DetlTab+"]";
                    // SerialType, ISpaceRow and RptType must parse as integers; otherwise the run
                    // ends with gErrorCode 106.
                    SerialType=int.Parse(mReader["SerialType"].ToString());
                    ISpaceRow=int.Parse(mReader["ISpaceRow"].ToString());
                    RptType=int.Parse(mReader["RptType"].ToString());
                    if(mReader.IsDBNull(0))
                    {
                        SortDisp=0;
                        SortSerial=1;
                        SubSortDisp=2;
                        SortCol="";
                        SubSortCol="";
                    }
                    else
                    {
                       SortDisp=int.Parse(mReader["SortDisp"].ToString());
                        SortSerial=int.Parse(mReader["SortSerial"].ToString());
                        SubSortDisp=int.Parse(mReader["SubSortDisp"].ToString());
                        SortCol=mReader["FldName"].ToString();
                        SubSortCol=mReader["SubSortCol"].ToString();
                    }
                }
                mReader.Close();

                //衍生报表以目标报表的描述表和明细表为数据表，表尾将利用衍生修改的数据重新生成。
                if(gAttachReportId!="")
                {
                    // For a derived report only the table names come from the target report.
                    // Types, sorting and fields remain those of RptId.
                    cmd.CommandText="select c.SortDisp,c.SortSerial,c.SubSortDisp,c.SubSortCol,d.FldName,a.*,b.cond,b.usercond" +
                    " from rptdesc a left join rptconddesc b on a.rptid=b.itemid left join rptsortdisp c on a.rptid=c.rptid" +
                    " left join rptfld d on c.sortcol=d.fldid where a.RptId='"+SqlText(gAttachReportId)+"'";
                    mReader=cmd.ExecuteReader();
                    if(mReader.Read())
                    {
                        DescTab=mReader["DescTab"].ToString();
                        DetlTab=mReader["DetlTab"].ToString();
                        DescTab="[" +DescTab+"]";
                        DetlTab="[" +DetlTab+"]";
                    }
                    mReader.Close();
                }

                // SubSortCol holds the field ID from RptSortDisp at this point. It is replaced by
                // that field's FldName so it can be used as a column name.
                if(SubSortCol!="")
                {
                    cmd.CommandText="select b.FldName from  rptsortdisp a, rptfld b where a.subsortcol=b.fldid and a.RptId='"+SqlText(RptId)+"'";
                    mReader=cmd.ExecuteReader();
                    if(mReader.Read())
                    {
                        SubSortCol=mReader["FldName"].ToString();
                    }
                    mReader.Close();
                }

            	//set route sign
                SetRptRouteFld(RptId);
            	//Read RptFld List
                GetRptFldInfo(RptId,1);
            	//Create TabConnect	
                if(m_nExistSumByComponent==1)
                {
                	// Rewrites m_sRptFromByComponent by ref into joined FROM text. It needs the
                	// table lists of the detail field set just loaded, and it must run before
                	// GenDesignBom, whose part queries use the result.
                	m_sTabConnectByComponent=GetTabConnectByComponent(ref m_sRptFromByComponent);
                }
            	//Generation Design BOM
                mProdId=PaperId;

                // Type 19 makes the BOM keep one row per occurrence, with its path.
                if(RptType==19)
                {
                	m_nIsLayerLayerExpand=1;
                }
                else
                {
                	m_nIsLayerLayerExpand=0;
                }
                
                // Expands the BOM with the product as both root and flagged item, at quantity 1. A
                // failed expansion ends the run before any report rows are touched.
                if(GenDesignBom(mProdId,PaperId,1)==0)
                {
                    return 0;
                }

                //generate the RptNo
                if (gAttachReportId == "")
                {
                    // An attached report files its number under the target report's ID, so the
                    // rows land in that report's instance.
                    RptNo = GenRptNo(mProdId, PaperId, RptId);
                }
                else
                {
                    RptNo = GenRptNo(mProdId, PaperId, gAttachReportId);
                }

                if (RptNo == "")
                {
                    return 0;
                }

                // A fresh report starts at row 0 and serial 0. An attached report continues after
                // the target's last row, and its serial continues from that row's SerialNo unless
                // SortSerial is 1.
                if(gAttachReportId=="")
                {
                	mRowNo=0;
                	mNh=0;
                }
                else
                {
                	cmd.CommandText="select MAX(RowNo) from " + DetlTab + "  where RptNo='" + RptNo + "'";
                	mReader=cmd.ExecuteReader();
                	if(mReader.Read() && (!mReader.IsDBNull(0)))
                	{
                        mRowNo=mReader.GetInt32(0);
                	}
                	else
                	{
                        mRowNo=0;
                	}
                	mReader.Close();
                	
                	if(SortSerial==1)
                	{
                		mNh=0;
                    }
                	else
                	{
	                	cmd.CommandText="select MAX(SerialNo) from " + DetlTab + "  where RptNo='" + RptNo +"' and RowNo=" + mRowNo;
	                	mReader=cmd.ExecuteReader();
	                	if(mReader.Read() && (!mReader.IsDBNull(0)))
	                	{
	                        mNh=int.Parse(mReader.GetString(0));
	                	}
	                	else
	                	{
	                        mNh=0;
	                	}
	                	mReader.Close();
	                }
                }
                	

                //Delete From The Report Content Table
                if(gAttachReportId=="")
                {
                    // Old detail rows of this report number are removed only for a fresh report.
                    // The head row is updated or inserted later by SumHeadValueQuery.
                    cmd.CommandText="Delete from " + DetlTab + "  where RptNo='" + RptNo + "'";
                    cmd.ExecuteNonQuery();
                }
                
                //获取报表内容表连接条件
                TabConnect=GetTabConnect(ref RptFrom,PaperId);

                //填充报表内容
                if(RptType==15)
                {
                	// Type 15 writes the product, then its direct children, then each component's
                	// subtree. Type 19 walks the tree level by level. All other types group
                	// content by the report's types.
                	FillProd(PaperId,RptId,RptNo,DetlTab);
                }
                else if(RptType==19)
                {
                	LayerLayerExpand(PaperId,RptId,RptNo,DetlTab,TableCond);
                }
                else
                {
                    FillReportType(PaperId,RptId,RptNo,DetlTab,TableCond);
                }
                //消除重复数据

                if(nExistColCond==1)
                {
                	// Runs only when some field has a column condition.
                	RemoveSameData(RptNo);
                }

                // Merge fields (negative QType) are applied to the detail rows now, while
                // ContentFlds still holds the detail field set.
                FillReportMergeData(PaperId,RptNo,DetlTab);

                //Read RptFld List
                GetRptFldInfo(RptId,0);
                // The GetRptFldInfo call with TFlag 0 just above replaced ContentFlds and the
                // table lists with the head field set. This step and the next merge step read that
                // set.
                SumHeadValueQuery(PaperId,RptNo);
                FillReportMergeData(PaperId,RptNo,DescTab);

                // Most steps above ignore their return values, so success is judged by gErrorCode.
                return (gErrorCode == 0) ? 1 : 0;
            }
            catch
            {
                gErrorCode = 106;
                return 0;
            }
        }

        /// <summary>
        /// Report type 15 layout: the product's own row, a spacer, its direct children grouped by
        /// report type, another spacer, then FillProdChild for each non-leaf child. In SumReport's
        /// call, TabName and DetlTab are the same table.
        /// </summary>
        void FillProd(string PaperId, string RptId, string RptNo, string TabName)
        {
            FillReportData(PaperId, RptNo, "ItemDetl.ChildId='" + SqlText(PaperId) + "'", "#", TabName);
            InsertEmptyRow(RptNo, TabName);
            // Direct children of the product are selected by ItemDetl.ItemId.
            FillReportType(PaperId, RptId, RptNo, DetlTab, "ItemDetl.ItemId='" + SqlText(PaperId) + "'");
            InsertEmptyRow(RptNo, TabName);
            FillProdChild(PaperId, RptId, RptNo, DetlTab);
        }

        /// <summary>
        /// Calls FillComponentChild for every direct child of ParentId whose ItemType is not 3, in
        /// ItemType order. Leaf children were already written by FillProd.
        /// </summary>
        void FillProdChild(string ParentId, string RptId, string RptNo, string TabName)
        {
            int ItemType = 0;
            string ChildId = "";

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            cmd.CommandText = "select childid,itemtype  from itemdetl   where itemid = '" + SqlText(ParentId) + "' order by itemtype ";
            mAdapter.SelectCommand = cmd;
            mAdapter.Fill(mDataSet, "ItemDetl");
            foreach (DataRow mRow in mDataSet.Tables["ItemDetl"].Rows)
            {
                ChildId = mRow["ChildId"].ToString();
                ItemType = int.Parse(mRow["ItemType"].ToString());
                if (ItemType != 3)
                {
                    FillComponentChild(ChildId, RptId, RptNo, DetlTab);
                }
            }
        }

        /// <summary>
        /// Writes a component's own row and a spacer, then recurses depth-first into its non-leaf
        /// children. Only after that does it write its leaf children (ItemType 3) grouped by report
        /// type, followed by a closing spacer. Sub-assemblies therefore appear before the
        /// component's own parts.
        /// </summary>
        void FillComponentChild(string PaperId, string RptId, string RptNo, string TabName)
        {
            FillReportData(PaperId, RptNo, "ItemDetl.ChildId='" + SqlText(PaperId) + "'", "#", TabName);

            InsertEmptyRow(RptNo, TabName);

            int ItemType = 0;
            string ChildId = "";
            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            cmd.CommandText = "select childid,itemtype  from itemdetl   where itemid = '" + SqlText(PaperId) + "' order by itemtype ";
            mAdapter.SelectCommand = cmd;
            mAdapter.Fill(mDataSet, "ItemDetl");
            foreach (DataRow mRow in mDataSet.Tables["ItemDetl"].Rows)
            {
                ChildId = mRow["ChildId"].ToString();
                ItemType = int.Parse(mRow["ItemType"].ToString());
                if (ItemType != 3)
                {
                    FillComponentChild(ChildId, RptId, RptNo, DetlTab);
                }
            }
            // ItemType=3 limits this pass to the component's leaf parts.
            FillReportType(PaperId, RptId, RptNo, DetlTab, "ItemDetl.ItemId='" + SqlText(PaperId) + "' and ItemType=3");
            InsertEmptyRow(RptNo, TabName);
        }

        /// <summary>
        /// Writes the content grouped by the report's top-level types: RptTypeDesc rows linked
        /// under type '0' in RptTypeRela, in DispOrder. Each is filled by FillReportSubType with
        /// RptCond plus the type's first condition. A report without types is filled once through
        /// FillReportData with TypeId '#'. Returns 0 with gErrorCode 107 on failure.
        /// </summary>
        int FillReportType(string PaperId, string RptId, string RptNo, string TabName, string RptCond)
        {

            int nRecNo = 0;
            string pTypeId = "";
            string pTypeName = "";
            string pCond = "";
            string pRptCond = "";

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet1 = new DataSet();
            DataSet mDataSet2 = new DataSet();

            try
            {
                cmd.CommandText = "select a.* from RptTypeDesc a  ,RptTypeRela b where  a.TypeId=b.ChildId and b.TypeId='0' and a.RptId='" + SqlText(RptId) + "'  order by b.DispOrder";
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet1, "RptTypeDesc");
                foreach (DataRow mRow1 in mDataSet1.Tables["RptTypeDesc"].Rows)
                {
                    nRecNo++;
                    pTypeName = mRow1["TypeName"].ToString().Replace("'", "''");
                    pTypeId = mRow1["TypeId"].ToString();

                    pCond = "";
                    // Only the first condition row of the type is used. A type without one adds
                    // nothing to RptCond.
                    cmd.CommandText = "select c.Cond from  rptconddesc c   where  c.ItemId='" + pTypeId + "'";
                    mAdapter.SelectCommand = cmd;
                    // The second DataSet is reused for every type, so it is cleared before each
                    // fill.
                    mDataSet2.Clear();
                    mAdapter.Fill(mDataSet2, "RptTypeDesc2");
                    foreach (DataRow mRow2 in mDataSet2.Tables["RptTypeDesc2"].Rows)
                    {
                        pCond = mRow2["Cond"].ToString();
                        break;
                    }

                    // RptCond A and type condition B give 'A and B'; if either is empty it drops
                    // out.
                    pRptCond = LinkStringByLinker(RptCond, pCond, " and ");
                    FillReportSubType(PaperId, RptNo, pRptCond, pTypeId, pTypeName, TabName);
                }

                if (nRecNo == 0)
                {
                    FillReportData(PaperId, RptNo, RptCond, "#", TabName);
                }
                return 1;
            }
            catch
            {
                gErrorCode = 107;
                return 0;
            }
        }


        /// <summary>
        /// Writes one type: its heading, then each sub-type's heading and rows, then the subtotals.
        /// Subtotal fields have flag set and QType above 100. Their values are reset before each
        /// block; when the heading is a separate row (SortDisp or SubSortDisp 0), they are written
        /// into that heading row and reset again. Returns 0 with gErrorCode 206 on failure.
        /// </summary>
        int FillReportSubType(string PaperId, string RptNo, string RptCond, string TypeId, string TypeName, string TabName)
        {

            int nRecNo = 0;
            string pTypeId = "";
            string pTypeName = "";
            string pCond = "";
            string pRptCond = "";
            
            CDItem cFldObj;
            
            int ic;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet1 = new DataSet();
            DataSet mDataSet2 = new DataSet();

            // With SortSerial 1, numbering restarts at every type.
            if (SortSerial == 1)
            {
                mNh = 0;
            }
            ColTypeName = "";
            int rowReporttypeStart = mRowNo;
            int rowReportsubtypeStart;

            try
            {
                InsertTypeName(RptNo, TypeName, TabName);

                // Row number of the type heading. When no heading row was written, it is the last
                // row before the type.
                rowReporttypeStart = mRowNo;

                for (ic = 0; ic < ContentFlds.mCol.Count; ic++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[ic];
                    // Only fields with flag set and QType above 100 carry type subtotals.
                    if (cFldObj.flag != 0 && cFldObj.QType > 100)
                    {
                        cFldObj.SGValue = 0;
                    }
                }
                // Sub-types are this type's children in RptTypeRela, in DispOrder; this query has
                // no RptId filter.
                cmd.CommandText = "select a.* from RptTypeDesc a  ,RptTypeRela b where  a.TypeId=b.ChildId and b.TypeId='" + TypeId + "'  order by b.DispOrder";
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet1, "RptTypeDesc");
                foreach (DataRow mRow1 in mDataSet1.Tables["RptTypeDesc"].Rows)
                {
                    nRecNo++;
                    pTypeName = mRow1["TypeName"].ToString().Replace("'", "''");
                    pTypeId = mRow1["TypeId"].ToString();

                    pCond = "";
                    cmd.CommandText = "select c.Cond from  rptconddesc c   where  c.ItemId='" + pTypeId + "'";
                    mAdapter.SelectCommand = cmd;
                    mDataSet2.Clear();
                    mAdapter.Fill(mDataSet2, "RptTypeDesc2");
                    foreach (DataRow mRow2 in mDataSet2.Tables["RptTypeDesc2"].Rows)
                    {
                        pCond = mRow2["Cond"].ToString();
                        break;
                    }

                    pRptCond = LinkStringByLinker(RptCond, pCond, " and ");

                    SubColTypeName = "";
                    InsertSubTypeName(RptNo, pTypeName, TabName);

                    // Sub-type subtotals are later written into this row.
                    rowReportsubtypeStart = mRowNo;

                    for (ic = 0; ic < ContentFlds.mCol.Count; ic++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[ic];
                        if (cFldObj.flag != 0 && cFldObj.QType > 100)
                        {
                            cFldObj.SGSubValue = 0;
                        }
                    }

                    // Rows of a sub-type are fetched with the combined condition and tagged with
                    // the type's TypeId.
                    FillReportData(PaperId, RptNo, pRptCond, TypeId, TabName);
                    if (SubSortDisp == 0)
                    {
                        for (ic = 0; ic < ContentFlds.mCol.Count; ic++)
                        {
                            cFldObj = (CDItem)ContentFlds.mCol[ic];
                            if (cFldObj.flag != 0 && cFldObj.QType > 100)
                            {
                                // Writes the value collected through the SetSGSubValue calls of
                                // the rows just written into the sub-type heading row, then resets
                                // it.
                                cmd.CommandText = "Update " + TabName + " Set " + cFldObj.FldName + "=" + cFldObj.SGSubValue + " where RptNo='" + RptNo + "' and RowNo=" + rowReportsubtypeStart;
                                cmd.ExecuteNonQuery();
                                cFldObj.SGSubValue = 0;
                            }
                        }
                    }
                }
                // A type without sub-types is filled directly with its own condition.
                if (nRecNo == 0)
                {
                    FillReportData(PaperId, RptNo, RptCond, TypeId, TabName);
                }
                if (SortDisp == 0)
                {
                    for (ic = 0; ic < ContentFlds.mCol.Count; ic++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[ic];
                        if (cFldObj.flag != 0 && cFldObj.QType > 100)
                        {
                            // Same as for sub-types: the values collected through SetSGValue go
                            // into the type heading row.
                            cmd.CommandText = "Update " + TabName + " Set " + cFldObj.FldName + "=" + cFldObj.SGValue + " where RptNo='" + RptNo + "' and RowNo=" + rowReporttypeStart;
                            cmd.ExecuteNonQuery();
                            cFldObj.SGValue = 0;
                        }
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 206;
                return 0;
            }
        }

        /// <summary>
        /// Chooses how rows are written. Per-child rows (FillReportDetlData) are used when
        /// component-summed fields exist, or when CAD tables are used together with an item code or
        /// name column. Otherwise FillReportSumData writes one row per result. Returns 0 with
        /// gErrorCode 207 only if the choice itself throws.
        /// </summary>
        int FillReportData(string PaperId, string RptNo, string RptCond, string TypeId, string TabName)
        {
            try
            {
                if (m_nExistSumByComponent == 1)
                {
                    // 含有构件工时，汇总工时
                    FillReportDetlData(PaperId, RptNo, RptCond, TypeId, TabName);
                }
                else if (nExistCadInfo == 1)
                {
                    if (ItemReportFlds.IndexOf("ItemDetl.Code") >= 0 || ItemReportFlds.IndexOf("ItemDetl.Name") >= 0 ||
                    ItemReportFlds.IndexOf("ItemRegu.PartCode") >= 0 || ItemReportFlds.IndexOf("ItemRegu.PartName") >= 0 || ItemReportFlds.IndexOf("ItemDesc.Code") >= 0 || ItemReportFlds.IndexOf("ItemDesc.Name") >= 0)
                    {
                        FillReportDetlData(PaperId, RptNo, RptCond, TypeId, TabName);
                    }
                    else
                    {
                        FillReportSumData(PaperId, RptNo, RptCond, TypeId, TabName);
                    }
                }
                else
                {
                    FillReportSumData(PaperId, RptNo, RptCond, TypeId, TabName);
                }

                return 1;
            }
            catch
            {
                gErrorCode = 207;
                return 0;
            }
        }


        /// <summary>
        /// Runs the detail query and writes rows grouped by ChildId. For type 8, all result rows of
        /// one child are merged into a single row. Otherwise a child's first row starts a group
        /// (new serial, SRowNo 0), and later rows of the same child become continuation rows with
        /// an empty serial and SRowNo pointing at the group's first row. Column-condition fields
        /// are then filled by FillColData. Returns 0 with gErrorCode 108 on failure.
        /// </summary>
        int FillReportDetlData(string PaperId, string RptNo, string RptCond, string TypeId, string TabName)
        {
            string pCmd = "";
            string ChildId = "";
            string ChildIdx = "";
            string pChild = "";
            string pCmd2 = "";
            int nChildNo = 0;
            int nGroupRowNo = 0;
            int nIsColCond = 0;
            int nComponentFld = 0;
            double pComponentValue = 0;
            string SortColAfter = "";

            CDItem cFldObj;
            int nContentFlds;


            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            try
            {

                // No selected fields means nothing to write, reported as success.
                if (ItemReportFlds == "")
                {		//没有报表内容要求
                    return 1;
                }
                
                //build sql command, and fill into temp table
                //choose list in report head
                pCmd = "select distinct " + ItemReportFlds + " from " + RptFrom + " where " + TabConnect;
                // Query shape: select distinct fields from joined tables where joins [and RptCond]
                // [Group By ...] [order by ...]. Groups are detected by ChildId changing between
                // consecutive rows, so a child whose rows are not adjacent starts a new group each
                // time it reappears.
                pCmd = LinkStringByLinker(pCmd, RptCond, " and ");

                if (nExistSumInfo == 1)
                {
                    pCmd = LinkStringByLinker(pCmd, RptGroupFlds, " Group By ");
                }

                pCmd = LinkStringByLinker(pCmd, RptOrderFlds, " order by ");

                cmd.CommandText = pCmd;
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ReportData");
                foreach (DataRow mRow in mDataSet.Tables["ReportData"].Rows)
                {
                    // ChildId is the ItemDetl.ChildId column that GetRptFldInfo put first in the
                    // select list.
                    ChildId = mRow["ChildId"].ToString();
                   
                    // Type 8: values are collected in ContentFlds and written only when the child
                    // changes, plus once more after the loop.
                    if (RptType == 8)
                    {
                        if (ChildIdx != ChildId)
                        {
                            // nChildNo becomes 1 once anything has been collected, so the very
                            // first row writes nothing. The pending row belongs to the previous
                            // child, ChildIdx.
                            if (nChildNo == 1)
                            {
                                nGroupRowNo = 0;
                                mNh++;
                                pChild = mNh.ToString();
                                if (ISpaceRow == 1)
                                {
                                    InsertEmptyRow(RptNo, TabName);
                                }
                                mRowNo++;
                                pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag  ";
                                // The merged row stores the previous child's ID in PaperId and has
                                // SRowNo 0, since it is its own group.
                                pCmd2 = "  VALUES('" + RptNo + "'," + mRowNo + ",'" + pChild + "'," + nGroupRowNo + ",'" + ChildIdx + "','" + TypeId + "',1";
                                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                                {
                                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                                    // Only fields holding a value are written, and Value is
                                    // spliced in without quote doubling.
                                    if (cFldObj.flag != 0 && cFldObj.Value != "")
                                    {
                                        //Add db column name to insert command
                                        pCmd = pCmd + "," + cFldObj.FldName;
                                        //Add db column value to insert command
                                        if (cFldObj.nType == 1)
                                        {
                                            pCmd2 = pCmd2 + "," + int.Parse(cFldObj.Value);
                                        }
                                        else if (cFldObj.nType == 2)
                                        {
                                            pCmd2 = pCmd2 + "," + double.Parse(cFldObj.Value);
                                        }
                                        else
                                        {
                                            pCmd2 = pCmd2 + ",'" + cFldObj.Value + "'";
                                        }
                                    }
                                }
                                if (ColTypeName != "")
                                {
                                    pCmd = pCmd + "," + SortCol;
                                    pCmd2 = pCmd2 + ",'" + ColTypeName + "'";
                                    ColTypeName = "";
                                }
                                if (SubColTypeName != "")
                                {
                                    pCmd = pCmd + "," + SubSortCol;
                                    pCmd2 = pCmd2 + ",'" + SubColTypeName + "'";
                                    SubColTypeName = "";
                                }

                                pCmd = pCmd + ")";
                                pCmd2 = pCmd2 + ")";
                                pCmd = pCmd + pCmd2;
                                cmd.CommandText = pCmd;
                                cmd.ExecuteNonQuery();
                                // Clears the collected values before the next child is gathered.
                                ContentFlds.Init();
                            }

                            // The first row of a child sets every flagged field that is not null.
                            for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                            {
                                cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                                if (cFldObj.flag != 0 && !mRow.IsNull(cFldObj.FldName))
                                {
                                    ContentFlds.SetValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                }
                            }
                        }
                        else
                        {
                            // Later rows of the same child extend non-empty output fields (PType
                            // and OutCol non-zero): first the separator Seps, if the field already
                            // holds a value, then the new value. For values Cut and then Weld, the
                            // calls are SetValue(Cut), then SetMValue(Seps) and SetMValue(Weld).
                            for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                            {
                                cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                                if (cFldObj.flag != 0 && cFldObj.PType != 0 && cFldObj.OutCol != 0 && !mRow.IsNull(cFldObj.FldName) && mRow[cFldObj.FldName].ToString() != "")
                                {
                                    if (cFldObj.Value != "")
                                    {
                                        ContentFlds.SetMValue(cFldObj.FldName, cFldObj.Seps);
                                    }
                                    ContentFlds.SetMValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                }
                            }
                        }
                        nChildNo = 1;
                    }
                    else
                    {
                        // With RptType 12 every row starts a new group, even for the same child.
                        if ((ChildIdx != ChildId) || (RptType == 12))
                        {
                            nChildNo = 0;
                            mNh++;
                            pChild = mNh.ToString();
                            if (ISpaceRow == 1)
                            {
                                InsertEmptyRow(RptNo, TabName);
                            }
                        }
                        else
                        {
                            // Continuation row: no serial, and SRowNo is the RowNo of the group's
                            // first row. If a child's first row is RowNo 10, its following rows
                            // carry SRowNo 10.
                            nChildNo = nGroupRowNo;
                            pChild = "";
                        }
                        mRowNo++;
                        pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag  ";
                        pCmd2 = "  VALUES('" + RptNo + "'," + mRowNo + ",'" + pChild + "'," + nChildNo + ",'" + ChildId + "','" + TypeId + "',1";
                        // nGroupRowNo records this row as the head that the following rows of the
                        // group point to.
                        if ((ChildIdx != ChildId) || (RptType == 12))
                        {
                            nGroupRowNo = mRowNo;
                            nIsColCond = 0;
                            nComponentFld = 0;
                            nContentFlds = 0;

                            // A group's first row writes every flagged field with a value.
                            // Component fields take their value from this child's CPart by
                            // ordinal: the n-th component field in ContentFlds order reads
                            // attribute n, the same order QueryPartPlanData filled them in.
                            for (int i = 0; i < ContentFlds.mCol.Count; i++)
                            {
                                cFldObj = (CDItem)ContentFlds.mCol[i];
                                if (cFldObj.flag != 0)
                                {
                                    // Component fields are always written. A part without values
                                    // gives 0 through GetPartPlanAttr.
                                    if (cFldObj.nSumByComponent == 1)
                                    {
                                        nComponentFld++;
                                    }
                                    else
                                    {
                                        if (mRow.IsNull(cFldObj.FldName))
                                        {
                                            continue;
                                        }
                                        SortColAfter = mRow[cFldObj.FldName].ToString();
                                        if (SortColAfter == "")
                                        {
                                            continue;
                                        }
                                    }
                                    nContentFlds++;
                                    pCmd = pCmd + "," + cFldObj.FldName;
                                    // nType 1 is written as an integer, 2 as a double, anything
                                    // else as a quoted string. Fields with QType above 100 also
                                    // feed the subtotal values.
                                    if (cFldObj.nType == 1)
                                    {
                                        if (cFldObj.nSumByComponent == 1)
                                        {
                                            pComponentValue = GetPartPlanAttr(ChildId, nComponentFld);
                                            // The cast truncates: 7.9 becomes 7.
                                            pCmd2 = pCmd2 + "," + (int)pComponentValue;
                                            if (cFldObj.QType > 100)
                                            {
                                                ContentFlds.SetSGValueD(cFldObj.FldName, pComponentValue);
                                                ContentFlds.SetSGSubValueD(cFldObj.FldName, pComponentValue);
                                            }
                                        }
                                        else
                                        {
                                            pCmd2 = pCmd2 + "," + int.Parse(SortColAfter);
                                            if (cFldObj.QType > 100)
                                            {
                                                ContentFlds.SetSGValue(cFldObj.FldName, SortColAfter);
                                                ContentFlds.SetSGSubValue(cFldObj.FldName, SortColAfter);
                                            }
                                        }
                                    }
                                    else if (cFldObj.nType == 2)
                                    {
                                        if (cFldObj.nSumByComponent == 1)
                                        {
                                            pComponentValue = GetPartPlanAttr(ChildId, nComponentFld);
                                            pCmd2 = pCmd2 + "," + pComponentValue;
                                            if (cFldObj.QType > 100)
                                            {
                                                ContentFlds.SetSGValueD(cFldObj.FldName, pComponentValue);
                                                ContentFlds.SetSGSubValueD(cFldObj.FldName, pComponentValue);
                                            }
                                        }
                                        else
                                        {
                                            pCmd2 = pCmd2 + "," + double.Parse(SortColAfter);
                                            if (cFldObj.QType > 100)
                                            {
                                                ContentFlds.SetSGValue(cFldObj.FldName, SortColAfter);
                                                ContentFlds.SetSGSubValue(cFldObj.FldName, SortColAfter);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        pCmd2 = pCmd2 + ",'" + SortColAfter.Replace("'", "''") + "'";
                                    }
                                }
                            }
                            // A pending type heading (SortDisp not 0) goes into the first data row
                            // after it and is then cleared; sub-type headings work the same way.
                            if (ColTypeName != "")
                            {
                                pCmd = pCmd + "," + SortCol;
                                pCmd2 = pCmd2 + ",'" + ColTypeName + "'";
                                ColTypeName = "";
                            }
                            if (SubColTypeName != "")
                            {
                                pCmd = pCmd + "," + SubSortCol;
                                pCmd2 = pCmd2 + ",'" + SubColTypeName + "'";
                                SubColTypeName = "";
                            }
                        }//end if (ChildIdx!=ChildId )
                        else
                        {
                            // Continuation row: if any field uses parent columns, only those
                            // columns are written, since they are what differs between occurrences
                            // of one child.
                            nIsColCond = 0;
                            SortColAfter = "";
                            for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                            {
                                cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                                if (cFldObj.Expression.IndexOf("CadBom.ParentCode") >= 0 || cFldObj.Expression.IndexOf("CadBom.ParentName") >= 0 ||
                                cFldObj.Expression.IndexOf("CadBom.ParentQnty") >= 0 || cFldObj.Expression.IndexOf("ItemDetl.Qnty") >= 0 ||
                                cFldObj.Expression.IndexOf("CadBom.ParentJianHao") >= 0 || cFldObj.Expression.IndexOf("CadBom.ParentNh") >= 0)
                                {
                                    // GetColName maps the expression to the column name it was
                                    // selected under.
                                    SortColAfter = ContentFlds.GetColName(cFldObj.Expression);
                                    if (SortColAfter != "" && !mRow.IsNull(SortColAfter) && mRow[SortColAfter].ToString() != "")
                                    {
                                        pCmd = pCmd + "," + SortColAfter;
                                        if (cFldObj.nType == 1)
                                        {
                                            pCmd2 = pCmd2 + "," + int.Parse(mRow[SortColAfter].ToString().Replace("'", "''"));
                                        }
                                        else if (cFldObj.nType == 2)
                                        {
                                            pCmd2 = pCmd2 + "," + double.Parse(mRow[SortColAfter].ToString().Replace("'", "''"));
                                        }
                                        else
                                        {
                                            pCmd2 = pCmd2 + ",'" + mRow[SortColAfter].ToString().Replace("'", "''") + "'";
                                        }
                                        nIsColCond = 1;
                                    }
                                }
                            }
                            // Otherwise the row carries fields with a non-zero PType and sum
                            // fields, or every field when some column condition exists. Parent
                            // code, name, item number and Nh fields are left out. Per-parent
                            // quantity fields only feed the subtotals and are not written.
                            if (nIsColCond == 0)
                            {
                                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                                {
                                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                                    if (cFldObj.flag != 0 && cFldObj.nSumByComponent != 1)
                                    {
                                        if (cFldObj.PType != 0 || nExistColCond != 0 || cFldObj.QType == 2 || cFldObj.QType == 102)
                                        {
                                            if (cFldObj.Expression.IndexOf("CadBom.ParentCode") < 0 && cFldObj.Expression.IndexOf("CadBom.ParentName") < 0 &&
                                                cFldObj.Expression.IndexOf("CadBom.ParentJianHao") < 0 && cFldObj.Expression.IndexOf("CadBom.ParentNh") < 0)
                                            {
                                                if (cFldObj.Expression.IndexOf("CadBom.ParentQnty") >= 0 || cFldObj.Expression.IndexOf("ItemDetl.Qnty") >= 0)
                                                {
                                                    if (cFldObj.QType > 100)
                                                    {
                                                        ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                        ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                    }
                                                }
                                                else if (!mRow.IsNull(cFldObj.FldName) && mRow[cFldObj.FldName].ToString() != "")
                                                {
                                                    pCmd = pCmd + "," + cFldObj.FldName;
                                                    if (cFldObj.nType == 1)
                                                    {
                                                        pCmd2 = pCmd2 + "," + int.Parse(mRow[cFldObj.FldName].ToString());
                                                        if (cFldObj.QType > 100)
                                                        {
                                                            ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                            ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                        }
                                                    }
                                                    else if (cFldObj.nType == 2)
                                                    {
                                                        pCmd2 = pCmd2 + "," + double.Parse(mRow[cFldObj.FldName].ToString());
                                                        if (cFldObj.QType > 100)
                                                        {
                                                            ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                            ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                        }
                                                    }
                                                    else
                                                    {
                                                        pCmd2 = pCmd2 + ",'" + mRow[cFldObj.FldName].ToString().Replace("'", "''") + "'";
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }

                        pCmd = pCmd + ")";
                        pCmd2 = pCmd2 + ")";
                        pCmd = pCmd + pCmd2;
                        cmd.CommandText = pCmd;

                        cmd.ExecuteNonQuery();
                    }
                    // Remembers this row's child for the group-change test on the next row.
                    ChildIdx = ChildId;
                } //end foreach
                // Writes the last collected type-8 child, which the loop itself never reaches.
                if (RptType == 8 && nChildNo == 1)
                {
                    nGroupRowNo = 0;
                    mNh++;
                    pChild = mNh.ToString();
                    if (ISpaceRow == 1)
                    {
                        InsertEmptyRow(RptNo, TabName);
                    }
                    mRowNo++;
                    pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId ,TypeId ";
                    pCmd2 = "  VALUES('" + RptNo + "'," + mRowNo + ",'" + pChild + "'," + nGroupRowNo + ",'" + ChildIdx + "','" + TypeId + "'";
                    for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                        if (cFldObj.flag != 0 && cFldObj.Value != "")
                        {
                            pCmd = pCmd + "," + cFldObj.FldName;
                            if (cFldObj.nType == 1)
                                pCmd2 = pCmd2 + "," + int.Parse(cFldObj.Value);
                            else if (cFldObj.nType == 2)
                                pCmd2 = pCmd2 + "," + double.Parse(cFldObj.Value);
                            else
                                pCmd2 = pCmd2 + ",'" + cFldObj.Value + "'";
                        }
                    }
                    if (ColTypeName != "")
                    {
                        pCmd = pCmd + "," + SortCol;
                        pCmd2 = pCmd2 + ",'" + ColTypeName + "'";
                        ColTypeName = "";
                    }
                    if (SubColTypeName != "")
                    {
                        pCmd = pCmd + "," + SubSortCol;
                        pCmd2 = pCmd2 + ",'" + SubColTypeName + "'";
                        SubColTypeName = "";
                    }

                    pCmd = pCmd + ")";
                    pCmd2 = pCmd2 + ")";
                    pCmd = pCmd + pCmd2;
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                    ContentFlds.Init();
                }

                // Each column-condition field is filled into the rows just written by one extra
                // query.
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.Cond != "")
                    {
                        FillColData(TabConnect, RptNo, RptCond, cFldObj, TabName);
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 108;
                return 0;
            }
        }


        /// <summary>
        /// Writes one detail row per result row of the report query, each with its own serial,
        /// PaperId '#' and SRowNo 0. Used when rows are not tied to single child items. Subtotal
        /// fields (QType above 100) feed the type totals, and column-condition fields are filled
        /// afterwards by FillColData. Returns 0 with gErrorCode 109 on failure.
        /// </summary>
        int FillReportSumData(string PaperId, string RptNo, string RptCond, string TypeId, string TabName)
        {
            string pCmd = "";
            string pCmd2 = ""; 
            string pChild = "";
            int nContentFlds = 0;
            int nFldCount = 0;
            int nChildNo = 0;
            CDItem cFldObj;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            //build sql command, and fill into temp table
            //choose list in report head
            try
            {
                if (ItemReportFlds == "")
                {		//没有报表内容要求
                    return 1;
                }
                pCmd = "select distinct " + ItemReportFlds + " from " + RptFrom + " where " + TabConnect;
                pCmd = LinkStringByLinker(pCmd, RptCond, " and ");

                if (nExistSumInfo == 1)
                {
                    pCmd = LinkStringByLinker(pCmd, RptGroupFlds, " Group By ");
                }

                pCmd = LinkStringByLinker(pCmd, RptOrderFlds, " order by ");

                cmd.CommandText = pCmd;
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ReportData");
                foreach (DataRow mRow in mDataSet.Tables["ReportData"].Rows)
                {
                    mNh++;
                    pChild = mNh.ToString();
                   
                    if (ISpaceRow == 1)
                    {
                        InsertEmptyRow(RptNo, TabName);
                    }
                    mRowNo++;
                    pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag  ";
                    // nChildNo stays 0 here, so every row is a group head.
                    pCmd2 = "  VALUES('" + RptNo + "'," + mRowNo + ",'" + pChild + "'," + nChildNo + ",'#','" + TypeId + "',1";
                    for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                        // Null or empty values are left out of the insert, so those columns keep
                        // their table defaults.
                        if (cFldObj.flag != 0 && !mRow.IsNull(cFldObj.FldName) && mRow[cFldObj.FldName].ToString() != "")
                        {
                            nFldCount++;
                            pCmd = pCmd + "," + cFldObj.FldName;
                            if (cFldObj.nType == 1)
                            {
                                pCmd2 = pCmd2 + "," + int.Parse(mRow[cFldObj.FldName].ToString());
                                if (cFldObj.QType > 100)
                                {
                                    ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                    ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                }
                            }
                            else if (cFldObj.nType == 2)
                            {
                                pCmd2 = pCmd2 + "," + double.Parse(mRow[cFldObj.FldName].ToString());
                                if (cFldObj.QType > 100)
                                {
                                    ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                    ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                }
                            }
                            else
                            {
                                pCmd2 = pCmd2 + ",'" + mRow[cFldObj.FldName].ToString().Replace("'", "''") + "'";
                            }
                        }
                    }
                    if (ColTypeName != "")
                    {
                        pCmd = pCmd + "," + SortCol;
                        pCmd2 = pCmd2 + ",'" + ColTypeName + "'";
                        ColTypeName = "";
                    }
                    if (SubColTypeName != "")
                    {
                        pCmd = pCmd + "," + SubSortCol;
                        pCmd2 = pCmd2 + ",'" + SubColTypeName + "'";
                        SubColTypeName = "";
                    }

                    pCmd = pCmd + ")";
                    pCmd2 = pCmd2 + ")";
                    pCmd = pCmd + pCmd2;
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                }
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.Cond != "")
                    {
                        FillColData(TabConnect, RptNo, RptCond, cFldObj, TabName);
                    }
                }

                return 1;
            }
            catch
            {
                gErrorCode = 109;
                return 0;
            }
        }


        /// <summary>
        /// Adds a spacer row (SRowNo -2, PaperId and TypeId '#') after the current last row. While
        /// mRowNo is 0 nothing is written and 0 is returned, so a run starting at row 0 cannot
        /// begin with a spacer. Returns 1 after writing, 0 with gErrorCode 110 on failure.
        /// </summary>
        int InsertEmptyRow(string RptNo, string TabName)
        {
            string ChildId = "";
            string pCmd = "";
            string pCmd2 = "";

            if (mRowNo == 0)
            {
                return 0;
            }
            try
            {
                mRowNo++;
                // SerialNo is empty, and NewFlag is 1 like every row written in a run.
                pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag)  " +
                    "  VALUES('" + RptNo + "'," + mRowNo + ",'" + ChildId + "',-2,'#','#',1)";
                pCmd2 += pCmd;
                cmd.CommandText = pCmd2;
                cmd.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                gErrorCode = 110;
                return 0;
            }
        }

        /// <summary>
        /// Shows a type heading according to SortDisp. 2 shows nothing (returns 2). 3 inserts only
        /// a spacer (returns 3). An empty SortCol shows nothing (returns -1). 0 inserts a heading
        /// row with SRowNo -1 and the name in the SortCol column. Any other value leaves the name
        /// in ColTypeName for the next data row. The last two return 1. Callers pass TypeName with
        /// quotes already doubled.
        /// </summary>
        int InsertTypeName(string RptNo, string TypeName, string TabName)
        {
            string ChildId = "";
            string pCmd = "";
            string pCmd2 = "";

            if (SortDisp == 2)
            {
                return 2;
            }
            if (SortDisp == 3)
            {
                InsertEmptyRow(RptNo, TabName);
                return 3;
            }

            if (SortCol == "")
            {
                return -1;
            }

            try
            {
                if (SortDisp == 0)
                {
                    if (ISpaceRow == 1)
                    {
                        InsertEmptyRow(RptNo, TabName);
                    }
                    mRowNo++;
                    pCmd2 = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag," + SortCol + ")  " +
                        "  VALUES('" + RptNo + "'," + mRowNo + ",'" + ChildId + "',-1,'#','#',1,'" + TypeName + "')";
                    pCmd = pCmd + pCmd2;
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    ColTypeName = TypeName;
                }
                return 1;
            }
            catch
            {
                gErrorCode = 111;
                return 0;
            }
        }

        /// <summary>
        /// Same as InsertTypeName for sub-types, driven by SubSortDisp and SubSortCol and keeping
        /// pending names in SubColTypeName. Failures set gErrorCode 112.
        /// </summary>
        int InsertSubTypeName(string RptNo, string TypeName, string TabName)
        {
            string ChildId = "";
            string pCmd = "";
            string pCmd2 = "";

            if (SubSortDisp == 2)
            {
                return 2;
            }
            if (SubSortDisp == 3)
            {
                InsertEmptyRow(RptNo, TabName);
                return 3;
            }

            if (SubSortCol == "")
            {
                return -1;
            }

            try
            {
                if (SubSortDisp == 0)
                {
                    if (ISpaceRow == 1)
                    {
                        InsertEmptyRow(RptNo, TabName);
                    }
                    mRowNo++;
                    pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag," + SubSortCol + ")  " +
                        "  VALUES('" + RptNo + "'," + mRowNo + ",'" + ChildId + "',-1,'#','#',1,'" + TypeName + "')";
                    pCmd = pCmd + pCmd2;
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    SubColTypeName = TypeName;
                }
                return 1;
            }
            catch
            {
                gErrorCode = 112;
                return 0;
            }
        }


        /// <summary>
        /// Writes one row with the code and name of item PaperId when the field list has columns
        /// for ItemDetl.Code or ItemDetl.Name. Only the first ItemDetl row found is used, because
        /// the loop breaks after one insert. Returns 0 when neither column exists, 1 on success, 0
        /// with gErrorCode 113 on failure.
        /// </summary>
        int InsertItemInfo(string PaperId, string RptNo, string TabName)
        {
            string pCmd = "";
            string pCmd2 = "";
            string ChildId = "";

            string ItemCode = "";
            string ItemName = "";

            string pCmd3 = "";
            string pCmd4 = "";

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            // GetColName gives the report column selected for each expression, or an empty string
            // when there is none.
            ItemCode = ContentFlds.GetColName("ItemDetl.Code");
            ItemName = ContentFlds.GetColName("ItemDetl.Name");

            if (ItemCode == "" && ItemName == "")
            {
                return 0;
            }

            try
            {
                pCmd = "select distinct ChildId";
                if (ItemCode != "")
                {
                    pCmd = pCmd + ",Code";
                }
                if (ItemName != "")
                {
                    pCmd = pCmd + ",Name";
                }
                pCmd = pCmd + " from ItemDetl where ChildId='" + PaperId + "'";
                cmd.CommandText = pCmd;
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ItemDetl");
                foreach (DataRow mRow in mDataSet.Tables["ItemDetl"].Rows)
                {
                    mNh++;
                    pCmd3 = mNh.ToString();
                    mRowNo++;
                    pCmd2 = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag  ";
                    pCmd4 = "  VALUES('" + RptNo + "'," + mRowNo + ",'" + pCmd3 + "'," + 0 + ",'" + PaperId + "','#',1";
                    ChildId = mRow["ChildId"].ToString();

                    if (ItemCode != "")
                    {
                        pCmd2 = pCmd2 + "," + ItemCode;
                        pCmd4 = pCmd4 + ",'" + mRow["Code"].ToString().Replace("'", "''") + "'";
                    }

                    if (ItemName != "")
                    {
                        pCmd2 = pCmd2 + "," + ItemName;
                        pCmd4 = pCmd4 + ",'" + mRow["Name"].ToString().Replace("'", "''") + "'";

                    }

                    pCmd2 = pCmd2 + ")";
                    pCmd4 = pCmd4 + ")";
                    pCmd2 = pCmd2 + pCmd4;
                    cmd.CommandText = pCmd2;
                    cmd.ExecuteNonQuery();
                    break;
                }
                return 1;
            }
            catch
            {
                gErrorCode = 113;
                return 0;
            }
        }


        /// <summary>
        /// Computes each head field that has an expression and a QType of at least 1 with its own
        /// query, then inserts the head row or updates the existing one for RptNo. Each field's
        /// tables are reloaded by GetRptHeadFldInfo and joined by GetTabConnect, so RptFrom and the
        /// table lists are overwritten field by field. Returns 0 with gErrorCode 114 on failure.
        /// </summary>
        int SumHeadValueQuery(string PaperId, string RptNo)
        {
            int nExistHead = 0;
            string pCmd = "";
            string pCmd2 = "";
            string RptCond = "";
            string pTabConnect = "";

            string pExpression = "";
            string pFldName = null;
            int nSumRec = 0;

            int nContentFlds = 0;

            CDItem cFldObj;
            OleDbDataReader mReader;

            try
            {
                //初始化报表头数据
                cmd.CommandText = "select RptNo from " + DescTab + "  where RptNo='" + RptNo + "'";
                mReader = cmd.ExecuteReader();
                if (mReader.Read())
                {
                    nExistHead = 1;	//表示已经存在，应该为update.
                }
                mReader.Close();
                
                // Only the first row of each field's query is used. A null or missing result
                // leaves the field's Value as it was.
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.Expression != "" && cFldObj.QType >= 1)
                    {
                        RptFrom = "";
                        RptCond = "";
                        //fill rpt table list
                        GetRptHeadFldInfo(cFldObj.FldId, cFldObj.Expression);
                        pFldName = cFldObj.FldName;

                        pExpression = cFldObj.Expression + " as " + pFldName;
                        // GetTabConnect replaces RptFrom with the joined FROM text for this field.
                        pTabConnect = GetTabConnect(ref RptFrom, PaperId);

                        //set head condition
                        if (cFldObj.QType == 1 || cFldObj.QType == 101)
                        {
                            // Grouping fields (QType 1 or 101) are limited to the product itself:
                            // through CadBom when ItemRegu is involved, otherwise the product's
                            // own ItemDetl row. Other query types run over every row the BOM joins
                            // select, such as a sum over all parts.
                            if (RptFrom.IndexOf("ItemRegu") >= 0)
                            {
                                RptCond = "ItemRegu.ItemId In(select CadBom.ChildId from CadBom where CadBom.BomId='" + SqlText(PaperId) + "')";
                            }
                            else
                            {
                                RptCond = "ItemDetl.ChildId='" + SqlText(PaperId) + "'";
                            }
                        }

                        // A field's own column condition narrows its query further.
                        RptCond = LinkStringByLinker(RptCond, cFldObj.Cond, " and ");

                        pCmd = "select distinct " + pExpression + " from " + RptFrom + " where " + pTabConnect;
                        pCmd = LinkStringByLinker(pCmd, RptCond, " and ");

                        cmd.CommandText = pCmd;
                        mReader = cmd.ExecuteReader();
                        if (mReader.Read() && !mReader.IsDBNull(0))
                        {
                            ContentFlds.SetValue(pFldName, mReader[pFldName].ToString());
                        }
                        mReader.Close();
                    }
                }
                
                // New head row: only flagged fields with a value are inserted.
                if (nExistHead == 0)
                {
                    pCmd = "INSERT INTO " + DescTab + "( RptNo,NewFlag  ";
                    pCmd2 = "  VALUES('" + RptNo + "',1";
                    for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                        if (cFldObj.Expression != "" && cFldObj.QType >= 1 && cFldObj.flag != 0 && cFldObj.Value != "")
                        {
                            nSumRec++;
                            pCmd = pCmd + "," + cFldObj.FldName;
                            if (cFldObj.nType == 1)
                            {
                                pCmd2 = pCmd2 + "," + int.Parse(cFldObj.Value);
                            }
                            else if (cFldObj.nType == 2)
                            {
                                pCmd2 = pCmd2 + "," + double.Parse(cFldObj.Value);
                            }
                            else
                            {
                                pCmd2 = pCmd2 + ",'" + cFldObj.Value + "'";
                            }
                        }
                    }
                    pCmd = pCmd + ")";
                    pCmd2 = pCmd2 + ")";
                    pCmd = pCmd + pCmd2;
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                }
                else
                {
                    // Existing head row: every computed field is set. Unflagged fields become null
                    // and empty numbers become 0. RptNo is bound as a positional parameter and
                    // cleared afterwards.
                    nSumRec = 0;
                    pCmd = "UPDATE " + DescTab + "SET  NewFlag=1 ";
                    for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                        if (cFldObj.Expression != "" && cFldObj.QType >= 1)
                        {
                            nSumRec++;
                            pCmd = pCmd + "," + cFldObj.FldName + "=";
                            if (cFldObj.flag == 0)
                            {
                                pCmd = pCmd + " null ";
                            }
                            else if (cFldObj.nType == 1)
                            {
                                if (cFldObj.Value == "")
                                    pCmd = pCmd + "0";
                                else
                                    pCmd = pCmd + int.Parse(cFldObj.Value);
                            }
                            else if (cFldObj.nType == 2)
                            {
                                if (cFldObj.Value == "")
                                    pCmd = pCmd + "0";
                                else
                                    pCmd = pCmd + double.Parse(cFldObj.Value);
                            }
                            else
                            {
                                pCmd = pCmd + "'" + cFldObj.Value + "'";
                            }
                        }
                    }
                    pCmd = pCmd + " where RptNo=?";
                    cmd.CommandText = pCmd;
                    cmd.Parameters.AddWithValue("@RptNo", RptNo);
                    cmd.ExecuteNonQuery();
                    cmd.Parameters.Clear();
                }
                return 1;
            }
            catch
            {
                gErrorCode = 114;
                return 0;
            }
        }

        /// <summary>
        /// Fills one column-condition field into existing detail rows. It reruns the detail query
        /// with this field added and its Cond appended, then, for each result row, updates this
        /// report's rows whose grouping fields (QType 1 or 101) equal that row's values. A row with
        /// Code X and value 5 gives UPDATE ... SET field=5 where RptNo=... and Code='X'. Returns 0
        /// with gErrorCode 115 on failure.
        /// </summary>
        int FillColData(string TabConnect, string RptNo, string RptCond, CDItem cFldObj, string TabName)
        {
            string pCmd = "";
            string pCmd3 = "";
            string pPost = "";
            string pGroupFlds = RptGroupFlds;

            CDItem ccFldObj;

            int nContentFlds = 0;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            try
            {
                pCmd = LinkStringByLinker(ItemReportFlds, cFldObj.Expression + " as " + cFldObj.FldName, ",");
                // A grouping-type condition field joins the GROUP BY list for this query only.
                if (cFldObj.QType == 1 || cFldObj.QType == 101)
                {
                    pGroupFlds = LinkStringByLinker(pGroupFlds, cFldObj.Expression, ",");
                }
                pCmd = "select distinct " + pCmd + " from " + RptFrom + " where " + TabConnect;
                pCmd = LinkStringByLinker(pCmd, RptCond, " and ");
                pCmd = LinkStringByLinker(pCmd, cFldObj.Cond, " and ");
                if (nExistSumInfo == 1)
                {
                    pCmd = LinkStringByLinker(pCmd, pGroupFlds, " Group By ");
                }
                pCmd = LinkStringByLinker(pCmd, RptOrderFlds, " order by ");
                cmd.CommandText = pCmd;
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ReportData");
                foreach (DataRow mRow in mDataSet.Tables["ReportData"].Rows)
                {
                    // Rows with a null value change nothing. A row without matching grouping
                    // values updates every row of the report.
                    if (!mRow.IsNull(cFldObj.FldName))
                    {
                        pCmd3 = "";
                        pPost = "";
                        for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                        {
                            ccFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                            if (ccFldObj.flag != 0)
                            {
                                if (ccFldObj.QType == 1 || ccFldObj.QType == 101)
                                {
                                    // Only grouping fields with a non-empty value in this row
                                    // narrow the update. With QType above 100 they also feed the
                                    // subtotal values.
                                    if (!mRow.IsNull(ccFldObj.FldName) && mRow[ccFldObj.FldName].ToString() != "")
                                    {
                                        pCmd3 = ccFldObj.FldName + "=";
                                        if (ccFldObj.nType == 1)
                                        {
                                            pCmd3 = pCmd3 + int.Parse(mRow[ccFldObj.FldName].ToString());
                                            if (ccFldObj.QType > 100)
                                            {
                                                ContentFlds.SetSGValue(ccFldObj.FldName, mRow[ccFldObj.FldName].ToString());
                                                ContentFlds.SetSGSubValue(ccFldObj.FldName, mRow[ccFldObj.FldName].ToString());
                                            }
                                        }
                                        else if (ccFldObj.nType == 2)
                                        {
                                            pCmd3 = pCmd3 + double.Parse(mRow[ccFldObj.FldName].ToString());
                                            if (ccFldObj.QType > 100)
                                            {
                                                ContentFlds.SetSGValue(ccFldObj.FldName, mRow[ccFldObj.FldName].ToString());
                                                ContentFlds.SetSGSubValue(ccFldObj.FldName, mRow[ccFldObj.FldName].ToString());
                                            }
                                        }
                                        else
                                        {
                                            pCmd3 = pCmd3 + "'" + mRow[ccFldObj.FldName].ToString().Replace("'", "''") + "'";
                                        }
                                        pPost = LinkStringByLinker(pPost, pCmd3, " and ");
                                    }
                                }
                            }
                        }
                        // The update goes to DetlTab; empty numeric values are written as 0.
                        pCmd = "UPDATE " + DetlTab + "  SET  " + cFldObj.FldName + "=";
                        if (cFldObj.nType == 1)
                        {
                            if (mRow[cFldObj.FldName].ToString() == "")
                            {
                                pCmd = pCmd + "0";
                            }
                            else
                            {
                                pCmd = pCmd + int.Parse(mRow[cFldObj.FldName].ToString());
                            }
                        }
                        else if (cFldObj.nType == 2)
                        {
                            if (mRow[cFldObj.FldName].ToString() == "")
                            {
                                pCmd = pCmd + "0";
                            }
                            else
                            {
                                pCmd = pCmd + double.Parse(mRow[cFldObj.FldName].ToString());
                            }
                        }
                        else
                        {
                            pCmd = pCmd + "'" + mRow[cFldObj.FldName].ToString().Replace("'", "''") + "'";
                        }

                        pCmd = LinkStringByLinker(pCmd + "  where RptNo='" + RptNo + "'", pPost, " and ");
                        cmd.CommandText = pCmd;
                        cmd.ExecuteNonQuery();
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 115;
                return 0;
            }
        }

        /// <summary>
        /// On continuation rows (SRowNo above 0) of the report, sets to null every flagged field
        /// except those with PType 1 and PType-0 sum fields (QType 2 or 102). Fields with any other
        /// PType are always cleared. Nothing runs if no field qualifies. Returns 0 with gErrorCode
        /// 116 on failure.
        /// </summary>
        int RemoveSameData(string RptNo)
        {
            string pCmd = "";
            CDItem cFldObj;
            int nContentIds = 0;
            int nContentFlds = 0;
            try
            {
                pCmd = "UPDATE " + DetlTab + "  SET  ";
                nContentIds = 0;
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.flag != 0 && cFldObj.PType != 1)
                    {
                        if (cFldObj.PType != 0 || cFldObj.QType != 2 && cFldObj.QType != 102)
                        {
                            nContentIds++;
                            if (nContentIds == 1)
                            {
                                pCmd = pCmd + cFldObj.FldName + "=null";
                            }
                            else
                            {
                                pCmd = pCmd + "," + cFldObj.FldName + "=null";
                            }
                        }
                    }
                }
                if (nContentIds > 0)
                {
                    pCmd = pCmd + "  where RptNo='" + RptNo + "' and SRowNo>0";
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                }
                return 1;
            }
            catch
            {
                gErrorCode = 116;
                return 0;
            }
        }


        /// <summary>
        /// Turns the comma list in Tables into joined FROM text, returned through Tables, and
        /// returns the WHERE conditions. It starts from CadBom rows of mProdId left-joined to their
        /// ItemDetl rows. Known tables become left joins on ItemDetl.ChildId or ItemRegu.ReguNo.
        /// Names of 11 or more characters are treated as other report tables: comma-joined and tied
        /// to the item and to the product's report numbers through ItemRpt.
        /// </summary>
        string GetTabConnect(ref string Tables, string PaperId)
        {
            // Every query built from these conditions is limited to the CadBom rows of the current
            // product.
            string Cond = " CadBom.BomId='" + SqlText(mProdId) + "'";
            // Every join is nested in parentheses: each join adds '(' to pPrefix and ends its own
            // text with ')', and the prefix goes in front at the end. Two extra joins give ((base
            // join ...) join A ...) join B ...).
            string pTables = "(CadBom left join ItemDetl on(ItemDetl.ItemId=CadBom.ItemId and ItemDetl.ChildId=CadBom.ChildId)) ";
            string pPrefix = "";
            string ptTables = "";
            string pTab = "";
            string[] lTabs;
            char[] delimiter = { ',' };

            // Extra conditions and comma-joined tables are collected without duplicates.
            ArrayList ptFldSect = new ArrayList();
            ArrayList ptTabs = new ArrayList();
            
            // Split on commas; the limit of 1000 only caps the number of pieces.
            lTabs = Tables.Split(delimiter, 1000);
            
            
            int j;
            for (j = 0; j < lTabs.Length; j++)
            {
                pTab = lTabs[j];
                // Any name of 11 or more characters is listed for the comma-joined part of FROM.
                if (pTab.Length >=11)
                {
                    ptTabs.Add(pTab);
                }
            }
            
            for (j = 0; j < lTabs.Length; j++)
            {
                ptTables="";
                pTab = lTabs[j];
                switch (pTab)
                {
                    case "ItemDesc":
                        pPrefix += "(";
                        ptTables = " left join ItemDesc on ItemDetl.ChildId=ItemDesc.PaperId)";
                        pTables = pTables + ptTables;
                        break;
                    case "ItemDetl":
                        break;
                    case "CadBom":
                        break;
                    case "ItemFile":
                        pPrefix += "(";
                        ptTables = " left join ItemFile on ItemDetl.ChildId=ItemFile.ItemId)";
                        pTables = pTables + ptTables;
                        break;
                    case "GxCost":
                        break;
                    case "DevCost":
                        break;
                    case "PartPrice":
                        break;
                    case "ItemRegu":
                        break;
                    case "MatDetl":
                        break;
                    case "Material":
                        break;
                    case "Operation":
                        pPrefix += "(";
                        ptTables = " left join Operation on ItemDetl.ChildId=Operation.PartID)";
                        pTables = pTables + ptTables;
                        break;
                    case "ProcessPlan":
                        pPrefix += "(";
                        ptTables = " left join ProcessPlan on ItemDetl.ChildId=ProcessPlan.PartID)";
                        pTables = pTables + ptTables;
                        break;
                    default:
                        // Such a table must belong to this item and to a report of this product:
                        // its PaperId must equal the child ID, and its RptNo must be registered in
                        // ItemRpt for the BOM's product.
                        if (pTab.Length >= 11)
                        {
                            ptTables = pTab + ".PaperId=ItemDetl.ChildId";
                            if (!ptFldSect.Contains(ptTables))
                            {
                                ptFldSect.Add(ptTables);
                            }
                            ptTables = pTab + ".RptNo In(select ItemRpt.RptNo from ItemRpt where ProdId=CadBom.BomId)";
                            if (!ptFldSect.Contains(ptTables))
                            {
                                ptFldSect.Add(ptTables);
                            }
                            if (!ptTabs.Contains("ItemRpt"))
                            {
                                ptTabs.Add("ItemRpt");
                            }
                        }
                        break;
                }
            }
            
            // PartPrice rows match either generically (no ItemId, and code, name and spec each
            // equal or null on either side) or specifically when ItemId equals the child ID.
            if (PartPrice != "")
            {
                pPrefix += "(";
                ptTables = " left join PartPrice on (((PartPrice.ItemId='' Or PartPrice.ItemId is null) and (PartPrice.Code is null Or ItemDetl.Code is null Or ItemDetl.Code=PartPrice.Code) and (PartPrice.Name is null Or ItemDetl.Name is null Or ItemDetl.Name=PartPrice.Name)  and (PartPrice.Spec is null Or ItemDetl.Spec is null Or ItemDetl.Spec=PartPrice.Spec)) Or (ItemDetl.ChildId=PartPrice.ItemId)))";
                pTables = pTables + ptTables;
            }
            
            // 'MatDetl' alone joins only MatDetl. Any other value joins MatDetl and then Material,
            // which needs two opening parentheses.
            if (ItemMaterial != "")
            {
                if (ItemMaterial == "MatDetl")
                {
                    pPrefix += "(";
                    ptTables = " left join MatDetl on ItemDetl.ChildId=MatDetl.PartID)";
                }
                else
                {
                    pPrefix += "((";
                    ptTables = " left join MatDetl on ItemDetl.ChildId=MatDetl.PartID) left join Material on MatDetl.MatID=Material.MatID)";
                }
                pTables = pTables + ptTables;
            }
            
            // ItemRegu is joined whenever H, R or S tables exist, because those join through
            // ItemRegu.ReguNo.
            if (ItemRegu != "" || HList.Count > 0 || RList.Count > 0 || SList.Count > 0)
            {
                pPrefix += "(";
                ptTables = " left join ItemRegu on ItemDetl.ChildId=ItemRegu.ItemId)";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < HList.Count; j++)
            {
                pPrefix += "(";
                pTab = HList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo)";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < RList.Count; j++)
            {
                pPrefix += "(";
                pTab = RList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo)";
                pTables = pTables + ptTables;
            }
            
            // S-list tables add their TabShip conditions from htSList inside the ON clause.
            for (j = 0; j < SList.Count; j++)
            {
                pPrefix += "(";
                pTab = SList[j].ToString();
                ptTables = " left join " + pTab + " on(" +
                    "  ItemRegu.ReguNo=" + pTab + ".ReguNo" + htSList[pTab].ToString() + "))";
                pTables = pTables + ptTables;
            }
           
            // GxCost rows match when GxName equals any of the matched process expressions. Those
            // are column expressions, so the comparison is column to column.
            if (GxCost != "" && GxFld.Count > 0)
            {
                pPrefix += "(";
                ptTables = " left join GxCost on  (";
                for (j = 0; j < GxFld.Count; j++)
                {
                    if (j == 0)
                    {
                        ptTables = ptTables + " GxCost.GxName=" + GxFld[j].ToString();
                    }
                    else
                    {
                        ptTables = ptTables + " Or GxCost.GxName=" + GxFld[j].ToString();
                    }
                }
                ptTables = ptTables + "))";
                pTables = pTables + ptTables;
            }
            
            // DevCost rows match on code, name or number against any matched device expression.
            if (DevCost != "" && DevFld.Count > 0)
            {
                pPrefix += "(";
                ptTables = " left join DevCost on  (";
                for (j = 0; j < DevFld.Count; j++)
                {
                    if (j == 0)
                    {
                        ptTables = ptTables + " DevCost.DevCode=" + DevFld[j].ToString();
                    }
                    else
                    {
                        ptTables = ptTables + " Or DevCost.DevCode=" + DevFld[j].ToString();
                    }
                }
                for (j = 0; j < DevFld.Count; j++)
                {
                    ptTables = ptTables + " Or DevCost.DevName=" + DevFld[j].ToString();
                }
                for (j = 0; j < DevFld.Count; j++)
                {
                    ptTables = ptTables + " Or DevCost.DevNo=" + DevFld[j].ToString();
                }
                ptTables = ptTables + "))";
                pTables = pTables + ptTables;
            }
            
            // Comma-joined tables follow the join expression, and their conditions are ANDed after
            // the BomId condition.
            for (j = 0; j < ptTabs.Count; j++)
            {
                pTables = LinkStringByLinker(pTables, ptTabs[j].ToString(), ",");
            }
            
            for (j = 0; j < ptFldSect.Count; j++)
            {
                Cond = LinkStringByLinker(Cond, ptFldSect[j].ToString(), " and ");
            }

            Tables = pPrefix + pTables;
            return (Cond);
        }


        /// <summary>
        /// Same construction as GetTabConnect, but it starts from MatPartInfo and ItemDetl for
        /// report number RptNo and uses plain unparenthesised left joins. Returns the WHERE
        /// conditions and replaces Tables with the FROM text.
        /// </summary>
        string GetMatRationTabConnect(ref string Tables, string RptNo)
        {
            // The conditions tie ItemDetl to the MatPartInfo rows of this report number.
            string Cond = "ItemDetl.ChildId=MatPartInfo.PaperId and MatPartInfo.RptNo='" + RptNo + "'";
            string pTables = "MatPartInfo,ItemDetl";
            string ptTables = "";
            string pTab = "";
            string[] lTabs;
            char[] delimiter = { ',' };

            ArrayList ptFldSect = new ArrayList();
            ArrayList ptTabs = new ArrayList();
            
            lTabs = Tables.Split(delimiter, 1000);
           
            int j;
            for (j = 0; j < lTabs.Length; j++)
            {
                pTab = lTabs[j];
                if (pTab.Length >= 11)
                {
                    ptTabs.Add(pTab);
                }
            }
            
            for (j = 0; j < lTabs.Length; j++)
            {
                ptTables = "";
                pTab = lTabs[j];
                switch (pTab)
                {
                    case "ItemDesc":
                        ptTables = " left join ItemDesc on ItemDetl.ChildId=ItemDesc.PaperId";
                        pTables = pTables + ptTables;
                        break;
                    case "ItemDetl":
                        break;
                    case "CadBom":
                        break;
                    case "GxCost":
                        break;
                    case "DevCost":
                        break;
                    case "PartPrice":
                        break;
                    case "ItemRegu":
                        break;
                    case "MatDetl":
                        break;
                    case "Material":
                        break;
                    case "Operation":
                        ptTables = " left join Operation on ItemDetl.ChildId=Operation.PartID";
                        pTables = pTables + ptTables;
                        break;
                    case "ProcessPlan":
                        ptTables = " left join ProcessPlan on ItemDetl.ChildId=ProcessPlan.PartID";
                        pTables = pTables + ptTables;
                        break;
                    default:
                        if (pTab.Length >= 11)
                        {
                            ptTables = pTab + ".PaperId=ItemDetl.ChildId";
                            if (!ptFldSect.Contains(ptTables))
                            {
                                ptFldSect.Add(ptTables);
                            }
                            ptTables = pTab + ".RptNo In(select ItemRpt.RptNo from ItemRpt where ProdId=CadBom.BomId)";
                            if (!ptFldSect.Contains(ptTables))
                            {
                                ptFldSect.Add(ptTables);
                            }
                            if (!ptTabs.Contains("ItemRpt"))
                            {
                                ptTabs.Add("ItemRpt");
                            }
                        }
                        break;
                }
            }
            
            if (PartPrice != "")
            {
                ptTables = " left join PartPrice on (((PartPrice.ItemId='' Or PartPrice.ItemId is null) and (PartPrice.Code is null Or ItemDetl.Code is null Or ItemDetl.Code=PartPrice.Code) and (PartPrice.Name is null Or ItemDetl.Name is null Or ItemDetl.Name=PartPrice.Name)  and (PartPrice.Spec is null Or ItemDetl.Spec is null Or ItemDetl.Spec=PartPrice.Spec)) Or (ItemDetl.ChildId=PartPrice.ItemId))";
                pTables = pTables + ptTables;
            }
            
            if (ItemMaterial != "")
            {
                if (ItemMaterial == "MatDetl")
                {
                    ptTables = " left join MatDetl on ItemDetl.ChildId=MatDetl.PartID";
                }
                else
                {
                    ptTables = " left join MatDetl on ItemDetl.ChildId=MatDetl.PartID left join Material on MatDetl.MatID=Material.MatID";
                }
                pTables = pTables + ptTables;
            }
           
            if (ItemRegu != "" || HList.Count > 0 || RList.Count > 0 || SList.Count > 0)
            {
                ptTables = " left join ItemRegu on ItemDetl.ChildId=ItemRegu.ItemId";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < HList.Count; j++)
            {
                pTab = HList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < RList.Count; j++)
            {
                pTab = RList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo";
                pTables = pTables + ptTables;
            }
           
            for (j = 0; j < SList.Count; j++)
            {
                pTab = SList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo" + htSList[pTab].ToString();
                pTables = pTables + ptTables;
            }
            
            if (GxCost != "" && GxFld.Count > 0)
            {
                ptTables = " left join GxCost on  (";
                for (j = 0; j < GxFld.Count; j++)
                {
                    if (j == 0)
                    {
                        ptTables = ptTables + " GxCost.GxName=" + GxFld[j].ToString();
                    }
                    else
                    {
                        ptTables = ptTables + " Or GxCost.GxName=" + GxFld[j].ToString();
                    }
                }
                ptTables = ptTables + ")";
                pTables = pTables + ptTables;
            }
            
            if (DevCost != "" && DevFld.Count > 0)
            {
                ptTables = " left join DevCost on  (";
                for (j = 0; j < DevFld.Count; j++)
                {
                    if (j == 0)
                    {
                        ptTables = ptTables + " DevCost.DevCode=" + DevFld[j].ToString();
                    }
                    else
                    {
                        ptTables = ptTables + " Or DevCost.DevCode=" + DevFld[j].ToString();
                    }
                }
                for (j = 0; j < DevFld.Count; j++)
                {
                    ptTables = ptTables + " Or DevCost.DevName=" + DevFld[j].ToString();
                }
                for (j = 0; j < DevFld.Count; j++)
                {
                    ptTables = ptTables + " Or DevCost.DevNo=" + DevFld[j].ToString();
                }
                ptTables = ptTables + ")";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < ptTabs.Count; j++)
            {
                pTables = LinkStringByLinker(pTables, ptTabs[j].ToString(), ",");
            }
            
            for (j = 0; j < ptFldSect.Count; j++)
            {
                Cond = LinkStringByLinker(Cond, ptFldSect[j].ToString(), " and ");
            }

            Tables = pTables;
            return (Cond);
        }


        /// <summary>
        /// Applies the computed fields of the current field set to TabName in three passes keyed by
        /// QType. -100 sets the column to its SQL expression on every row of the report. -101
        /// evaluates the expressions per PaperId with GROUP BY and writes them into that item's
        /// group head rows. -103 evaluates them once over the report and writes them into RowNo 1.
        /// Returns 0 with gErrorCode 117 on failure.
        /// </summary>
        int FillReportMergeData(string PaperId, string RptNo, string TabName)
        {
            string pCmd = "";
            int nRecNo = 0;
            int nContentFlds = 0;
            CDItem cFldObj;
            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();
            try
            {
                pCmd = "Update " + TabName + " Set ";
                nRecNo = 0;
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    // A field Total with expression Qty*Price yields Update T Set Total =
                    // Qty*Price where RptNo=..., evaluated row by row.
                    if (cFldObj.QType == -100)
                    {
                        nRecNo++;
                        if (nRecNo == 1)
                        {
                            pCmd = pCmd + cFldObj.FldName + " = " + cFldObj.Expression;
                        }
                        else
                        {
                            pCmd = pCmd + "," + cFldObj.FldName + " = " + cFldObj.Expression;
                        }
                    }
                }
                if (nRecNo > 0)
                {
                    pCmd = pCmd + " where RptNo='" + RptNo + "'";
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                }
                
                nRecNo = 0;
                // The query groups by PaperId, so these expressions need to be aggregates.
                pCmd = "select distinct PaperId  ";
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.QType == -101)
                    {
                        nRecNo++;
                        pCmd = pCmd + "," + cFldObj.Expression + " as " + cFldObj.FldName;
                    }
                }
                if (nRecNo > 0)
                {
                    pCmd = pCmd + " from " + TabName;
                    pCmd = pCmd + " where RptNo='" + RptNo + "'";
                    pCmd = pCmd + " group by PaperId";
                    cmd.CommandText = pCmd;
                    mAdapter.SelectCommand = cmd;
                    mAdapter.Fill(mDataSet, "ReportData");
                    foreach (DataRow mRow in mDataSet.Tables["ReportData"].Rows)
                    {
                        nRecNo = 0;
                        pCmd = "Update " + TabName + " Set ";
                        for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                        {
                            cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                            if (cFldObj.QType == -101)
                            {
                                nRecNo++;
                                if (nRecNo == 1)
                                {
                                    pCmd = pCmd + cFldObj.FldName + " = ";
                                }
                                else
                                {
                                    pCmd = pCmd + "," + cFldObj.FldName + " = ";
                                }

                                if (cFldObj.nType == 1)
                                {
                                    if (mRow[cFldObj.FldName].ToString() == "")
                                    {
                                        pCmd = pCmd + "0";
                                    }
                                    else
                                    {
                                        pCmd = pCmd + int.Parse(mRow[cFldObj.FldName].ToString());
                                    }
                                }
                                else if (cFldObj.nType == 2)
                                {
                                    if (mRow[cFldObj.FldName].ToString() == "")
                                    {
                                        pCmd = pCmd + "0";
                                    }
                                    else
                                    {
                                        pCmd = pCmd + double.Parse(mRow[cFldObj.FldName].ToString());
                                    }
                                }
                                else
                                {
                                    pCmd = pCmd + "'" + mRow[cFldObj.FldName].ToString().Replace("'", "''") + "'";
                                }
                            }
                        }
                        if (nRecNo > 0)
                        {
                            // Only that item's group head rows (SRowNo 0) receive the values.
                            pCmd = pCmd + " where RptNo='" + RptNo + "' and PaperId='" + mRow["PaperId"].ToString() + "' and SRowNo=0";
                            cmd.CommandText = pCmd;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                
                nRecNo = 0;
                pCmd = "select   ";

                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.QType == -103)
                    {
                        nRecNo++;
                        if (nRecNo == 1)
                        {
                            pCmd = pCmd + cFldObj.Expression + " as " + cFldObj.FldName;
                        }
                        else
                        {
                            pCmd = pCmd + "," + cFldObj.Expression + " as " + cFldObj.FldName;
                        }
                    }
                }
                if (nRecNo > 0)
                {
                    pCmd = pCmd + " from " + TabName;
                    pCmd = pCmd + " where RptNo='" + RptNo + "'";
                    cmd.CommandText = pCmd;
                    mAdapter.SelectCommand = cmd;
                    // The same DataSet is reused under a second table name.
                    mAdapter.Fill(mDataSet, "Report");
                    foreach (DataRow mRow in mDataSet.Tables["Report"].Rows)
                    {
                        nRecNo = 0;
                        pCmd = "Update " + TabName + " Set ";
                        for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                        {
                            cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                            if (cFldObj.QType == -103)
                            {
                                nRecNo++;
                                if (nRecNo == 1)
                                {
                                    pCmd = pCmd + cFldObj.FldName + " = ";
                                }
                                else
                                {
                                    pCmd = pCmd + "," + cFldObj.FldName + " = ";
                                }
                                if (cFldObj.nType == 1)
                                {
                                    if (mRow[cFldObj.FldName].ToString() == "")
                                    {
                                        pCmd = pCmd + "0";
                                    }
                                    else
                                    {
                                        pCmd = pCmd + int.Parse(mRow[cFldObj.FldName].ToString());
                                    }
                                }
                                else if (cFldObj.nType == 2)
                                {
                                    if (mRow[cFldObj.FldName].ToString() == "")
                                    {
                                        pCmd = pCmd + "0";
                                    }
                                    else
                                    {
                                        pCmd = pCmd + double.Parse(mRow[cFldObj.FldName].ToString());
                                    }
                                }
                                else
                                {
                                    pCmd = pCmd + "'" + mRow[cFldObj.FldName].ToString().Replace("'", "''") + "'";
                                }
                            }
                        }
                        if (nRecNo > 0)
                        {
                            // The result goes into row 1 of the report.
                            pCmd = pCmd + " where RptNo='" + RptNo + "' and RowNo=1";
                            cmd.CommandText = pCmd;
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 117;
                return 0;
            }
        }


        /// <summary>
        /// Reloads the table lists for one head field. It clears GxFld, DevFld, the H/R/S lists,
        /// htSList, RptFrom and the table markers, then fills them from the RptFrom rows whose
        /// ItemId is this FldId, with the same classification and TabShip handling as
        /// GetRptFldInfo. ItemMaterial is not cleared here. Returns 0 with gErrorCode 118 on
        /// failure.
        /// </summary>
        int GetRptHeadFldInfo(string FldId, string Expression)
        {
            string pCmd = "";
            string pTankFld = "";
            string pTankPrefix = "";
            string pTables = "";
            string pTabs = "";
            string FldList = "";

            ArrayList GxTankList = new ArrayList();
            ArrayList DevTankList = new ArrayList();

            OleDbDataReader mReader;

            GxFld = new ArrayList();
            DevFld = new ArrayList();
            HList = new ArrayList();
            RList = new ArrayList();
            SList = new ArrayList();

            htSList = new Hashtable();

            RptFrom = "";
            PartPrice = "";
            GxCost = "";
            DevCost = "";
            ItemRegu = "";

            try
            {
                cmd.CommandText = "select *  from RptSet   where attName='工序名称'";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    GxTankList.Add(mReader["attValue"].ToString());
                }
                mReader.Close();

                cmd.CommandText = "select *  from RptSet   where attName='设备'";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    DevTankList.Add(mReader["attValue"].ToString());
                }
                mReader.Close();

                int i;

                // Matching here is by table prefix: the configured name up to and including its
                // first dot (T1.Name gives T1.) must occur in the expression. A configured name
                // without a dot gives an empty prefix, which every expression contains.
                for (i = 0; i < GxTankList.Count; i++)
                {
                    pTankFld = GxTankList[i].ToString();
                    pTankPrefix = pTankFld.Substring(0, pTankFld.IndexOf(".") + 1);

                    if (Expression.IndexOf(pTankPrefix) >= 0)
                    {
                        GxFld.Add(GxTankList[i].ToString());
                    }
                }

                for (i = 0; i < DevTankList.Count; i++)
                {
                    pTankFld = DevTankList[i].ToString();
                    pTankPrefix = pTankFld.Substring(0, pTankFld.IndexOf(".") + 1);

                    if (Expression.IndexOf(pTankPrefix) >= 0)
                    {
                        DevFld.Add(DevTankList[i].ToString());
                    }
                }

                // Tables come from the RptFrom rows linked to this field ID, not to the report.
                cmd.CommandText = "select distinct b.TabName from RptFld a left join RptFrom b on a.FldId=b.ItemId where a.FldId='" + FldId + "'";
                mReader = cmd.ExecuteReader();
                while (mReader.Read())
                {
                    pTables = mReader["TabName"].ToString();
                    if (pTables == "ItemDetl" || pTables == "CadBom" || pTables == "ItemDesc")
                    {
                        nExistCadInfo = 1;
                    }

                    RptFrom = LinkStringByLinker(RptFrom, pTables, ",");
                    FldList = LinkStringByLinker(FldList, "'" + pTables + "'", ",");
                    // MatDetl and Material have no branch here and go on to the letter tests.
                    if (!(pTables == "ItemDetl") && !(pTables == "CadBom") && !(pTables == "ItemDesc"))
                    {
                        if (pTables == "ItemRegu")
                        {
                            ItemRegu = "ItemRegu";
                        }
                        else if (pTables == "GxCost")
                        {
                            GxCost = "GxCost";
                        }
                        else if (pTables == "DevCost")
                        {
                            DevCost = "DevCost";
                        }
                        else if (pTables == "PartPrice")
                        {
                            PartPrice = "PartPrice";
                        }
                        else if (pTables.IndexOf("H") > 0)
                        {
                            HList.Add(pTables);
                        }
                        else if (pTables.IndexOf("R") > 0)
                        {
                            RList.Add(pTables);
                        }
                        else if (pTables.IndexOf("S") > 0 || pTables.IndexOf("T") > 0)
                        {
                            SList.Add(pTables);
                        }
                        else if (pTables == "刀具明细" || pTables == "夹具明细" || pTables == "量具明细" || pTables == "辅料明细" || pTables == "工装明细")
                        {
                            SList.Add(pTables);
                        }
                    }
                }
                mReader.Close();

                // Same TabShip handling as in GetRptFldInfo, limited to this field's tables.
                for (i = 0; i < SList.Count; i++)
                {
                    //S-SET,T-TOOL
                    pTables = "";
                    pCmd = "select distinct Tab1, ConnectString,Tab2 from TabShip where Tab1='" + SList[i].ToString() + "'  and Tab2 In("
                     + FldList + ")";
                    cmd.CommandText = pCmd;
                    mReader = cmd.ExecuteReader();
                    while (mReader.Read())
                    {
                        pTables = pTables + " and " + mReader["ConnectString"].ToString();
                    }
                    mReader.Close();
                    if (pTables == "")
                    {
                        pCmd = "select distinct Tab1, ConnectString,Tab2 from TabShip where Tab1='" + SList[i].ToString() + "'";
                        cmd.CommandText = pCmd;
                        mReader = cmd.ExecuteReader();
                        while (mReader.Read())
                        {
                            pTabs = mReader["Tab2"].ToString();
                            if (!RList.Contains(pTabs))
                            {
                                RList.Add(pTabs);
                                RptFrom = LinkStringByLinker(RptFrom, pTabs, ",");
                                FldList = LinkStringByLinker(FldList, "'" + pTabs + "'", ",");
                            }
                            pTables = pTables + " and " + mReader["ConnectString"].ToString();
                        }
                        mReader.Close();
                    }
                    htSList.Add(SList[i].ToString(), pTables);
                }

                return 1;
            }
            catch
            {
                gErrorCode = 118;
                return 0;
            }
        }


        /// <summary>
        /// Builds the FROM text (through Tables) and WHERE conditions used by QueryPartPlanData.
        /// Joins start at ItemDetl as plain left joins, and CadBom is joined on ChildId alone.
        /// There is no BomId condition, so the conditions start empty.
        /// </summary>
        string GetTabConnectByComponent(ref string Tables)
        {
            string Cond = "";
            string pTables;
            string ptTables;
            string pTab;

            ArrayList ptFldSect = new ArrayList();
            ArrayList ptTabs = new ArrayList();

            pTables = "ItemDetl ";
            
            
            char[] delimiter = { ',' };
            string[] lTabs;
            int j;
            
            lTabs = Tables.Split(delimiter, 1000);
            for (j = 0; j < lTabs.Length; j++)
            {
                pTab = lTabs[j];
                if (pTab.Length >= 11)
                {
                    ptTabs.Add(pTab);
                }
            }
            
            for (j = 0; j < lTabs.Length; j++)
            {
                ptTables = "";
                pTab = lTabs[j];
                switch (pTab) 
                {
                    case "ItemDesc":
                        ptTables = " left join ItemDesc on ItemDetl.ChildId=ItemDesc.PaperId";
                        pTables = pTables + ptTables;
                        break;
                    case "ItemDetl":
                        break;
                    case "CadBom":
                        // Joined on ChildId only, so every CadBom row of that child can match.
                        ptTables = " left join CadBom on ItemDetl.ChildId=CadBom.ChildId";
                        pTables = pTables + ptTables;
                        break;
                    case "GxCost":
                        break;
                    case "DevCost":
                        break;
                    case "PartPrice":
                        break;
                    case "ItemRegu":
                        break;
                    default:
                        if (pTab.Length >= 11)
                        {
                            ptTables = pTab + ".PaperId=ItemDetl.ChildId";
                            if (!ptFldSect.Contains(ptTables))
                            {
                                ptFldSect.Add(ptTables);
                            }
                            ptTables = pTab + ".RptNo In(select ItemRpt.RptNo from ItemRpt where ProdId=CadBom.BomId)";
                            if (!ptFldSect.Contains(ptTables))
                            {
                                ptFldSect.Add(ptTables);
                            }
                            if (!ptTabs.Contains("ItemRpt"))
                            {
                                ptTabs.Add("ItemRpt");
                            }
                        }
                        break;
                }
            }

            if (PartPrice != "")
            {
                ptTables = " left join PartPrice on (((PartPrice.ItemId='' Or PartPrice.ItemId is null) and (PartPrice.Code is null Or ItemDetl.Code is null Or ItemDetl.Code=PartPrice.Code) and (PartPrice.Name is null Or ItemDetl.Name is null Or ItemDetl.Name=PartPrice.Name)  and (PartPrice.Spec is null Or ItemDetl.Spec is null Or ItemDetl.Spec=PartPrice.Spec)) Or (ItemDetl.ChildId=PartPrice.ItemId))";
                pTables = pTables + ptTables;
            }

            if (ItemRegu != "" || HList.Count > 0 || RList.Count > 0 || SList.Count > 0)
            {
                ptTables = " left join ItemRegu on ItemDetl.ChildId=ItemRegu.ItemId";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < HList.Count; j++)
            {
                pTab = HList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < RList.Count; j++)
            {
                pTab = RList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < SList.Count; j++)
            {
                pTab = SList[j].ToString();
                ptTables = " left join " + pTab + " on " +
                    " ItemRegu.ReguNo=" + pTab + ".ReguNo" + htSList[pTab].ToString();
                pTables = pTables + ptTables;
            }
            
            if (GxCost != "" && GxFld.Count > 0)
            {
                ptTables = " left join GxCost on  (";
                for (j = 0; j < GxFld.Count; j++)
                {
                    if (j == 0)
                    {
                        ptTables = ptTables + " GxCost.GxName=" + GxFld[j].ToString();
                    }
                    else
                    {
                        ptTables = ptTables + " Or GxCost.GxName=" + GxFld[j].ToString();
                    }
                }
                ptTables = ptTables + ")";
                pTables = pTables + ptTables;
            }
            
            if (DevCost != "" && DevFld.Count > 0)
            {
                ptTables = " left join DevCost on  (";
                for (j = 0; j < DevFld.Count; j++)
                {
                    if (j == 0)
                    {
                        ptTables = ptTables + " DevCost.DevCode=" + DevFld[j].ToString();
                    }
                    else
                    {
                        ptTables = ptTables + " Or DevCost.DevCode=" + DevFld[j].ToString();
                    }
                }
                for (j = 0; j < DevFld.Count; j++)
                {
                    ptTables = ptTables + " Or DevCost.DevName=" + DevFld[j].ToString();
                }
                for (j = 0; j < DevFld.Count; j++)
                {
                    ptTables = ptTables + " Or DevCost.DevNo=" + DevFld[j].ToString();
                }
                ptTables = ptTables + ")";
                pTables = pTables + ptTables;
            }
            
            for (j = 0; j < ptTabs.Count; j++)
            {
                pTables = LinkStringByLinker(pTables, ptTabs[j].ToString(), ",");
            }
            
            for (j = 0; j < ptFldSect.Count; j++)
            {
                Cond = LinkStringByLinker(Cond, ptFldSect[j].ToString(), " and ");
            }

            Tables = pTables;
            return (Cond);
        }


        /// <summary>
        /// Loads a part's own values for the component-summed fields. It queries the component
        /// select list for the ItemDetl row of this parent-child pair and adds each component
        /// field, in ContentFlds order, to m_dPlanAttr1 to m_dPlanAttr5; a sixth or later field is
        /// ignored. Null or empty values count as 0, and several result rows add up. Returns 0 with
        /// gErrorCode 119 on failure.
        /// </summary>
        int QueryPartPlanData(CPart cPartObj)
        {
            string pCmd = "";
            string pTabConnect = "";
            double fFld = 0;

            int nContentFlds = 0;
            int nCount = 0;

            CDItem cFldObj;
            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            // The part is identified by parent and own ID, so its values come from that specific
            // ItemDetl row.
            pCmd = " ItemDetl.ItemId='" + SqlText(cPartObj.m_csParentObjID) + "' and ItemDetl.ChildId='" + SqlText(cPartObj.m_csObjID) + "'";

            try
            {
                // Uses the m_s...ByComponent strings prepared in SumReport before GenDesignBom
                // runs.
                pTabConnect = LinkStringByLinker(m_sTabConnectByComponent, pCmd, " and ");
                pCmd = "select  " + m_sItemReportFldsByComponent + " from " + m_sRptFromByComponent + " where " + pTabConnect;
                if (nExistSumInfo == 1)
                {
                    pCmd = LinkStringByLinker(pCmd, m_sRptGroupFldsByComponent, " Group By ");
                }

                cmd.CommandText = pCmd;
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ReportData");
                foreach (DataRow mRow in mDataSet.Tables["ReportData"].Rows)
                {
                    nCount = 0;
                    for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                    {
                        cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                        if (cFldObj.flag != 0 && cFldObj.nSumByComponent == 1)
                        {
                            if (mRow.IsNull(cFldObj.FldName))
                            {
                                fFld = 0;
                            }
                            else if (mRow[cFldObj.FldName].ToString() == "")
                            {
                                fFld = 0;
                            }
                            else
                            {
                                fFld = double.Parse(mRow[cFldObj.FldName].ToString());
                            }

                            // With component fields F1 and F3 and a normal field F2 between them,
                            // F1 goes to attribute 1 and F3 to attribute 2.
                            nCount++;
                            if (nCount == 1)
                            {
                                cPartObj.m_dPlanAttr1 += fFld;
                            }
                            else if (nCount == 2)
                            {
                                cPartObj.m_dPlanAttr2 += fFld;
                            }
                            else if (nCount == 3)
                            {
                                cPartObj.m_dPlanAttr3 += fFld;
                            }
                            else if (nCount == 4)
                            {
                                cPartObj.m_dPlanAttr4 += fFld;
                            }
                            else if (nCount == 5)
                            {
                                cPartObj.m_dPlanAttr5 += fFld;
                            }
                        }
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 119;
                return 0;
            }
        }

        /// <summary>
        /// Linear search of m_cPartList by part ID. Returns the first match, or null.
        /// </summary>
        public CPart GetPart(string csObjID)
        {
            int i;
            for (i = 0; i < m_cPartList.Count; i++)
            {
                if (((CPart)(m_cPartList[i])).m_csObjID == csObjID)
                {
                    return (CPart)(m_cPartList[i]);
                }
            }
            return null;
        }

        /// <summary>
        /// Returns attribute n (1 to 5) of the part with this ID. An unknown ID or an n outside 1
        /// to 5 gives 0.
        /// </summary>
        public double GetPartPlanAttr(string csObjID, int n)
        {
            int i;
            for (i = 0; i < m_cPartList.Count; i++)
            {
                if (((CPart)(m_cPartList[i])).m_csObjID == csObjID)
                {
                    if (n == 1)
                    {
                        return ((CPart)(m_cPartList[i])).m_dPlanAttr1;
                    }
                    else if (n == 2)
                    {
                        return ((CPart)(m_cPartList[i])).m_dPlanAttr2;
                    }
                    else if (n == 3)
                    {
                        return ((CPart)(m_cPartList[i])).m_dPlanAttr3;
                    }
                    else if (n == 4)
                    {
                        return ((CPart)(m_cPartList[i])).m_dPlanAttr4;
                    }
                    else if (n == 5)
                    {
                        return ((CPart)(m_cPartList[i])).m_dPlanAttr5;
                    }
                }
            }
            return 0;
        }
        

        /// <summary>
        /// Report type 19: writes the direct children of PaperId found under path sPath, each
        /// followed at once by its own subtree, depth first. It uses the per-occurrence CadBom rows
        /// with SPath. Rows are written as in FillReportDetlData's non-type-8 path. Returns 0 with
        /// gErrorCode 120 on failure; a failing nested call records its code but does not stop its
        /// caller.
        /// </summary>
        int LayerLayerExpandChild(string PaperId, string RptNo, string RptCond, string TypeId, string TabName, string sPath)
        {
            string pOrderFlds = "ItemDetl.Nh";
            string pCmd = "";
            string ChildId = "";
            string ChildIdx = "";
            string pChild = "";
            string pCmd2 = "";
            
            int nChildNo = 0;
            int nGroupRowNo = 0;
            int nIsColCond = 0;
            int nComponentFld = 0;
            double pComponentValue = 0;
            string SortColAfter = "";
            int nItemType = 0;

            CDItem cFldObj;
            
            int nContentFlds;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();

            try
            {

                if (ItemReportFlds == "" )
                {		//没有报表内容要求
                    return 1;
                }
                // The item type and Nh columns are appended to the shared select list.
                // ItemReportFlds is a field, so the additions remain for the rest of the run and
                // later calls find them already present.
                if (ItemReportFlds.IndexOf("ItemDetl.ItemType As InterialPartType") <= 0)
                {
                    ItemReportFlds = LinkStringByLinker(ItemReportFlds, "ItemDetl.ItemType As InterialPartType", " , ");
                }
                if (ItemReportFlds.IndexOf("ItemDetl.Nh") <= 0)
                {
                    ItemReportFlds = LinkStringByLinker(ItemReportFlds, "ItemDetl.Nh", " , ");
                }
                //build sql command, and fill into temp table
                //choose list in report head
                pCmd = "select distinct " + ItemReportFlds + " from " + RptFrom + " where " + TabConnect;
                pCmd = LinkStringByLinker(pCmd, RptCond, " and ");
                // Children are selected by path prefix and parent ID. With product P, child A and
                // grandchild X, A's row has SPath PA and X's has PAX. The call for P uses like
                // 'P%' with ItemId P; the nested call for A uses 'PA%' with ItemId A.
                pCmd = LinkStringByLinker(pCmd, " CadBom.SPath like '" + SqlText(sPath) + "%' ", " and ");
                pCmd = LinkStringByLinker(pCmd, " ItemDetl.ItemId='" + SqlText(PaperId) + "' ", " and ");

                // Nh comes first in ORDER BY, so siblings follow their position numbers.
                pOrderFlds = LinkStringByLinker(pOrderFlds, RptOrderFlds, ",");
                if (nExistSumInfo == 1)
                {
                    pCmd = LinkStringByLinker(pCmd, RptGroupFlds, " Group By ");
                }

                pCmd = LinkStringByLinker(pCmd, pOrderFlds, " order by ");

                cmd.CommandText = pCmd;
                mAdapter.SelectCommand = cmd;
                mAdapter.Fill(mDataSet, "ReportData");
                foreach (DataRow mRow in mDataSet.Tables["ReportData"].Rows)
                {
                    ChildId = mRow["ChildId"].ToString();
                    // InterialPartType is the alias added above. A non-numeric item type throws
                    // and ends this call with code 120.
                    nItemType = int.Parse(mRow["InterialPartType"].ToString());
                    
                    // From here each row is written as in FillReportDetlData's non-type-8 path.
                    if ((ChildIdx != ChildId) || (RptType == 12))
                    {
                        nChildNo = 0;
                        mNh++;
                        pChild = mNh.ToString();
                        
                        if (ISpaceRow == 1)
                        {
                            InsertEmptyRow(RptNo, TabName);
                        }
                    }
                    else
                    {
                        nChildNo = nGroupRowNo;
                        pChild = "";
                    }
                    mRowNo++;
                    pCmd = "INSERT INTO " + TabName + "( RptNo,RowNo,SerialNo,SRowNo,PaperId,TypeId,NewFlag  ";
                    pCmd2 = "  VALUES('" + RptNo + "'," + mRowNo + ",'" + pChild + "'," + nChildNo + ",'" + ChildId + "','" + TypeId + "',1";

                    if ((ChildIdx != ChildId) || (RptType == 12))
                    {
                        nGroupRowNo = mRowNo;
                        nIsColCond = 0;
                        nComponentFld = 0;
                        nContentFlds = 0;

                        for (int i = 0; i < ContentFlds.mCol.Count; i++)
                        {
                            cFldObj = (CDItem)ContentFlds.mCol[i];
                            if (cFldObj.flag != 0)
                            {
                                if (cFldObj.nSumByComponent == 1)
                                {
                                    nComponentFld++;
                                }
                                else
                                {
                                    if (mRow.IsNull(cFldObj.FldName))
                                    {
                                        continue;
                                    }
                                    SortColAfter = mRow[cFldObj.FldName].ToString();
                                    if (SortColAfter == "")
                                    {
                                        continue;
                                    }
                                }
                                nContentFlds++;
                                pCmd = pCmd + "," + cFldObj.FldName;
                                if (cFldObj.nType == 1)
                                {
                                    if (cFldObj.nSumByComponent == 1)
                                    {
                                        pComponentValue = GetPartPlanAttr(ChildId, nComponentFld);
                                        pCmd2 = pCmd2 + "," + (int)pComponentValue;
                                        if (cFldObj.QType > 100)
                                        {
                                            ContentFlds.SetSGValueD(cFldObj.FldName, pComponentValue);
                                            ContentFlds.SetSGSubValueD(cFldObj.FldName, pComponentValue);
                                        }
                                    }
                                    else
                                    {
                                        pCmd2 = pCmd2 + "," + int.Parse(SortColAfter);
                                        if (cFldObj.QType > 100)
                                        {
                                            ContentFlds.SetSGValue(cFldObj.FldName, SortColAfter);
                                            ContentFlds.SetSGSubValue(cFldObj.FldName, SortColAfter);
                                        }
                                    }
                                }
                                else if (cFldObj.nType == 2)
                                {
                                    if (cFldObj.nSumByComponent == 1)
                                    {
                                        pComponentValue = GetPartPlanAttr(ChildId, nComponentFld);
                                        pCmd2 = pCmd2 + "," + pComponentValue;
                                        if (cFldObj.QType > 100)
                                        {
                                            ContentFlds.SetSGValueD(cFldObj.FldName, pComponentValue);
                                            ContentFlds.SetSGSubValueD(cFldObj.FldName, pComponentValue);
                                        }
                                    }
                                    else
                                    {
                                        pCmd2 = pCmd2 + "," + double.Parse(SortColAfter);
                                        if (cFldObj.QType > 100)
                                        {
                                            ContentFlds.SetSGValue(cFldObj.FldName, SortColAfter);
                                            ContentFlds.SetSGSubValue(cFldObj.FldName, SortColAfter);
                                        }
                                    }
                                }
                                else
                                {
                                    pCmd2 = pCmd2 + ",'" + SortColAfter.Replace("'", "''") + "'";
                                }

                            }
                        }
                        if (ColTypeName != "")
                        {
                            pCmd = pCmd + "," + SortCol;
                            pCmd2 = pCmd2 + ",'" + ColTypeName + "'";
                            ColTypeName = "";
                        }
                        if (SubColTypeName != "")
                        {
                            pCmd = pCmd + "," + SubSortCol;
                            pCmd2 = pCmd2 + ",'" + SubColTypeName + "'";
                            SubColTypeName = "";
                        }
                    }	//end if (ChildIdx!=ChildId )
                    else
                    {
                        nIsColCond = 0;
                        SortColAfter = "";
                        for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                        {
                            cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                            if (cFldObj.Expression.IndexOf("CadBom.ParentCode") >= 0 || cFldObj.Expression.IndexOf("CadBom.ParentName") >= 0 ||
                            cFldObj.Expression.IndexOf("CadBom.ParentQnty") >= 0 || cFldObj.Expression.IndexOf("ItemDetl.Qnty") >= 0 ||
                            cFldObj.Expression.IndexOf("CadBom.ParentJianHao") >= 0 || cFldObj.Expression.IndexOf("CadBom.ParentNh") >= 0)
                            {
                                SortColAfter = ContentFlds.GetColName(cFldObj.Expression);
                                if (SortColAfter != "" && !mRow.IsNull(SortColAfter) && mRow[SortColAfter].ToString() != "")
                                {
                                    pCmd = pCmd + "," + SortColAfter;
                                    if (cFldObj.nType == 1)
                                    {
                                        pCmd2 = pCmd2 + "," + int.Parse(mRow[SortColAfter].ToString().Replace("'", "''"));
                                    }
                                    else if (cFldObj.nType == 2)
                                    {
                                        pCmd2 = pCmd2 + "," + double.Parse(mRow[SortColAfter].ToString().Replace("'", "''"));
                                    }
                                    else
                                    {
                                        pCmd2 = pCmd2 + ",'" + mRow[SortColAfter].ToString().Replace("'", "''") + "'";
                                    }
                                    nIsColCond = 1;
                                }
                            }
                        }

                        if (nIsColCond == 0)
                        {
                            for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                            {
                                cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                                if (cFldObj.flag != 0 && cFldObj.nSumByComponent != 1)
                                {
                                    if (cFldObj.PType != 0 || nExistColCond != 0 || cFldObj.QType == 2 || cFldObj.QType == 102)
                                    {
                                        if (cFldObj.Expression.IndexOf("CadBom.ParentCode") < 0 && cFldObj.Expression.IndexOf("CadBom.ParentName") < 0 &&
                                            cFldObj.Expression.IndexOf("CadBom.ParentJianHao") < 0 && cFldObj.Expression.IndexOf("CadBom.ParentNh") < 0)
                                        {
                                            if (cFldObj.Expression.IndexOf("CadBom.ParentQnty") >= 0 ||
                                                cFldObj.Expression.IndexOf("ItemDetl.Qnty") >= 0)
                                            {
                                                if (cFldObj.QType > 100)
                                                {
                                                    ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                    ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                }
                                            }
                                            else if (!mRow.IsNull(cFldObj.FldName) && mRow[cFldObj.FldName].ToString() != "")
                                            {
                                                pCmd = pCmd + "," + cFldObj.FldName;
                                                if (cFldObj.nType == 1)
                                                {
                                                    pCmd2 = pCmd2 + "," + int.Parse(mRow[cFldObj.FldName].ToString());
                                                    if (cFldObj.QType > 100)
                                                    {
                                                        ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                        ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                    }
                                                }
                                                else if (cFldObj.nType == 2)
                                                {
                                                    pCmd2 = pCmd2 + "," + double.Parse(mRow[cFldObj.FldName].ToString());
                                                    if (cFldObj.QType > 100)
                                                    {
                                                        ContentFlds.SetSGValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                        ContentFlds.SetSGSubValue(cFldObj.FldName, mRow[cFldObj.FldName].ToString());
                                                    }
                                                }
                                                else
                                                {
                                                    pCmd2 = pCmd2 + ",'" + mRow[cFldObj.FldName].ToString().Replace("'", "''") + "'";
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    pCmd = pCmd + ")";
                    pCmd2 = pCmd2 + ")";
                    pCmd = pCmd + pCmd2;
                    cmd.CommandText = pCmd;
                    cmd.ExecuteNonQuery();
                    ChildIdx = ChildId;

                    // Non-leaf children are expanded right after their own row.
                    if (nItemType != 3)
                    {
                        LayerLayerExpandChild(ChildId, RptNo, RptCond, TypeId, TabName, sPath + ChildId);
                    }
                } //end foreach
                // Column-condition fields are filled at the end of every call, nested calls
                // included.
                for (nContentFlds = 0; nContentFlds < ContentFlds.mCol.Count; nContentFlds++)
                {
                    cFldObj = (CDItem)ContentFlds.mCol[nContentFlds];
                    if (cFldObj.Cond != "")
                    {
                        FillColData(TabConnect, RptNo, RptCond, cFldObj, TabName);
                    }
                }
                return 1;
            }
            catch
            {
                gErrorCode = 120;
                return 0;
            }
        }


        /// <summary>
        /// Writes the tree under the product by level-by-level expansion, then the product's own
        /// row at the end.
        /// </summary>
        void LayerLayerExpand(string PaperId, string RptId, string RptNo, string TabName, string RptCond)
        {
            // The starting path is the product ID, the same prefix GenDesignBom gives every row.
            LayerLayerExpandChild(PaperId, RptNo, RptCond, "#", TabName, PaperId);
            FillReportData(PaperId, RptNo, "ItemDetl.ChildId='" + SqlText(PaperId) + "'", "#", TabName);
        }

        /// <summary>
        /// Builds a [name|value] string for a material. It takes sort attributes Spec1 to Spec6
        /// from the material's attribute list, Size1 to Size3 from the arguments (skipped when
        /// empty), and other attributes only when numeric. It then adds every flagged numeric
        /// content field except RoughWeight, Ration and MatP, with its current Value. Empty values
        /// are left out: Spec1 20 and Size1 100 give [Spec1|20][Size1|100].
        /// </summary>
        string GetAttribValueList(CDMatSort oMatSort, CDMat oMat, string Size1, string Size2, string Size3)
        {
            string pAttriObjectValueList = "";

            string pAttribName = "";
            string pAttribValue = "";
            string pAttribValueList = "";

            foreach (CDItem oAttribInfo in oMatSort.mMatSortAttribs)
            {
                pAttribName = oAttribInfo.FldName;
                pAttribValue = "";

                // Spec values are taken whatever their type.
                if (pAttribName == "Spec1" || pAttribName == "Spec2" || pAttribName == "Spec3" || pAttribName == "Spec4" || pAttribName == "Spec5" || pAttribName == "Spec6")
                {
                    if (oMat.mAttribList.ContainsKey(pAttribName))
                    {
                        pAttribValue = oMat.mAttribList[pAttribName].ToString();
                    }
                }
                else if (pAttribName == "Size1")
                {
                    if (Size1 != "")
                    {
                        pAttribValue = Size1;
                    }
                    else
                    {
                        continue;
                    }
                }
               
                else if (pAttribName == "Size2")
                {
                    if (Size2 != "")
                    {
                        pAttribValue = Size2;
                    }
                    else
                    {
                        continue;
                    }
                }
                
                else if (pAttribName == "Size3")
                {
                    if (Size3 != "")
                    {
                        pAttribValue = Size3;
                    }
                    else
                    {
                        continue;
                    }
                }
                
                else
                {
                    if (oAttribInfo.nType == 2 || oAttribInfo.nType == 1)
                    {
                        if (oMat.mAttribList.ContainsKey(pAttribName))
                        {
                            pAttribValue = oMat.mAttribList[pAttribName].ToString();
                        }
                    }
                    else
                    {
                        continue;
                    }
                }

                if (pAttribValue != "")
                {
                    pAttribValueList = "[" + pAttribName + "|" + pAttribValue + "]";
                    pAttriObjectValueList = pAttriObjectValueList + pAttribValueList;
                }
            }

            string pFldName = "";
            for (int i = 0; i < ContentFlds.mCol.Count; i++)
            {
                CDItem oContentFld = (CDItem)ContentFlds.mCol[i];
                if (oContentFld.flag != 0)
                {
                    pFldName = oContentFld.FieldName;

                    // The exclusion tests FieldName (the RptFld FieldName column), while the pair
                    // is written under FldName.
                    if (pFldName == "RoughWeight" || pFldName == "Ration" || pFldName == "MatP")
                        continue;

                    if (oContentFld.nType == 2 || oContentFld.nType == 1)
                    {
                        pAttribName = oContentFld.FldName;
                        pAttribValue = oContentFld.Value;

                        if (pAttribValue != "")
                        {
                            pAttribValueList = "[" + pAttribName + "|" + pAttribValue + "]";
                            pAttriObjectValueList = pAttriObjectValueList + pAttribValueList;
                        }
                    }
                }
            }

            return pAttriObjectValueList;
        }

        /// <summary>
        /// Sets NewFlag to 0 on the head and detail rows of RptNo, using a command of its own; the
        /// single RptNo parameter stays bound for both updates. Returns 0 without touching the
        /// database when either table name is empty, and 0 with gErrorCode 121 on failure. The
        /// table names are used exactly as passed.
        /// </summary>
        public int ClearNewFlag(string RptNo, string DescTab, string DetlTab)
        {
            OleDbCommand mCommand;
            if (DescTab == "" || DetlTab == "")
            {
                return 0;
            }
            try
            {
                mCommand = Cn.CreateCommand();
                mCommand.CommandText = "UPDATE  " + DescTab + " Set NewFlag=0 where RptNo=?";
                mCommand.Parameters.AddWithValue("@RptNo", RptNo);
                mCommand.ExecuteNonQuery();
                mCommand.CommandText = "UPDATE  " + DetlTab + " Set NewFlag=0 where RptNo=?";
                mCommand.ExecuteNonQuery();
                return 1;
            }
            catch
            {
                gErrorCode = 121;
                return 0;
            }
        }

        /// <summary>
        /// Writes a finished report to an XML file with up to three tables. HEAD holds the head
        /// output fields from DescTab. CONTENTCOLUMNS holds the detail column names, with the
        /// serial column first when SerialType is 1. CONTENT holds the detail output columns
        /// ordered by RowNo. Locals shadow SerialType, DescTab and DetlTab, so a report run's
        /// fields are not changed. Returns 1, or 0 with gErrorCode 122 on failure.
        /// </summary>
        public int ExportXMLFile(string PaperId, string RptId, string XMLFileName)
        {
            
            gErrorCode = 0;
            int SerialType = 1;
            string DescTab = "";
            string DetlTab = "";
            string RptNo = "";
            string pCmd = "";
            string ptFld = "";
            string SrcCmd = "";
            string ptFldCond = "";
            string ptCond = "";
            OleDbCommand mCommand;
            OleDbDataReader mReader;

            OleDbDataAdapter mAdapter = new OleDbDataAdapter();
            DataSet mDataSet = new DataSet();
            DataTable mTable;
            DataColumn mColumn;
            DataRow mRow;

            try
            {
                mCommand = Cn.CreateCommand();
                mCommand.CommandText = "select a.RptType,a.SerialType,a.DescTab,a.DetlTab,b.RptNo from rptdesc a left join itemrpt b on(" +
                " a.RptId=b.RptId and b.PaperId=?)  where a.rptid=?";
                // The left join returns the report's tables even when ItemRpt has no row for this
                // paper; RptNo is then empty.
                mCommand.Parameters.AddWithValue("@PaperId", PaperId);
                mCommand.Parameters.AddWithValue("@RptId", RptId);
                mReader = mCommand.ExecuteReader();
                if (mReader.Read())
                {
                    int.Parse(mReader["RptType"].ToString());
                    SerialType = int.Parse(mReader["SerialType"].ToString());
                    DescTab = "[" + mReader["DescTab"].ToString() + "]";
                    DetlTab = "[" + mReader["DetlTab"].ToString() + "]";
                    RptNo = mReader["RptNo"].ToString();
                    if (SerialType == 1)
                    {
                        // SerialType 1 puts SerialNo first in the detail select list, under the
                        // alias written here.
                        pCmd = LinkStringByLinker(pCmd, "SerialNo as 序号", ",");
                    }
                }
                mReader.Close();
                
                mCommand.Parameters.Clear();
                // Head output fields (TFlag 0, OutCol 1) in DisplayOrder.
                mCommand.CommandText = "select FldName,DispWidth from rptfld  where TFlag=0  and OutCol=1  and RptId=? order by DisplayOrder ";
                mCommand.Parameters.AddWithValue("@RptId", RptId);
                mReader = mCommand.ExecuteReader();
                while (mReader.Read())
                {
                    ptFld = mReader["FldName"].ToString();
                    SrcCmd = LinkStringByLinker(SrcCmd, ptFld, ",");
                }
                mReader.Close();

                // HEAD is added only when the report has head output fields.
                if (SrcCmd != "")
                {
                    mCommand.Parameters.Clear();
                    mCommand.CommandText = "select " + SrcCmd + " from " + DescTab + " where RptNo=?";
                    mCommand.Parameters.AddWithValue("@RptNo", RptNo);
                    mAdapter.SelectCommand = mCommand;
                    mAdapter.Fill(mDataSet, "HEAD");
                }
                
                // CONTENTCOLUMNS lists the detail column names in output order, one per row.
                mTable = mDataSet.Tables.Add("CONTENTCOLUMNS");
                mColumn = new DataColumn("CONTENTCOLUMN");
                mTable.Columns.Add(mColumn);
                if (SerialType == 1)
                {
                    mRow = mTable.NewRow();
                    mRow[0] = "序号";
                    mTable.Rows.Add(mRow);
                }
                mCommand.Parameters.Clear();
                mCommand.CommandText = "select FldName,DispWidth from rptfld  where TFlag=1 and OutCol=1 and RptId=? order by DisplayOrder ";
                mCommand.Parameters.AddWithValue("@RptId", RptId);
                mReader = mCommand.ExecuteReader();
                while (mReader.Read())
                {
                    ptFld = mReader["FldName"].ToString();
                    pCmd = LinkStringByLinker(pCmd, ptFld, ",");
                    // Rows are kept when any output column is not null, or when PaperId is '#'
                    // (spacer and heading rows). Columns A and B give ((not A is null ) Or (not B
                    // is null ) Or (PaperId='#')).
                    ptFldCond = "(not " + ptFld + " is null )";
                    ptCond = LinkStringByLinker(ptCond, ptFldCond, " Or ");
                    mRow = mTable.NewRow();
                    mRow[0] = ptFld;
                    mTable.Rows.Add(mRow);
                }
                mReader.Close();

                if (pCmd != "")
                {
                    if (ptCond != "")
                    {
                        ptCond = LinkStringByLinker(ptCond, "(PaperId='#')", " Or ");
                        ptCond = "(" + ptCond + ")";
                    }
                    mCommand.Parameters.Clear();
                    if (ptCond != "")
                    {
                        mCommand.CommandText = "select " + pCmd + " from " + DetlTab + " where RptNo=? and  " + ptCond + " order by RowNo";
                    }
                    else
                    {
                        mCommand.CommandText = "select " + pCmd + " from " + DetlTab + " where RptNo=?  order by RowNo";
                    }
                    mCommand.Parameters.AddWithValue("@RptNo", RptNo);
                    mAdapter.SelectCommand = mCommand;
                    mAdapter.Fill(mDataSet, "CONTENT");
                }
                // WriteXml writes every table of the DataSet to the file.
                mDataSet.WriteXml(XMLFileName);
                return 1;
            }
            catch
            {
                gErrorCode = 122;
                return 0;
            }
        }

        /// <summary>
        /// Exports the report data to installpath\Data\name.xml, or to name.xml at the root of
        /// drive C when no install path is given. It then writes ReportInterfaceFile: one
        /// REPORTDATAS row with the report name, the data file path and the template settings from
        /// RptDesc. Existing files are deleted before the export starts. Returns 1, or -1 with
        /// gErrorCode 122 to 125 on failure.
        /// </summary>
        public int ExportReportInterfaceFile(string PaperId, string RptId, string ReportName, string ReportInstallPath, string ReportInterfaceFile)
        {
            gErrorCode = 0;
            string ReportDataFile;
            if (ReportInstallPath == "")
            {
                ReportDataFile = "C:\\" + ReportName + ".xml";
            }
            else
            {
                ReportDataFile = ReportInstallPath + "\\Data\\" + ReportName + ".xml";
            }


            int ret = 0;
            try
            {
                if (File.Exists(ReportInterfaceFile))
                {	//ReportInterfaceFile already exist,so delete
                    File.Delete(ReportInterfaceFile);
                }

                if (File.Exists(ReportDataFile))
                {
                    File.Delete(ReportDataFile);
                }

                ret = ExportXMLFile(PaperId, RptId, ReportDataFile);

            }
            catch
            {
                gErrorCode = 123;
                return -1;
            }

            if (ret == 0)
            {
                //Can not Export report data to xml file,then return -1;
                return -1;
            }

            int nTemplateManner = 0;
            string sFirstTemplate = "";
            string sSecondTemplate = "";
            string sCoverTemplate = "";

            OleDbCommand mCommand;
            OleDbDataReader mReader;
            try
            {
                mCommand = Cn.CreateCommand();
                mCommand.CommandText = "select SerialType,TemplateManner,FirstTemplate,SecondTemplate,CoverTemplate from rptdesc  where rptid=?";
                mCommand.Parameters.AddWithValue("@RptId", RptId);
                mReader = mCommand.ExecuteReader();
                if (mReader.Read())
                {
                    // Without an rptdesc row, the template manner stays 0 and the template names
                    // stay empty.
                    nTemplateManner = int.Parse(mReader["TemplateManner"].ToString());
                    sFirstTemplate = mReader["FirstTemplate"].ToString();
                    sSecondTemplate = mReader["SecondTemplate"].ToString();
                    sCoverTemplate = mReader["CoverTemplate"].ToString();
                }
                mReader.Close();
            }
            catch
            {
                gErrorCode = 124;
                return -1;
            }

            DataSet DataSetObj = new DataSet();
            DataTable mTable;
            DataColumn mColumn;
            DataRow mRow;
            try
            {
                // A single-row table whose columns carry the report name, the data file path, the
                // template manner and the three template names, all as text.
                mTable = DataSetObj.Tables.Add("REPORTDATAS");
                mColumn = new DataColumn("REPORTNAME");
                mTable.Columns.Add(mColumn);
                mColumn = new DataColumn("REPORTDATAFILE");
                mTable.Columns.Add(mColumn);

                mColumn = new DataColumn("TEMPLATEMANNER");
                mTable.Columns.Add(mColumn);
                mColumn = new DataColumn("FIRSTTEMPLATE");
                mTable.Columns.Add(mColumn);
                mColumn = new DataColumn("SECONDTEMPLATE");
                mTable.Columns.Add(mColumn);
                mColumn = new DataColumn("COVERTEMPLATE");
                mTable.Columns.Add(mColumn);



                mRow = mTable.NewRow();
                mRow[0] = ReportName;
                mRow[1] = ReportDataFile;

                mRow[2] = nTemplateManner.ToString();
                mRow[3] = sFirstTemplate;
                mRow[4] = sSecondTemplate;
                mRow[5] = sCoverTemplate;
                mTable.Rows.Add(mRow);
                DataSetObj.WriteXml(ReportInterfaceFile);
                return 1;
            }
            catch
            {
                gErrorCode = 125;
                return -1;
            }
        }
    }
}
