/*
 * Holds one material: its ID, spec text, and attribute values keyed by field name.
 */
using System.Collections;

namespace CydaTix
{
	public class CDMat
	{
		public Hashtable	mAttribList=new Hashtable();
		public string		MatID="";
		public string 		MatSpec="";
	}
}
