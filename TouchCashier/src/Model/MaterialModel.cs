/*
 * Holds one material entry as plain properties: the ids and IsValid are decimals, while the type,
 * name and description are strings.
 */
namespace TouchCashier.Model
{
    public class MaterialModel
    {
        public decimal Material_Id { get; set; }
        public string Commodity_Type { get; set; }
        public string Material_Type { get; set; }
        public string Material_Name { get; set; }
        public decimal IsValid { get; set; }
        public string Material_Desc { get; set; }
        public decimal Pid { get; set; }
    }
}
