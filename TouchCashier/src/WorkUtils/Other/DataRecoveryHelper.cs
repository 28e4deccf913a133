/*
 * Restores point-of-sale records from pipe-delimited text backups into the database, and writes
 * those backups. DataRecovery walks the backup directory two folder levels deep, turns each inner
 * folder name into a record type and hands that folder to one of seven per-table routines. Each
 * routine parses every file in its folder into a dictionary of prepared INSERT and UPDATE
 * statements keyed by row identity. It then asks the database, key by key, whether the row exists,
 * and runs the insert or, when replacing is allowed, the update. Progress goes out through the
 * ProcessChange delegate with one RecoveryResult per table, followed by a single end notice from
 * DataRecovery. DataBackup writes the lines the routines later read, one record per line under
 * DataBackup\<end-of-day code>\<record type> in the application folder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.IO;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Other
{
    /// <summary>
    /// 数据还原类
    /// </summary>
    class DataRecoveryHelper
    {
        /// <summary>
        /// 日结信息
        /// </summary>
        private static readonly int T_ENDACCOUNT_NEW = 23;

        /// <summary>
        /// 交班信息
        /// </summary>
        private static readonly int T_PERSONSELL_NEW = 24;

        /// <summary>
        /// 销售商品信息
        /// </summary>
        private static readonly int T_COMMODITYSALE_NEW = 15;

        /// <summary>
        /// 销售流水推送信息表
        /// </summary>
        private static readonly int T_YSSELLMASTER = 26;

        /// <summary>
        /// 销售流水对应的详情信息
        /// </summary>
        private static readonly int T_YSSELLDETAILS = 13;

        /// <summary>
        /// 移动支付推送信息补偿
        /// </summary>
        private static readonly int T_YSMOBILEPAY = 11;

        /// <summary>
        /// 临时移动支付推送信息补偿
        /// </summary>
        private static readonly int T_YSMOBILEPAY_SELL = 10;

        /// <summary>
        /// 数据还原结果
        /// </summary>
        public class RecoveryResult
        {
            /// <summary>
            /// 数据还原执行结果(true-执行完成 false-正在执行)
            /// </summary>
            public bool RecEndState { get; set; }

            /// <summary>
            /// 数据还原表执行完成状态(true-执行完成 false-执行中)
            /// </summary>
            public bool RecTableState { get; set; }

            /// <summary>
            /// 数据还原目录名称
            /// </summary>
            public string RecTableName { get; set; }

            /// <summary>
            /// 记录还原总数
            /// </summary>
            public int RecTotalCount { get; set; }

            /// <summary>
            /// 记录已处理总数
            /// </summary>
            public int RecEndCount { get; set; }

            /// <summary>
            /// 数据还原执行消息
            /// </summary>
            public string RecMessage { get; set; }
        }

        /// <summary>
        /// 数据还原进度
        /// </summary>
        /// <param name="recoveryResult"></param>
        public delegate void ProcessChange(RecoveryResult recoveryResult);

        #region 1、T_EndAccount_New(日结信息)
        /// <summary>
        /// Restores end-of-day rows from every file in dataFilePath. The whole folder is parsed
        /// before any SQL runs, then each key is checked and either inserted or updated. Progress
        /// follows a fixed order: a start notice, a notice carrying the total when there is at
        /// least one row, one notice per row, and a completion notice. For example, a folder
        /// yielding 3 valid rows causes 1 + 1 + 3 + 1 = 6 calls to processChange, and an empty
        /// folder causes 2. isReplace defaults to true, and DataRecovery calls it that way.
        /// </summary>
        private static bool EndAccountNewRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            // This single RecoveryResult instance is passed to every progress call and then
            // changed again straight away. Because the calls are asynchronous, a handler may see
            // counts or messages newer than the state at the time of the call, and it should copy
            // the values rather than keep the reference.
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "结账数据",
                RecMessage = "正在还原日结数据......"
            };

            // BeginInvoke runs the handler asynchronously on a thread-pool thread. A Windows Forms
            // handler therefore has to marshal to the UI thread itself. BeginInvoke also needs a
            // delegate with a single target; a delegate with several targets throws
            // ArgumentException.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // GetFiles returns every file in the folder, whatever its extension, in no guaranteed
            // order. All of them are parsed as backup text.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // Every file is parsed into dataDic before the first query. A duplicate key or an
            // unreadable file therefore throws before any row of this table reaches the database,
            // while rows of tables restored earlier remain.
            foreach (var file in files)
            {
                // Holds the lines of the current file only and is rebuilt for each file, while
                // dataDic keeps accumulating across all files of the folder.
                List<string> dataList = new List<string>();
                // The encoding is detected per file, with Encoding.Default as the fallback. This
                // matches DataBackup, which writes with Encoding.Default.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    // ReadLine strips the trailing CR/LF, so the \r\n that DataBackup appends does
                    // not end up in the value of the last field.
                    while (!sw.EndOfStream)
                    {
                        // A final line without a terminator is still read; an empty file leaves
                        // dataList empty and contributes nothing.
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Each line is split on '|', and only lines with exactly 23 fields (22 separators)
                // are used. Other lines, including blank ones, are dropped silently. A field value
                // containing '|' changes the count, so that row is lost.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Split keeps empty entries, so "a||b" yields three fields with an empty
                    // middle one. Empty values still count toward the length test and are passed
                    // on to DataValueCheck as they are. A blank line yields a single empty field
                    // and never matches.
                    var dataInfo = dataList[i].Split('|');

                    // On an array, Count() returns its length. The class constant doubles as the
                    // expected field count and is used only for this comparison.
                    if (dataInfo.Count() == T_ENDACCOUNT_NEW)
                    {
                        // The first field, EndAccount_ID, is the dictionary key. Dictionary.Add
                        // throws ArgumentException when the same ID appears twice, even across
                        // different files, and that exception aborts the whole restore in
                        // DataRecovery.
                        dataDic.Add(dataInfo[0], new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_EndAccount_New (EndAccount_ID,EndAccount_Code,ServerpartCode,ShopCode,
                                        MachineCode,EndPerson_Code,StartDate,EndDate,Ticket_Count,Total_Count,Total_Amount,Total_OffAmount,
                                        CashPay,BankPay,MemberPay,CouponPay,MobilePay,InternalPay,Contribution_Amount,Payment_Details,
                                        EndAccount_Type,EndAccount_Desc,Transfer_State)
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.DateTime)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.DateTime)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[14],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[15],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[16],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[17],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[18],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[19],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[20],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[21],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[22],SyBaseHelper.CheckType.Decimal)})" },

                            { "UPDATE",$@"Update T_EndAccount_New 
                                    Set EndAccount_ID={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)},
                                        EndAccount_Code={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        ServerpartCode={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        ShopCode={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        MachineCode={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        EndPerson_Code={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        StartDate={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.DateTime)},
                                        EndDate={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.DateTime)},
                                        Ticket_Count={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        Total_Count={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        Total_Amount={SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        Total_OffAmount={SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        CashPay={SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)},
                                        BankPay={SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.Decimal)},
                                        MemberPay={SyBaseHelper.DataValueCheck(dataInfo[14],SyBaseHelper.CheckType.Decimal)},
                                        CouponPay={SyBaseHelper.DataValueCheck(dataInfo[15],SyBaseHelper.CheckType.Decimal)},
                                        MobilePay={SyBaseHelper.DataValueCheck(dataInfo[16],SyBaseHelper.CheckType.Decimal)},
                                        InternalPay={SyBaseHelper.DataValueCheck(dataInfo[17],SyBaseHelper.CheckType.Decimal)},
                                        Contribution_Amount={SyBaseHelper.DataValueCheck(dataInfo[18],SyBaseHelper.CheckType.Decimal)},
                                        Payment_Details={SyBaseHelper.DataValueCheck(dataInfo[19],SyBaseHelper.CheckType.String)},
                                        EndAccount_Type={SyBaseHelper.DataValueCheck(dataInfo[20],SyBaseHelper.CheckType.Decimal)},
                                        EndAccount_Desc={SyBaseHelper.DataValueCheck(dataInfo[21],SyBaseHelper.CheckType.String)},
                                        Transfer_State={SyBaseHelper.DataValueCheck(dataInfo[22],SyBaseHelper.CheckType.Decimal)}
                                    Where EndAccount_ID={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)}"}
                        });
                    }
                }
            }

            // When no line matches, RecTotalCount stays 0 and the only further report is the
            // completion notice.
            recoveryResult.RecTotalCount = dataDic.Count;//还原数量

            // With no parsed rows the method skips both the total notice and every database query
            // and goes straight to the completion notice.
            if (dataDic.Count > 0)
            {
                // This notice carries RecTotalCount while RecEndCount is still 0, so a handler can
                // size its progress display before any row arrives.
                processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // The count goes up before the row's statements run, so the notice for the
                    // third of ten rows already reads 3 of 10 while that row is being written.
                    // After a full loop RecEndCount equals RecTotalCount.
                    recoveryResult.RecEndCount++;
                    // The message names the key being processed, which here is the raw
                    // EndAccount_ID text from the backup line.
                    recoveryResult.RecMessage = $"正在还原日结数据[{dic.Key}]......";
                    // One notice per row, so a large backup queues one thread-pool callback per
                    // record.
                    processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

                    // The existence check uses the same ID as the UPDATE's Where clause, so the
                    // UPDATE only runs when the row is known to exist.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_EndAccount_New 
                        Where EndAccount_ID = {SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.Decimal)}");
                    // A row is inserted only when it is absent. With isReplace false an existing
                    // row is left untouched and still counts toward RecEndCount.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Only one of the two prepared statements ever runs for a key. Both were
                        // built during parsing, so the file's values are already part of the SQL
                        // text.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        // When isReplace is false and the row exists, nothing is sent to the
                        // database for this key.
                        if (isReplace)
                        {
                            // The UPDATE also sets EndAccount_ID to the value it matches on, so
                            // the key itself never changes.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // RecTableState true marks this table as finished; RecEndState stays false until
            // DataRecovery sends its final notice.
            recoveryResult.RecTableState = true;
            // Sent even when the folder held no valid rows, in which case the handler sees
            // RecTableState true with both counts at 0.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成

            // Always returns true; failures surface only as exceptions.
            return true;
        }
        #endregion

        #region 2、T_PersonSell_New(交班信息)
        /// <summary>
        /// Restores shift-handover rows with the same parse, check, then insert-or-update flow as
        /// the end-of-day routine, using 24 fields keyed by PersonSell_ID. DataRecovery calls it
        /// with the default isReplace = true, so rows already present are overwritten with the
        /// backup values.
        /// </summary>
        private static bool PersonSellNewRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            // Each table gets a new result object, so RecEndCount restarts at 0 for every table
            // instead of running across the whole restore.
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "交班数据",
                RecMessage = "正在还原交班数据......"
            };
            // Sent before the folder is read, so the handler learns which table is starting even
            // if reading the folder then throws.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // If the folder cannot be listed, GetFiles throws, and the exception travels up to
            // DataRecovery's catch and ends the restore.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // Every file found is parsed; a file with no 24-field lines simply adds nothing.
            foreach (var file in files)
            {
                // Per-file buffer, refilled for each file in the folder.
                List<string> dataList = new List<string>();
                // The using block closes the file before its lines are parsed, and also when
                // reading fails.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    // Reads the file to its end before any line is split.
                    while (!sw.EndOfStream)
                    {
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Lines are examined in file order; the index is used only to fetch each line.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Empty entries are kept, so an empty field between two separators still
                    // counts as one of the 24.
                    var dataInfo = dataList[i].Split('|');

                    // PersonSell lines must have exactly 24 fields (23 separators); other lines
                    // are skipped.
                    if (dataInfo.Count() == T_PERSONSELL_NEW)
                    {
                        // Keyed on PersonSell_ID. A repeated ID in any file makes Add throw and
                        // aborts the restore.
                        dataDic.Add(dataInfo[0], new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_PersonSell_New (PersonSell_ID,EndAccount_Code,ServerpartCode,ShopCode,
                                        MachineCode,StartDate,EndDate,SellWorker_Code,Ticket_Count,Total_Count,Total_Amount,
                                        Total_OffAmount,CashPay,BankPay,MemberPay,CouponPay,MobilePay,InternalPay,OtherPay,
                                        Contribution_Amount,Payment_Details,Woker_Number,PersonSell_Desc,Transfer_State)
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.DateTime)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.DateTime)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[14],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[15],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[16],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[17],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[18],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[19],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[20],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[21],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[22],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[23],SyBaseHelper.CheckType.Decimal)})" },

                            { "UPDATE",$@"Update T_PersonSell_New 
                                    Set PersonSell_ID={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)},
                                        EndAccount_Code={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        ServerpartCode={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        ShopCode={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        MachineCode={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        StartDate={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.DateTime)},
                                        EndDate={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.DateTime)},
                                        SellWorker_Code={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        Ticket_Count={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        Total_Count={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        Total_Amount={SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        Total_OffAmount={SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        CashPay={SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)},
                                        BankPay={SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.Decimal)},
                                        MemberPay={SyBaseHelper.DataValueCheck(dataInfo[14],SyBaseHelper.CheckType.Decimal)},
                                        CouponPay={SyBaseHelper.DataValueCheck(dataInfo[15],SyBaseHelper.CheckType.Decimal)},
                                        MobilePay={SyBaseHelper.DataValueCheck(dataInfo[16],SyBaseHelper.CheckType.Decimal)},
                                        InternalPay={SyBaseHelper.DataValueCheck(dataInfo[17],SyBaseHelper.CheckType.Decimal)},
                                        OtherPay={SyBaseHelper.DataValueCheck(dataInfo[18],SyBaseHelper.CheckType.Decimal)},
                                        Contribution_Amount={SyBaseHelper.DataValueCheck(dataInfo[19],SyBaseHelper.CheckType.String)},
                                        Payment_Details={SyBaseHelper.DataValueCheck(dataInfo[20],SyBaseHelper.CheckType.String)},
                                        Woker_Number={SyBaseHelper.DataValueCheck(dataInfo[21],SyBaseHelper.CheckType.Decimal)},
                                        PersonSell_Desc={SyBaseHelper.DataValueCheck(dataInfo[22],SyBaseHelper.CheckType.String)},
                                        Transfer_State={SyBaseHelper.DataValueCheck(dataInfo[23],SyBaseHelper.CheckType.Decimal)}
                                    Where PersonSell_ID={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)}"}
                        });
                    }
                }
            }

            // Checking the count first avoids an empty total notice and any database round trip
            // when the folder held no matching lines.
            if (dataDic.Count > 0)
            {
                // Unlike the other tables, the total is set only inside this branch. With no
                // matching lines it keeps its initial value of 0.
                recoveryResult.RecTotalCount = dataDic.Count;//还原数量
                // The total is published before the first row, with RecEndCount still 0.
                processChange.BeginInvoke(recoveryResult, null, null);
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // Counts the row about to be processed, so the last per-row notice shows
                    // RecEndCount equal to RecTotalCount.
                    recoveryResult.RecEndCount++;
                    // The key shown is the PersonSell_ID text as it appeared in the backup line.
                    recoveryResult.RecMessage = $"正在还原交班数据[{dic.Key}]......";
                    // Per-row notice, sent before the existence query.
                    processChange.BeginInvoke(recoveryResult, null, null);

                    // Looked up by PersonSell_ID, the same column the UPDATE's Where clause uses.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_PersonSell_New 
                        Where PersonSell_ID = {SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.Decimal)}");
                    // Select 1 yields one row per match, so any count above zero is treated as
                    // present, including several matching rows already in the table.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Inserts all 24 columns in the order the backup line lists them.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        // DataRecovery leaves isReplace at its default for this table, so this
                        // branch is taken for every existing row.
                        if (isReplace)
                        {
                            // Overwrites every column of the matching row with the backup values,
                            // the key included.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // Marks this table finished; RecEndCount keeps the number of the last processed row.
            recoveryResult.RecTableState = true;
            // The completion notice is sent even when no rows were parsed.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成
            // DataRecovery does not read this value.
            return true;
        }
        #endregion

        #region 3、T_CommoditySale_New(销售商品信息)
        /// <summary>
        /// Restores item-sale rows from 15-field lines keyed by CommoditySale_ID, following the
        /// same parse, check and insert-or-update sequence as the other tables. Both prepared
        /// statements use fields 0 through 13 only. The fifteenth field (index 14) counts toward
        /// the length test but is written nowhere.
        /// </summary>
        private static bool CommoditySaleNewRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "单品数据",
                RecMessage = "正在还原单品数据......"
            };
            // Start notice for the item-sale table, sent before any file is opened.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // The path is the record-type folder itself, and GetFiles without arguments lists only
            // its top level, so files in any subfolder are ignored.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // Files are parsed one after another into the shared dataDic.
            foreach (var file in files)
            {
                // Buffer for the current file's lines.
                List<string> dataList = new List<string>();
                // Encoding is detected separately for each file, so files in the same folder may
                // be decoded differently.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    // The whole file is read before parsing starts.
                    while (!sw.EndOfStream)
                    {
                        // ReadLine removes the line terminator, leaving only the pipe-separated
                        // fields.
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Walks the buffered lines of this file in order.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Empty entries survive the split, so a trailing '|' adds one more, empty,
                    // field: "a|b|" gives three fields.
                    var dataInfo = dataList[i].Split('|');

                    // Item-sale lines must have exactly 15 fields (14 separators).
                    if (dataInfo.Count() == T_COMMODITYSALE_NEW)
                    {
                        // Keyed on CommoditySale_ID. A duplicate ID throws and aborts the restore.
                        dataDic.Add(dataInfo[0], new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_CommoditySale_New (CommoditySale_ID,
                                        Endaccount_Code,Commodity_Type,Commodity_Code,Commodity_Barcode,
                                        Commodity_Name,Tickte_Count,Total_Count,Total_Amount,Total_OffAmount,
                                        Woker_Number,Transfer_State,Create_Date,Commodity_Symbol)
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.DateTime)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.String)})" },

                            { "UPDATE",$@"Update T_CommoditySale_New 
                                    Set CommoditySale_ID={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)},
                                        EndAccount_Code={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        Commodity_Type={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        Commodity_Code={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        Commodity_Barcode={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        Commodity_Name={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        Tickte_Count={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        Total_Count={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        Total_Amount={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        Total_OffAmount={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        Woker_Number={SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        Transfer_State={SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        Create_Date={SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.DateTime)},
                                        Commodity_Symbol={SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.String)}
                                    Where CommoditySale_ID={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.Decimal)}"}
                        });
                    }
                }
            }

            // Set before the branch, so with no matching lines the completion notice still carries
            // an explicit total of 0.
            recoveryResult.RecTotalCount = dataDic.Count;//还原数量

            // Skips all database work when nothing was parsed.
            if (dataDic.Count > 0)
            {
                // Publishes the total before the first row.
                processChange.BeginInvoke(recoveryResult, null, null);
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // Counted before the row is written; with 5 rows the per-row notices read 1
                    // through 5.
                    recoveryResult.RecEndCount++;
                    // Shows the CommoditySale_ID text from the backup line.
                    recoveryResult.RecMessage = $"正在还原单品数据[{dic.Key}]......";
                    // Per-row notice, queued before the existence query runs.
                    processChange.BeginInvoke(recoveryResult, null, null);

                    // DataRecovery calls this method with isReplace false, so only missing IDs are
                    // inserted.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_CommoditySale_New 
                        Where CommoditySale_ID={SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.Decimal)}");
                    // Zero rows back means the ID is absent, so the row is inserted.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Writes 14 columns from fields 0 to 13.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        if (isReplace)
                        {
                            // Runs only for callers that pass isReplace = true, and rewrites all
                            // 14 columns of the row with that CommoditySale_ID.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // Table finished; the counts stay as last reported.
            recoveryResult.RecTableState = true;
            // Completion notice, sent also for an empty folder.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成

            // DataRecovery discards this value.
            return true;
        }
        #endregion

        #region 4、T_YsSellMaster(销售流水推送信息表)
        /// <summary>
        /// Restores sales-transaction rows from 26-field lines and writes all 26 columns on insert.
        /// DataRecovery passes isReplace = false, so transactions already in the database are kept
        /// and only missing codes are added. Progress follows the same start, total, per-row and
        /// completion sequence as the other tables.
        /// </summary>
        private static bool YsSellMasterRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "流水数据",
                RecMessage = "正在还原流水数据......"
            };
            // Start notice for the transaction table.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // Only files directly inside the folder are listed.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // All files of the folder feed the same dictionary.
            foreach (var file in files)
            {
                // Line buffer for one file.
                List<string> dataList = new List<string>();
                // The reader is disposed at the end of the block, before the lines are split.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    while (!sw.EndOfStream)
                    {
                        // Each call returns one record without its line terminator.
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Processes the buffered lines of this file in order.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // A line with 25 separators gives 26 fields, empty ones included.
                    var dataInfo = dataList[i].Split('|');

                    // Sales-transaction lines must have exactly 26 fields (25 separators).
                    if (dataInfo.Count() == T_YSSELLMASTER)
                    {
                        // Keyed on SellMaster_Code as text. The UPDATE leaves that column out and
                        // matches on it instead.
                        dataDic.Add(dataInfo[0], new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_YsSellMaster (SellMaster_Code,ServerpartCode,Serverpart_Name,ShopCode,ShopName,
                                        MachineCode,SellWorker_Code,SellWorker_Name,SellMaster_Type,SellMaster_Date,Ticket_Code,SellMaster_Count,
                                        SellMaster_OffPrice,SellMaster_Amount,Cash_Amount,Internal_Amount,Payment_Type,Coupon_Type,Pay_Amount,
                                        Payment_Group,Merchant_Order,Refund_Order,SellMaster_Desc,HoftOrderCode,HoftMerchantCode,Create_Date)
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[14],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[15],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[16],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[17],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[18],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[19],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[20],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[21],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[22],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[23],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[24],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[25],SyBaseHelper.CheckType.Decimal)})" },

                            { "UPDATE",$@"Update T_YsSellMaster 
                                    Set ServerpartCode={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        Serverpart_Name={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        ShopCode={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        ShopName={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        MachineCode={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        SellWorker_Code={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.String)},
                                        SellWorker_Name={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        SellMaster_Type={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        SellMaster_Date={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        Ticket_Code={SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.String)},
                                        SellMaster_Count={SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        SellMaster_OffPrice={SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)},
                                        SellMaster_Amount={SyBaseHelper.DataValueCheck(dataInfo[13],SyBaseHelper.CheckType.Decimal)},
                                        Cash_Amount={SyBaseHelper.DataValueCheck(dataInfo[14],SyBaseHelper.CheckType.Decimal)},
                                        Internal_Amount={SyBaseHelper.DataValueCheck(dataInfo[15],SyBaseHelper.CheckType.Decimal)},
                                        Payment_Type={SyBaseHelper.DataValueCheck(dataInfo[16],SyBaseHelper.CheckType.Decimal)},
                                        Coupon_Type={SyBaseHelper.DataValueCheck(dataInfo[17],SyBaseHelper.CheckType.Decimal)},
                                        Pay_Amount={SyBaseHelper.DataValueCheck(dataInfo[18],SyBaseHelper.CheckType.Decimal)},
                                        Payment_Group={SyBaseHelper.DataValueCheck(dataInfo[19],SyBaseHelper.CheckType.Decimal)},
                                        Merchant_Order={SyBaseHelper.DataValueCheck(dataInfo[20],SyBaseHelper.CheckType.String)},
                                        Refund_Order={SyBaseHelper.DataValueCheck(dataInfo[21],SyBaseHelper.CheckType.String)},
                                        SellMaster_Desc={SyBaseHelper.DataValueCheck(dataInfo[22],SyBaseHelper.CheckType.String)},
                                        HoftOrderCode={SyBaseHelper.DataValueCheck(dataInfo[23],SyBaseHelper.CheckType.String)},
                                        HoftMerchantCode={SyBaseHelper.DataValueCheck(dataInfo[24],SyBaseHelper.CheckType.String)},
                                        Create_Date={SyBaseHelper.DataValueCheck(dataInfo[25],SyBaseHelper.CheckType.Decimal)}
                                    Where SellMaster_Code={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)}"}
                        });
                    }
                }
            }

            // Total of distinct codes parsed across all files in the folder.
            recoveryResult.RecTotalCount = dataDic.Count;//还原数量

            // No parsed rows means no database queries for this table.
            if (dataDic.Count > 0)
            {
                // Total notice, with RecEndCount still 0.
                processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // Counts the row now being processed.
                    recoveryResult.RecEndCount++;
                    // Shows the transaction code being restored.
                    recoveryResult.RecMessage = $"正在还原流水数据[{dic.Key}]......";
                    // Queued before the lookup for this code.
                    processChange.BeginInvoke(recoveryResult, null, null);

                    // The code is compared as a string, the same way as in the UPDATE's Where
                    // clause.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_YsSellMaster 
                        Where SellMaster_Code={SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.String)}");
                    // Any matching row counts as present.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Inserts the full transaction with all 26 columns.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        // False when called from DataRecovery, so an existing transaction is
                        // skipped but still counted.
                        if (isReplace)
                        {
                            // Rewrites columns 1 to 25 of the row whose code matches field 0.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // Marks the transaction table finished.
            recoveryResult.RecTableState = true;
            // Completion notice, sent also when no lines matched.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成

            return true;
        }
        #endregion

        #region 5、T_YsSellDetails(销售流水对应的详情信息)
        /// <summary>
        /// Restores sales-detail rows from 13-field lines and identifies each one by its
        /// transaction code plus line number. Parsing, existence checks and progress notices follow
        /// the same sequence as the other tables. The INSERT writes all 13 fields, and the UPDATE
        /// writes every field except the two that identify the row.
        /// </summary>
        private static bool YsSellDetailsRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "流水详情数据",
                RecMessage = "正在还原流水详情数据......"
            };
            // Start notice for the detail table.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // Lists files in the detail folder only, not in its subfolders.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // Each file adds its lines to the shared dictionary.
            foreach (var file in files)
            {
                // Per-file line buffer.
                List<string> dataList = new List<string>();
                // The encoding is chosen for this file alone.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    while (!sw.EndOfStream)
                    {
                        // Reads one record per call.
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Walks this file's lines in order.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Empty entries are kept, so every line with 12 separators qualifies.
                    var dataInfo = dataList[i].Split('|');

                    // Detail lines must have exactly 13 fields (12 separators).
                    if (dataInfo.Count() == T_YSSELLDETAILS)
                    {
                        // The key is SellMaster_Code followed directly by LineNum, with no
                        // separator. For example, code "S100" and line number "3" give the key
                        // "S1003".
                        dataDic.Add($@"{dataInfo[0]}{dataInfo[10]}", new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_YsSellDetails (SellMaster_Code,Commodity_Code,Commodity_Barcode,
                                        Commodity_Name,Commodity_Symbol,Commodity_Type,SellDetails_Count,SellDetails_Price,
                                        SellDetails_OffPrice,SellDetails_Amount,LineNum,Payment_Type,Create_Date) 
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)})" },

                            { "UPDATE",$@"Update T_YsSellDetails 
                                    Set Commodity_Code={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        Commodity_Barcode={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        Commodity_Name={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        Commodity_Symbol={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        Commodity_Type={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        SellDetails_Count={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        SellDetails_Price={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.Decimal)},
                                        SellDetails_OffPrice={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        SellDetails_Amount={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        Payment_Type={SyBaseHelper.DataValueCheck(dataInfo[11],SyBaseHelper.CheckType.Decimal)},
                                        Create_Date={SyBaseHelper.DataValueCheck(dataInfo[12],SyBaseHelper.CheckType.Decimal)}
                                    Where SellMaster_Code={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)} And 
                                        LineNum = {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.Decimal)}"}
                        });
                    }
                }
            }

            // Number of distinct combined keys parsed.
            recoveryResult.RecTotalCount = dataDic.Count;//还原数量

            // Skips the database when nothing was parsed.
            if (dataDic.Count > 0)
            {
                // Total notice before the first detail line.
                processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // Counted before the statements run.
                    recoveryResult.RecEndCount++;
                    // Shows the combined key, with the code and the line number run together.
                    recoveryResult.RecMessage = $"正在还原流水详情数据[{dic.Key}]......";
                    // Per-row notice.
                    processChange.BeginInvoke(recoveryResult, null, null);

                    // The existence check rebuilds the same concatenation in SQL with ||, so it
                    // matches only when the database text of SellMaster_Code followed by LineNum
                    // equals the key built from the file. The UPDATE, in contrast, matches the two
                    // columns separately.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_YsSellDetails 
                        Where SellMaster_Code||LineNum={SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.String)}");
                    // Zero rows means the concatenated text matched no row, so the line is
                    // inserted.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Inserts the detail line, with LineNum passed as a decimal.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        // When the row exists and isReplace is false, nothing runs for this key.
                        if (isReplace)
                        {
                            // Reached only when isReplace is true; DataRecovery passes false for
                            // this table.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // Marks the detail table finished.
            recoveryResult.RecTableState = true;
            // Completion notice, sent also for an empty folder.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成

            // The caller ignores this value.
            return true;
        }
        #endregion

        #region 6、T_YsMobilePay(移动支付推送信息补偿)
        /// <summary>
        /// Restores mobile-payment rows from 11-field lines keyed by MobilePay_Code. The INSERT
        /// writes all 11 fields, and the UPDATE rewrites fields 1 to 10 for the row whose code
        /// matches field 0. DataRecovery passes isReplace = false, so payments already present are
        /// not touched.
        /// </summary>
        private static bool YsMobilePayRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "移动支付记录数据",
                RecMessage = "正在还原移动支付记录数据......"
            };
            // Start notice for the mobile-payment table.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // Only the top level of the folder is listed.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // Every listed file is parsed into the same dictionary.
            foreach (var file in files)
            {
                // Line buffer for the current file.
                List<string> dataList = new List<string>();
                // The file is closed when the block ends, before parsing.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    while (!sw.EndOfStream)
                    {
                        // Adds one record per line, without its terminator.
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Examines this file's lines in order.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Empty fields are kept and count toward the 11.
                    var dataInfo = dataList[i].Split('|');

                    // Mobile-payment lines must have exactly 11 fields (10 separators).
                    if (dataInfo.Count() == T_YSMOBILEPAY)
                    {
                        // Keyed on MobilePay_Code. A duplicate code in any file throws and aborts
                        // the restore.
                        dataDic.Add(dataInfo[0], new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_YsMobilePay (MobilePay_Code,ServerpartCode,ShopCode,MachineCode,WorkerCode,
                                        MobilePay_Date,MobilePay_Type,MobilePay_PaymentType,MobilePay_Amount,MobilePay_Operators,PaymentInfo) 
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.String)})" },

                            { "UPDATE",$@"Update T_YsMobilePay 
                                    Set ServerpartCode={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        ShopCode={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        MachineCode={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        WorkerCode={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        MobilePay_Date={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.Decimal)},
                                        MobilePay_Type={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        MobilePay_PaymentType={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.String)},
                                        MobilePay_Amount={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        MobilePay_Operators={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)},
                                        PaymentInfo={SyBaseHelper.DataValueCheck(dataInfo[10],SyBaseHelper.CheckType.String)}
                                    Where MobilePay_Code={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)}"}
                        });
                    }
                }
            }

            // Total of distinct payment codes parsed.
            recoveryResult.RecTotalCount = dataDic.Count;//还原数量

            // No database work when nothing was parsed.
            if (dataDic.Count > 0)
            {
                // Total notice with RecEndCount still 0.
                processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // Counted before the lookup for this code.
                    recoveryResult.RecEndCount++;
                    // Shows the MobilePay_Code being restored.
                    recoveryResult.RecMessage = $"正在还原移动支付记录数据[{dic.Key}]......";
                    // Per-row notice.
                    processChange.BeginInvoke(recoveryResult, null, null);

                    // Looked up by MobilePay_Code as text, the same test the UPDATE's Where clause
                    // applies.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_YsMobilePay 
                        Where MobilePay_Code={SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.String)}");
                    // Zero rows means the code is absent.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Inserts all 11 columns.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        // With isReplace false, an existing payment is skipped but still counted.
                        if (isReplace)
                        {
                            // Rewrites columns 1 to 10 of the matching payment.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // Marks the mobile-payment table finished.
            recoveryResult.RecTableState = true;
            // Completion notice, sent also when nothing matched.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成

            // DataRecovery does not use this value.
            return true;
        }
        #endregion

        #region 临时移动支付推送信息补偿
        /// <summary>
        /// Restores item lines tied to mobile payments from 10-field lines, each identified by
        /// MobilePay_Code plus Commodity_Code. The INSERT writes all 10 fields, and the UPDATE
        /// rewrites fields 2 to 9. DataRecovery passes isReplace = false, so existing lines stay as
        /// they are.
        /// </summary>
        private static bool YsMobilePaySellRecovery(string dataFilePath, ProcessChange processChange, bool isReplace = true)
        {
            RecoveryResult recoveryResult = new RecoveryResult
            {
                RecTableState = false,
                RecTableName = "临时流水记录数据",
                RecMessage = "正在还原移临时流水记录数据......"
            };
            // Start notice for this table, sent before any file is read.
            processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原

            //获取表还原的数据内容
            Dictionary<string, Dictionary<string, string>> dataDic = new Dictionary<string, Dictionary<string, string>>();//需要还原的数据
            // Lists only the files directly in this folder.
            System.IO.FileInfo[] files = new DirectoryInfo(dataFilePath).GetFiles();//获取对应的数据
            // All files contribute to one dictionary.
            foreach (var file in files)
            {
                // Per-file line buffer.
                List<string> dataList = new List<string>();
                // The encoding is detected for this file alone.
                using (StreamReader sw = new StreamReader(file.FullName, TxtFileEncoder.GetEncoding(file.FullName, Encoding.Default)))
                {
                    while (!sw.EndOfStream)
                    {
                        // One record per line, terminator removed.
                        dataList.Add(sw.ReadLine());
                    }
                }

                // Walks this file's lines in order.
                for (int i = 0; i < dataList.Count; i++)
                {
                    // Empty entries are kept, so 9 separators always give 10 fields.
                    var dataInfo = dataList[i].Split('|');

                    // Lines for this table must have exactly 10 fields (9 separators).
                    if (dataInfo.Count() == T_YSMOBILEPAY_SELL)
                    {
                        // The key is MobilePay_Code followed directly by Commodity_Code. For
                        // example, "M7" and "C12" give "M7C12".
                        dataDic.Add($@"{dataInfo[0]}{dataInfo[1]}", new Dictionary<string, string>()
                        {
                            {"INSERT",$@"Insert Into T_YsMobilePay_Sell (MobilePay_Code,Commodity_Code,Commodity_Barcode,
                                        Commodity_Type,Commodity_Name,Commodity_Symbol,SellCount,SellPrice,OffPrice,FactAmount) 
                                    Values ({SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        {SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)})" },

                            { "UPDATE",$@"Update T_YsMobilePay_Sell 
                                    Set Commodity_Barcode={SyBaseHelper.DataValueCheck(dataInfo[2],SyBaseHelper.CheckType.String)},
                                        Commodity_Type={SyBaseHelper.DataValueCheck(dataInfo[3],SyBaseHelper.CheckType.String)},
                                        Commodity_Name={SyBaseHelper.DataValueCheck(dataInfo[4],SyBaseHelper.CheckType.String)},
                                        Commodity_Symbol={SyBaseHelper.DataValueCheck(dataInfo[5],SyBaseHelper.CheckType.String)},
                                        SellCount={SyBaseHelper.DataValueCheck(dataInfo[6],SyBaseHelper.CheckType.Decimal)},
                                        SellPrice={SyBaseHelper.DataValueCheck(dataInfo[7],SyBaseHelper.CheckType.Decimal)},
                                        OffPrice={SyBaseHelper.DataValueCheck(dataInfo[8],SyBaseHelper.CheckType.Decimal)},
                                        FactAmount={SyBaseHelper.DataValueCheck(dataInfo[9],SyBaseHelper.CheckType.Decimal)}
                                    Where MobilePay_Code={SyBaseHelper.DataValueCheck(dataInfo[0],SyBaseHelper.CheckType.String)} And 
                                        Commodity_Code={SyBaseHelper.DataValueCheck(dataInfo[1],SyBaseHelper.CheckType.String)}"}
                        });
                    }
                }
            }

            // Total of distinct combined keys.
            recoveryResult.RecTotalCount = dataDic.Count;//还原数量

            // Skips the database when nothing was parsed.
            if (dataDic.Count > 0)
            {
                // Total notice before the first row.
                processChange.BeginInvoke(recoveryResult, null, null);//开始执行表的数据还原
                //执行数据的查询还原
                foreach (var dic in dataDic)
                {
                    // Counted before the row's statements run.
                    recoveryResult.RecEndCount++;
                    // Shows the combined payment and commodity key.
                    recoveryResult.RecMessage = $"正在还原临时流水记录数据[{dic.Key}]......";
                    // Per-row notice.
                    processChange.BeginInvoke(recoveryResult, null, null);

                    // The existence check concatenates the two columns in SQL so it can compare
                    // them with the key in a single test. The UPDATE matches the two columns
                    // separately.
                    var queryResult = SyBaseHelper.QueryOdbc($@"Select 1 From T_YsMobilePay_Sell 
                        Where MobilePay_Code||Commodity_Code={SyBaseHelper.DataValueCheck(dic.Key, SyBaseHelper.CheckType.String)}");
                    // Zero rows means no stored pair concatenates to this key.
                    if (queryResult.Tables[0].Rows.Count == 0)
                    {
                        // Inserts all 10 columns.
                        SyBaseHelper.ExecuteSqlTran(dic.Value["INSERT"]);
                    }
                    else
                    {
                        // With isReplace false, an existing line is left unchanged.
                        if (isReplace)
                        {
                            // Rewrites columns 2 to 9 for the matching payment and commodity pair.
                            SyBaseHelper.ExecuteSqlTran(dic.Value["UPDATE"]);
                        }
                    }
                }
            }

            // Marks this table finished.
            recoveryResult.RecTableState = true;
            // Completion notice, sent also for an empty folder.
            processChange.BeginInvoke(recoveryResult, null, null);//表的数据还原完成

            // The return value is not read by DataRecovery.
            return true;
        }
        #endregion

        /// <summary>
        /// 数据还原
        /// </summary>
        /// <param name="backupDir">备份目录信息</param>
        /// <param name="processChange">数据还原进度</param>
        public static bool DataRecovery(string backupDir, ProcessChange processChange)
        {
            // Any exception from any table, such as an unreadable file, a duplicate key or a
            // failed SQL statement, ends the whole restore. Tables not yet processed are skipped,
            // and rows already written stay in the database because each row runs in its own
            // ExecuteSqlTran call.
            try
            {
                // The backup directory is expected to hold one folder per end-of-day code, each
                // holding one folder per record type named after an Enumeration.DataBackupType
                // member; this matches the layout that DataBackup writes. Files lying directly in
                // these two levels are never read.
                DirectoryInfo[] tableDataDir = new DirectoryInfo(backupDir).GetDirectories();//获取还原表名目录
                // When backupDir has no subfolders the loops are skipped and only the completion
                // notice goes out. A backupDir that does not exist makes GetDirectories throw,
                // which lands in the catch below.
                if (tableDataDir != null && tableDataDir.Count() > 0)
                {
                    // GetDirectories gives no guaranteed order, so end-of-day folders and the
                    // tables inside them may be restored in any order, for example detail lines
                    // before their transactions.
                    foreach (var dir in tableDataDir)
                    {
                        // Record-type folders inside one end-of-day folder.
                        DirectoryInfo[] detailsDataDir = new DirectoryInfo(dir.FullName).GetDirectories();//获取数据内容
                        // An end-of-day folder without subfolders contributes nothing and produces
                        // no notice.
                        if (detailsDataDir != null && detailsDataDir.Count() > 0)
                        {
                            // Each record-type folder is restored on its own, with its own
                            // progress object.
                            foreach (var detailsDir in detailsDataDir)
                            {
                                // TryParse also accepts a folder whose name is a number, so such a
                                // folder parses to that numeric value and then goes through the
                                // switch like any other.
                                Enumeration.DataBackupType dataBackupType;
                                // Enum.TryParse is case-sensitive here, so a folder name must
                                // match the member name exactly. A folder whose name does not
                                // parse is skipped without any progress report.
                                if (Enum.TryParse(detailsDir.Name, out dataBackupType))
                                {
                                    // Only the first two record types overwrite rows that already
                                    // exist. The others pass isReplace = false, so they only
                                    // insert rows missing from the database and leave existing
                                    // rows as they are. There is no default branch, so a parsed
                                    // value outside these cases is ignored.
                                    switch (dataBackupType)
                                    {
                                        case Enumeration.DataBackupType.T_ENDACCOUNT_NEW:
                                            // isReplace takes its default of true, so existing
                                            // end-of-day rows are overwritten.
                                            EndAccountNewRecovery(detailsDir.FullName, processChange);
                                            break;
                                        case Enumeration.DataBackupType.T_PERSONSELL_NEW:
                                            // Also uses the default of true, so existing
                                            // shift-handover rows are overwritten.
                                            PersonSellNewRecovery(detailsDir.FullName, processChange);
                                            break;
                                        case Enumeration.DataBackupType.T_COMMODITYSALE_NEW:
                                            // The returned bool is discarded here and in every
                                            // other case, and errors arrive as exceptions.
                                            CommoditySaleNewRecovery(detailsDir.FullName, processChange, false);
                                            break;
                                        case Enumeration.DataBackupType.T_YSSELLMASTER:
                                            // Transaction folders are restored independently of
                                            // their detail folders; nothing links the two calls.
                                            YsSellMasterRecovery(detailsDir.FullName, processChange, false);
                                            break;
                                        case Enumeration.DataBackupType.T_YSSELLDETAILS:
                                            // Detail lines are inserted whether or not their
                                            // transaction row exists, because no check ties the
                                            // two tables together.
                                            YsSellDetailsRecovery(detailsDir.FullName, processChange, false);
                                            break;
                                        case Enumeration.DataBackupType.T_YSMOBILEPAY:
                                            // Each routine builds and sends its own
                                            // RecoveryResult, so the progress counts restart with
                                            // every folder.
                                            YsMobilePayRecovery(detailsDir.FullName, processChange, false);
                                            break;
                                        case Enumeration.DataBackupType.T_YSMOBILEPAY_SELL:
                                            // The same code can appear under several end-of-day
                                            // folders; a later folder then finds the row present
                                            // and, with false here, skips it.
                                            YsMobilePaySellRecovery(detailsDir.FullName, processChange, false);
                                            break;
                                    }
                                }
                            }
                        }
                    }
                }

                // The final notice is a new RecoveryResult with RecEndState set to true. It is
                // sent even when no folder matched a record type, so the caller can always rely on
                // exactly one end notice, either this one or the failure notice.
                processChange.BeginInvoke(new RecoveryResult
                {
                    RecEndState = true,
                    RecMessage = "数据还原已完成，按【ESC】返回"
                }, null, null);//数据还原完成

                // BeginInvoke does not wait, so this may return before the handler has seen the
                // end notice.
                return true;
            }
            catch (Exception ex)
            {
                // On failure the end flag is still set to true, so the caller stops waiting. The
                // only difference from success is the message text and the false return value.
                processChange.BeginInvoke(new RecoveryResult
                {
                    RecEndState = true,
                    RecMessage = $"数据还原失败，原因：{ex.Message}"
                }, null, null);//数据还原失败

                // Only ex.Message is passed on, and the exception itself ends here without being
                // rethrown.
                return false;
            }
        }

        /// <summary>
        /// 数据备份
        /// </summary>
        /// <param name="endAccountCode">日结编号</param>
        /// <param name="fileName">文件名称</param>
        /// <param name="dataList">数据信息</param>
        /// <param name="dataBackupType">备份数据类型</param>
        /// <returns>是否备份成功</returns>
        public static bool DataBackup(string endAccountCode, string fileName, List<string> dataList, Enumeration.DataBackupType dataBackupType)
        {
            // The parameter checks run inside the try, and every failure path, validation or I/O,
            // ends in a plain false.
            try
            {
                //判断参数是否符合要求
                if (string.IsNullOrWhiteSpace(endAccountCode) || string.IsNullOrWhiteSpace(fileName) || dataList == null)
                    return false;

                //还原数据目录
                string restoreDir = AppDomain.CurrentDomain.BaseDirectory + "\\DataBackup\\" + endAccountCode + "\\" + dataBackupType.ToString();
                // CreateDirectory also creates any missing parent folders, so the DataBackup and
                // end-of-day levels come into being on the first write.
                if (!Directory.Exists(restoreDir))
                {
                    // If the folder cannot be created, the exception is caught below and false is
                    // returned.
                    Directory.CreateDirectory(restoreDir);
                }

                // FileMode.Create truncates an existing file, so a backup with the same name
                // replaces the earlier one completely.
                using (FileStream fs = new FileStream(restoreDir + "\\" + fileName, FileMode.Create))
                {
                    // After truncation the end of the stream is position 0, so the data is written
                    // from the start.
                    fs.Seek(0, SeekOrigin.End);

                    // Records are written in list order; an empty list still leaves an empty file
                    // behind and returns true.
                    foreach (var data in dataList)
                    {
                        // Blank and whitespace-only entries are not written. The restore would
                        // skip them anyway, because they do not have the expected field count.
                        if (!string.IsNullOrWhiteSpace(data))
                        {
                            // Each record becomes one CRLF-terminated line in Encoding.Default.
                            // The restore reads it back with ReadLine and splits it on '|'.
                            byte[] dataArr = Encoding.Default.GetBytes(data + "\r\n");
                            // Writes the encoded bytes of one record at the current position,
                            // which then moves past them.
                            fs.Write(dataArr, 0, dataArr.Length);
                        }
                    }

                    // Pushes buffered bytes to the file before it is closed.
                    fs.Flush();
                    // Closing here leaves nothing more for the using block's Dispose to do.
                    fs.Close();
                }

                // True once every non-blank record has been written.
                return true;
            }
            catch
            {
                // Any I/O or path error is swallowed and reported only as false.
                return false;
            }
        }
    }
}
