/*
 * Loads material categories from the database and caches them as CDMatSort objects. GetMatSort
 * chooses one lookup by its first non-empty argument: category name, category sign, or material
 * name and code joined to their category. The name and sign lookups check mMatSorts first. Each
 * lookup needs exactly one MatSort row and copies its formulas into a new CDMatSort that shares
 * Cn. It then reads the category's fields from FldMap in OrderNo order, loads split rules from
 * FldSplit for the Spec and Size fields, and caches the category. GetMatCalExpress separately
 * reads the ration formulas and code-prefix expression from the MAT row, and Cn must be open
 * before either method is called.
 */
using System;
using System.Collections;
using System.Data.OleDb;

using System.Data;

namespace CydaTix
{

	public class CDMatSortManager
	{
		/// <summary>
		/// Passed to every CDMatSort built here, which uses it for its own material queries.
		/// </summary>
		public OleDbConnection Cn;

		/// <summary>
		/// A category built here is added only after its fields and split rules load without error,
		/// so a partly loaded one is not cached.
		/// </summary>
		public ArrayList	mMatSorts=new ArrayList();
		/// <summary>
		/// Within this class these are set only by GetMatCalExpress.
		/// </summary>
		public string		RationExpress1="";		//出净率计算公式1
		public string		RationExpress2="";		//出净率计算公式2
		public string		RationExpress3="";		//出净率计算公式3
		public string 		MatPExpress="";			//材料编码前缀表达式

		//从数据库中取属性分割信息放在obj的成员mFldSplits中
		private int GetAttribSplitInfo(string SortID, string AttribName, CDItem obj)
		{
			// Returns 1 for any number of rows, zero included, so a field without split rules
			// still loads. 0 comes only from a null obj or an exception. Rules are appended, so a
			// second call for the same obj adds them twice.
			if(obj == null) return 0;
			
			CDFldSplit item;
			
			OleDbCommand MyCom;
			OleDbDataAdapter MyAdapter=new OleDbDataAdapter();
			DataSet MyDataSet=new DataSet();

			try
			{
				MyCom = Cn.CreateCommand();
				// OrderNo sets the order in which GetSplitValue applies the rules.
				MyCom.CommandText = "select *  from FldSplit where SortID=? and FldId=?  order by OrderNo ";
				MyCom.Parameters.Add(new OleDbParameter("SortID",SortID));
				MyCom.Parameters.Add(new OleDbParameter("FldId",AttribName));
				MyAdapter.SelectCommand = MyCom;
				MyAdapter.Fill(MyDataSet,"FldSplit");
				foreach(DataRow dr in MyDataSet.Tables["FldSplit"].Rows)
				{
					item=new CDFldSplit();
					
					item.FldID=AttribName;
					item.SortID=SortID;
					// Null columns keep the defaults "" and 0, and a rule left all at defaults
					// makes GetSplitValue fail for that field. A non-integer count makes int.Parse
					// throw, which gives 0.
					if(!dr.IsNull("Sep")) item.Sep=dr["Sep"].ToString();
					if(!dr.IsNull("SepIndex")) item.SepIndex=int.Parse(dr["SepIndex"].ToString());
					if(!dr.IsNull("WithHead")) item.WithHead=int.Parse(dr["WithHead"].ToString());
					if(!dr.IsNull("WithTail")) item.WithTail=int.Parse(dr["WithTail"].ToString());
					if(!dr.IsNull("MoveHead")) item.MoveHead=int.Parse(dr["MoveHead"].ToString());
					if(!dr.IsNull("MoveTail")) item.MoveTail=int.Parse(dr["MoveTail"].ToString());
					if(!dr.IsNull("SplitLen")) item.SplitLen=int.Parse(dr["SplitLen"].ToString());
					
					obj.mFldSplits.Add(item);
				}
				return 1;
			}
			catch
			{
				return 0;
			}
		}

