namespace CydaTix
{
	/// <summary>
	/// One rule of a field's split table; GetSplitValue uses Sep when set, otherwise the first
	/// positive of WithHead, WithTail, MoveHead, MoveTail.
	/// </summary>
	public class CDFldSplit
	{
		//自定义字段分割表系列类2003.12.15
		public string 		SortID="";			//对应属性的材料类别
		public string 		FldID="";			//属性名称
		public string       Sep="";				//字符串分割符
		public int    		SepIndex=0;			//分割符位置
		public int    		WithHead=0;			//取首、尾几位
		public int    		WithTail=0;
		public int    		MoveHead=0;			//移动、去头位置
		public int    		MoveTail=0;
		public int    		SplitLen=0;			//分割后长度
	}
}
