using TouchCashier.WorkUtils.Other;

namespace TouchCashier.Model
{
    /// <summary>
    /// 销售端分类模型
    /// </summary>
    public class CategoryModel
    {
        /// <summary>
        /// 分类类型(KP=KP分类,LB=销售端分类)
        /// </summary>
        public Enumeration.CategoryType CategoryType { get; set; }
        /// <summary>
        /// 分类名称
        /// </summary>
        public string CategoryName { get; set; }
        /// <summary>
        /// 分类标识(KP=KP_Id)(LB=UserDefinedType_ID)
        /// </summary>
        public decimal CategoryID { get; set; }


    }
}