		/// <summary>
		/// Only the first non-empty argument is used: if both a name and a sign are given, the sign
		/// is ignored, and if all four are empty the result is null.
		/// </summary>
		public CDMatSort GetMatSort(string strSortName,string strSortSign,string strMatName, string strMatCode)
		{
			OleDbCommand	MyCom;
			OleDbDataAdapter	MyAdapter=new OleDbDataAdapter();
			DataSet		MyDataSet=new DataSet();
			int			nRows=0;
			CDMatSort   item;
			CDItem      Fld;
			string		szSql;
			string 		SortID="";
			string		SortName="";
			string		SortSign="";
			string    	RoughExpress1="";
			string    	RoughExpress2="";
			string    	RoughExpress3="";
			string    	AreaExpress1="";
			string    	AreaExpress2="";
			string    	AreaExpress3="";
			string 		MatPExpress="";
			string 		SpecExpress="";
			string		RoughSize = ""; 
			int  		RoughIndex=1;
			int  		RationIndex=1;
			int  		AreaIndex=1;				
			try
			{				
				// One command serves both queries of a branch; its parameters are cleared before
				// the second query so the first binding does not carry over.
				MyCom=Cn.CreateCommand();

				if(strSortName != "")
				{
					foreach(CDMatSort obj in mMatSorts)
					{
						// A cached category is returned as it is, without rereading the database.
						if(obj.SortName == strSortName) return obj;
					}
					
					nRows=0;		
					MyCom.CommandText= "select * from MatSort  where SortName=?";
					MyCom.Parameters.Add(new OleDbParameter("SortName",strSortName));
					MyAdapter.SelectCommand =MyCom;
					MyAdapter.Fill(MyDataSet,"TempTab");
					foreach(DataRow dr in MyDataSet.Tables["TempTab"].Rows)
					{
						nRows++;
						// Two rows with one name are ambiguous and give null, and nothing is
						// cached.
						if(nRows>1)
						{
							return null;
						}
						// SortID has no null check; a null column reads as "".
						SortID=dr["SortID"].ToString();						
						SortName=strSortName;
						if(!dr.IsNull("SortSign")) SortSign=dr["SortSign"].ToString();
						if(!dr.IsNull("RoughExpress1")) RoughExpress1=dr["RoughExpress1"].ToString();
						if(!dr.IsNull("RoughExpress2")) RoughExpress2=dr["RoughExpress2"].ToString();
						if(!dr.IsNull("RoughExpress3")) RoughExpress3=dr["RoughExpress3"].ToString();
						if(!dr.IsNull("AreaExpress1")) AreaExpress1=dr["AreaExpress1"].ToString();
						if(!dr.IsNull("AreaExpress2")) AreaExpress2=dr["AreaExpress2"].ToString();
						if(!dr.IsNull("AreaExpress3")) AreaExpress3=dr["AreaExpress3"].ToString();
						if(!dr.IsNull("MatPExpress")) MatPExpress=dr["MatPExpress"].ToString();
                        if(!dr.IsNull("SpecExpress")) SpecExpress=dr["SpecExpress"].ToString();
                        if(!dr.IsNull("RoughSize")) RoughSize=dr["RoughSize"].ToString();
                        // The three index columns have no null check: a null reads as "",
                        // int.Parse throws, and the catch returns null.
                        RoughIndex=int.Parse(dr["RoughIndex"].ToString());
						RationIndex=int.Parse(dr["RationIndex"].ToString());
						AreaIndex=int.Parse(dr["AreaIndex"].ToString());
					}
					// Zero rows also gives null.
					if(nRows==1)
					{
						item=new CDMatSort();
						item.Cn=Cn;
				
						item.SortID=SortID;
						item.SortName=SortName;
						item.SortSign=SortSign;
						item.RoughExpress1=RoughExpress1;
						item.RoughExpress2=RoughExpress2;
						item.RoughExpress3=RoughExpress3;
						item.AreaExpress1=AreaExpress1;
						item.AreaExpress2=AreaExpress2;
						item.AreaExpress3=AreaExpress3;
						item.MatPExpress=MatPExpress;
                        item.SpecExpress=SpecExpress;
                        item.RoughSize = RoughSize;
                        item.RoughIndex=RoughIndex;
						item.RationIndex=RationIndex;
						item.AreaIndex=AreaIndex;
												
						
						MyCom.Parameters.Clear();
						// distinct covers all five columns, yet only FldName and Type are used, so
						// one FldName with two TabName or MapName values comes back twice.
						MyCom.CommandText=  "select distinct  TabName,FldName,MapName,Type ,OrderNo  from FldMap  where DescName=?  ORDER BY OrderNo";
						MyCom.Parameters.Add(new OleDbParameter("DescName",SortID));
						MyAdapter.SelectCommand = MyCom;
						// The field rows go to their own table, TempTab2, so they are not mixed
						// with the MatSort rows in TempTab.
						MyAdapter.Fill(MyDataSet,"TempTab2");

						foreach(DataRow dr in MyDataSet.Tables["TempTab2"].Rows)
						{
							Fld=new CDItem();							
							
							Fld.FldName=dr["FldName"].ToString();
							// Type becomes nType; non-integer text throws, and the lookup gives
							// null.
							Fld.nType=int.Parse(dr["Type"].ToString());
							
							//20040212: 取属性分割表中数据
							if(Fld.FldName == "Spec1" || Fld.FldName == "Spec2" || Fld.FldName == "Spec3" || Fld.FldName == "Spec4"
								|| Fld.FldName == "Spec5" || Fld.FldName == "Spec6" || Fld.FldName == "Size1" || Fld.FldName == "Size2"
								|| Fld.FldName == "Size3")
							{
								// Split rules are loaded only for the Spec and Size fields that
								// GetMaterail splits; a load failure gives null.
								if(GetAttribSplitInfo(SortID, Fld.FldName, Fld)==0) return null;
							}

							// Fields keep the OrderNo order of the query.
							item.mMatSortAttribs.Add(Fld);
						}
						// The category is cached once its fields and their split rules are loaded.
						mMatSorts.Add(item);
						return item;
					}
					else
					{
						return null;
					}
				}
				else if(strSortSign != "")
				{					
					// Reached only with an empty name; the cache is searched by sign.
					foreach(CDMatSort obj in mMatSorts)
					{
						if(obj.SortSign == strSortSign) return obj;
					}

					nRows=0;		
					MyCom.CommandText= "select * from MatSort  where SortSign=?";
					MyCom.Parameters.Add(new OleDbParameter("SortSign",strSortSign));
					MyAdapter.SelectCommand =MyCom;
					MyAdapter.Fill(MyDataSet,"TempTab");
					foreach(DataRow dr in MyDataSet.Tables["TempTab"].Rows)
					{
						nRows++;
						if(nRows>1)
						{
							return null;
						}
						SortID=dr["SortID"].ToString();
						SortSign=strSortSign;
						// Here the sign comes from the argument and the name from the row.
						if(!dr.IsNull("SortName")) SortName=dr["SortName"].ToString();						
						if(!dr.IsNull("RoughExpress1")) RoughExpress1=dr["RoughExpress1"].ToString();
						if(!dr.IsNull("RoughExpress2")) RoughExpress2=dr["RoughExpress2"].ToString();
						if(!dr.IsNull("RoughExpress3")) RoughExpress3=dr["RoughExpress3"].ToString();
						if(!dr.IsNull("AreaExpress1")) AreaExpress1=dr["AreaExpress1"].ToString();
						if(!dr.IsNull("AreaExpress2")) AreaExpress2=dr["AreaExpress2"].ToString();
						if(!dr.IsNull("AreaExpress3")) AreaExpress3=dr["AreaExpress3"].ToString();
						if(!dr.IsNull("MatPExpress")) MatPExpress=dr["MatPExpress"].ToString();
						if(!dr.IsNull("SpecExpress")) SpecExpress=dr["SpecExpress"].ToString();
                        if(!dr.IsNull("RoughSize")) RoughSize=dr["RoughSize"].ToString();
                        RoughIndex=int.Parse(dr["RoughIndex"].ToString());
						RationIndex=int.Parse(dr["RationIndex"].ToString());
						AreaIndex=int.Parse(dr["AreaIndex"].ToString());
					}
					if(nRows==1)
					{
						item=new CDMatSort();
						item.Cn=Cn;
				
						item.SortID=SortID;
						item.SortName=SortName;
						item.SortSign=SortSign;
						item.RoughExpress1=RoughExpress1;
						item.RoughExpress2=RoughExpress2;
						item.RoughExpress3=RoughExpress3;
						item.AreaExpress1=AreaExpress1;
						item.AreaExpress2=AreaExpress2;
						item.AreaExpress3=AreaExpress3;
						item.MatPExpress=MatPExpress;
						item.SpecExpress=SpecExpress;
                        item.RoughSize = RoughSize;
                        item.RoughIndex=RoughIndex;
						item.RationIndex=RationIndex;
						item.AreaIndex=AreaIndex;
												
						
						MyCom.Parameters.Clear();
						MyCom.CommandText=  "select distinct  TabName,FldName,MapName,Type ,OrderNo  from FldMap  where DescName=?  ORDER BY OrderNo";
						MyCom.Parameters.Add(new OleDbParameter("DescName",SortID));
						MyAdapter.SelectCommand = MyCom;
						MyAdapter.Fill(MyDataSet,"TempTab2");
						foreach(DataRow dr in MyDataSet.Tables["TempTab2"].Rows)
						{
							Fld=new CDItem();							
							
							Fld.FldName=dr["FldName"].ToString();
							Fld.nType=int.Parse(dr["Type"].ToString());
							
							if(Fld.FldName == "Spec1" || Fld.FldName == "Spec2" || Fld.FldName == "Spec3" || Fld.FldName == "Spec4"
								|| Fld.FldName == "Spec5" || Fld.FldName == "Spec6" || Fld.FldName == "Size1" || Fld.FldName == "Size2"
								|| Fld.FldName == "Size3"){
								// As in the name branch, a split-rule load failure gives null.
								if(GetAttribSplitInfo(SortID, Fld.FldName, Fld)==0) return null;
							}
							item.mMatSortAttribs.Add(Fld);
						}
						mMatSorts.Add(item);
						return item;
					}
					else
					{
						return null;
					}
				}
				else if(strMatName != "" || strMatCode != "")
				{
					// This branch does not search mMatSorts, so each successful call reads the
					// database and appends another CDMatSort, even for a category already cached.
					nRows=0;		
					// distinct a.* folds several matching materials of one category into one row;
					// matches in two categories give two rows and null.
					szSql = "select distinct a.* from MatSort a,Material b  where a.SortID=b.SortID ";
					
					if(strMatName != "")
					{
						szSql = szSql + " and b.MatName=?";
						// Placeholders bind by position, so MatName is added before MatCode to
						// match the SQL text.
						MyCom.Parameters.Add(new OleDbParameter("MatName",strMatName));
					}
					if(strMatCode != "")
					{
						szSql = szSql + " and b.MatCode=?";
						MyCom.Parameters.Add(new OleDbParameter("MatCode",strMatCode));
					}
					
					MyCom.CommandText= szSql;
					MyAdapter.SelectCommand =MyCom;
					MyAdapter.Fill(MyDataSet,"TempTab");
					foreach(DataRow dr in MyDataSet.Tables["TempTab"].Rows)
					{
						nRows++;
						if(nRows>1)
						{
							return null;
						}
						SortID=dr["SortID"].ToString();	
						// SortName has no null check here; a null reads as "".
						SortName=dr["SortName"].ToString();						
						if(!dr.IsNull("SortSign")) SortSign=dr["SortSign"].ToString();
						if(!dr.IsNull("RoughExpress1")) RoughExpress1=dr["RoughExpress1"].ToString();
						if(!dr.IsNull("RoughExpress2")) RoughExpress2=dr["RoughExpress2"].ToString();
						if(!dr.IsNull("RoughExpress3")) RoughExpress3=dr["RoughExpress3"].ToString();
						if(!dr.IsNull("AreaExpress1")) AreaExpress1=dr["AreaExpress1"].ToString();
						if(!dr.IsNull("AreaExpress2")) AreaExpress2=dr["AreaExpress2"].ToString();
						if(!dr.IsNull("AreaExpress3")) AreaExpress3=dr["AreaExpress3"].ToString();
						if(!dr.IsNull("MatPExpress")) MatPExpress=dr["MatPExpress"].ToString();
						if(!dr.IsNull("SpecExpress")) SpecExpress=dr["SpecExpress"].ToString();
						if(!dr.IsNull("RoughSize")) RoughSize=dr["RoughSize"].ToString();
						RoughIndex=int.Parse(dr["RoughIndex"].ToString());
						RationIndex=int.Parse(dr["RationIndex"].ToString());
						AreaIndex=int.Parse(dr["AreaIndex"].ToString());
					}
                    
                    
					if(nRows==1)
					{
						item=new CDMatSort();
						item.Cn=Cn;
				
						item.SortID=SortID;
						item.SortName=SortName;
						item.SortSign=SortSign;
						item.RoughExpress1=RoughExpress1;
						item.RoughExpress2=RoughExpress2;
						item.RoughExpress3=RoughExpress3;
						item.AreaExpress1=AreaExpress1;
						item.AreaExpress2=AreaExpress2;
						item.AreaExpress3=AreaExpress3;
						item.MatPExpress=MatPExpress;
						item.SpecExpress=SpecExpress;
                        item.RoughSize = RoughSize;
                        item.RoughIndex=RoughIndex;
						item.RationIndex=RationIndex;
						item.AreaIndex=AreaIndex;
												
						
						MyCom.Parameters.Clear();
						MyCom.CommandText=  "select distinct  TabName,FldName,MapName,Type ,OrderNo  from FldMap  where DescName=? ORDER BY OrderNo";
						MyCom.Parameters.Add(new OleDbParameter("DescName",SortID));
						MyAdapter.SelectCommand = MyCom;
						MyAdapter.Fill(MyDataSet,"TempTab2");
						foreach(DataRow dr in MyDataSet.Tables["TempTab2"].Rows)
						{
							Fld=new CDItem();							
							
							Fld.FldName=dr["FldName"].ToString();
							Fld.nType=int.Parse(dr["Type"].ToString());
							
							if(Fld.FldName == "Spec1" || Fld.FldName == "Spec2" || Fld.FldName == "Spec3" || Fld.FldName == "Spec4"
								|| Fld.FldName == "Spec5" || Fld.FldName == "Spec6" || Fld.FldName == "Size1" || Fld.FldName == "Size2"
								|| Fld.FldName == "Size3"){
								if(GetAttribSplitInfo(SortID, Fld.FldName, Fld)==0) return null;
							}
							item.mMatSortAttribs.Add(Fld);
						}
						mMatSorts.Add(item);
						return item;
					}
					else
					{
						return null;
					}
				}
				return null;
			}
			catch 
			{
				// Any database or parse exception gives null.
				return null;
			}
		}

