/*
 * Builds and maintains the cashier's sale-line DataTable: it resolves typed input to a commodity,
 * turns keyed or touch entries into rows, adds discount rows, removes, discounts and reprices
 * lines, switches lines to member price, and suspends or restores a whole order. The local
 * commodity, promotion and price-accuracy settings live in LocalConfig, and so do the
 * suspended-order counter and date that TakeInOrder and TakeOutOrder share. Every repricing step
 * follows one order: compute "price", round it to Price_Accuracy digits, then set "discount_rate"
 * to retail price × count − price. PromotionCheck runs after entry, removal and quantity changes.
 * TakeInOrder writes rows to T_SellData_Bak, and TakeOutOrder reads them back through
 * TableRowsAdd.
 */
using iAnywhere.Data.SQLAnywhere;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using TouchCashier.ChildWindow.UserWindow;
using TouchCashier.Common;
using TouchCashier.Model;
using TouchCashier.Model.Cloud;
using TouchCashier.WorkUtils.Audit;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.Print;
using TouchCashier.WorkUtils.Promotion;
using TouchCashier.WorkUtils.PublicStore;
using CommodityModel = TouchCashier.Model.CommodityModel;

namespace TouchCashier.WorkUtils.Sales
{
    /// <summary>  
    /// 收银销售商品公共方式内容
    /// </summary>  
    internal class SalesCommodity
    {
        #region 获取商品信息
        /// <summary>
        /// 获取商品信息
        /// </summary>
        /// <param name="parentWindow">父窗体</param>
        /// <param name="inputString">输入的关键字</param>
        /// <param name="messageString">信息提示</param>
        /// <returns></returns>
        public static CommodityModel GetCommodityByInput(Window parentWindow, string inputString, ref string messageString)
        {
            // Stays null until a local match or a dialog selection fills it; every warning branch
            // below depends on that.
            CommodityModel cm_Commodity = null;
            // In key-input mode, input of at most four characters is matched only against the
            // hotkey, exactly and case-sensitively. Any other input is upper-cased and compared
            // with barcode, code and the En field. For example, "ab12" in key mode matches hotkey
            // "ab12" only, while "ab12345" matches barcode "AB12345". inputString must not be
            // null, because its Length is read.
            List<CommodityModel> l_CommodityLocal = LocalConfig.List_Commodity.FindAll(p =>
            {
                if (LocalConfig.IsKeyInputMode && inputString.Length <= 4)
                    return p.Commodity_Hotkey == inputString;
                else
                    return p.Commodity_Barcode == inputString.ToUpper() || p.Commodity_Code == inputString.ToUpper() || p.Commodity_En == inputString.ToUpper();
            });

            // When several local rows match, the newest DownloadDate wins, and ties go to the
            // larger absolute IsValid. Two rows with the same date and IsValid 1 and -2 give the
            // -2 row, since |-2| > 1.
            if (l_CommodityLocal.Count > 0)
                cm_Commodity = l_CommodityLocal.OrderByDescending(p => p.DownloadDate).ThenByDescending(p => Math.Abs(p.IsValid)).ToList()[0];//有效性判断
            //优先匹配本地商品数据
            if (cm_Commodity == null)
            {
                // Only reached on a local miss: the query dialog opens seeded with the input, and
                // a commodity is taken only when DialogResult is true.
                CommodityQuery cq_Query = new CommodityQuery(inputString) { Owner = parentWindow };
                cq_Query.ShowDialog();
                if (cq_Query.DialogResult == true)
                {
                    cm_Commodity = cq_Query.Commodity_Selected;
                }
            }

            // Neither lookup found anything: the warning dialog shows the input as the barcode,
            // messageString names it, and null is returned.
            if (cm_Commodity == null)
            {
                //弹出系统警告
                CommodityWarningMain s = new CommodityWarningMain() { Owner = parentWindow, BarCode = inputString };
                s.ShowDialog();
                messageString = "未找到条码【" + inputString + "】的商品信息。";
            }
            else if (cm_Commodity.IsValid != 1)
            {
                // Any IsValid other than 1 is reported as unsellable: -1 means the sales
                // qualification has expired, -2 means stock is insufficient, and every other value
                // means the item is delisted. The commodity is still returned after the dialog, so
                // callers receive it together with the filled messageString.
                List<Run> l_Warning = new List<Run>();

                if (cm_Commodity.IsValid == -1)
                {
                    l_Warning.Add(new Run("[" + cm_Commodity.Commodity_Barcode + "]" + cm_Commodity.Commodity_Name + "\r\n"));
                    l_Warning.Add(new Run("商品销售资质【"));
                    l_Warning.Add(new Run("已过期") { Foreground = Brushes.Red, FontWeight = FontWeights.Bold });
                    l_Warning.Add(new Run("】，不能继续销售。"));
                }
                else if (cm_Commodity.IsValid == -2)
                {
                    l_Warning.Add(new Run("[" + cm_Commodity.Commodity_Barcode + "]" + cm_Commodity.Commodity_Name + "\r\n"));
                    l_Warning.Add(new Run("商品【"));
                    l_Warning.Add(new Run("库存不足") { Foreground = Brushes.Red, FontWeight = FontWeights.Bold });
                    l_Warning.Add(new Run("】，不能继续销售。"));
                }
                else
                {
                    l_Warning.Add(new Run("[" + cm_Commodity.Commodity_Barcode + "]" + cm_Commodity.Commodity_Name + "\r\n"));
                    l_Warning.Add(new Run("商品【"));
                    l_Warning.Add(new Run("已下架") { Foreground = Brushes.Red, FontWeight = FontWeights.Bold });
                    l_Warning.Add(new Run("】，不能继续销售。"));
                }
                // The dialog is modal, so the message text is only built after the cashier
                // dismisses it.
                MessageWarningMain n_MainWindow = new MessageWarningMain(l_Warning) { Owner = parentWindow };
                n_MainWindow.ShowDialog();

                string str_Message = "";
                // Concatenates every run's text, including the "\r\n" after the name, so
                // messageString carries the same wording as the dialog without the colouring.
                l_Warning.ForEach(p => str_Message += p.Text);
                messageString = str_Message;
            }
            else if (LocalConfig.List_CommodityTemp.Count > 0)
            {
                // Only a valid commodity reaches this point. If its barcode is in the temporary
                // list, a days-until-expiry warning is shown, and messageString is left unchanged.
                var m_Point = LocalConfig.List_CommodityTemp.Find(p => p.Commodity_Barcode == cm_Commodity.Commodity_Barcode);
                if (m_Point != null)
                {
                    var date_the = m_Point.Qualification_Date;
                    // A delay date, when present, replaces the qualification date as the expiry.
                    if (m_Point.Qualification_DelayDate.HasValue == true)
                        date_the = m_Point.Qualification_DelayDate.Value;
                    // The cast truncates toward zero, so a span of 2.5 days shows as 2, and an
                    // expiry already passed gives a negative or zero count.
                    int int_Days = (int)date_the.Subtract(DateTime.Today).TotalDays;

                    List<Run> l_Warning = new List<Run>();
                    l_Warning.Add(new Run("[" + m_Point.Commodity_Barcode + "]" + m_Point.Commodity_Name + "\r\n"));
                    l_Warning.Add(new Run("商品销售资质将在【"));
                    l_Warning.Add(new Run(string.Format("{0}", int_Days)) { Foreground = Brushes.Red, FontWeight = FontWeights.Bold });
                    l_Warning.Add(new Run("】天后到期，\r\n资质过期商品将无法销售。"));

                    MessageWarningMain n_MainWindow = new MessageWarningMain(l_Warning) { Owner = parentWindow };
                    n_MainWindow.ShowDialog();
                }
            }
            // Returns null only when no commodity was found. Invalid or soon-to-expire commodities
            // are returned after their warnings.
            return cm_Commodity;
        }
        #endregion

