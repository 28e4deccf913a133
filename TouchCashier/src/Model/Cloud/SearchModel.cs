namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Paging request wrapper whose SearchParameter carries the filter model. PageIndex starts at
    /// 1, and the PageSize default of 99999 lets one request return a whole table unless the caller
    /// sets a smaller page.
    /// </summary>
    internal class SearchModel <T>
    {
        /// <summary>
        /// 查询类型
        /// </summary>
        public int QueryType { get; set; }

        /// <summary>
        /// 当前页码
        /// </summary>
        public int PageIndex { get; set; } = 1;

        /// <summary>
        /// 每页显示记录数
        /// </summary>
        public int PageSize { get; set; } = 99999;

        /// <summary>
        /// 排序参数
        /// </summary>
        public string SortStr { get; set; }

        /// <summary>
        /// 查询条件参数
        /// </summary>
        public T SearchParameter { get; set; }


    }
}
