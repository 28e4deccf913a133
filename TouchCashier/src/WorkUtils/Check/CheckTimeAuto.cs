/*
 * Runs two background jobs, each started by a call that first checks a static Thread: a new run
 * starts only when no earlier run of that job is still alive, so calls made during a run are
 * dropped. The half-hour job refreshes promotions and cloud control settings and re-sends logs. It
 * then backfills one missing natural-day report, checks recent mobile payments, packs and uploads
 * files, and replays pending data-download commands. All its steps append to one log string that
 * is written at the end, even after an exception. The ten-minute job zips data from the
 * business-period start kept in LocalConfig up to a minute ago, then uploads it. Both run as
 * background threads, so they do not keep the process alive.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.Pay;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Promotion;
using TouchCashier.WorkUtils.ReportFrom;
using TouchCashier.WorkUtils.ZipFile;

namespace TouchCashier.WorkUtils.Check
{
    /// <summary>
    /// 自动执行的定时任务
    /// </summary>
    class CheckTimeAuto
    {
        /// <summary>
        /// 半小时任务线程
        /// </summary>
        private static Thread Thread_HalfHourTick { get; set; }

        /// <summary>
        /// 半小时执行的任务
        /// </summary>
        public static void HalfHourTick()
        {
            // A new thread is created only when none exists yet or the previous run has finished.
            if (Thread_HalfHourTick == null || !Thread_HalfHourTick.IsAlive)
            {
                Thread_HalfHourTick = new Thread(delegate ()
                {
                    string loggerString = "//-------------【" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss")
                                                           + "】启动半小时系统自检------------//\r\n";
                    try
                    {
                        //刷新联动促销
                        LocalConfig.List_SalesPromote = PromotionSaleHelper.SalesPromotionRead();

                        //获取云控信息
                        LocalConfig.List_ControlLogTrans = CloudTransfer.GetCloudControlSet();

                        //日志补传
                        CloudTransfer.BusinessLogCheck();

                        #region 自然日数据超过2天，补传数据
                        /*检查自然日的情况（防止出现断层）,针对缺少自然日交互数据的情况,当前时间为2017年3月15日08:56:47,
                        那么应该缓存的数据为 2017年3月14日全天,也就是概念上的2017年3月14日8:56:47至2017年3月15日8:56:47*/
                        if (LocalConfig.Date_NaturalDay != DateTime.Today.AddDays(-1))
                        {
                            // When the cached natural day is not yesterday, one day is backfilled
                            // per run. For example, with the newest type-2 row starting three days
                            // ago, the candidate is two days ago. After that day succeeds, the
                            // next run moves on to yesterday.
                            loggerString += "半小时检查自然日数据：";
                            DateTime date = DateTime.Today.AddDays(-1);
                            string strNaturalDay = @"Select StartDate From T_EndAccount_New 
                            Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                                ShopCode = '" + LocalConfig.Code_Shop + @"' And 
                                MachineCode = '" + LocalConfig.Code_Machine + @"' And 
                                EndAccount_Type = 2 Order By StartDate Desc";
                            DataTable dtbEndaccount = SyBaseHelper.QueryOdbc(strNaturalDay).Tables[0];
                            if (dtbEndaccount.Rows.Count > 0)
                            {
                                // The candidate day is the day after the newest natural-day
                                // (Endaccount_Type 2) row. With no such row, it stays yesterday.
                                date = (DateTime)dtbEndaccount.Rows[0]["StartDate"];
                                date = date.AddDays(1);
                            }

                            // The candidate is capped at yesterday, because today's natural day is
                            // not complete yet.
                            if (date > DateTime.Today.AddDays(-1))
                            {
                                date = DateTime.Today.AddDays(-1);
                            }

                            // If memory already records this day or a later one, the day after the
                            // recorded one is used instead.
                            if (LocalConfig.Date_NaturalDay >= date)
                            {
                                date = LocalConfig.Date_NaturalDay.AddDays(1);
                            }

                            bool isTrue = ReportQuery.NaturalDayAccount(date, ref loggerString);

                            // The date advances only on success, so a failed day is tried again on
                            // the next run.
                            if (isTrue) LocalConfig.Date_NaturalDay = date;
                        }
                        else
                        {
                            loggerString += "【" + DateTime.Today.AddDays(-1).ToString("yyyy年MM月dd日")
                                + "】自然日报表缓存检测已生成成功。\r\n";
                        }
                        #endregion

                        //检查当天至十分钟前的移动支付方式
                        PayMobileHelper.MobilePayQueryCheck(DateTime.Today, DateTime.Now.AddMinutes(-10), false, ref loggerString);

                        //记录营收趋势
                        CloudTransfer.RecordRevenueTrend(ref loggerString);

                        //打包文档
                        ZipFileIntervalData.CreateLogZipFile(DateTime.Now, ref loggerString);

                        //上传打包的数据文件
                        ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref loggerString);

                        #region 业务NBS数据文件上传

                        //查询业务数据账期表中数据，调取V2.复数数据下载接口
                        CloudTransfer.EndAccountUploadByNew(ref loggerString);
                        #endregion

                        CloudTransfer.GetCommodityTempList(ref loggerString);

                        // Each pending command is replayed with its data type and command time.
                        if (LocalConfig.TableDataTypeList.Count > 0)
                        {
                            foreach (KeyValuePair<Enumeration.TableDataType, DateTime> tableType in LocalConfig.TableDataTypeList)
                            {
                                loggerString += string.Format("正在处理未完成的【{0}】数据传输指令；指令时间：{1}\r\n",
                                    EnumHelper.GetEnumDesc(tableType.Key), tableType.Value);
                                LocalConfig.CloudSuperSocketClient.DataDownload(tableType.Key, tableType.Value, "", ref loggerString);
                            }
                        }
                        else
                        {
                            loggerString += "无未完成的数据传输指令\r\n";
                        }

                        //同步上传其他本地异常稽核数据
                        AuditCheckHelper.SynchroAbnormalAudit();
                    }
                    catch (Exception ex)
                    {
                        // An exception skips the remaining steps, but the message is appended and
                        // the log is still written below.
                        loggerString = loggerString + "半小时任务执行异常。异常原因：" + ex.Message + "\r\n";
                    }

                    LoggerHelper.WriteLogger(loggerString);
                })
                { IsBackground = true };
                Thread_HalfHourTick.Start();
            }
        }

        /// <summary>
        /// 十分钟任务线程
        /// </summary>
        private static Thread Thread_TenMinTick { get; set; }

        /// <summary>
        /// 十分钟执行的任务
        /// </summary>
        public static void TenMinTick()
        {
            if (Thread_TenMinTick == null || !Thread_TenMinTick.IsAlive)
            {
                Thread_TenMinTick = new Thread(delegate ()
                {
                    #region 压缩文件与上传
                    // The heading names the window from 11 to 1 minutes ago. The zip itself covers
                    // the business-period start up to one minute ago, and
                    // LocalConfig.CreateUniqueCode names the file.
                    string strRecord = "///------------现在开始生成【"
                                                            + DateTime.Now.AddMinutes(-11).ToString("HH:mm") + "---"
                                                            + DateTime.Now.AddMinutes(-1).ToString("HH:mm") + "】异常稽核数据压缩包------------///\r\n";

                    //检查文件上传，“-”连接时间戳
                    string fileName = LocalConfig.CreateUniqueCode();
                    //压缩文件
                    ZipFileIntervalData.CreateIntervalDataZipFile(fileName, LocalConfig.Date_EndAccountStart,
                        DateTime.Now.AddMinutes(-1), ref strRecord);

                    //上传打包的数据文件
                    ZipFileUpload.UploadDataZipFile(LocalConfig.Cloud_FileUploadUri, ref strRecord);

                    // The log is written once, after both the zip and the upload have appended to
                    // it.
                    LoggerHelper.WriteLogger(strRecord);
                    #endregion
                })
                { IsBackground = true };
                Thread_TenMinTick.Start();
            }
        }
    }
}