        #region 业务逻辑
        /// <summary>
        /// 挂单操作
        /// </summary>
        /// <returns></returns>
        public static bool TakeInOrder(Window parentWindow, TextBlock textBlock, DataTable dataTable)
        {
            // A result of -1 opens the authority dialog for suspend/resume; only a true
            // DialogResult lets the operation continue.
            if (LocalConfig.SellWorkerAuthority(AuthorityType.挂解单, LocalConfig.CashWorkerInfo.ProwerRight) == -1)
            {
                CommodityPower n = new CommodityPower(AuthorityType.挂解单) { Owner = parentWindow };
                n.ShowDialog();
                if (n.DialogResult != true)
                {
                    //播放语音或输出错误信息
                    SalesMessage.ShowMessage(textBlock, "您没有挂解单权限，请联系管理员!", true, 5);
                    return false;
                }
            }
            // Only one suspended order may exist at a time; while the counter is above zero, the
            // stored suspension time is shown and nothing is written.
            if (LocalConfig.Count_TakeOutOrder > 0)
            {
                List<Run> l_Warnnings = new List<Run>();
                l_Warnnings.Add(new Run("系统存在 【"));
                l_Warnnings.Add(new Run(LocalConfig.Date_TakeOutOrder.ToString("yyyy/MM/dd HH:mm:ss")) { Foreground = Brushes.Red });
                l_Warnnings.Add(new Run("】的挂单记录\r\n请先完成此交易！"));
                MessageWarningMain m_MainWindow = new MessageWarningMain(l_Warnnings) { Owner = parentWindow };
                m_MainWindow.ShowDialog(); ;

                return false;
            }
            else
            {
                try
                {
                    // CreateNextSequence gives the first ID and row i gets first + i, so one
                    // order's rows take consecutive IDs. All rows share the same unique ticket
                    // code and the same timestamp, which is what groups them as one order.
                    int int_AddFlowNum = LocalConfig.CreateNextSequence("T_SellData_Bak", "SellData_ID", "1=1");
                    string str_Code = LocalConfig.CreateUniqueCode();
                    DateTime date_Now = LocalConfig.Date_LocalDateTime;
                    List<string> l_Sql = new List<string>();
                    for (int i = 0; i < dataTable.Rows.Count; i++)
                    {
                        // The column mapping is the reverse of TableRowsAdd's reads. Barcode goes
                        // to InputCode, commodity_retailprice to SellPrice, actualprice to
                        // OffPrice and price to FactAmount. LineNum is 1-based. Text values pass
                        // through SqlText, numeric values are formatted as they are, and blank
                        // meteringmethod or kitchenindex becomes SQL NULL.
                        string sql = string.Format(@"Insert Into T_SellData_Bak (SellData_ID,SellData_Date,ServerpartCode,ShopCode,MachineCode,Commodity_Code,
                        SellCount,SellPrice,OffPrice,FactAmount,Commodity_Name,InputCode,LineNum,MeteringMethod,TicketCode,Commodity_Type,
                        Commodity_Symbol,Commodity_MemberPrice,KitchenConfig_Index) 
                    Values ({0},DateTime('{1}'),'{2}','{3}',
                        '{4}','{5}','{6}',
                        '{7}','{8}','{9}',
                        '{10}','{11}',{12},{13},
                        '{14}','{15}','{16}',{17},
                        {18})",
                                 int_AddFlowNum + i, date_Now.ToString(),
                                 SqlText(LocalConfig.Code_ServerPart), SqlText(LocalConfig.Code_Shop),
                                 SqlText(LocalConfig.Code_Machine), SqlText(dataTable.Rows[i]["commodity_code"]),
                                 dataTable.Rows[i]["count"], dataTable.Rows[i]["commodity_retailprice"],
                                 dataTable.Rows[i]["actualprice"], dataTable.Rows[i]["price"],
                                 SqlText(dataTable.Rows[i]["commodity_name"]), SqlText(dataTable.Rows[i]["commodity_barcode"]),
                                 i + 1, string.IsNullOrWhiteSpace(dataTable.Rows[i]["meteringmethod"].ToString()) ? "NULL" : dataTable.Rows[i]["meteringmethod"], SqlText(str_Code),
                                 SqlText(dataTable.Rows[i]["commodity_type"]), SqlText(dataTable.Rows[i]["commodity_symbol"]),
                                 dataTable.Rows[i]["memberprice"],
                                 string.IsNullOrWhiteSpace(dataTable.Rows[i]["kitchenindex"].ToString()) ? "NULL" : dataTable.Rows[i]["kitchenindex"]);
                        l_Sql.Add(sql);
                    }
                    // All inserts are passed to ExecuteSqlTran in a single call. The counter and
                    // date change only after it returns without an exception, so a failed write
                    // leaves them untouched. The sale table itself is not modified here.
                    SyBaseHelper.ExecuteSqlTran(l_Sql);
                    LocalConfig.Date_TakeOutOrder = date_Now;
                    LocalConfig.Count_TakeOutOrder++;

                    SalesMessage.ShowMessage(textBlock, "挂单成功", true, 5);
                    return true;
                }
                catch (Exception ex)
                {
                    // Any exception is logged with its message and reported in the text block, and
                    // false is returned without touching the suspended-order state.
                    LoggerHelper.WriteLogger("挂单操作失败：" + ex.Message);
                    SalesMessage.ShowMessage(textBlock, "挂单失败，请重试！", true, 5);
                    return false;
                }
            }
        }

