/*
 * Describes one mapped field: its stored value and numeric sums, plus an ordered list of
 * CDFldSplit rules. GetSplitValue runs those rules in list order, each on the previous rule's
 * output, to cut a spec value out of a longer string. It stops at the first rule that cannot
 * apply.
 */
using System;
using System.Collections;

namespace CydaTix
{

	public class CDItem
	{
		public string 		FldId="";		//第一个属性的ID
		public string 		TabName="";		//表名
		public string 		FieldName="";	//EMODEL属性名
		public string 		FldName="";		//属性名称
		public string 		Expression="";	//表达式
		public string       Cond="";		//外部导入映射条件
		public string 		Value="";		//值
		public string       Seps="";		//分割字符集
		public int    		nType=0;		//类型-0:属性,1:比重,2:体积
		public int    		flag=0;			//使用标志
		public int    		QType=0;		//单位改变类型
		public int    		PType=0;		//精度要求类型
		public int    		OutCol=0;		//输出行列销

		public int    		OrderFld=0; 	//排序列销
		public int    		GroupFld=0; 	//分组列销
		public int    		SortOrder=0; 	//排序方式 0-升序 1-降序
		public double		SGValue=0;  	//若属性为比重,则向此成员变量累加
		public double		SGSubValue=0;	//若属性为轮廓体积,则向此成员变量累加
		//2003.04.04 轮廓的两个成员扩大到double型(因为把形状取出来后是double型)
		public int          nSumByComponent=0;  //标志该属性是否根据子件的相应属性相加而得到
		public ArrayList	mFldSplits=new ArrayList();			//属性拆分表

		//2003.12.15 新增,此函数用于得到此属性的拆分项个数,如果没有拆分项则返回0.
		public int GetSplitItemCount()
		{
			return mFldSplits.Count;
		}

		//2003.12.15 新增,此函数用于对相应属性值按定义好的属性拆分表处理后得到属性的材料规格值
        //如果成功则将nRetVal设为1,否则将nRetVal设为0
		public string GetSplitValue(string strValue, out int nRetVal)
		{
			// 1 means every rule applied. When a rule fails, the loop stops with 0 and returns the
			// text as cut by the earlier rules.
			nRetVal=1;
			if(strValue=="")
			{
				nRetVal=0;
				return strValue;
			}
			if(mFldSplits.Count<1)
			{
				nRetVal=0;
				return strValue;
			}
			string strRetVal = strValue;
			string strTemp="";
			int nIndex=0;
			int nWithHead=0;
			int nWithTail=0;
			int nMoveHead=0;
			int nMoveTail=0;
			try
			{
				foreach(CDFldSplit item in mFldSplits)
					//对每个拆分项处理，处理结果送给strRetVal
				{		
					// Each character of Sep is a separator, and SepIndex counts pieces from 1:
					// "A-B-C" with Sep "-" and SepIndex 2 gives "B". Split makes at most 30
					// pieces, and the last one holds the rest.
					if(item.Sep!="")
					{
						strTemp=item.Sep;
						nIndex=item.SepIndex-1;		//取"MDD2.0.0.0",第二个"."前的字符
						int nLen = strTemp.Length;
						char[] ss = strTemp.ToCharArray(0, nLen);
						string[] strSplit = strRetVal.Split(ss, 30);
						if((nIndex<0)||(nIndex>strSplit.Length-1))		//检查越界
						{
							nRetVal=0;
							break;
						}
						strRetVal=strSplit[nIndex].Trim();
					}
					else
					{
						// Without a separator, one cut is used: the first positive count in the
						// order WithHead, WithTail, MoveHead, MoveTail. If all four are 0 the rule
						// fails. On "ABCDE" with 2, WithHead gives "AB", WithTail "DE", MoveHead
						// "CDE" and MoveTail "ABC", each trimmed.
						int nOriginLen=strRetVal.Length;
						if (item.WithHead >0)
						{
							nWithHead=item.WithHead;
							if(nWithHead>nOriginLen) //越界
							{
								nRetVal=0;
								break;
							}
							strRetVal=strRetVal.Substring(0,nWithHead).Trim();
						}
						else if (item.WithTail>0)
						{
							nWithTail=item.WithTail;
							if(nWithTail>nOriginLen) //越界
							{
								nRetVal=0;
								break;
							}
							strRetVal=strRetVal.Substring(nOriginLen-nWithTail,nWithTail).Trim();
						}
						else if (item.MoveHead>0)
						{
							nMoveHead=item.MoveHead;
							// Dropping characters must leave at least one, so a count equal to the
							// length fails, while keeping the whole length is allowed.
							if(nMoveHead>= nOriginLen) //越界
							{
								nRetVal=0;
								break;
							}
							strRetVal=strRetVal.Substring(nMoveHead,nOriginLen-nMoveHead).Trim();
						}
						else if (item.MoveTail>0)
						{
							nMoveTail=item.MoveTail;
							if(nMoveTail>= nOriginLen) //越界
							{
								nRetVal=0;
								break;
							}
							strRetVal=strRetVal.Substring(0,nOriginLen-nMoveTail).Trim();
						}
						else
						{
							nRetVal=0;
							break;
						}
					}
				}	
				return strRetVal;
			}
			catch
			{
				// An exception returns the text reached so far, with nRetVal still 1.
				return strRetVal;
			}
		}
	}
}
