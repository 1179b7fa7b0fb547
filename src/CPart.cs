/*
 * Holds one part's ID and quantities, its parent's ID, code, name and quantity, a weight, five
 * plan attributes and an expansion flag.
 */
namespace CydaTix
{

	public class CPart
	{
		public string m_csObjID="";
		public string m_csParentObjID="";
		public string m_csParentCode="";
		public string m_csParentName="";
		public double m_dParentQnty=0;

		public double m_dQnty=0;
		public double m_dTolQnty=0;
		public double m_dWeight=0;
		public double m_dPlanAttr1=0;
		public double m_dPlanAttr2=0;
		public double m_dPlanAttr3=0;
		public double m_dPlanAttr4=0;
		public double m_dPlanAttr5=0;
        public int   m_nExpanded=0;
   
	}
}