        /// <summary>
        /// SQL文本转义
        /// </summary>
        /// <param name="value">文本值</param>
        /// <returns></returns>
        private static string SqlText(object value)
        {
            // Null becomes an empty string; otherwise each single quote is doubled, so O'Neil
            // becomes O''Neil. DBNull.Value is not null and its ToString gives an empty string.
            return value == null ? "" : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 解单操作
        /// </summary>
        /// <returns></returns>
        public static bool TakeOutOrder(Window parentWindow, TextBlock textBlock, DataTable dataTable)
        {
            // Uses the same suspend/resume authority check as TakeInOrder: -1 requires the cashier
            // to pass the authority dialog.
            if (LocalConfig.SellWorkerAuthority(AuthorityType.挂解单, LocalConfig.CashWorkerInfo.ProwerRight) == -1)
            {
                CommodityPower n = new CommodityPower(AuthorityType.挂解单) { Owner = parentWindow };
                n.ShowDialog();
                if (n.DialogResult != true)
                {
                    SalesMessage.ShowMessage(textBlock, "您没有挂解单权限，请联系管理员!", true, 5);
                    return false;
                }
            }
            if (LocalConfig.Count_TakeOutOrder > 0)
            {
                // The selection dialog supplies the stored rows in CommodityTables, which are
                // appended to the current sale. Member pricing is applied only when member price
                // is enabled and a member code is present. The counter is then decremented, which
                // allows the next suspension.
                CommodityTakeBill c_TakeBill = new CommodityTakeBill() { Owner = parentWindow };
                c_TakeBill.ShowDialog();
                if (c_TakeBill.DialogResult == true)
                {
                    TableRowsAdd(c_TakeBill.CommodityTables, dataTable, LocalConfig.IsMemberPrice && !string.IsNullOrWhiteSpace(LocalConfig.MemberCode));
                    LocalConfig.Count_TakeOutOrder--;
                    return true;
                }
                else
                {
                    // Cancelling the dialog leaves the counter and the sale table unchanged.
                    SalesMessage.ShowMessage(textBlock, "解单操作已取消！", true, 5);
                    return false;
                }
            }
            else
            {
                // Reached when the counter is zero or below, so nothing is recorded as suspended.
                SalesMessage.ShowMessage(textBlock, "没有挂起的交易记录！", true, 5);
                return false;
            }
        }
        #endregion

        #region Table操作
        /// <summary>
        /// 创建销售商品表
        /// </summary>
        /// <returns></returns>
        public static DataTable GetCommodityTableStructure()
        {
            // Defines the schema every method here reads and writes. Numeric columns are decimal,
            // so string values assigned elsewhere, such as "12.50" from ToString("F2") or "1000",
            // are converted on assignment. That conversion is why later reads can cast straight to
            // decimal.
            DataTable commodity_tables = new DataTable();
            commodity_tables.Columns.Add("commodity_barcode", typeof(string));//商品条码
            commodity_tables.Columns.Add("commodity_name", typeof(string));//商品名称
            commodity_tables.Columns.Add("count", typeof(decimal));//数量
            commodity_tables.Columns.Add("commodity_retailprice", typeof(decimal));//零售价
            commodity_tables.Columns.Add("discount_rate", typeof(decimal));//折扣
            commodity_tables.Columns.Add("price", typeof(decimal));//金额
            commodity_tables.Columns.Add("actualprice", typeof(decimal));
            commodity_tables.Columns.Add("memberprice", typeof(decimal));//会员价
            commodity_tables.Columns.Add("commodity_code", typeof(string));//商品编码
            commodity_tables.Columns.Add("foreground", typeof(string));
            commodity_tables.Columns.Add("background", typeof(string));
            commodity_tables.Columns.Add("promotioncode", typeof(string));
            commodity_tables.Columns.Add("promotion", typeof(string));
            commodity_tables.Columns.Add("listidentifier", typeof(string));
            commodity_tables.Columns.Add("ConditionPromotion", typeof(string));
            commodity_tables.Columns.Add("PrintGoodsName", typeof(string));

            // Holds the kitchen index that TakeInOrder writes to KitchenConfig_Index; a blank
            // value is sent as NULL there.
            commodity_tables.Columns.Add("kitchenindex", typeof(decimal));
            commodity_tables.Columns.Add("commodity_type", typeof(string));
            commodity_tables.Columns.Add("commodity_symbol", typeof(string));
            commodity_tables.Columns.Add("ticketprefix", typeof(string));

            commodity_tables.Columns.Add("promotionid", typeof(decimal));
            commodity_tables.Columns.Add("promotionprice", typeof(decimal));
            commodity_tables.Columns.Add("promotionname", typeof(string));
            commodity_tables.Columns.Add("promotionexplain", typeof(string));

            commodity_tables.Columns.Add("commodity_unit", typeof(string));

            commodity_tables.Columns.Add("material1", typeof(string));
            commodity_tables.Columns.Add("material2", typeof(string));
            commodity_tables.Columns.Add("material3", typeof(string));
            commodity_tables.Columns.Add("material4", typeof(string));
            commodity_tables.Columns.Add("material5", typeof(string));

            commodity_tables.Columns.Add("meteringmethod", typeof(decimal));
            commodity_tables.Columns.Add("kitchenconfig_index", typeof(decimal));
            commodity_tables.Columns.Add("commodity_memberprice", typeof(decimal));
            return commodity_tables;
        }

        /// <summary>
        /// 开始录入商品
        /// </summary>
        /// <param name="goodsRow">输入的商品信息</param>
        /// <param name="GoodsTables">销售商品表</param>
        /// <param name="IsOverly">是否可以叠加</param>
        /// <returns></returns>
        public static DataRow KeyInputSale(DataRow goodsRow, DataTable GoodsTables, bool IsOverly, decimal saleCount, bool IsMember, bool isCheckPromotion)
        {
            // Records when a line was last added, using the machine clock; TableRowsAdd uses
            // LocalConfig's local time instead.
            PosControl.ProductAdditionTime = DateTime.Now;
            // NewRow creates a detached row. It joins the table only at the end; on a merge it is
            // returned without being added.
            DataRow goods_row = GoodsTables.NewRow();
            goods_row["foreground"] = "#575757";
            goods_row["background"] = "#91DAC9";
            goods_row["commodity_barcode"] = goodsRow["commodity_barcode"];
            goods_row["commodity_name"] = goodsRow["commodity_name"];

            goods_row["count"] = saleCount;
            goods_row["commodity_retailprice"] = goodsRow["commodity_retailprice"];
            // Member price applies only when IsMember is set and the source "memberprice" text
            // parses as a decimal. A DBNull value gives "" and fails the parse, so the retail
            // price is used.
            if (IsMember == true && decimal.TryParse(goodsRow["memberprice"].ToString(), out decimal m_Separate))//判断是否享受会员价
                goods_row["actualprice"] = goodsRow["commodity_memberprice"];
            else
                goods_row["actualprice"] = goodsRow["commodity_retailprice"];

            // The amount multiplies the input row's own "actualprice" by saleCount and keeps two
            // decimals, so 3.5 × 2 gives "7.00". That source column must hold a decimal for the
            // cast.
            goods_row["price"] = ((decimal)goodsRow["actualprice"] * saleCount).ToString("F2");

            goods_row["memberprice"] = goodsRow["commodity_memberprice"];
            goods_row["commodity_code"] = goodsRow["commodity_code"];
            goods_row["PrintGoodsName"] = goodsRow["commodity_name"];
            // DataRow column lookups ignore case unless two columns differ only by case, so the
            // upper-case names used here still resolve against the source row.
            goods_row["kitchenindex"] = goodsRow["KITCHENCONFIG_INDEX"];
            goods_row["commodity_type"] = goodsRow["commodity_type"];
            goods_row["commodity_symbol"] = goodsRow["commodity_symbol"];
            goods_row["meteringmethod"] = goodsRow["meteringmethod"];

            goods_row["promotionname"] = goodsRow["promotionname"];
            goods_row["promotionexplain"] = goodsRow["promotionexplain"];
            goods_row["promotionid"] = goodsRow["promotionid"];
            if (isCheckPromotion)
            {
                // The row returned by the promotion check replaces goods_row, so the fields used
                // below come from that row.
                goods_row = PromotionCheck(goods_row, GoodsTables);
            }
            // Merging happens only when stacking is allowed, material mode is off, and the source
            // metering method is 1. The METERINGMETHOD field must be a non-null decimal for the
            // cast.
            if (IsOverly == true && LocalConfig.IsMaterial == false && (decimal)goodsRow["METERINGMETHOD"] == 1)
            {
                // Only the first existing line with the same barcode is merged into, even if
                // several match.
                DataRow[] OverlyArray = GoodsTables.Select("commodity_barcode = '" + goods_row["commodity_barcode"]?.ToString() + "'");
                if (OverlyArray.Length != 0)
                {
                    // A merge adds the new line's count and amount to the first line. For
                    // example, 2 items at 10.00 plus one at 5.00 becomes 3 items at 15.00. The new
                    // row is returned but never added to the table.
                    OverlyArray[0]["count"] = ((decimal)OverlyArray[0]["count"] + saleCount).ToString("F3");
                    OverlyArray[0]["price"] = ((decimal)OverlyArray[0]["price"] + (decimal)goods_row["price"]).ToString("F2");
                    //价格显示编辑                    
                    if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Operate))
                    {
                        // Rounds away from zero to Price_Accuracy digits, which must be 0–28 or
                        // Math.Round throws. The result is kept only when positive. With accuracy
                        // 1, 15.25 becomes 15.3 and is stored as "15.30". A non-numeric setting
                        // skips rounding.
                        decimal price = Math.Round(decimal.Parse(OverlyArray[0]["price"].ToString()), int_Operate, MidpointRounding.AwayFromZero);
                        if (price > 0)
                        {
                            OverlyArray[0]["price"] = price.ToString("F2");
                        }
                    }
                    // The discount is the retail total minus the charged amount; a retail price of
                    // 6 with 3 items charged 15.00 gives 3.
                    OverlyArray[0]["discount_rate"] = (decimal)OverlyArray[0]["commodity_retailprice"] * (decimal)OverlyArray[0]["count"] - (decimal)OverlyArray[0]["price"];
                    // Becomes the average unit price, 15 / 3 = 5. A merged count of 0 throws
                    // DivideByZeroException.
                    OverlyArray[0]["actualprice"] = (decimal)OverlyArray[0]["price"] / (decimal)OverlyArray[0]["count"];
                    OverlyArray[0]["promotionname"] = goods_row["promotionname"];
                    return goods_row;
                }
            }

