using Newtonsoft.Json;
using System.Collections.Generic;

namespace TouchCashier.Model
{
    /// <summary>
    /// Structured reply made of a list of generic parameter slots.
    /// </summary>
    public class StructResultModel
    {
        /// <summary>
        /// May be null or empty, so check it before indexing.
        /// </summary>
        public List<StructResultobject> ResultObject { get; set; }
    }
    /// <summary>
    /// One structured result. The meaning of the numbered parameters depends on the request and is
    /// not set here. All of them are strings.
    /// </summary>
    public class StructResultobject
    {
        /// <summary>
        /// 请求结果（后台返回）
        /// </summary>
        public string ResultCode { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string FirstParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string SecondParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string ThirdParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string FourthParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string FifthParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string SixthParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string SeventhParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string EighthParameter { get; set; }
        /// <summary>
        /// 结构化结果（后台返回）
        /// </summary>
        public string InterFaceAddress { get; set; }
        /// <summary>
        /// 请求描述（后台返回）
        /// </summary>
        public string ResultDesc { get; set; }
    }
}
