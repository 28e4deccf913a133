using System.Collections.Generic;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Envelope for a single-object reply. Result_Code is 1 on success and -1 on error, so
    /// Result_Data should only be trusted after checking for 1.
    /// </summary>
    public class ResultDataModel<T>
    {
        /// <summary>
        /// 接口返回(1:成功，-1:错误)
        /// </summary>
        public int Result_Code { get; set; }

        /// <summary>
        /// 接口返回描述
        /// </summary>
        public string Result_Desc { get; set; }

        /// <summary>
        /// 接口返回的实体数据
        /// </summary>
        public T Result_Data { get; set; }
    }


    /// <summary>
    /// Envelope for a paged list reply. The number of pages is TotalCount divided by PageSize,
    /// rounded up, so 250 rows with a page size of 100 gives 3 pages. List may hold fewer than
    /// PageSize items on the last page.
    /// </summary>
    public class ResultListModel<T>
    {
        /// <summary>
        /// 接口返回(1:成功，-1:错误)
        /// </summary>
        public int Result_Code { get; set; }

        /// <summary>
        /// 接口返回描述
        /// </summary>
        public string Result_Desc { get; set; }

        /// <summary>
        /// 接口返回的列表数据
        /// </summary>
        public ResultDataList Result_Data { get; set; }

        /// <summary>
        /// 封装返回的列表对象：
        /// 包含：分页信息，
        /// 整理的List列表数据
        /// </summary>
        public class ResultDataList
        {
            /// <summary>
            /// 返回当前页码
            /// </summary>
            public int PageIndex { get; set; }

            /// <summary>
            /// 每页显示记录数
            /// </summary>
            public int PageSize { get; set; }

            /// <summary>
            /// 总记录条数
            /// </summary>
            public int TotalCount { get; set; }

            /// <summary>
            /// 接口实体列表
            /// </summary>
            public List<T> List { get; set; }
        }
    }
}
