/*
 * Keeps an ordered list of CDItem field descriptors and reads or writes them by name, using linear
 * scans that stop at the first match. Add creates an item with flag 0. The setters find the item
 * with a matching FldName, then store, append or add to a value and set flag to 1. GetValue
 * returns a value only once that flag is set.
 */
using System;
using System.Collections;

namespace CydaTix
{
	public class CDHash
	{
		/// <summary>
		/// Items stay in insertion order, so when two items share a FldName, every name lookup
		/// finds only the earlier one.
		/// </summary>
		public ArrayList	mCol=new ArrayList();

        public CDHash()
        {
        }

        public CDItem Add(string FldId, string Expression, string FldName,int QType,int PType,
			int OutCol,int nType,int OrderFld,int GroupFld,int SortOrder,string Cond,		//新增,20031226
			string Seps, int nSumByComponent,string FieldName)								//新增,20040127
		{
			CDItem item=new CDItem();
			item.FldId=FldId;
			item.Expression=Expression;
			item.FldName=FldName;
			item.QType=QType;
			item.PType=PType;
			item.OutCol=OutCol;
			item.nType=nType;
			item.OrderFld=OrderFld;
			item.GroupFld=GroupFld;
			item.SortOrder=SortOrder;
			item.Cond=Cond;
			item.Seps=Seps;
			item.nSumByComponent=nSumByComponent;
			item.FieldName=FieldName;
			item.flag=0;
			mCol.Add(item);		
			return item;
		}

		public int SetValue(string Name,string Value)
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldName==Name)
				{
					// Type 0 values get their single quotes doubled, the form a quoted SQL literal
					// needs: a'b becomes a''b. Other types are stored as given.
					if(item.nType==0)
					{
						item.Value=Value.Replace("'","''");
					}
					else
					{
						item.Value=Value;
					}
					item.flag=1;
					return 1;
				}
			}
			return 0;
		}

		public int SetMValue(string Name,string Value)
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldName==Name)
				{
					if(item.nType==0)
					{
						// Appends to whatever Value already holds; right after Init that is "", so
						// the first call acts like SetValue.
						item.Value = item.Value + Value.Replace("'","''");
					}
					else
					{
						item.Value = item.Value + Value;
					}
					item.flag=1;
					return 1;
				}
			}
			return 0;
		}

		//对于类型为比重和轮廓体积的字段,单独处理2003.03.01
		public int SetSGValue(string Name,string Value)
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldName==Name)
				{
					// Only types 1 and 2 add to the sum; for any other type the name still counts
					// as found, 1 is returned and flag is left as it was. The three other SG
					// setters follow the same rule. double.Parse throws on non-numeric text, and
					// the exception reaches the caller.
					if(item.nType==1 || item.nType==2)
					{
						item.SGValue += double.Parse(Value);
						item.flag=1;
					}
					return 1;
				}
			}
			return 0;
		}

		//对于类型为比重和轮廓体积的字段,单独处理2003.03.01
		public int SetSGSubValue(string Name, string Value)
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldName == Name)
				{
					if(item.nType==1 || item.nType == 2)
					{
						item.SGSubValue += double.Parse(Value);
						item.flag=1;
					}
					return 1;
				}
			}
			return 0;
		}

		public int SetSGValueD(string Name,double Value)	//重载,传入double类,2003.04.04
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldName==Name)
				{
					if(item.nType==1 || item.nType==2)
					{
						item.SGValue += Value;
						item.flag=1;
					}
					return 1;
				}
			}
			return 0;
		}

		public int SetSGSubValueD(string Name, double Value)//重载,传入double类,2003.04.04
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldName == Name)
				{
					if(item.nType==1||item.nType == 2)
					{
					   item.SGSubValue += Value;
					   item.flag=1;
					}	
					return 1;
				}
			}
			return 0;
		}

		public string GetValue(string Name)
		{
			foreach(CDItem item in mCol)
			{
				// Returns "" both when the name is absent and when the item was never set, so
				// callers cannot tell the two apart.
				if(item.FldName==Name && item.flag==1)
				{
					return item.Value;
				}
			}
			return "";
		}

		public string GetColName(string Expression)
		{
			foreach(CDItem item in mCol)
			{
				if(item.Expression==Expression)
				{
					return item.FldName;
				}
			}
			return "";
		}

		public CDItem GetFldItem(string FldId)
		{
			foreach(CDItem item in mCol)
			{
				if(item.FldId==FldId)
				{
					return item;
				}
			}
			return null;
		}

		public void Init()
		{
			foreach(CDItem item in mCol)
			{
				// Only Value is reset; flag, SGValue and SGSubValue keep their contents, so a
				// flagged item reads back as "".
				item.Value="";
			}
		}
	}

}
