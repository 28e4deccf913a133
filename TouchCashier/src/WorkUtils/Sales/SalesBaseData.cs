/*
 * Loads the POS's reference data from the local database through SyBaseHelper.QueryOdbc: valid
 * materials, the shop's custom commodity categories, the commodity cache and the count of held
 * orders. Categories and commodities are scoped by LocalConfig.Code_ServerPart and the shop's
 * BusinessType. Each commodity row is enriched from an alternate-code table and, when more than
 * one kitchen is configured, from a kitchen-config table; both tables are queried once and then
 * filtered in memory for each row. The category and commodity loaders append a result or failure
 * line to the caller's log string and return whatever list they built, while GetTakeOutOrder also
 * stores the newest held-order date in LocalConfig.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using TouchCashier.Model;
using TouchCashier.WorkUtils.Other;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.WorkUtils.Sales {
    /// <summary>
    /// Holds only static loaders and no state of its own; every query takes its scope from
    /// LocalConfig, which must already hold the service area, shop, machine and ShopInfo.
    /// </summary>
    public class SalesBaseData {
        /// <summary>
        /// 获取POS机物料列表
        /// </summary>
        /// <returns></returns>
        public static List<MaterialModel> GetMaterialList() {
            // The empty list is returned when no valid rows exist or when the query fails, because
            // the catch below swallows every exception without logging it.
            List<MaterialModel> materialList = new List<MaterialModel>();

            try {
                string strSql = @"Select Material_ID,Commodity_Type,
                        Material_Type,Material_Name,IsValid,Material_Desc,Pid 
                    From T_Material Where IsValid = 1";
                DataTable dtMaterial = SyBaseHelper.QueryOdbc(strSql).Tables[0];

                if (dtMaterial.Rows.Count > 0) {
                    // Newtonsoft serializes a DataTable as an array of objects keyed by column
                    // name, so this round trip maps each column onto the MaterialModel property
                    // with the same name; columns with no matching property are dropped.
                    materialList = JsonConvert.DeserializeObject<List<MaterialModel>>(JsonConvert.SerializeObject(dtMaterial));
                }
           
            } catch {

            }

            return materialList;
        }

        /// <summary>
        /// 加载门店商品类别字典
        /// </summary>
        /// <param name="messsageLog">返回日志信息</param>
        /// <returns>门店商品类别字典</returns>
        public static List<CategoryModel> GetUserDefinedType(ref string messsageLog) {
            List<CategoryModel> UserDefinedList = new List<CategoryModel>();
            try {
                // Config values are concatenated into the SQL text; IsNull(Transfer_State,1) = 1
                // lets rows with a null state through, and the ORDER BY fixes the order of the
                // returned list.
                String strSql = @"Select UserDefinedType_Name,UserDefinedType_ID From T_UserDefinedType 
                    Where IsNull(Transfer_State,1) = 1 And ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        BusinessType = " + LocalConfig.ShopInfo.BusinessType + @"
                    Order By UserDefinedType_Index";
                DataTable dt = SyBaseHelper.QueryOdbc(strSql).Tables[0];

                if (dt.Rows.Count > 0) {
                    for (int i = 0; i < dt.Rows.Count; i++) {
                        // decimal.Parse throws on an empty or non-numeric ID, which jumps to the
                        // catch and returns only the categories added before that row.
                        UserDefinedList.Add(new CategoryModel() {
                            CategoryID = decimal.Parse(dt.Rows[i]["UserDefinedType_ID"].ToString()),
                            CategoryType = Other.Enumeration.CategoryType.类别,
                            CategoryName = dt.Rows[i]["UserDefinedType_Name"].ToString()
                        });
                    }
                }


                // Appended only when every row converted, so the caller's log shows either this
                // count or the failure reason, never both.
                messsageLog += string.Format("商品自定义类别缓存加载完成，共有{0}个商品自定义类别\r\n", UserDefinedList.Count);
            } catch(Exception ex) {
                messsageLog += "商品自定义类别缓存加载失败，原因：" + ex.Message + "\r\n";
            }

            return UserDefinedList;
        }

        /// <summary>
        /// 加载门店商品缓存
        /// </summary>
        /// <param name="messsageLog">返回日志信息</param>
        public static List<CommodityModel> GetCommodity(ref string messsageLog) {
            List<CommodityModel> commodityCacheList = new List<CommodityModel>();
            try {
                // Row_Number ranks rows by Commodity_Index and then by CommodityEx_ID descending;
                // that rank, not the raw column, becomes Commodity_Index in the cache. The outer
                // ORDER BY also sorts by price, so list order and rank can differ when two rows
                // share an index.
                String strSql = @"Select Row_Number() 
                        Over (Order By Commodity_Index,CommodityEx_ID Desc) As Row_Index,
                        Commodity_Barcode,Commodity_Code,Commodity_Type,Commodity_Symbol,
                        Commodity_Name,Commodity_RetailPrice,Commodity_Unit,Commodity_Rule,
                        Commodity_MemberPrice,UserDefinedType_ID,IsValid,MeteringMethod,
                        Commodity_Hotkey,DownloadDate 
                    From T_CommodityEx 
                    Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        BusinessType = '" + LocalConfig.ShopInfo.BusinessType + @"' 
                    Order By Commodity_Index,Commodity_RetailPrice Desc,CommodityEx_ID Desc";
                DataTable dtCommodity = SyBaseHelper.QueryOdbc(strSql).Tables[0];

                if (dtCommodity.Rows.Count > 0) {

                    // Alternate codes are read once, and only when there are commodities, then
                    // matched per row in memory instead of with one query per commodity.
                    strSql = @"Select Commodity_Code,CommodityMulti_Code,CommodityMulti_Name From T_CommodityMulti 
                        Where IsValid = 1 And ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And BusinessType = " + LocalConfig.ShopInfo.BusinessType + @" ";
                    DataTable dtCommodityMulti = SyBaseHelper.QueryOdbc(strSql).Tables[0];

                    DataTable dtKitchenControl = new DataTable();
                    // The kitchen table is read only when more than one kitchen is configured;
                    // otherwise the empty DataTable keeps every kitchen index at its default.
                    if (LocalConfig.KitchenList != null && LocalConfig.KitchenList.Count > 1) {
                        strSql = @"Select CommodityType,KitchenConfig_Index From T_KitchenConfig 
                        Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And ShopCode = '" + LocalConfig.Code_Shop + @"'";
                        dtKitchenControl = SyBaseHelper.QueryOdbc(strSql).Tables[0];
                    }

                    for (int i = 0; i < dtCommodity.Rows.Count; i++) {
                        var commodityType = dtCommodity.Rows[i]["Commodity_Type"].ToString();
                        var commodityCode = dtCommodity.Rows[i]["Commodity_Code"].ToString();
                        // The alternate code and name default to the commodity's own code and
                        // name, so rows without an entry in T_CommodityMulti still get usable
                        // values.
                        var commodityMultiCode = dtCommodity.Rows[i]["Commodity_Code"].ToString();
                        var commodityMultiName = dtCommodity.Rows[i]["Commodity_Name"].ToString();

                        if (dtCommodityMulti.Rows.Count > 0) {
                            // DataTable.Select filters in memory; if one code has several
                            // alternate entries, only the first match is used.
                            var rows = dtCommodityMulti.Select("Commodity_Code = '" + commodityCode + @"' ");

                            if (rows.Length > 0) {
                                commodityMultiCode = rows[0]["CommodityMulti_Code"].ToString();
                                commodityMultiName = rows[0]["CommodityMulti_Name"].ToString();
                            }
                        }
                        var kitchenIndex = new decimal(1000);
                        if (dtKitchenControl.Rows.Count > 0) {
                            // Kitchen routing is keyed by commodity type. A type with no
                            // configured kitchen keeps index 1000.
                            var rows = dtKitchenControl.Select("CommodityType = '" + commodityType + @"' ");

                            if (rows.Length > 0) {
                                kitchenIndex = decimal.Parse(rows[0]["KitchenConfig_Index"].ToString());
                            }
                        }

                        // A null or blank ID becomes 0; DBNull.ToString() is empty, so it is
                        // caught here. The cast unboxes directly and needs the column to be typed
                        // decimal, or it throws and ends the load.
                        decimal userDefinedTypeID = 0;
                        object UserDefinedTypeFromDB = dtCommodity.Rows[i]["UserDefinedType_ID"];
                        if (UserDefinedTypeFromDB != null && !string.IsNullOrWhiteSpace(UserDefinedTypeFromDB.ToString()))
                            userDefinedTypeID = (decimal)UserDefinedTypeFromDB;
                        // Both MultiPrice and Commodity_RetailPrice start from the retail price,
                        // and PrintGoodsName from the plain name. A null in IsValid, DownloadDate,
                        // the member price or MeteringMethod makes its Parse throw, which aborts
                        // the remaining rows.
                        commodityCacheList.Add(new CommodityModel() {
                            KitchenConfig_Index = kitchenIndex,
                            MultiCode = commodityMultiCode,
                            MultiName = commodityMultiName,

                            Commodity_Code = commodityCode,
                            Commodity_Type = commodityType,
                            UserDefinedType_ID = userDefinedTypeID,
                            IsValid = decimal.Parse(dtCommodity.Rows[i]["IsValid"].ToString()),
                            DownloadDate = DateTime.Parse(dtCommodity.Rows[i]["DownloadDate"].ToString()),
                            Commodity_Index = decimal.Parse(dtCommodity.Rows[i]["Row_Index"].ToString()),
                            Commodity_Barcode = dtCommodity.Rows[i]["Commodity_Barcode"].ToString(),
                            Commodity_Name = dtCommodity.Rows[i]["Commodity_Name"].ToString(),
                            Commodity_Rule = dtCommodity.Rows[i]["Commodity_Rule"].ToString(),
                            Commodity_Unit = dtCommodity.Rows[i]["Commodity_Unit"].ToString(),
                            Commodity_Symbol = dtCommodity.Rows[i]["Commodity_Symbol"].ToString(),
                            PrintGoodsName = dtCommodity.Rows[i]["Commodity_Name"].ToString(),
                            Commodity_Hotkey = dtCommodity.Rows[i]["Commodity_Hotkey"].ToString(),
                            Commodity_MemberPrice = decimal.Parse(dtCommodity.Rows[i]["Commodity_MemberPrice"].ToString()),
                            MeteringMethod = decimal.Parse(dtCommodity.Rows[i]["MeteringMethod"].ToString()),


                            MultiPrice = decimal.Parse(dtCommodity.Rows[i]["Commodity_RetailPrice"].ToString()),
                            Commodity_RetailPrice = decimal.Parse(dtCommodity.Rows[i]["Commodity_RetailPrice"].ToString())
                        });
                    }
                }


                // The labels read IsValid 1 as valid, 0 as invalid, -1 as expired qualification
                // and -2 as short of stock; rows with any other value are counted only in the
                // total.
                messsageLog += string.Format("商品数据缓存加载完成，共有{0}个商品，", commodityCacheList.Count)
                    + string.Format("有效商品：{0}个，", commodityCacheList.FindAll(p => p.IsValid == 1).Count)
                    + string.Format("无效商品：{0}个，", commodityCacheList.FindAll(p => p.IsValid == 0).Count)
                    + string.Format("资质过期商品：{0}个，", commodityCacheList.FindAll(p => p.IsValid == -1).Count)
                    + string.Format("库存不足商品：{0}个。\r\n", commodityCacheList.FindAll(p => p.IsValid == -2).Count);
            } catch(Exception ex) {
                // The commodities converted before the failure are still returned to the caller.
                messsageLog += "商品自定义类别缓存加载失败，原因：" + ex.Message + "\r\n";
            }
             

            return commodityCacheList;
        }



        #region 桌子状态
        /// <summary>
        /// 获取挂单数量
        /// </summary>
        /// <returns></returns>
        public static int GetTakeOutOrder() {
            // Rows are grouped by SellData_Date, so each distinct held-order date counts once, and
            // the descending order makes the first row the newest date.
            int takeOrderCount = 0;
            try {
                string strSql = @"Select SellData_Date From T_SellData_Bak 
                    Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                        ShopCode = '" + LocalConfig.Code_Shop + "' And MachineCode = '" + LocalConfig.Code_Machine + @"' 
                    Group By SellData_Date Order By SellData_Date Desc";
                DataTable dtTable = SyBaseHelper.QueryOdbc(strSql).Tables[0];
                // On any query error the count falls back to 0, and Date_TakeOutOrder keeps its
                // previous value.
                takeOrderCount = dtTable.Rows.Count;
                if (takeOrderCount > 0) {
                    LocalConfig.Date_TakeOutOrder = (DateTime)dtTable.Rows[0]["SellData_Date"];
                }
            } catch { takeOrderCount = 0; }

            return takeOrderCount;

        }
        #endregion
    }
}
