/*
 * Lists primary documents; its save id joins the schema object code and the link, as in
 * "CODE#LINK_primlist".
 */
using LanvoNo.SmartBudget.Interfaces;

namespace LanvoNo.SmartBudget.DocumentClasses
{
    internal class PrimaryDocumentList : DocumentList, IPrimaryDocumentList
    {
        public PrimaryDocumentList(PrimaryDocumentSchema schema, string[] links) : base(schema, links) {}

        public override string GetSaveId()
        {
            return string.Format("{0}#{1}_primlist", Schema.ObjectCode, this.Link);
        }

    }
}
