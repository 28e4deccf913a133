-- 本地数据库hydb中程序使用但不由DataBaseUpdate创建的表（列按程序中的SQL推断）
CREATE TABLE DBA.T_ActiveLogging (Logging_Date TIMESTAMP NULL);
CREATE TABLE DBA.T_Advertising (ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,Advertising_List VARCHAR(4000) NULL,StartDate TIMESTAMP NULL,EndDate TIMESTAMP NULL,IsValid DECIMAL(1,0) NULL,Operate_Date TIMESTAMP NULL);
CREATE TABLE DBA.T_CheckCommodity (CheckCommodity_ID DECIMAL(9,0) NOT NULL,ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,MachineCode VARCHAR(10) NULL,Commodity_Code VARCHAR(10) NULL,Commodity_Barcode VARCHAR(30) NULL,Commodity_Name VARCHAR(200) NULL,Check_Count DECIMAL(16,3) NULL,Sell_Count DECIMAL(16,3) NULL,Overplus_Count DECIMAL(16,3) NULL,Check_Date TIMESTAMP NULL,Flag DECIMAL(1,0) NULL,CONSTRAINT T_CheckCommodity_PK PRIMARY KEY ( CheckCommodity_ID ));
CREATE TABLE DBA.T_CommodityEx_Ineffective (ServerpartShop_ID DECIMAL(9,0) NULL);
CREATE TABLE DBA.T_CommoditySale_Extar (ServerpartCode VARCHAR(10) NULL,ShopCode VARCHAR(10) NULL,MachineCode VARCHAR(10) NULL,Commodity_Type VARCHAR(50) NULL,StartDate TIMESTAMP NULL,EndDate TIMESTAMP NULL,TotalCount DECIMAL(16,6) NULL,TotalSellAmount DECIMAL(16,6) NULL,Flag DECIMAL(4,0) NULL);
CREATE TABLE DBA.T_DataUpdate (Data_ID DECIMAL(9,0) NULL,Data_Date TIMESTAMP NULL,Update_State DECIMAL(4,0) NULL);
CREATE TABLE DBA.T_EndAccount (EndAccount_ID DECIMAL(9,0) NULL,EndAccount_Date TIMESTAMP NULL,EndAccount_State DECIMAL(4,0) NULL);
CREATE TABLE DBA.T_Mobile_Pay (MobilePay_Date TIMESTAMP NULL);
CREATE TABLE DBA.T_Mobile_PayCheck (MobilePay_Date TIMESTAMP NULL);
CREATE TABLE DBA.T_SellData_Pay (SellData_Date TIMESTAMP NULL,OrderCode VARCHAR(200) NULL,Commodity_Name VARCHAR(200) NULL,SellCount DECIMAL(16,2) NULL);
CREATE TABLE DBA.T_SellDetails (SellMaster_Code VARCHAR(64) NULL,Commodity_Barcode VARCHAR(30) NULL,SellDetails_Count DECIMAL(16,3) NULL,Create_Date TIMESTAMP NULL);
CREATE TABLE DBA.T_SellMaster (SellMaster_Code VARCHAR(64) NULL,SellMaster_Date TIMESTAMP NULL);
