using System;

namespace TouchCashier.Model.Cloud
{
    /// <summary>
    /// Hardware record for a till. MachineBaseInfo_Status defaults to 1, so a newly created
    /// instance is enabled unless it is set to 0.
    /// </summary>
    public class MachineBaseInfoModel
    {
        /// <summary>
        /// 主键（机器有关的信息表标识）
        /// </summary>
        public int? MachineBaseInfo_ID { get; set; }
        /// <summary>
        /// 机器MAC地址识别号
        /// </summary>
        public string Machine_MacAddress { get; set; }
        /// <summary>
        /// 机器序列号识别号
        /// </summary>
        public string Machine_SerNo { get; set; }
        /// <summary>
        /// 操作员工
        /// </summary>
        public int? Staff_ID { get; set; }
        /// <summary>
        /// 操作员工姓名
        /// </summary>
        public string Staff_Name { get; set; }
        /// <summary>
        /// 操作时间
        /// </summary>
        public DateTime? Operate_Date { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string MachineBaseInfo_Desc { get; set; }
        /// <summary>
        /// 机器状态（1：启用，0：禁用）
        /// </summary>
        public int MachineBaseInfo_Status { get; set; } = 1;

    }
}