		//取出净率计算公式及材料编码前缀表达式
		public int GetMatCalExpress()
		{
			OleDbCommand	MyCom;
			OleDbDataAdapter	MyAdapter=new OleDbDataAdapter();
			DataSet		MyDataSet=new DataSet();
			try
			{
				MyCom=Cn.CreateCommand();
				// Reads the row whose SortID is MAT. With several such rows, the last non-null
				// values win; with none, the fields keep their values and 1 is still returned.
				MyCom.CommandText= "select * from MatSort  where SortID='MAT'";
				MyAdapter.SelectCommand =MyCom;
				MyAdapter.Fill(MyDataSet,"TempTab");
				foreach(DataRow dr in MyDataSet.Tables["TempTab"].Rows)
				{
					if(!dr.IsNull("RationExpress1")) RationExpress1=dr["RationExpress1"].ToString();
					if(!dr.IsNull("RationExpress2")) RationExpress2=dr["RationExpress2"].ToString();
					if(!dr.IsNull("RationExpress3")) RationExpress3=dr["RationExpress3"].ToString();
					if(!dr.IsNull("MatPExpress")) MatPExpress=dr["MatPExpress"].ToString();
				}
				return 1;
			}
			catch
			{
				// 0 means the query or a read threw; fields assigned before the exception keep
				// their new values.
				return 0;
			}
		}
	}
}
