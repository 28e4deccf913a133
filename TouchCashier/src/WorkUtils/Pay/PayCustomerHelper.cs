/*
 * Saves one customer-profile row per sale into T_CUSTOMERFEATURES: the sale code, the paid and
 * discount amounts, and the age and gender from an ArcStudentModel, tagged with the local
 * server-part, shop and machine codes from LocalConfig. The row id comes from
 * LocalConfig.CreateNextSequence, and the insert runs through SyBaseHelper.ExecuteSqlTran. The
 * result is true on success and false after logging any exception.
 */
using System;
using ArcFaceAPI.Model;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Pay
{
    /// <summary>
    /// 客群特征辅助类
    /// </summary>
    class PayCustomerHelper
    {
        /// <summary>
        /// 保存客群特征
        /// </summary>
        /// <param name="sellMasterCode">订单编码</param>
        /// <param name="sellMasterAmount">消费金额</param>
        /// <param name="sellMasterDiscount">优惠金额</param>
        /// <param name="arcStudent">客群特征数据</param>
        /// <returns></returns>
        public static bool SaveCustomerInfo(string sellMasterCode, decimal sellMasterAmount, decimal sellMasterDiscount, ArcFaceAPI.Model.ArcStudentModel arcStudent)
        {
            // Values are formatted straight into the SQL text. Only sellMasterCode has its single
            // quotes doubled. The time column is the digits of yyyyMMddHHmmss read as a decimal,
            // so 14:05:09 ends in ...140509. The race column is always written as 1.
            try
            {
                #region 新增客群特征信息
                //生成4位年份+9位顺序值
                var customerInfoId = LocalConfig.CreateNextSequence("T_CUSTOMERFEATURES", "CUSTOMERFEATURES_ID", "1=1");

                //向T_CUSTOMERFEATURES表中插入数据
                SyBaseHelper.ExecuteSqlTran(string.Format(@"INSERT INTO T_CUSTOMERFEATURES (
                        CUSTOMERFEATURES_ID,SELLMASTER_CODE,CUSTOMERFEATURES_TIME,
                        SERVERPARTCODE,SHOPCODE,MACHINECODE,SELLMASTER_AMOUNT,
                        SELLMASTER_DISCOUNT,CUSTOMERFEATURES_AGE,CUSTOMERFEATURES_GENDER,
                        CUSTOMERFEATURES_RACE) 
                    VALUES ({0},'{1}',{2},
                        '{3}','{4}','{5}',{6},
                        {7},{8},{9},{10})", customerInfoId, sellMasterCode?.Replace("'", "''"), Convert.ToDecimal(System.DateTime.Now.ToString("yyyyMMddHHmmss")),
                    LocalConfig.Code_ServerPart, LocalConfig.Code_Shop, LocalConfig.Code_Machine, sellMasterAmount,
                    sellMasterDiscount, arcStudent.Age, arcStudent.Gender, 1));

                LoggerHelper.WriteLogger($"【{sellMasterCode}】客群特征数据保存成功。");
                #endregion
                return true;
            }
            catch (Exception ex)
            {
                // Failures from the sequence call and from the insert both end here. The caller
                // only sees false; the reason goes to the log.
                LoggerHelper.WriteLogger($"【{sellMasterCode}】客群特征数据保存失败。原因：{ex.Message}。");
                return false;
            }
        }
    }
}
