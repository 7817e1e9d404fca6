/*
 * Holds a tree node's object code and whether the node is a parent, and returns the code as its
 * display text.
 */
namespace LanvoNo.SmartBudget.Classes
{
	public class TreeLeaf
	{
		public bool IsParent
		{
			get { return this.m_isParent; }
		}
		private readonly bool m_isParent = true;
		private readonly string m_objectCode;

		public TreeLeaf(string objectCode, string parent)
		{
			this.m_objectCode = objectCode;
			// Only the exact string "1" marks a parent, so this always overwrites the field's
			// default of true.
			this.m_isParent = (parent == "1");
		}

		public override string ToString()
		{
			// A null code is shown as an empty string, so callers never receive null from
			// ToString.
			if (this.m_objectCode == null)
			{
				return "";
			}
			else
			{
				return this.m_objectCode;
			}
		}
	}
}
