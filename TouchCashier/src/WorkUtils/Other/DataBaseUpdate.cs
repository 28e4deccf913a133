/*
 * Brings the local Sybase cashier database up to the expected table and column layout, and trims
 * local rows and backup folders that belong to another service area or shop or are older than a
 * retention window. PosDataBaseUpdate first creates any missing tables from a fixed map of CREATE
 * scripts. It then reads the column catalog once and passes a per-table map of ALTER scripts to
 * UpdateTableToSybase, appending progress, success and failure lines to a log string owned by the
 * caller. ClearData builds one batch of DELETE statements from shop identifiers that are checked
 * with IsSqlNumber or quoted with EscapeSql. ClearDataBackup and ClearCustomerInfo remove dated
 * folders on disk, and ClearDataBackup also queries the database to decide whether a shift's
 * backup may be removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Globalization;
using System.Windows;
using TouchCashier.WorkUtils.PublicStore;
using System.Collections;

namespace TouchCashier.WorkUtils.Other
{
    /// <summary>
    /// Stateless helper: every member is static and works only on its arguments, the database
    /// reached through SyBaseHelper, and the file system.
    /// </summary>
    public class DataBaseUpdate
    {
        /// <summary>
        /// 数据库表结构更新
        /// </summary>
        public static void PosDataBaseUpdate(ref string messageLog)
        {
            // messageLog is passed by ref and only appended to, so the caller's text is kept and
            // each added line ends with CRLF; a null start value acts as empty because string
            // concatenation treats null as empty. The dictionary below maps each table name to its
            // full CREATE script, and a script is used only when the table is absent. Existing
            // tables are never changed through this map, which is why new columns also appear in
            // the ALTER maps further down.
            messageLog += "开始检查本地收银数据表\r\n";
            //1.检查数据是否存在，不存在的表添加表结构
            //如果存在检查字段，没有的表则新增字段
            //检查的表结构字典(有，检查字段是否存在;无，创建表字段)
            var dicTables = new Dictionary<string, string>()
            {
                {
                    "T_AbnormalAudit",
                    "CREATE TABLE DBA.T_AbnormalAudit (AbnormalAudit_Guid VARCHAR(32) NOT NULL UNIQUE,EndAccount_ID DECIMAL(9,0) NULL,Province_Code DECIMAL(9,0) NULL,Serverpart_ID DECIMAL(9,0) NULL,ServerpartCode VARCHAR(10) NULL,Serverpart_Name VARCHAR(200) NULL,ServerpartShop_ID DECIMAL(9,0) NULL,ShopCode VARCHAR(10) NULL,ShopName VARCHAR(200) NULL,MachineCode VARCHAR(10) NULL,Endaccount_Date DECIMAL(14,0) NULL,Check_EndDate DECIMAL(14,0) NULL,Check_StartDate DECIMAL(14,0) NULL,Time_Interval DECIMAL(16,2) NULL,AbnormalAudit_Type DECIMAL(4,0) NULL,Erase_Type DECIMAL(4,0) NULL,TotalSellAmount DECIMAL(16,2) NULL,Cash_Payment DECIMAL(16,2) NULL,Check_CashPay DECIMAL(16,2) NULL,Different_Price DECIMAL(16,2) NULL,Replenish_Amount DECIMAL(16,2) NULL,Endaccount_Revenue DECIMAL(16,2) NULL,Check_Type VARCHAR(20) NULL,PrintBill_State DECIMAL(4,0) NULL,Push_State DECIMAL(4,0) NULL,Worker_Name VARCHAR(50) NULL,Cashier_Name VARCHAR(200) NULL,Download_Date TIMESTAMP NULL,AbnormalAudit_Valid DECIMAL(1,0) NULL,AbnormalAudit_Desc VARCHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL DEFAULT 0,CONSTRAINT T_AbnormalAudit_PK PRIMARY KEY ( AbnormalAudit_Guid ))"
                },
                {
                    "T_AuditTasks",
                    "CREATE TABLE DBA.T_AuditTasks (AuditTasks_ID DECIMAL(9,0) NOT NULL,Serverpart_ID DECIMAL(9,0) NULL,ServerpartCode VARCHAR(10) NULL,Serverpart_Name VARCHAR(200) NULL,ServerpartShop_ID DECIMAL(9,0) NULL,ShopCode VARCHAR(6) NULL,ShopName VARCHAR(50) NULL,BusinessType VARCHAR(200) NULL,BusinessType_Name VARCHAR(50) NULL,AuditTasks_StartDate TIMESTAMP NULL,AuditTasks_EndDate TIMESTAMP NULL,AuditTasks_Duration DECIMAL(9,2) NULL,AuditTasks_Count DECIMAL(9,0) NULL,AuditTasks_Interval DECIMAL(9,2) NULL,Operate_Date TIMESTAMP NULL,Staff_ID DECIMAL(9,0) NULL,Staff_Name VARCHAR(50) NULL,AuditTasks_Desc VARCHAR(2000) NULL,AuditTasks_IsValid DECIMAL(4,0) NULL,AuditTasks_Type DECIMAL(4,0) NULL,AuditTasks_FirstTime DECIMAL(4,0) NULL,AuditTasks_ThirdTime DECIMAL(4,0) NULL,AuditTasks_SecondTime DECIMAL(4,0) NULL,StratTime DECIMAL(9,0) NULL,Endtime DECIMAL(9,0) NULL,CONSTRAINT T_AuditTasks_PK PRIMARY KEY ( AuditTasks_ID ))"
                },
                {
                    "T_Commodity_Temp",
                    "CREATE TABLE DBA.T_Commodity_Temp (Commodity_Temp_ID DECIMAL(9,0) NOT NULL,Data_Type DECIMAL(4,0) NULL,Commodity_ID DECIMAL(9,0) NULL,Commodity_Type DECIMAL(9,0) NULL,Commodity_TypeName VARCHAR(50) NULL,Commodity_Name VARCHAR(100) NULL,Commodity_Barcode VARCHAR(50) NULL,ServerPart_ID DECIMAL(9,0) NULL,ServerPart_Name VARCHAR(20) NULL,BusinessType DECIMAL(8,0) NULL,Qualification_ID DECIMAL(9,0) NULL,Qualification_Date DECIMAL(8,0) NULL,Qualification_DelayDate DECIMAL(8,0) NULL,Statistics_Date DECIMAL(8,0) NULL,Create_Date DECIMAL(14,0) NULL,Commodity_Temp_State DECIMAL(1,0) NULL,Commodity_Temp_Desc VARCHAR(200) NULL,CONSTRAINT T_Commodity_Temp_PK PRIMARY KEY ( Commodity_Temp_ID ))"
                },
                {
                    "T_CommodityEx",
                    "CREATE TABLE DBA.T_CommodityEx (CommodityEx_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(10) NOT NULL,Commodity_Type VARCHAR(50) NULL,Commodity_Code VARCHAR(10) NOT NULL,Commodity_Barcode VARCHAR(30) NOT NULL,Commodity_Name CHAR(200) NULL,Commodity_Rule CHAR(100) NULL,Commodity_Unit VARCHAR(100) NULL,Commodity_RetailPrice DECIMAL(16,2) NULL,Commodity_MemberPrice DECIMAL(16,2) NULL,CanchangePrice DECIMAL(1,0) NULL,IsValid DECIMAL(1,0) NULL,Commodity_En CHAR(200) NULL,IsBulk DECIMAL(1,0) NULL,MeteringMethod DECIMAL(1,0) NULL,DownloadDate TIMESTAMP NULL,Flag DECIMAL(1,0) NULL,BusinessType DECIMAL(6,0) NOT NULL,ServerpartShop_ID DECIMAL(9,0) NOT NULL,Commodity_Symbol VARCHAR(200) NULL,Commodity_Hotkey VARCHAR(10) NULL,UserDefinedType_ID DECIMAL(9,0) NULL,Transfer_State DECIMAL(4,0) NULL,Reminder_Day DECIMAL(8,0) NULL,Guarantee_Day DECIMAL(8,0) NULL,Commodity_TypeCode VARCHAR(50) NULL,Commodity_Index DECIMAL(9,0) NULL DEFAULT 0,Container_Code VARCHAR(200) NULL,CONSTRAINT T_CommodityEx_PK PRIMARY KEY ( ServerpartCode, Commodity_Code, Commodity_Barcode, BusinessType ))"
                },
                {
                    "T_CommodityMulti",
                    "CREATE TABLE DBA.T_CommodityMulti (CommodityMulti_ID DECIMAL(9,0) NOT NULL,CommodityMulti_Code VARCHAR(10) NULL,ServerpartCode VARCHAR(10) NULL,BusinessType DECIMAL(6,0) NULL,CommodityMulti_Name VARCHAR(100) NULL,Commodity_Code VARCHAR(10) NOT NULL UNIQUE,BusinessType_Name VARCHAR(20) NULL,UserDefinedType_ID DECIMAL(9,0) NULL,UserDefinedType_Name VARCHAR(500) NULL,IsValid DECIMAL(1,0) NULL,Operate_Date TIMESTAMP NULL,Commodity_Desc VARCHAR(2000) NULL,CONSTRAINT T_CommodityMulti_PK PRIMARY KEY ( Commodity_Code ))"
                },
                {
                    "T_CommoditySale_New",
                    "CREATE TABLE DBA.T_CommoditySale_New (CommoditySale_ID DECIMAL(9,0) NOT NULL,Endaccount_Code VARCHAR(100) NULL,Commodity_Type VARCHAR(50) NULL,Commodity_Code VARCHAR(10) NULL,Commodity_Barcode VARCHAR(30) NULL,Commodity_Name CHAR(200) NULL,Tickte_Count DECIMAL(16,6) NULL,Total_Count DECIMAL(16,6) NULL,Total_Amount DECIMAL(16,6) NULL,Total_OffAmount DECIMAL(16,6) NULL,Woker_Number DECIMAL(4,0) NULL,Create_Date TIMESTAMP NULL,CommoditySale_Desc VARCHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL,Commodity_Symbol VARCHAR(200) NULL,CONSTRAINT T_CommoditySale_New_PK PRIMARY KEY ( CommoditySale_ID ))"
                },
                {
                    "T_CommodityType",
                    "CREATE TABLE DBA.T_CommodityType (CommodityType_ID DECIMAL(9,0) NOT NULL,CommodityType_Pid DECIMAL(9,0) NULL,CommodityType_Name VARCHAR(200) NULL,CommodityType_Code VARCHAR(200) NULL,CommodityType_Index DECIMAL(8,0) NULL,CommodityType_State DECIMAL(8,0) NULL,Operate_Date TIMESTAMP NULL,ServerpartCode VARCHAR(20) NULL,BusinessType DECIMAL(6,0) NULL,CONSTRAINT T_CommodityType_PK PRIMARY KEY ( CommodityType_ID ))"
                },
                {
                    "T_Configuration",
                    "CREATE TABLE DBA.T_Configuration (Configuration_ID DECIMAL(9,0) NULL,Configuration_Date TIMESTAMP NULL,Configuration_Name VARCHAR(2000) NOT NULL,Configuration_Values VARCHAR(2000) NULL,Configuration_Desc VARCHAR(2000) NULL,CONSTRAINT T_Configuration_PK PRIMARY KEY ( Configuration_Name ))"
                },
                {
                    "T_CouponPay",
                    "CREATE TABLE DBA.T_CouponPay (CouponPay_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(20) NULL,ServerpartShop_ID DECIMAL(9,0) NULL,ShopCode VARCHAR(20) NULL,ShopName VARCHAR(50) NULL,MachineCode VARCHAR(20) NULL,CouponPay_Date TIMESTAMP NULL,Coupon_Send_ID DECIMAL(9,0) NULL,CouponCode VARCHAR(64) NULL,OrderCode VARCHAR(200) NULL,OrderAmount DECIMAL(16,6) NULL,CouponAmount DECIMAL(16,6) NULL,PayAmount DECIMAL(16,6) NULL,ConsumptionRecordID DECIMAL(9,0) NULL,CouponPay_State DECIMAL(8,0) NULL,ResultCode VARCHAR(20) NULL,ResultDesc VARCHAR(4000) NULL,Paysync_State DECIMAL(8,0) NULL,Transfer_State DECIMAL(8,0) NULL,CouponText VARCHAR(4000) NULL,CouponName VARCHAR(4000) NULL,CONSTRAINT T_CouponPay_PK PRIMARY KEY ( CouponPay_ID ))"
                },
                {
                    "T_CustomerFeatures",
                    "CREATE TABLE DBA.T_CustomerFeatures (CustomerFeatures_ID DECIMAL(9,0) NOT NULL,SellMaster_Code VARCHAR(100) NULL,CustomerFeatures_Time DECIMAL(14,0) NULL,ServerpartCode VARCHAR(20) NULL,ShopCode VARCHAR(20) NULL,MachineCode VARCHAR(20) NULL,SellMaster_Amount DECIMAL(16,2) NULL,SellMaster_Discount DECIMAL(4,0) NULL,CustomerFeatures_Age DECIMAL(4,0) NULL,CustomerFeatures_Gender DECIMAL(4,0) NULL,CustomerFeatures_Race DECIMAL(4,0) NULL,CONSTRAINT T_CustomerFeatures_PK PRIMARY KEY ( CustomerFeatures_ID ))"
                },
                {
                    "T_DataFileUpload",
                    "CREATE TABLE DBA.T_DataFileUpload (DataFileUpload_Guid VARCHAR(32) NOT NULL UNIQUE,DataFileUpload_Name VARCHAR(200) NULL,DataFileUpload_Date TIMESTAMP NULL,DataFileUpload_State DECIMAL(4,0) NULL,CONSTRAINT T_DataFileUpload_PK PRIMARY KEY ( DataFileUpload_Guid ))"
                },
                {
                    "T_Endaccount_New",
                    "CREATE TABLE DBA.T_Endaccount_New (Endaccount_ID DECIMAL(9,0) NOT NULL,Endaccount_Code VARCHAR(100) NULL,ServerpartCode VARCHAR(20) NULL,ShopCode VARCHAR(20) NULL,MachineCode VARCHAR(20) NULL,EndPerson_Code VARCHAR(20) NULL,StartDate TIMESTAMP NULL,EndDate TIMESTAMP NULL,Ticket_Count DECIMAL(16,6) NULL,Total_Count DECIMAL(16,6) NULL,Total_Amount DECIMAL(16,6) NULL,Total_OffAmount DECIMAL(16,6) NULL,CashPay DECIMAL(16,6) NULL,BankPay DECIMAL(16,6) NULL,MemberPay DECIMAL(16,6) NULL,CouponPay DECIMAL(16,6) NULL,MobilePay DECIMAL(16,6) NULL,InternalPay DECIMAL(16,6) NULL,Contribution_Amount DECIMAL(16,6) NULL,Payment_Details VARCHAR(2000) NULL,Endaccount_Type DECIMAL(4,0) NULL,Endaccount_Desc VARCHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL,Cashier_Name VARCHAR(200) NULL,Cashier_Code VARCHAR(20) NULL,CloudTransfer_State DECIMAL(8,0) NULL,OnlineBill_State DECIMAL(8,0) NULL,Cigarette_State DECIMAL(8,0) NULL,Promotion_State DECIMAL(8,0) NULL,Audit_State DECIMAL(8,0) NULL,PrintBill_State DECIMAL(4,0) NULL,Replenish_Amount DECIMAL(16,2) NULL,PettyCash DECIMAL(16,2) NULL DEFAULT 0,CONSTRAINT T_Endaccount_New_PK PRIMARY KEY ( Endaccount_ID ASC ))"
                },
                {
                    "T_KitchenConfig",
                    "CREATE TABLE DBA.T_KitchenConfig (KitchenConfig_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,CommodityType_ID DECIMAL(9,0) NULL,CommodityType VARCHAR(200) NULL,KitchenConfig_Index DECIMAL(6,0) NULL,IsValid DECIMAL(4,0) NULL,KitchenConfig_Desc VARCHAR(4000) NULL,CONSTRAINT T_KitchenConfig_PK PRIMARY KEY ( KitchenConfig_ID ))"
                },
                {
                    "T_MachineChangeLog",
                    "CREATE TABLE DBA.T_MachineChangeLog (MachineChangeLog_Guid VARCHAR(32) NOT NULL,MachineChangeLog_Mac VARCHAR(50) NULL,MachineCode_Old VARCHAR(50) NULL,MachineCode_New VARCHAR(50) NULL,ServerpartCode_Old VARCHAR(50) NULL,ServerpartCode_New VARCHAR(50) NULL,ShopCode_Old VARCHAR(50) NULL,ShopCode_New VARCHAR(50) NULL,ServerIP_Old VARCHAR(50) NULL,ServerIP_New VARCHAR(50) NULL,ExpiryDate_old VARCHAR(50) NULL,ExpiryDate_new VARCHAR(50) NULL,Operate_Date TIMESTAMP NULL,CONSTRAINT T_MachineChangeLog_PK PRIMARY KEY ( MachineChangeLog_Guid ))"
                },
                {
                    "T_Material",
                    "CREATE TABLE DBA.T_Material (Material_ID DECIMAL(9,0) NOT NULL,Commodity_Type VARCHAR(50) NULL,Material_Type VARCHAR(50) NULL,Material_Name VARCHAR(100) NULL,IsValid DECIMAL(1,0) NULL,Material_Desc VARCHAR(4000) NULL,Pid DECIMAL(9,0) NULL,CONSTRAINT T_Material_PK PRIMARY KEY ( Material_ID ))"
                },
                {
                    "T_MemberShip_Pay",
                    "CREATE TABLE DBA.T_MemberShip_Pay (MemberShipPay_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(6) NULL,MachineCode VARCHAR(6) NULL,WorkerCode VARCHAR(6) NULL,MemberShip_ID DECIMAL(9,0) NULL,MenberShip_Card VARCHAR(50) NULL,MemberShipPay_Date TIMESTAMP NULL,MemberShipPay_Type VARCHAR(100) NULL,Ticket_Code VARCHAR(200) NULL,Ticket_Amount DECIMAL(16,6) NULL,MemberShipPay_Result DECIMAL(8,0) NULL,MemberShipPay_Feedback VARCHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL,CONSTRAINT T_MemberShip_Pay_PK PRIMARY KEY ( MemberShipPay_ID ))"
                },
                {
                    "T_MobilePayConfig",
                    "CREATE TABLE DBA.T_MobilePayConfig (MobilePayConfig_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(20) NULL,ShopCode VARCHAR(20) NULL,MobilePayOperator DECIMAL(4,0) NULL,MerchantCode VARCHAR(2000) NULL,MerchantAppID VARCHAR(300) NULL,MerchantKey VARCHAR(2000) NULL,MerchantPosCode VARCHAR(300) NULL,MerchantShopCode VARCHAR(300) NULL,MerchantUserCode VARCHAR(300) NULL,CertPassword VARCHAR(300) NULL,UserID VARCHAR(300) NULL,UserPassword VARCHAR(300) NULL,MobilePayConfig_State DECIMAL(8,0) NULL,MobilePayOperatorURL VARCHAR(300) NULL,Operate_Date TIMESTAMP NULL,MobilePayConfig_Desc VARCHAR(2000) NULL,CONSTRAINT T_MobilePayConfig_PK PRIMARY KEY ( MobilePayConfig_ID ))"
                },
                {
                    "T_PersonSell_New",
                    "CREATE TABLE DBA.T_PersonSell_New (PersonSell_ID DECIMAL(9,0) NOT NULL,Endaccount_Code CHAR(100) NULL,ServerpartCode CHAR(20) NULL,ShopCode CHAR(20) NULL,MachineCode CHAR(20) NULL,StartDate TIMESTAMP NULL,EndDate TIMESTAMP NULL,SellWorker_Code CHAR(20) NULL,Ticket_Count DECIMAL(16,6) NULL,Total_Count DECIMAL(16,6) NULL,Total_Amount DECIMAL(16,6) NULL,Total_OffAmount DECIMAL(16,6) NULL,CashPay DECIMAL(16,6) NULL,BankPay DECIMAL(16,6) NULL,MemberPay DECIMAL(16,6) NULL,CouponPay DECIMAL(16,6) NULL,MobilePay DECIMAL(16,6) NULL,InternalPay DECIMAL(16,6) NULL,OtherPay DECIMAL(16,6) NULL,Contribution_Amount DECIMAL(16,6) NULL,Payment_Details CHAR(2000) NULL,Woker_Number DECIMAL(4,0) NULL,PersonSell_Desc CHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL,CONSTRAINT T_PersonSell_New_PK PRIMARY KEY ( PersonSell_ID ))"
                },
                {
                    "T_Promotion_New",
                    "CREATE TABLE DBA.T_Promotion_New (Promotion_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,Promotion_StartDate TIMESTAMP NULL,Promotion_EndDate TIMESTAMP NULL,Promotion_Type DECIMAL(4,0) NULL,Promotion_Name VARCHAR(2000) NULL,Ticket_Prefix VARCHAR(50) NULL,Commodity_Main VARCHAR(2000) NULL,Commodity_MainAmount VARCHAR(2000) NULL,Commodity_Auxiliary VARCHAR(2000) NULL,Commodity_AuxiliaryAmount VARCHAR(2000) NULL,Promotion_Explain VARCHAR(2000) NULL,Promotion_State DECIMAL(4,0) NULL,Promotion_Date TIMESTAMP NULL,Promotion_Desc VARCHAR(2000) NULL,CONSTRAINT T_Promotion_New_PK PRIMARY KEY ( Promotion_ID ))"
                },
                {
                    "T_PromotionRecord",
                    "CREATE TABLE DBA.T_PromotionRecord (PromotionRecord_ID DECIMAL(9,0) NOT NULL,PromotionRecord_code VARCHAR(2000) NULL,Promotion_ID DECIMAL(9,0) NULL,Promotion_Name VARCHAR(2000) NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,MachineCode VARCHAR(10) NULL,PromotionRecord_Date TIMESTAMP NULL,PromotionRecord_Commodity VARCHAR(2000) NULL,PromotionRecord_Count DECIMAL(16,6) NULL,PromotionRecord_Amount DECIMAL(16,6) NULL,PromotionRecord_OffAmount DECIMAL(16,6) NULL,PromotionRecord_Desc VARCHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL,CONSTRAINT T_PromotionRecord_PK PRIMARY KEY ( PromotionRecord_ID ))"
                },
                {
                    "T_SaleBill",
                    "CREATE TABLE DBA.T_SaleBill (SaleBill_ID DECIMAL(9,0) NOT NULL,SaleBill_Code VARCHAR(50) NULL,MemberShip_ID DECIMAL(9,0) NULL,SaleBill_Type DECIMAL(8,0) NULL,Table_Number VARCHAR(50) NULL,Take_Type DECIMAL(8,0) NULL,Province_Code DECIMAL(8,0) NULL,Serverpart_ID DECIMAL(9,0) NULL,Serverpart_Code VARCHAR(20) NULL,Serverpart_Name VARCHAR(50) NULL,ServerpartShop_ID DECIMAL(9,0) NULL,ShopCode VARCHAR(20) NULL,ShopName VARCHAR(50) NULL,Order_Person VARCHAR(50) NULL,Order_PersonTel VARCHAR(50) NULL,Order_Date TIMESTAMP NULL,Reservation_Date TIMESTAMP NULL,Record_Count DECIMAL(9,0) NULL,Total_Count DECIMAL(16,6) NULL,Order_Amount DECIMAL(16,6) NULL,SaleBill_State DECIMAL(8,0) NULL,SaleBill_Desc VARCHAR(2000) NULL,Coupon_Amount DECIMAL(16,6) NULL,Wechat_UnionID VARCHAR(200) NULL,Wechat_OpenID VARCHAR(200) NULL,Coupon_Send_ID DECIMAL(9,0) NULL,Coupon_ID DECIMAL(9,0) NULL,Pay_Amount DECIMAL(16,6) NULL,Make_Date TIMESTAMP NULL,Transfer_State DECIMAL(4,0) NULL,Channel_Type DECIMAL(4,0) NULL,Pack_Type DECIMAL(8,0) NULL,Pack_Amount DECIMAL(16,6) NULL,CONSTRAINT T_SaleBill_PK PRIMARY KEY ( SaleBill_ID ))"
                },
                {
                    "T_SaleDetail",
                    "CREATE TABLE DBA.T_SaleDetail (SaleDetail_ID DECIMAL(9,0) NOT NULL,SaleBill_ID DECIMAL(9,0) NOT NULL,Province_Code DECIMAL(8,0) NULL,Commodity_ID DECIMAL(9,0) NULL,Commodity_Code VARCHAR(50) NULL,Commodity_Name VARCHAR(200) NULL,Commodity_Barcode VARCHAR(50) NULL,Commodity_Unit VARCHAR(50) NULL,Commodity_Rule VARCHAR(50) NULL,Order_Count DECIMAL(16,6) NULL,Average_Price DECIMAL(16,6) NULL,Discount_Amount DECIMAL(16,6) NULL,Order_Amount DECIMAL(16,6) NULL,SaleDetail_Desc VARCHAR(2000) NULL,CONSTRAINT T_SaleDetail_PK PRIMARY KEY ( SaleDetail_ID ))"
                },
                {
                    "T_SellData_Bak",
                    "CREATE TABLE DBA.T_SellData_Bak (SellData_ID DECIMAL(9,0) NOT NULL,SellData_Date TIMESTAMP NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(6) NULL,MachineCode VARCHAR(6) NULL,TicketCode VARCHAR(50) NULL,WorkerCode VARCHAR(6) NULL,Commodity_Code VARCHAR(10) NULL,SellCount DECIMAL(16,2) NULL,SellPrice DECIMAL(16,2) NULL,OffPrice DECIMAL(16,2) NULL,FactAmount DECIMAL(16,2) NULL,LineNum DECIMAL(9,0) NULL,Flag DECIMAL(1,0) NULL,MeteringMethod DECIMAL(9,0) NULL,Commodity_Name VARCHAR(142) NULL,InputCode VARCHAR(60) NULL,Commodity_Symbol VARCHAR(200) NULL,Commodity_Type VARCHAR(50) NULL,KitchenConfig_Index DECIMAL(6,0) NULL,Commodity_MemberPrice DECIMAL(16,2) NULL,CONSTRAINT T_SellData_Bak_PK PRIMARY KEY ( SellData_ID ))"
                },
                {
                    "T_SellWorker",
                    "CREATE TABLE DBA.T_SellWorker (SellWorker_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(10) NOT NULL,SellWorkerCode VARCHAR(20) NOT NULL,SellWorkerName VARCHAR(20) NULL,ProwerRight VARCHAR(255) NULL,ShopCode VARCHAR(6) NULL,DownloadDate TIMESTAMP NULL,Flag DECIMAL(1,0) NULL,Valid DECIMAL(1,0) NULL,Discount_Rate DECIMAL(4,2) NULL,SellWorkerPassword VARCHAR(20) NULL,CONSTRAINT T_SellWorker_PK PRIMARY KEY ( ServerpartCode, SellWorkerCode ))"
                },
                {
                    "T_ShopMessage",
                    "CREATE TABLE DBA.T_ShopMessage (ShopMessage_ID DECIMAL(9,0) NOT NULL,ServerpartShop_ID DECIMAL(9,0) NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(6) NULL,ShopName VARCHAR(50) NULL,BusinessType VARCHAR(200) NULL,DownloadDate TIMESTAMP NULL,Flag DECIMAL(1,0) NULL,Valid DECIMAL(1,0) NULL,SaleAmount_Limit DECIMAL(8,0) NULL,OwnerUnit_Name VARCHAR(100) NULL,OwnerUnit_ID DECIMAL(9,0) NULL,UniformManage_Type DECIMAL(1,0) NULL,Revenue_UploadState DECIMAL(1,0) NULL,BusinessType_Name VARCHAR(200) NULL,Record_Discount DECIMAL(1,0) NULL,SaleCount_Limit DECIMAL(8,0) NULL,Audit_UploadState DECIMAL(1,0) NULL,StoreHouse_Type DECIMAL(1,0) NULL,Insales_Type DECIMAL(1,0) NULL,Serverpart_ID DECIMAL(9,0) NULL,Serverpart_Name VARCHAR(100) NULL,CONSTRAINT T_ShopMessage_PK PRIMARY KEY ( ShopMessage_ID ))"
                },
                {
                    "T_UserDefinedType",
                    "CREATE TABLE DBA.T_UserDefinedType (UserDefinedType_ID DECIMAL(9,0) NOT NULL,UserDefinedType_Pid DECIMAL(9,0) NULL,UserDefinedType_Name VARCHAR(100) NULL,ServerpartCode VARCHAR(20) NOT NULL,ServerpartShop_ID DECIMAL(9,0) NULL,BusinessType DECIMAL(6,0) NULL,UserdefinedType_Date TIMESTAMP NULL,UserdefinedType_Index DECIMAL(9,0) NULL,Transfer_State DECIMAL(4,0) NULL,CONSTRAINT T_UserDefinedType_PK PRIMARY KEY ( UserDefinedType_ID ))"
                },
                {
                    "T_UserSatisfaction",
                    "CREATE TABLE DBA.T_UserSatisfaction (UserSatisfaction_ID DECIMAL(9,0) NOT NULL,SellMaster_Code VARCHAR(100) NULL,Acquisition_Time TIMESTAMP NULL,ServerpartCode VARCHAR(20) NULL,ShopCode VARCHAR(20) NULL,SellMaster_Amount DECIMAL(16,6) NULL,IsSatisfied DECIMAL(4,0) NULL,UserSatisfaction_Desc VARCHAR(4000) NULL,Transfer_State DECIMAL(4,0) NULL,CONSTRAINT T_UserSatisfaction_PK PRIMARY KEY ( UserSatisfaction_ID ))"
                },
                {
                    "T_YsAbnormality",
                    "CREATE TABLE DBA.T_YsAbnormality (Abnormality_Code VARCHAR(38) NOT NULL,Serverpart_ID DECIMAL(9,0) NULL,Serverpart_Name VARCHAR(50) NULL,ServerpartShop_ID DECIMAL(9,0) NULL,ShopName VARCHAR(50) NULL,MachineCode VARCHAR(10) NULL,SellWork_Name VARCHAR(20) NULL,Abnormality_Time DECIMAL(14,0) NULL,Abnormality_Type DECIMAL(4,0) NULL,SellMaster_Code VARCHAR(38) NULL,Ticket_Code VARCHAR(10) NULL,Commotity_Count DECIMAL(10,3) NULL,TotalAmount DECIMAL(12,2) NULL,Abnormality_Desc VARCHAR(200) NULL,Transfer_State DECIMAL(1,0) NULL DEFAULT -1,CONSTRAINT T_YsAbnormality_PK PRIMARY KEY ( Abnormality_Code ASC ))"
                },
                {
                    "T_YsAbnormalityDetail",
                    "CREATE TABLE DBA.T_YsAbnormalityDetail (AbnormalityDetil_Code VARCHAR(38) NOT NULL,Abnormality_Code VARCHAR(38) NULL,Commodity_Barcode VARCHAR(30) NULL,Commodity_Name VARCHAR(100) NULL,Commodity_Count DECIMAL(8,3) NULL,Commodity_Price DECIMAL(8,2) NULL,TotalDiscount DECIMAL(12,2) NULL,TotalAmount DECIMAL(12,2) NULL,Linenum DECIMAL(4,0) NULL,OperateDate DECIMAL(14,0) NULL,Abnormality_State DECIMAL(1,0) NULL,AbnormalityDetil_Desc VARCHAR(200) NULL,Transfer_State DECIMAL(1,0) NULL DEFAULT -1,CONSTRAINT T_YsAbnormalityDetail_PK PRIMARY KEY ( AbnormalityDetil_Code ))"
                },
                {
                    "T_YsMobilePay",
                    "CREATE TABLE DBA.T_YsMobilePay (MobilePay_Code VARCHAR(64) NOT NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,MachineCode VARCHAR(10) NULL,WorkerCode VARCHAR(10) NULL,MobilePay_Date DECIMAL(14,0) NULL,MobilePay_Type DECIMAL(4,0) NULL,MobilePay_PaymentType VARCHAR(20) NULL,MobilePay_Amount DECIMAL(14,3) NULL,MobilePay_Operators DECIMAL(4,0) NULL,MobilePay_State DECIMAL(4,0) NULL DEFAULT -1,Result_Code DECIMAL(4,0) NULL DEFAULT '-1',Result_TradeNo VARCHAR(100) NULL,Result_TradeNum VARCHAR(100) NULL,Result_Desc VARCHAR(2000) NULL,PaymentInfo text NULL,CONSTRAINT T_YsMobilePay_PK PRIMARY KEY ( MobilePay_Code ))"
                },
                {
                    "T_YsMobilePay_Sell",
                    "CREATE TABLE DBA.T_YsMobilePay_Sell (MobilePay_Code VARCHAR(64) NOT NULL,Commodity_Barcode VARCHAR(30) NULL,Commodity_Type VARCHAR(50) NULL,Commodity_Name VARCHAR(200) NULL,Commodity_Symbol VARCHAR(200) NULL,SellCount DECIMAL(8,3) NULL,SellPrice DECIMAL(14,3) NULL,OffPrice DECIMAL(14,3) NULL,FactAmount DECIMAL(14,3) NULL,MobilePaySell_State DECIMAL(1,0) NULL DEFAULT 0,Commodity_Code VARCHAR(10) NULL)"
                },
                {
                    "T_YsPosRunLog",
                    "CREATE TABLE DBA.T_YsPosRunLog (YsPosRunLog_Guid VARCHAR(32) NOT NULL,SystemRun_Date DECIMAL(14,0) NULL,SystemExit_Date DECIMAL(14,0) NULL,YsPosRunLog_State DECIMAL(1,0) NULL DEFAULT -1,CONSTRAINT T_YsPosRunLog_PK PRIMARY KEY ( YsPosRunLog_Guid ))"
                },
                {
                    "T_YsSellMaster",
                    "CREATE TABLE DBA.T_YsSellMaster (SellMaster_Code VARCHAR(64) NOT NULL,ServerpartCode VARCHAR(20) NULL,Serverpart_Name VARCHAR(50) NULL,ShopCode VARCHAR(20) NULL,ShopName VARCHAR(50) NULL,MachineCode VARCHAR(20) NULL,SellWorker_Code VARCHAR(20) NULL,SellWorker_Name VARCHAR(50) NULL,SellMaster_Type DECIMAL(4,0) NULL,SellMaster_Date DECIMAL(14,0) NULL,Ticket_Code VARCHAR(30) NULL,SellMaster_Count DECIMAL(16,3) NULL DEFAULT 0,SellMaster_OffPrice DECIMAL(16,2) NULL DEFAULT 0,SellMaster_Amount DECIMAL(16,2) NULL DEFAULT 0,Cash_Amount DECIMAL(16,2) NULL DEFAULT 0,Internal_Amount DECIMAL(16,2) NULL DEFAULT 0,Payment_Type DECIMAL(4,0) NULL,Coupon_Type DECIMAL(4,0) NULL,Pay_Amount DECIMAL(16,2) NULL DEFAULT 0,Payment_Group DECIMAL(1,0) NULL DEFAULT 0,MobilePay_Code VARCHAR(64) NULL,Merchant_Order VARCHAR(64) NULL,Refund_Order VARCHAR(64) NULL,SellMaster_Desc VARCHAR(2000) NULL,Transfer_State DECIMAL(1,0) NULL DEFAULT -1,HoftMerchantCode VARCHAR(64) NULL,HoftOrderCode VARCHAR(64) NULL,Create_Date DECIMAL(14,0) NULL,CONSTRAINT T_YsSellMaster_PK PRIMARY KEY ( SellMaster_Code ASC ))"
                },
                {
                    "T_YsSellDetails",
                    "CREATE TABLE DBA.T_YsSellDetails (SellMaster_Code VARCHAR(64) NOT NULL,Commodity_Code VARCHAR(10) NULL,Commodity_Barcode VARCHAR(30) NULL,Commodity_Name VARCHAR(200) NULL,Commodity_Symbol VARCHAR(200) NULL,Commodity_Type VARCHAR(50) NULL,SellDetails_Count DECIMAL(16,3) NULL DEFAULT 0,SellDetails_Price DECIMAL(16,2) NULL DEFAULT 0,SellDetails_OffPrice DECIMAL(16,2) NULL DEFAULT 0,SellDetails_Amount DECIMAL(16,2) NULL DEFAULT 0,LineNum DECIMAL(9,0) NULL DEFAULT 1,Payment_Type DECIMAL(4,0) NULL,Create_Date DECIMAL(14,0) NULL,SellDetails_Desc VARCHAR(2000) NULL,Transfer_State DECIMAL(4,0) NULL DEFAULT -1)"
                },
            };

            //创建表
            var dtTables = SyBaseHelper
                .QueryOdbc("Select Name As TableName From SysObjects Where Name Like 'T_%'").Tables[0];
            // Reduces the catalog result to plain table names. In LIKE the underscore matches any
            // single character, so 'T_%' also returns other names that start with T; extra names
            // are harmless because they are only tested against the dictionary keys.
            List<string> dbTableList = dtTables.AsEnumerable()
                .Select(p => p.Field<string>("TableName")).ToList();

            // Counts only CREATE statements that finished without an exception, so the summary
            // line reports what this run actually added.
            int newTableNum = 0;//新增表数量
            foreach (var pair in dicTables)
            {
                // The match ignores case, so a table stored as T_ENDACCOUNT_NEW still counts as
                // present for the key T_Endaccount_New and no CREATE is attempted for it.
                if (!dbTableList.Contains(pair.Key, StringComparer.OrdinalIgnoreCase))
                {
                    // Each CREATE has its own try so that a failing table is logged and the loop
                    // moves on to the next one instead of ending the whole update.
                    try
                    {
                        // The script text is run exactly as it appears in the dictionary,
                        // including the DBA owner prefix and the primary key constraint.
                        SyBaseHelper.ExecuteSqlTran(pair.Value);
                        messageLog += "表【" + pair.Key + "】创建成功。\r\n";
                        newTableNum ++;
                    }
                    catch (Exception ex)
                    {
                        // Only the exception message is logged, and newTableNum is not
                        // incremented, so failed tables are left out of the summary count.
                        messageLog += "表【" + pair.Key + "】创建失败。原因：" + ex.Message + "\r\n";
                    }
                }
            }
            // The first number is the size of the map, not the number of tables in the database.
            // Example: with 34 entries, 2 of them missing and both created, the line reads
            // 共34张表，新创建2张表; if one of the two failed, it reads 新创建1张表.
            messageLog += string.Format("本地数据表创建检查完成，共{0}张表，新创建{1}张表\r\n",dicTables.Count,newTableNum);

            //创建表字段
            string strSql = @"Select A.Name As TableName,B.Name As ColumnName 
                From DBO.SysObjects A,DBO.SysColumns B
                Where A.ID = B.ID And A.Name Like 'T_%' Order By A.ID,B.ColID";
            // The column catalog is read after the creation loop on purpose. A table created just
            // now already has every column from its CREATE script, so its ALTER entries below find
            // the columns present and are skipped. The ordering by table and column position is
            // not relied on, because lookups go through DataTable.Select.
            DataTable dt_Columns = SyBaseHelper.QueryOdbc(strSql).Tables[0];

            //1增加T_Endaccount_New 表字段
            Hashtable ht_Endaccount_New = new Hashtable()
            {
                {"Replenish_Amount","Alter Table DBA.T_EndAccount_New Add Replenish_Amount Decimal(16,2)"},
                {"PettyCash","Alter Table DBA.T_EndAccount_New Add PettyCash Decimal(16,2) Null Default 0"}
            };
            // The table name differs in case from the CREATE key. Matching in UpdateTableToSybase
            // depends on DataTable string comparison, which ignores case while the table's
            // CaseSensitive setting stays at its default of false. Hashtable enumeration order is
            // not fixed, so the two ALTERs may run in either order; neither depends on the other.
            UpdateTableToSybase(dt_Columns, "T_EndAccount_New", ht_Endaccount_New,ref messageLog);

            //2增加T_YsSellMaster 表字段
            Hashtable ht_YsSellMaster = new Hashtable()
            {
                {"HoftOrderCode","Alter Table DBA.T_YsSellMaster Add HoftOrderCode VARCHAR(64)"},
                {"HoftMerchantCode","Alter Table DBA.T_YsSellMaster Add HoftMerchantCode VARCHAR(64)"},
                {"Create_Date","Alter Table DBA.T_YsSellMaster Add Create_Date DECIMAL(14,0)"}
            };
            // All three columns are already in the T_YsSellMaster CREATE script, so these ALTERs
            // only take effect on databases where the table was created before those columns
            // existed.
            UpdateTableToSybase(dt_Columns, "T_YsSellMaster", ht_YsSellMaster, ref messageLog);

            //3增加T_YsMobilePay 表字段
            Hashtable ht_YsMobilePay = new Hashtable()
            {
                {"PaymentInfo","Alter Table DBA.T_YsMobilePay Add PaymentInfo TEXT"}
            };
            // PaymentInfo is also part of the CREATE script, so only an older T_YsMobilePay that
            // lacks it receives the ALTER.
            UpdateTableToSybase(dt_Columns, "T_YsMobilePay", ht_YsMobilePay, ref messageLog);
        }

        /// <summary>
        /// For one table, runs the ALTER script of every listed column that the catalog snapshot
        /// does not show. The DataTable must carry TableName and ColumnName columns, as produced by
        /// the catalog query above. The snapshot is not refreshed between calls. If the table
        /// itself is missing, for example because its CREATE failed, no rows match, so every ALTER
        /// is attempted and each failure is logged.
        /// </summary>
        private static void UpdateTableToSybase(DataTable dataTable, string tableName, Hashtable hashtable, ref string messageLog)
        {
            // Keys are cast to string in the foreach; every key supplied by PosDataBaseUpdate is a
            // string column name.
            foreach (string key in hashtable.Keys)
            {
                // Builds a filter expression with both names in single quotes; the names used here
                // contain no quote characters. Zero matching rows means the column is absent.
                // Example: an older T_YsMobilePay without PaymentInfo returns 0 rows, so its ALTER
                // runs.
                if (dataTable.Select("TableName = '" + tableName + "' And ColumnName = '" + key + "'").Length == 0)
                {
                    try
                    {
                        // The stored value is the complete ALTER statement for that column and
                        // runs on its own, separate from the other columns.
                        SyBaseHelper.ExecuteSqlTran((string)hashtable[key]);
                        messageLog += "【"+tableName+"】新增表字段【" + key + "】成功\r\n";
                    }
                    catch (Exception ex)
                    {
                        // A failure is recorded for this column only; the loop still tries the
                        // remaining columns of the same table.
                        messageLog += "【" + tableName + "】新增表字段【" + key + "】失败。原因：" + ex.Message + "\r\n";
                    }
                }
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so the value stays one string literal inside '...':
            // O'Neil becomes O''Neil. A null input returns null.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 判断字符串是否为可直接写入SQL的数值
        /// </summary>
        private static bool IsSqlNumber(string value)
        {
            // Accepts optional surrounding whitespace, one leading sign and a decimal point,
            // parsed with the invariant culture. Examples: " 12 ", "-3" and "0.5" pass; "1,000",
            // "1e3", an empty string and null fail. Callers use it before putting a value into SQL
            // without quotes, so only digits, a sign, a point and whitespace can reach the
            // statement that way.
            decimal number;
            return value != null && decimal.TryParse(value,
                NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite |
                NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture, out number);
        }

        /// <summary>
        /// 删除本地历史数据
        /// </summary>
        /// <param name="serverPartCode">服务区编码</param>
        /// <param name="shopCode">门店编码</param>
        /// <param name="serverPartShopID">门店ID</param>
        /// <param name="businessType">门店业态</param>
        /// <param name="interval">时间间隔</param>
        public static void ClearData(string serverPartCode,string shopCode,
            string serverPartShopID,string businessType,int interval)
        {
            // The cutoff is today's midnight minus interval days. Example: interval 7 gives
            // midnight seven days ago, and rows dated strictly before it are deleted; interval 0
            // gives today's midnight; a negative interval moves the cutoff into the future.
            DateTime expireDate = DateTime.Today.AddDays(interval * -1);
            // Both values are written into some statements below without quotes, so if either is
            // not a plain number the whole cleanup is skipped and nothing is deleted. shopCode and
            // businessType only appear inside quotes after EscapeSql and are not checked here.
            if (!IsSqlNumber(serverPartCode) || !IsSqlNumber(serverPartShopID))
            {
                return;
            }
            // Statements follow two rules: drop rows that do not belong to this service area or
            // shop, and drop rows dated before the cutoff. Dates go into DATETIME('...') through
            // DateTime's default text form, which follows the current culture. T_CUSTOMERFEATURES
            // stores its time as a 14-digit number, so the cutoff is written as yyyyMMddHHmmss and
            // midnight ends in six zeros. In T_SHOPMESSAGE a row goes only when both codes differ.
            // In the two shift tables, rows of another service area go only when TRANSFER_STATE is
            // 9, with null treated as 0.
            List<string> sqls = new List<string>() {
                //删除活动日志
                string.Format("DELETE FROM T_ACTIVELOGGING WHERE LOGGING_DATE < DATETIME('{0}')",expireDate),

                //删除门店不相关或过期的促销活动信息
                string.Format("DELETE FROM T_PROMOTION_NEW WHERE SERVERPARTCODE <> {0} OR PROMOTION_ENDDATE < NOW()",serverPartCode),

                //删除门店不相关或无效的商品信息
                string.Format("DELETE FROM T_COMMODITYEX WHERE SERVERPARTSHOP_ID <> {0} OR SERVERPARTSHOP_ID IS NULL  OR ISVALID = 0",serverPartShopID),

                //删除门店不相关的未生效商品信息
                string.Format("DELETE FROM T_COMMODITYEX_INEFFECTIVE WHERE SERVERPARTSHOP_ID <> {0} OR SERVERPARTSHOP_ID IS NULL",serverPartShopID),

                //删除服务区不相关的操作员和权限信息
                string.Format("DELETE FROM T_SELLWORKER WHERE SERVERPARTCODE <> '{0}' OR SERVERPARTCODE IS NULL",EscapeSql(serverPartCode)),

                //删除门店不相关的门店信息
                string.Format("DELETE FROM T_SHOPMESSAGE WHERE SERVERPARTCODE <> '{0}' AND SHOPCODE <> '{1}'",EscapeSql(serverPartCode),EscapeSql(shopCode)),

                //删除服务区不相关的商品类型信息
                string.Format("DELETE FROM T_USERDEFINEDTYPE WHERE SERVERPARTCODE <> '{0}' OR SERVERPARTCODE IS NULL",EscapeSql(serverPartCode)),

                //删除服务区不相关或过期的交班信息
                string.Format("DELETE FROM T_ENDACCOUNT_NEW WHERE (SERVERPARTCODE <> '{0}' AND ISNULL(TRANSFER_STATE,0) = 9 ) OR SERVERPARTCODE IS NULL OR  ENDDATE < DATETIME('{1}')" , EscapeSql(serverPartCode),expireDate),

                //删除服务区不相关或过期的收银员交班信息
                string.Format("DELETE FROM T_PERSONSELL_NEW WHERE  (SERVERPARTCODE <> '{0}' AND ISNULL(TRANSFER_STATE,0) = 9 ) OR SERVERPARTCODE IS NULL OR  ENDDATE < DATETIME('{1}')" , EscapeSql(serverPartCode),expireDate),

                //删除过期的商品销售信息
                string.Format("DELETE FROM T_COMMODITYSALE_NEW WHERE CREATE_DATE < DATETIME('{0}')",expireDate),

                //删除销售主表过期的信息
                string.Format("DELETE FROM T_SELLMASTER WHERE SELLMASTER_DATE < DATETIME('{0}')",expireDate),

                //删除没有对应销售主表且已过期的销售明细
                string.Format(@"DELETE FROM T_SELLDETAILS A WHERE NOT EXISTS (SELECT 1 FROM T_SELLMASTER B 
                    WHERE A.SELLMASTER_CODE = B.SELLMASTER_CODE ) AND CREATE_DATE < DATETIME('{0}')",expireDate),

                //删除过期的支付信息
                string.Format(@"DELETE FROM T_SELLDATA_PAY WHERE SELLDATA_DATE < DATETIME('{0}')",expireDate),

                //删除过期的会员支付中间表信息
                string.Format(@"DELETE FROM T_MEMBERSHIP_PAY WHERE MEMBERSHIPPAY_DATE < DATETIME('{0}')",expireDate ),

                //删除过期的支付宝、微信、翼支付、银联支付等中间表信息
                string.Format(@"DELETE FROM T_MOBILE_PAY WHERE MOBILEPAY_DATE < DATETIME('{0}')",expireDate),

                //删除过期的支付宝、微信、翼支付、银联支付差异中间表信息
                string.Format(@"DELETE FROM T_MOBILE_PAYCHECK WHERE MOBILEPAY_DATE < DATETIME('{0}')",expireDate),

                //删除客户满意度数据
                string.Format("DELETE FROM T_USERSATISFACTION WHERE ACQUISITION_TIME < DATETIME('{0}')",expireDate),

                //删除店客户流统计数据
                string.Format("DELETE FROM T_CUSTOMERFEATURES WHERE CUSTOMERFEATURES_TIME < {0}",expireDate.ToString("yyyyMMddHHmmss")),

                //删除不相关的经营管理控销任务
                string.Format(@"DELETE FROM T_AUDITTASKS WHERE SERVERPARTCODE <> '{0}' OR BUSINESSTYPE <> '{1}' ",EscapeSql(serverPartCode),EscapeSql(businessType))};

            // The order of the list matters: T_SELLMASTER is cleared before T_SELLDETAILS, so
            // detail rows whose master was removed in this same batch already have no master and
            // are deleted when they are also older than the cutoff.
            try
            {
                // The whole list is passed in one call. Any exception is caught and discarded, and
                // nothing is logged, so the caller cannot tell whether any of the deletes ran.
                SyBaseHelper.ExecuteSqlTran(sqls);
            }
            catch
            {

            }
        }

        /// <summary>
        /// 清除备份数据
        /// </summary>
        /// <param name="backupDir"></param>
        /// <param name="interval"></param>
        /// <param name="isClearExpire"></param>
        public static void ClearDataBackup(string backupDir,int interval,bool isClearExpire = true)
        {
            // Same cutoff rule as ClearData: midnight of today minus interval days.
            DateTime expireDate = DateTime.Today.AddDays(interval * -1);
            if (string.IsNullOrWhiteSpace(backupDir))
            {
                // A null, empty or whitespace-only argument falls back to the DataBackup folder
                // under the application base directory.
                backupDir = AppDomain.CurrentDomain.BaseDirectory + @"\DataBackup";
            }

            // Only immediate subfolders are listed; each one is treated as one shift's backup and
            // is named by its shift code. This call is not inside a try, so a missing backup
            // folder throws to the caller.
            DirectoryInfo[] arr_DirectoryInfo = new DirectoryInfo(backupDir).GetDirectories();
            // An empty backup folder skips the loop, and the method returns without touching
            // anything.
            if ( arr_DirectoryInfo != null && arr_DirectoryInfo.Count() > 0)
            {
                // Each backup folder takes one of two paths. When its LastWriteTime is before the
                // cutoff and isClearExpire is true, it is deleted on age alone; the single &
                // evaluates both sides but gives the same result as &&. Otherwise a folder last
                // written more than three days ago is deleted only once the database shows its
                // shift is finished. Example with interval 30: a folder written 40 days ago is
                // deleted, one written 10 days ago is checked, and one written 2 days ago is left
                // alone. With isClearExpire false, the 40-day-old folder is checked as well.
                foreach(var itemDir in arr_DirectoryInfo)
                {
                    //过期的数据需要清理
                    if (itemDir.LastWriteTime < expireDate & isClearExpire)
                    {
                        FileHelper.DeleteDir(itemDir.FullName, false);
                    }
                    else
                    {
                        //清理非最近3天交易完成的数据
                        if (itemDir.LastWriteTime < DateTime.Today.AddDays(-3))
                        {
                            // Each child folder holds the backup of one table, and its name
                            // decides which database check applies.
                            foreach (var item in new DirectoryInfo(itemDir.FullName).GetDirectories())
                            {
                                // isFind marks that a recognised child folder was reached; the
                                // scan then stops after that child whether or not anything was
                                // deleted.
                                bool isFind = false;
                                // Upper-casing makes the names match regardless of case. Names
                                // other than the two below leave isFind false, and the scan
                                // continues with the next child.
                                switch (item.Name.ToUpper())
                                {
                                    // Newer shift layout: the backup folder's own name is used as
                                    // ENDACCOUNT_CODE in T_ENDACCOUNT_NEW.
                                    case "T_ENDACCOUNT_NEW":
                                        try
                                        {
                                            // isFind is set before the query, so the scan stops at
                                            // this child even when the query throws and the catch
                                            // skips the deletion.
                                            isFind = true;
                                            //交班状态为【已交易完成】的交班数据，只保留最近3天的数据(第一优先级)
                                            if (SyBaseHelper.QueryOdbc(string.Format(@"SELECT TRANSFER_STATE FROM T_ENDACCOUNT_NEW 
                                            WHERE ENDACCOUNT_CODE = '{0}'",EscapeSql(itemDir.Name))).Tables[0].Rows[0]["TRANSFER_STATE"].ToString() == "1")
                                            {
                                                // Only a TRANSFER_STATE whose text is exactly "1"
                                                // removes the folder. If no row matches, Rows[0]
                                                // throws and the empty catch leaves the folder in
                                                // place.
                                                FileHelper.DeleteDir(itemDir.FullName, false);
                                            }
                                        }
                                        catch { }
                                        break;
                                    // Older shift layout: the decision comes from the
                                    // pipe-separated text files inside this child folder, checked
                                    // against T_ENDACCOUNT and T_DATAUPDATE.
                                    case "T_ENDACCOUNT":
                                        try
                                        {
                                            // canDelete is declared once for all files of the
                                            // folder, so once any file sets it, it stays true
                                            // while the following files are processed.
                                            bool canDelete = false;
                                            isFind = true;
                                            // Every file in the T_ENDACCOUNT child folder is read,
                                            // not only the first one.
                                            FileInfo[] fileInfos = new DirectoryInfo(item.FullName).GetFiles();
                                            foreach (FileInfo fileInfo in fileInfos)
                                            {
                                                //获取所有行
                                                List<string> linelist = new List<string>();
                                                // The whole file is read into memory before any
                                                // query runs, and the using block closes it first.
                                                // The encoding comes from
                                                // TxtFileEncoder.GetEncoding, with Encoding.Default
                                                // passed as its second argument.
                                                using (StreamReader sr = new StreamReader(fileInfo.FullName, TxtFileEncoder.GetEncoding(fileInfo.FullName, Encoding.Default)))
                                                {
                                                    while (!sr.EndOfStream)
                                                    {
                                                        linelist.Add(sr.ReadLine());
                                                    }
                                                }

                                                // Lines are scanned until the first one that allows
                                                // deletion; the break below ends this scan for the
                                                // current file.
                                                for (int i = 0; i < linelist.Count; i++)
                                                {
                                                    // Field 0 is used as ENDACCOUNT_ID and field 2 as
                                                    // ENDACCOUNT_DATE. A line qualifies only when it has
                                                    // exactly 21 fields (20 separators), a non-blank
                                                    // field 2, field 18 not equal to "5", and a numeric
                                                    // field 0, because the id is written into the query
                                                    // without quotes. Lines that fail these tests are
                                                    // skipped without any query.
                                                    string[] rowArray = linelist[i].Split('|');
                                                    //这里的列数为21
                                                    if (rowArray.Count() == 21 && !string.IsNullOrWhiteSpace(rowArray[2]) && rowArray[18] != "5" && IsSqlNumber(rowArray[0]))
                                                    {
                                                        //交班状态为1时可删除
                                                        if (SyBaseHelper.QueryOdbc(string.Format(@"SELECT ENDACCOUNT_STATE FROM T_ENDACCOUNT 
                                                        WHERE ENDACCOUNT_DATE = DATETIME('{0}') AND ENDACCOUNT_ID = {1}", EscapeSql(rowArray[2]), rowArray[0])).Tables[0].Rows[0]["ENDACCOUNT_STATE"].ToString() == "1")
                                                        {
                                                            // An ENDACCOUNT_STATE of "1" marks the shift as
                                                            // deletable. If the shift row is missing, Rows[0]
                                                            // throws and the catch ends the whole case, leaving
                                                            // the folder.
                                                            canDelete = true;
                                                            break;
                                                        }
                                                        //数据更新状态不为0时可删除
                                                        else if (SyBaseHelper.QueryOdbc(string.Format(@"SELECT UPDATE_STATE FROM T_DATAUPDATE 
                                                            WHERE DATA_ID = {0} AND DATA_DATE = DATETIME('{1}')", rowArray[0], EscapeSql(rowArray[2]))).Tables[0].Rows[0]["UPDATE_STATE"].ToString() != "0")
                                                        {
                                                            // When the shift state is not "1", the T_DATAUPDATE
                                                            // row for the same id and date decides. Any
                                                            // UPDATE_STATE other than "0" allows deletion,
                                                            // including null, because DBNull turns into empty
                                                            // text. A missing row throws into the same empty
                                                            // catch.
                                                            canDelete = true;
                                                            break;
                                                        }
                                                    }
                                                }
                                                // Checked after each file. The delete targets the
                                                // whole backup folder, not only the current file or
                                                // child folder.
                                                if (canDelete)
                                                {
                                                    // Removes the entire shift backup folder through
                                                    // FileHelper.DeleteDir with false as its second
                                                    // argument, the same call used for age-based
                                                    // deletion.
                                                    FileHelper.DeleteDir(itemDir.FullName, false);
                                                }
                                            }
                                        }
                                        catch { }
                                        break;
                                }

                                // Stops at the first recognised child folder, so a folder holding
                                // both layouts is judged by whichever one GetDirectories lists
                                // first.
                                if (isFind)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清除客户提交的顾客信息
        /// </summary>
        /// <param name="interval"></param>
        public static void ClearCustomerInfo(int interval)
        {
            // The whole body is inside a try, so a missing CustomerInfo folder or a failed
            // deletion ends the method silently with no error reported.
            try
            {
                // The folder is fixed under the application base directory; unlike
                // ClearDataBackup, no path parameter is taken.
                string customerInfoDir = AppDomain.CurrentDomain.BaseDirectory + @"\CustomerInfo";
                // Same cutoff rule as the other cleanup methods. Example: interval 15 gives
                // midnight fifteen days ago.
                DateTime expireDate = DateTime.Today.AddDays(interval * -1);

                // Only immediate subfolders are considered; loose files directly inside
                // CustomerInfo are never removed here.
                DirectoryInfo[] arr_DirectoryInfo = new DirectoryInfo(customerInfoDir).GetDirectories();
                if (arr_DirectoryInfo != null && arr_DirectoryInfo.Count() > 0)
                {
                    foreach (var itemDir in arr_DirectoryInfo)
                    {
                        //过期的数据需要清理
                        if (itemDir.LastWriteTime < expireDate)
                        {
                            // Age is judged by the subfolder's own LastWriteTime rather than the
                            // files inside it, and any folder dated strictly before the cutoff is
                            // removed as a whole.
                            FileHelper.DeleteDir(itemDir.FullName, false);
                        }
                    }
                }
            }
            catch { }
        }
    }
}
