/*
 * Finds one material of a category. GetMaterail first cuts Spec1–Spec6 and Size1–Size3 out of a
 * rough-size string, using the split rules on the category's fields. It then looks for a cached
 * CDMat whose name, code and specs equal all the given criteria. On a miss it queries the Material
 * table with one parameter per criterion and accepts only a single matching row. It copies every
 * category field into a new CDMat, caches it in mMaterialList and returns it. A failed split, an
 * empty or ambiguous result, or any exception gives null, and Cn must be set before a lookup
 * misses the cache.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Data;

namespace CydaTix
{

	public class CDMatSort
	{
		public OleDbConnection Cn;

		public string 		SortID="";				//材料类别ID
		public string 		SortName="";			//材料类别名称
		public string 		SortSign="";			//材料类别标记
		public string		RoughExpress1="";		//毛坏计算公式1
		public string		RoughExpress2="";		//毛坏计算公式2
		public string		RoughExpress3="";		//毛坏计算公式3
		public string		RationExpress1="";		//出净率计算公式1
		public string		RationExpress2="";		//出净率计算公式2
		public string		RationExpress3="";		//出净率计算公式3
		public string		AreaExpress1="";		//开料面积计算公公式1
		public string		AreaExpress2="";		//开料面积计算公公式2
		public string		AreaExpress3="";		//开料面积计算公公式3
		public string 		MatPExpress="";			//材料编码前缀表达式
		public string 		SpecExpress="";			//毛坯规格表达式
		public string 		RoughSize = "";         //毛坯规格的改进算法
		public int  		RoughIndex=1;			//毛坏计算公式索引
		public int  		RationIndex=1;			//出净率计算公式索引
		public int  		AreaIndex=1;			//开料面积计算公式索引

		/// <summary>
		/// Field descriptors with their split rules, filled by CDMatSortManager; GetMaterail reads
		/// them but never changes them.
		/// </summary>
		public 	ArrayList	mMatSortAttribs=new ArrayList();//材料属性集
		/// <summary>
		/// Grows by one CDMat per successful query and is searched before the database.
		/// </summary>
		public 	ArrayList   mMaterialList=new ArrayList();  //材料集

		// 20031222 将函数参数由int型改为string型
		// 说明:如果有毛坯规格参数,可以用分割符或其他方式处理毛坯参数得到spec1,spec...size1,size2...等可见属性值
		public CDMat GetMaterail(string SortID,string strMatName,string strMatCode,string strRoughSize,string strMatSpec,
			out string Size1,out string Size2,out string Size3)
		{
			OleDbCommand	MyCom;
			OleDbDataAdapter	MyAdapter=new OleDbDataAdapter();
			DataSet		MyDataSet=new DataSet();
			int nRows=0;
			CDMat   material;
			string szSql="";
			int is_exist=0;
			int nCount=0;
			string tempstr="";
			string tempstr1="";
			// The out values are cleared first, so every return, including null, leaves them
			// defined.
			Size1="";
			Size2="";
			Size3="";
			
			// ss is the spec template, and each derived SpecN value replaces its name in it:
			// "Spec1xSpec2" with Spec1 "10" and Spec2 "20" becomes "10x20".
			string ss = strMatSpec;//为修正没有spec数据的问题
			string Spec1_str="";
			string Spec2_str="";
			string Spec3_str="";
			string Spec4_str="";
			string Spec5_str="";
			string Spec6_str="";
			
			// nCount counts the criteria a cached material must match: name, code, and one for
			// each Spec field the category has.
			if (strMatName!="")nCount++;
			if (strMatCode!="")nCount++;
			
			try
			{
				foreach(CDItem item in mMatSortAttribs)
				{
					if (item.FldName == "Spec1")
					{
						// An empty strRoughSize, a field with no rules, or a failed rule returns
						// null for the whole lookup.
						Spec1_str = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
						nCount++;
					}
					else if (item.FldName == "Spec2")
					{
						Spec2_str = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
						nCount++;
					}
					else if (item.FldName == "Spec3")
					{
						Spec3_str = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
						nCount++;
					}
					else if (item.FldName == "Spec4")
					{
						Spec4_str = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
						nCount++;
					}
					else if (item.FldName == "Spec5")
					{
						Spec5_str = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
						nCount++;
					}
					else if (item.FldName == "Spec6")
					{
						Spec6_str = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
						nCount++;
					}
					else if (item.FldName == "Size1")
					{
						// Size values only go back to the caller; they are not match criteria.
						Size1 = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
					}
					else if (item.FldName == "Size2")
					{
						Size2 = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
					}
					else if (item.FldName == "Size3")
					{
						Size3 = item.GetSplitValue(strRoughSize, out is_exist);
						if (is_exist==0) return null;
					}
				}

				if (nCount==0) return null;

				// A cached material matches only when every given criterion equals its value; a
				// criterion that is not one of the category's fields reads as null and does not match.
				foreach(CDMat mats in mMaterialList)
				{
					is_exist = 0;
					if (strMatName != "" && strMatName == (string)mats.mAttribList["MatName"]) is_exist++;
					if (strMatCode != "" && strMatCode == (string)mats.mAttribList["MatCode"]) is_exist++;
					// Materials cached by this method hold every category field, so a Spec key
					// that is searched for is present.
					if (Spec1_str != "" && Spec1_str == mats.mAttribList["Spec1"].ToString()) is_exist++;
					if (Spec2_str != "" && Spec2_str == mats.mAttribList["Spec2"].ToString()) is_exist++;
					if (Spec3_str != "" && Spec3_str == mats.mAttribList["Spec3"].ToString()) is_exist++;
					if (Spec4_str != "" && Spec4_str == mats.mAttribList["Spec4"].ToString()) is_exist++;
					if (Spec5_str != "" && Spec5_str == mats.mAttribList["Spec5"].ToString()) is_exist++;
					if (Spec6_str != "" && Spec6_str == mats.mAttribList["Spec6"].ToString()) is_exist++;
					
					if (is_exist==nCount)
					{
						return mats;
					}
					
				}
				
				// OleDb binds ? placeholders by position, so each parameter is added in the same
				// order as its clause.
				MyCom=Cn.CreateCommand();
				nRows=0;		

				szSql="select * from Material  where  SortID=?";
				MyCom.Parameters.Add(new OleDbParameter("SortID",SortID));
				if (strMatName != "")
				{
					szSql=szSql + " and MatName=?";
					MyCom.Parameters.Add(new OleDbParameter("MatName",strMatName));
				}

				if (strMatCode!="")
				{
					szSql=szSql + " and  MatCode=?";
					MyCom.Parameters.Add(new OleDbParameter("MatCode",strMatCode));
				}
				
				if (Spec1_str != "")
				{
					if(ss!="")
						ss=ss.Replace("Spec1",Spec1_str);
					szSql=szSql + " and  Spec1=?";
					MyCom.Parameters.Add(new OleDbParameter("Spec1",Spec1_str));
				}	

				if (Spec2_str != "")
				{
					if(ss!="")
						ss=ss.Replace("Spec2",Spec2_str);
					szSql=szSql + " and  Spec2=?";
					MyCom.Parameters.Add(new OleDbParameter("Spec2",Spec2_str));
				}
				
				if (Spec3_str != "")
				{
					if(ss!="")
						ss=ss.Replace("Spec3",Spec3_str);
					szSql=szSql + " and  Spec3=?";
					MyCom.Parameters.Add(new OleDbParameter("Spec3",Spec3_str));
				}

				if (Spec4_str != "")
				{
					if(ss!="")
						ss=ss.Replace("Spec4",Spec4_str);
					szSql=szSql + " and  Spec4=?";
					MyCom.Parameters.Add(new OleDbParameter("Spec4",Spec4_str));
				}

				if (Spec5_str != "")
				{
					if(ss!="")
						ss=ss.Replace("Spec5",Spec5_str);
					szSql=szSql + " and  Spec5=?";
					MyCom.Parameters.Add(new OleDbParameter("Spec5",Spec5_str));
				}

				if (Spec6_str != "")
				{
					if(ss!="")
						ss=ss.Replace("Spec6",Spec6_str);
					szSql=szSql + " and  Spec6=?";
					MyCom.Parameters.Add(new OleDbParameter("Spec6",Spec6_str));
				}

				nRows=0;
				material = new CDMat();
				
				MyCom.CommandText=szSql;
				MyAdapter.SelectCommand =MyCom;
				MyAdapter.Fill(MyDataSet,"TempTab");
				foreach(DataRow dr in MyDataSet.Tables["TempTab"].Rows)
				{
					nRows++;
					// A second row returns null, so an ambiguous match is neither returned nor
					// cached.
					if(nRows>1)
					{
						return null;
					}
					material.MatID = dr["MatID"].ToString();
					material.MatSpec = ss;
					
					foreach(CDItem item in mMatSortAttribs)
					{	
						tempstr1="";
					
						tempstr=item.FldName;
						// A null column is stored as "". Every category field must also be a
						// Material column, or the read throws and the lookup returns null.
						if(!dr.IsNull(tempstr))
							tempstr1=dr[tempstr].ToString();
						else
							tempstr1="";
					
						// Hashtable.Add throws on a repeated key, so two fields with the same name
						// also end in null.
						material.mAttribList.Add(tempstr,tempstr1);
					}
					
				}
				
				// No rows also gives null.
				if(nRows==1)
				{
					mMaterialList.Add(material);
					return material;
				}
				else
				{
					return null;
				}
			}
			catch 
			{
				return null;
			}

		}

		
	}
}