            //价格显示编辑
            if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Accuracy))
            {
                // Same rounding as the merge path; zero or negative amounts keep their unrounded
                // "F2" text.
                decimal price = Math.Round(decimal.Parse(goods_row["price"].ToString()), int_Accuracy, MidpointRounding.AwayFromZero);
                if (price > 0)
                {
                    goods_row["price"] = price.ToString("F2");
                }
            }
            // For a new line the discount is derived after rounding, so rounding differences show
            // up as discount.
            goods_row["discount_rate"] = (decimal)goods_row["commodity_retailprice"] * (decimal)goods_row["count"] - (decimal)goods_row["price"];

            // Only the non-merged path adds the row, so callers receive a row that is in the
            // table.
            GoodsTables.Rows.Add(goods_row);
            return goods_row;
        }

        /// <summary>
        /// 触屏录入商品
        /// </summary>
        /// <param name="commodityModel">触屏选择商品</param>
        /// <param name="GoodsTables">销售商品表</param>
        /// <param name="IsOverly">是否可以叠加</param>
        /// <param name="saleCount">销售数量</param>
        /// <param name="isMember">是否会员价格</param>
        /// <returns></returns>
        public static DataRow TouchInputSale(CommodityModel commodityModel, DataTable GoodsTables, bool IsOverly, decimal saleCount, bool isMember, bool isCheckPromotion)
        {
            // Follows the same steps as KeyInputSale, but the values come from a CommodityModel,
            // and unit and material fields are copied as well.
            PosControl.ProductAdditionTime = DateTime.Now;
            DataRow goods_row = GoodsTables.NewRow();
            goods_row["foreground"] = "#575757";
            goods_row["background"] = "#91DAC9";
            goods_row["commodity_barcode"] = commodityModel.Commodity_Barcode;
            goods_row["commodity_name"] = commodityModel.Commodity_Name;
            goods_row["commodity_unit"] = commodityModel.Commodity_Unit;

            goods_row["count"] = saleCount;
            goods_row["commodity_retailprice"] = commodityModel.Commodity_RetailPrice;
            // Member pricing takes Commodity_MemberPrice directly, with no parse check. For
            // example, retail 10, member 8 and count 2 give actualprice 8, price "16.00" and,
            // after rounding, discount 10 × 2 − 16 = 4.
            goods_row["actualprice"] = isMember == true ? commodityModel.Commodity_MemberPrice : commodityModel.Commodity_RetailPrice;
            goods_row["price"] = ((isMember == true ? commodityModel.Commodity_MemberPrice : commodityModel.Commodity_RetailPrice) * saleCount).ToString("F2");

            goods_row["memberprice"] = commodityModel.Commodity_MemberPrice;
            goods_row["commodity_code"] = commodityModel.Commodity_Code;
            goods_row["PrintGoodsName"] = commodityModel.PrintGoodsName;
            goods_row["kitchenindex"] = commodityModel.KitchenConfig_Index;
            goods_row["commodity_type"] = commodityModel.Commodity_Type;
            goods_row["commodity_symbol"] = commodityModel.Commodity_Symbol;
            goods_row["meteringmethod"] = commodityModel.MeteringMethod;
            goods_row["material1"] = commodityModel.Material1;
            goods_row["material2"] = commodityModel.Material2;
            goods_row["material3"] = commodityModel.Material3;
            goods_row["material4"] = commodityModel.Material4;
            goods_row["material5"] = commodityModel.Material5;
            if (isCheckPromotion)
            {
                goods_row = PromotionCheck(goods_row, GoodsTables);
            }
            // The metering-method test reads the model, not the row, so a promotion-replaced row
            // does not change this decision.
            if (IsOverly == true && LocalConfig.IsMaterial == false && commodityModel.MeteringMethod == 1)
            {
                // Merges into the first line with the same barcode, exactly as in KeyInputSale:
                // counts add, amounts add and are rounded, then discount and average unit price
                // are recalculated.
                DataRow[] OverlyArray = GoodsTables.Select("commodity_barcode = '" + goods_row["commodity_barcode"]?.ToString() + "'");
                if (OverlyArray.Length != 0)
                {
                    OverlyArray[0]["count"] = ((decimal)OverlyArray[0]["count"] + saleCount).ToString("F3");
                    OverlyArray[0]["price"] = ((decimal)OverlyArray[0]["price"] + (decimal)goods_row["price"]).ToString("F2");
                    //价格显示编辑                    
                    if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Operate))
                    {
                        decimal price = Math.Round(decimal.Parse(OverlyArray[0]["price"].ToString()), int_Operate, MidpointRounding.AwayFromZero);
                        if (price > 0)
                        {
                            OverlyArray[0]["price"] = price.ToString("F2");
                        }
                    }
                    OverlyArray[0]["discount_rate"] = (decimal)OverlyArray[0]["commodity_retailprice"] * (decimal)OverlyArray[0]["count"] - (decimal)OverlyArray[0]["price"];
                    // The average unit price divides the merged amount by the merged count, so a
                    // total count of 0 throws.
                    OverlyArray[0]["actualprice"] = (decimal)OverlyArray[0]["price"] / (decimal)OverlyArray[0]["count"];
                    OverlyArray[0]["promotionname"] = goods_row["promotionname"];
                    return goods_row;
                }
            }

            //价格显示编辑
            if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Accuracy))
            {
                // Uses the same Price_Accuracy rounding; only positive results are replaced.
                decimal price = Math.Round(decimal.Parse(goods_row["price"].ToString()), int_Accuracy, MidpointRounding.AwayFromZero);
                if (price > 0)
                {
                    goods_row["price"] = price.ToString("F2");
                }
            }
            goods_row["discount_rate"] = (decimal)goods_row["commodity_retailprice"] * (decimal)goods_row["count"] - (decimal)goods_row["price"];

            // The row is added only when no merge took place.
            GoodsTables.Rows.Add(goods_row);
            return goods_row;
        }
        #endregion

        #region - 添加会员优惠差价 -
        /// <summary>
        /// 添加会员优惠差价
        /// </summary>
        /// <param name="goodTable"></param>
        /// <param name="couponAmount"></param>
        public static void CouponAdd(DataTable goodTable, decimal couponAmount)
        {
            // Uses the enterprise-member discount name, which selects the first fixed code and
            // symbol below.
            CouponAdd(goodTable, couponAmount, "企业会员优惠");
        }
        /// <summary>
        /// 添加优惠
        /// </summary>
        /// <param name="goodTable">商品表</param>
        /// <param name="couponAmount">优惠金额</param>
        /// <param name="couponName">优惠名称</param>
        public static void CouponAdd(DataTable goodTable, decimal couponAmount, string couponName)
        {
            string int_Code;
            string str_Symbol;
            // Each known discount name (enterprise member, bus coupon, group-buy meal, sales) maps
            // to its own fixed code and symbol. Any other name falls to the default pair, so
            // distinct custom names share one code.
            switch (couponName)
            {
                case "企业会员优惠":
                    int_Code = "99999999";
                    str_Symbol = "T0";
                    break;
                case "大巴券优惠":
                    int_Code = "99999998";
                    str_Symbol = "T-1";
                    break;
                case "团购餐优惠":
                    int_Code = "99999997";
                    str_Symbol = "T-2";
                    break;
                case "销售优惠":
                    int_Code = "99999995";
                    str_Symbol = "T-4";
                    break;
                default:
                    int_Code = "99999996";
                    str_Symbol = "T-3";
                    break;
            }
            // A discount row has count 0 and retail 0, with price set to the negated amount, so
            // summing "price" lowers the total. An amount of 5 gives price "-5.00" and
            // discount_rate 5.
            DataRow m_RowsDiscount = goodTable.NewRow();
            m_RowsDiscount["commodity_barcode"] = int_Code;
            m_RowsDiscount["commodity_name"] = couponName;

            m_RowsDiscount["count"] = 0;
            m_RowsDiscount["commodity_retailprice"] = 0;
            m_RowsDiscount["discount_rate"] = couponAmount;
            m_RowsDiscount["price"] = (couponAmount * -1).ToString("F2");

            // actualprice 1 never equals the retail price of 0, so MemberChange leaves discount
            // rows alone.
            m_RowsDiscount["actualprice"] = 1;
            m_RowsDiscount["memberprice"] = 1;
            m_RowsDiscount["commodity_code"] = int_Code;
            m_RowsDiscount["foreground"] = "#575757";
            m_RowsDiscount["background"] = "#91DAC9";

            m_RowsDiscount["promotioncode"] = "";
            m_RowsDiscount["promotion"] = "";
            m_RowsDiscount["listidentifier"] = "";
            m_RowsDiscount["ConditionPromotion"] = "";
            m_RowsDiscount["PrintGoodsName"] = couponName;
            // The string is converted to decimal by the column type.
            m_RowsDiscount["kitchenindex"] = "1000";
            m_RowsDiscount["commodity_type"] = "优惠";
            m_RowsDiscount["commodity_symbol"] = str_Symbol;
            m_RowsDiscount["material1"] = "";
            m_RowsDiscount["material2"] = "";
            m_RowsDiscount["material3"] = "";
            m_RowsDiscount["material4"] = "";
            m_RowsDiscount["material5"] = "";

            // Discount rows are appended directly, without merging, rounding or a promotion check.
            goodTable.Rows.Add(m_RowsDiscount);
        }
        #endregion

        #region - 删商品 -
        /// <summary>
        /// 删商品
        /// </summary>
        /// <param name="goodsRow"></param>
        /// <param name="GoodsTables"></param>
        public static void TableRemove(DataRow goodsRow, DataTable GoodsTables)
        {
            // The values are copied into a detached row before removal, so PromotionCheck can
            // still read the removed line's barcode after it leaves the table.
            DataRow promotionRow = GoodsTables.NewRow();
            promotionRow.ItemArray = goodsRow.ItemArray;
            GoodsTables.Rows.Remove(goodsRow);
            // Runs with isChangeCount true against the table as it is after removal; the returned
            // row is not used.
            PromotionCheck(promotionRow, GoodsTables, true);
        }
        #endregion

        #region - 解单添加 -
        /// <summary>
        /// 解单添加
        /// </summary>
        /// <param name="_TakeBillTable"></param>
        /// <param name="GoodsTables"></param>
        /// <param name="IsMember"></param>
        public static void TableRowsAdd(DataTable _TakeBillTable, DataTable GoodsTables, bool IsMember = false)
        {
            // Both timestamps come from LocalConfig's local time, so every restored line shares
            // one operation time.
            PosControl.ProductAdditionTime = LocalConfig.Date_LocalDateTime;
            DateTime date_Now = LocalConfig.Date_LocalDateTime;
            List<AbnormalCommodityModel> l_AbnormalCommoditys = new List<AbnormalCommodityModel>();
            bool b_IsAbnormal = false;
            for (int i = 0; i < _TakeBillTable.Rows.Count; i++)
            {
                // Once any row was suspended more than 15 minutes ago the flag stays true. A row
                // stored 20 minutes earlier gives 20 > 15.
                if (b_IsAbnormal == false)
                {
                    b_IsAbnormal = date_Now.Subtract((DateTime)_TakeBillTable.Rows[i]["SELLDATA_DATE"]).TotalMinutes > 15;
                }
                DataRow goods_row = GoodsTables.NewRow();
                // Reverses TakeInOrder's mapping: InputCode goes back to barcode, SellPrice to
                // retail price, OffPrice to actualprice, FactAmount to price, and the ticket code
                // to listidentifier.
                goods_row["commodity_barcode"] = _TakeBillTable.Rows[i]["inputcode"];
                goods_row["commodity_name"] = _TakeBillTable.Rows[i]["commodity_name"];
                goods_row["PrintGoodsName"] = _TakeBillTable.Rows[i]["commodity_name"];
                // The count is stored as two-decimal text and converted back to decimal by the
                // column.
                goods_row["count"] = ((decimal)_TakeBillTable.Rows[i]["sellcount"]).ToString("F2");
                goods_row["commodity_retailprice"] = _TakeBillTable.Rows[i]["sellprice"];

                goods_row["discount_rate"] = ((decimal)_TakeBillTable.Rows[i]["sellprice"] - (decimal)_TakeBillTable.Rows[i]["offprice"]) * (decimal)_TakeBillTable.Rows[i]["sellcount"];
                goods_row["price"] = ((decimal)_TakeBillTable.Rows[i]["factamount"]).ToString("F2");

                goods_row["commodity_code"] = _TakeBillTable.Rows[i]["commodity_code"];
                goods_row["actualprice"] = _TakeBillTable.Rows[i]["offprice"];
                goods_row["memberprice"] = _TakeBillTable.Rows[i]["COMMODITY_MEMBERPRICE"];

                goods_row["foreground"] = "#575757";
                goods_row["background"] = "#91DAC9";
                goods_row["listidentifier"] = _TakeBillTable.Rows[i]["ticketcode"];

                goods_row["kitchenindex"] = _TakeBillTable.Rows[i]["KITCHENCONFIG_INDEX"];
                goods_row["commodity_type"] = _TakeBillTable.Rows[i]["commodity_type"];
                goods_row["commodity_symbol"] = _TakeBillTable.Rows[i]["commodity_symbol"];
                goods_row["meteringmethod"] = _TakeBillTable.Rows[i]["meteringmethod"];

                //价格显示编辑
                if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Accuracy))
                {
                    decimal price = Math.Round(decimal.Parse(goods_row["price"].ToString()), int_Accuracy, MidpointRounding.AwayFromZero);
                    if (price > 0)
                    {
                        goods_row["price"] = price.ToString("F2");
                    }
                }
                // Recomputes the discount from the rounded amount, replacing the value computed
                // from the stored prices above.
                goods_row["discount_rate"] = (decimal)goods_row["commodity_retailprice"] * (decimal)goods_row["count"] - (decimal)goods_row["price"];
                // Member restore reprices from the stored member price, and its amount is not
                // rounded. For example, sellprice 10, member price 8 and count 3 give discount 6
                // and price 24.
                if (IsMember == true)
                {
                    goods_row["actualprice"] = _TakeBillTable.Rows[i]["COMMODITY_MEMBERPRICE"];
                    goods_row["discount_rate"] = ((decimal)_TakeBillTable.Rows[i]["sellprice"] - (decimal)_TakeBillTable.Rows[i]["COMMODITY_MEMBERPRICE"]) * (decimal)_TakeBillTable.Rows[i]["sellcount"];
                    goods_row["price"] = ((decimal)_TakeBillTable.Rows[i]["COMMODITY_MEMBERPRICE"] * (decimal)_TakeBillTable.Rows[i]["sellcount"]);
                }

                // Each restored line is recorded with its final values, a 1-based row number, and
                // its original suspension time as the start time.
                AbnormalCommodityModel cm_Abnormal = new AbnormalCommodityModel()
                {
                    CommodityCode = goods_row["commodity_code"].ToString(),
                    CommodityBarCode = goods_row["commodity_barcode"].ToString(),
                    CommodityName = goods_row["commodity_name"].ToString(),
                    CommodityCount = Convert.ToDecimal(goods_row["count"]),
                    CommodityPrice = Convert.ToDecimal(goods_row["commodity_retailprice"]),
                    DiscountPrice = Convert.ToDecimal(goods_row["discount_rate"]),
                    TotalAmount = Convert.ToDecimal(goods_row["price"]),
                    SerialRowNum = i + 1,
                    OperateTime = date_Now,
                    AbnormalityStartTime = (DateTime)_TakeBillTable.Rows[i]["SELLDATA_DATE"]
                };
                l_AbnormalCommoditys.Add(cm_Abnormal);
                // Restored rows are appended after any existing lines, with no merge or promotion
                // check.
                GoodsTables.Rows.Add(goods_row);
            }
            // Replaced on every restore, whether or not the order is flagged.
            LocalConfig.List_TakeOutOrderDetail = l_AbnormalCommoditys;
            // Totals are reported only for a flagged order. Two lines with counts 1 and 2 and
            // amounts 5 and 8 send 3 and 13.
            if (b_IsAbnormal == true)
            {
                //发送异常通知
                decimal dec_Count = l_AbnormalCommoditys.Sum(p => p.CommodityCount);
                decimal dec_Amount = l_AbnormalCommoditys.Sum(p => p.TotalAmount);
                AuditAbnormalHelper.AbnormalSale(date_Now, dec_Count, dec_Amount, b_IsAbnormal);
            }
        }
        #endregion

        #region - 折扣 -
        /// <summary>
        /// 折扣计算
        /// </summary>
        /// <param name="DisCount"></param>
        /// <param name="goodsRow"></param>
        /// <param name="AllowDisCount"></param>
        public static void TableDisCount(decimal DisCount, DataRow goodsRow, bool AllowDisCount)
        {
            // With AllowDisCount the factor multiplies the current price, so discounts compound;
            // otherwise it multiplies the retail price. For retail 10, current price 8 and factor
            // 0.9, this gives 7.2 or 9.
            goodsRow["actualprice"] = AllowDisCount ? (decimal)goodsRow["actualprice"] * DisCount : (decimal)goodsRow["commodity_retailprice"] * DisCount;//实际售价
            // The amount is stored as a raw decimal; only the rounding step below reformats it,
            // and only when it is positive. With accuracy 2, 7.2 × 3 becomes "21.60".
            goodsRow["price"] = (decimal)goodsRow["actualprice"] * (decimal)goodsRow["count"];
            //价格显示编辑
            if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Accuracy))
            {
                decimal price = Math.Round(decimal.Parse(goodsRow["price"].ToString()), int_Accuracy, MidpointRounding.AwayFromZero);
                if (price > 0)
                {
                    goodsRow["price"] = price.ToString("F2");
                }
            }
            // The discount is measured against the retail total, so with retail 10 and 3 items
            // charged 21.60 it is 8.40.
            goodsRow["discount_rate"] = (decimal)goodsRow["commodity_retailprice"] * (decimal)goodsRow["count"] - (decimal)goodsRow["price"];
        }
        #endregion

        #region 修改数据
        /// <summary>
        /// 修改数据
        /// </summary>
        /// <param name="count">修改后数量</param>
        /// <param name="retailPrice">修改后零售价</param>
        /// <param name="dataRow">修改的行</param>
        /// <param name="goodTable">所有行</param>
        /// <param name="IsDiscount">是否重新计算折扣</param>
        public static void ChangeData(decimal count, decimal retailPrice, DataRow dataRow, DataTable goodTable, bool IsDiscount = false)
        {
            // The price passed in is written to actualprice while commodity_retailprice stays
            // unchanged, so the discount measures the change. Retail 10, a new price of 9 and
            // count 2 give "18.00" and discount 2.
            dataRow["count"] = count;
            dataRow["actualprice"] = retailPrice;
            dataRow["price"] = (retailPrice * count).ToString("f2");
            if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Accuracy))
            {
                decimal price = Math.Round(decimal.Parse(dataRow["price"].ToString()), int_Accuracy, MidpointRounding.AwayFromZero);
                if (price > 0)
                {
                    dataRow["price"] = price.ToString("F2");
                }
            }
            dataRow["discount_rate"] = (decimal)dataRow["commodity_retailprice"] * (decimal)dataRow["count"] - (decimal)dataRow["price"];
            // Promotions are re-checked only when the table is supplied, in count-change mode; the
            // returned row is ignored.
            if (goodTable != null)
            {
                PromotionCheck(dataRow, goodTable, true);
            }
        }


        /// <summary>
        /// 会员价格调整
        /// </summary>
        /// <param name="goodsTable"></param>
        /// <param name="stuMember"></param>
        public static void MemberChange(DataTable goodsTable, StructMember stuMember)
        {
            // Only lines still priced at retail move to member price, so discounted,
            // restored-at-offer and discount rows keep their prices. "memberprice" must hold a
            // decimal for the cast.
            foreach (DataRow goodsRow in goodsTable.Rows)
            {
                if ((decimal)goodsRow["actualprice"] == (decimal)goodsRow["commodity_retailprice"])
                {
                    goodsRow["actualprice"] = (decimal)goodsRow["memberprice"];
                    // The amount is the member price times count, stored raw until rounding;
                    // member price 8 with 3 items gives 24.
                    goodsRow["price"] = (decimal)goodsRow["actualprice"] * (decimal)goodsRow["count"];
                    if (int.TryParse(LocalConfig.Price_Accuracy, out int int_Accuracy))
                    {
                        decimal price = Math.Round(decimal.Parse(goodsRow["price"].ToString()), int_Accuracy, MidpointRounding.AwayFromZero);
                        if (price > 0)
                        {
                            goodsRow["price"] = price.ToString("F2");
                        }
                    }
                    // The discount again follows the rounded amount: retail 10 × 3 − 24 = 6.
                    goodsRow["discount_rate"] = (decimal)goodsRow["commodity_retailprice"] * (decimal)goodsRow["count"] - (decimal)goodsRow["price"];
                }
            }
        }
        #endregion

        #region 促销条件校验
        /// <summary>
        /// 促销条件赠送校验
        /// </summary>
        /// <param name="goodsRow"></param>
        /// <param name="goodsTable"></param>
        /// <returns></returns>
        public static DataRow PromotionCheck(DataRow goodsRow, DataTable goodsTable, bool isChangeCount = false)
        {
            // With no promotions loaded, the row is returned unchanged.
            if (LocalConfig.List_SalesPromote != null && LocalConfig.List_SalesPromote.Count > 0)
            {
                // A promotion is a candidate when the barcode is an exact element of its
                // pipe-separated main or auxiliary list. For example, "A|B|C" contains "B" but not
                // "AB".
                List<SalesPromotionModel> l_ConditionList = LocalConfig.List_SalesPromote.FindAll(p => (string.IsNullOrWhiteSpace(p.Commodity_Main) == false &&
                p.Commodity_Main.Split('|').Contains(goodsRow["commodity_barcode"].ToString())) ||
                (string.IsNullOrWhiteSpace(p.Commodity_Auxiliary) == false && p.Commodity_Auxiliary.Split('|').Contains(goodsRow["commodity_barcode"].ToString())));//本身存在以及备选存在

                if (l_ConditionList != null && l_ConditionList.Count > 0)
                {
                    SalesPromotionModel cm_Condition = null;
                    // The first candidate whose Promotion_ID already appears in a line's
                    // promotionid wins. If none does, the last iteration falls back to the first
                    // candidate listing the barcode as auxiliary, then to the first listing it as
                    // main.
                    for (int i = 0; i < l_ConditionList.Count; i++)
                    {
                        if (goodsTable.Select(string.Format("promotionid = '{0}'", l_ConditionList[i].Promotion_ID)).Length != 0)
                        {
                            cm_Condition = l_ConditionList[i];
                            break;
                        }
                        if ((i + 1) == l_ConditionList.Count)
                        {
                            //优先读取副产品促销，其次主商品数据
                            cm_Condition = l_ConditionList.Find(p => string.IsNullOrWhiteSpace(p.Commodity_Auxiliary) == false && p.Commodity_Auxiliary.Split('|').Contains(goodsRow["commodity_barcode"].ToString()));//副产品促销
                            if (cm_Condition == null)
                                cm_Condition = l_ConditionList.Find(p => string.IsNullOrWhiteSpace(p.Commodity_Main) == false && p.Commodity_Main.Split('|').Contains(goodsRow["commodity_barcode"].ToString()));//本身
                        }
                    }

                    // The chosen promotion applies only while the current time lies inside its
                    // start and end dates, both inclusive; the helper's returned row replaces
                    // goodsRow.
                    if (cm_Condition != null && cm_Condition.Promotion_StartDate <= DateTime.Now && cm_Condition.Promotion_EndDate >= DateTime.Now)
                    {
                        goodsRow = PromotionSaleHelper.SalesPromotionCheck(cm_Condition, goodsRow, goodsTable, isChangeCount);
                    }
                }
            }
            // Returns either the input row or the row produced by the promotion helper.
            return goodsRow;
        }
        #endregion
    }
}
