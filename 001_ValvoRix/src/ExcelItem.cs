/*
 * Extends the inherited model with an address string and collects such items in a list.
 */
namespace ValvoRix
{
    public class ExcelItem : Models.SM_ParaModel
    {
        public string CoEAddressStr;
    }

    public class ItemGroup
    {
        /// <summary>
        /// Starts as an empty list, so it is non-null until reassigned.
        /// </summary>
        public  System.Collections.Generic.List<ExcelItem> _itemList = new System.Collections.Generic.List<ExcelItem>();
    }
}
