/*
 * Checks credentials and start-up conditions for the cashier. PersonLogin looks the worker up and
 * rejects a missing worker, a wrong password or missing sales authority. On success it stores the
 * worker's code, name and record, with a normalised discount rate, in LocalConfig. SystemLogin
 * runs the expiry, shop and shift-close checks in that order and returns the first non-blank
 * message; empty text means success.
 */
using System.Web.Configuration;
using System.Windows;
using TouchCashier.Model.Config;
using TouchCashier.WorkUtils.Check;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils
{
    /// <summary>
    /// 系统登录验证工具类
    /// </summary>
    public class Login
    {
        /// <summary>
        /// 登录验证
        /// </summary>
        /// <param name="userWorkerCode">用户(员工)编码</param>
        /// <param name="userPassword">登录密码</param>
        public static string PersonLogin(string userWorkerCode, string userPassword)
        {
            string message = "";

            // 获取登录人员信息
            ConfigCashWorkerModel cashWorkerInfo = LocalConfig.QueryCashWorker(userWorkerCode);

            // 登录密码验证
            if (cashWorkerInfo.SellWorker_ID == 0 || cashWorkerInfo.SellWorkerPassWord != userPassword)
            {
                message = "账号或密码错误，请核对后重新输入！";
                return message;
            }

            // 判断是否有销售权限
            if (LocalConfig.SellWorkerAuthority(Enumeration.AuthorityType.销售, cashWorkerInfo.ProwerRight) != 0)
            {
                message = "你没有销售权限！！";
                return message;
            }

            // 保存当前登录人信息
            LocalConfig.Code_SellWorker = cashWorkerInfo.SellWorkerCode;
            LocalConfig.Name_SellWorker = cashWorkerInfo.SellWorkerName;
            if (cashWorkerInfo.Discount_Rate != null)
            {
                // Keeps a rate in (0, 1] and replaces anything else with 0.01: 0.8 stays, while 0
                // or 1.5 become 0.01.
                cashWorkerInfo.Discount_Rate = (cashWorkerInfo.Discount_Rate > 0 && cashWorkerInfo.Discount_Rate <= 1) ? cashWorkerInfo.Discount_Rate : 0.01M;
            }
            else
            {
                cashWorkerInfo.Discount_Rate = 0.01M;
            }
            // The record is stored only after its discount rate has been normalised, so readers of
            // CashWorkerInfo always see a rate in (0, 1].
            LocalConfig.CashWorkerInfo = cashWorkerInfo;

            return message;
        }

        /// <summary>
        /// 收银机登录
        /// 1.判断收银软件是否过期
        /// 2.当前门店和当前日期判断
        /// 如果日期没跳转或跳转时间在30分钟之内，则可正常登录，否则提示当前收银机日期已跳转，收银软件已锁定，请联系店长解决
        /// 3.是否已经开业判断
        /// </summary>
        public static string SystemLogin(string userWorkerCode, decimal pettyCash)
        {
            string message = "";
            // 检查软件是否过期
            message = CheckLogin.CheckSoftExpiryDate();
            if (!string.IsNullOrWhiteSpace(message))
            { return message; }

            // 检查环境信息
            message = CheckLogin.CheckShopInfo();
            if (!string.IsNullOrWhiteSpace(message))
            { return message; }

            // 检查结班状态
            message = CheckLogin.CheckEndaccount(userWorkerCode, pettyCash);

            // The shift-close check is last, so its message is returned as is, blank or not.
            return message;
        }
    }
}
