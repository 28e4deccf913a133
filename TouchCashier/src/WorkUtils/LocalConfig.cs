/*
 * Holds the cashier's process-wide settings and runtime state as static members, and reads, writes
 * and queries them in the local database through PublicStore.SyBaseHelper. LocalConfiguration is
 * the entry point: it copies every name/value row of the configuration table into the static
 * properties, fills blank values with built-in defaults, derives the payment channel and cloud
 * endpoints, and reports whether the service-area, shop and machine codes are present. Several
 * members are built on first read and then cached, so the codes and the cloud WebSocket address
 * must be loaded before those members are first touched. The four display properties raise
 * StaticPropertyChanged on every set. The helper methods build ticket numbers, unique codes and
 * sequences, check permissions and run the scale port, all from the same shared codes.
 */
using libESPay.PayUtils;
using static libESPay.PayUtils.MobilePayConfig;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO.Ports;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows.Threading;
using TouchCashier.Model;
using TouchCashier.Model.Cloud;
using TouchCashier.Model.Config;
using TouchCashier.Model.Endaccount;
using TouchCashier.WorkUtils.Cloud;
using TouchCashier.WorkUtils.Other;
using static TouchCashier.WorkUtils.Other.Enumeration;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils.Peripheral;
using TouchCashier.WorkUtils.Sales;
using CommodityModel = TouchCashier.Model.CommodityModel;


namespace TouchCashier.WorkUtils
{
    /// <summary>
    /// 收银系统参数装载类
    /// </summary>
    class LocalConfig
    {
        #region 系统时间设置项

        /// <summary>
        /// 静态属性全局改变事件
        /// </summary>
        public static event EventHandler StaticPropertyChanged;
        /// <summary>
        /// 界面上展现的一个图片 - 网络状态
        /// </summary>
        private static String imageUri_Internet;
        /// <summary>
        /// 图片访问参数
        /// </summary>
        public static String ImageUri_Internet
        {
            // Substitutes a built-in image path when nothing, or only whitespace, has been stored,
            // and keeps it in the backing field so later reads skip the check.
            get
            {
                if (String.IsNullOrWhiteSpace(imageUri_Internet))
                {
                    imageUri_Internet = "/libESImage;Component/Image/新样式/未连接.png";
                }

                return LocalConfig.imageUri_Internet;
            }
            set
            {
                imageUri_Internet = value;
                // The event is raised with a null sender and EventArgs.Empty, so a listener cannot
                // tell which of the notifying static properties changed and must reread every
                // value it shows.
                StaticPropertyChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 系统显示的系统时间
        /// </summary>
        private static DateTime localDateTime;
        /// <summary>
        /// 系统时间访问
        /// </summary>
        public static DateTime Date_LocalDateTime
        {
            get { return localDateTime; }
            // Each set raises StaticPropertyChanged even when the value is unchanged; the timer
            // below writes this property on every tick.
            set
            {
                localDateTime = value;
                StaticPropertyChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 鼠标位子信息
        /// </summary>
        private static int pointX;
        /// <summary>
        /// Cursor X as read by PCDeviceHelper.GetCursorPos on each timer tick; like Int_PointY, it
        /// raises StaticPropertyChanged on every set.
        /// </summary>
        public static int Int_PointX
        {
            get { return pointX; }
            set
            {
                pointX = value;
                StaticPropertyChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 鼠标位子信息
        /// </summary>
        private static int pointY;
        /// <summary>
        /// 鼠标位子信息
        /// </summary>
        public static int Int_PointY
        {
            get { return pointY; }
            set
            {
                pointY = value;
                StaticPropertyChanged?.Invoke(null, EventArgs.Empty);
            }
        }
        /// <summary>
        /// 宇时器
        /// </summary>
        private static DispatcherTimer localTimer;
        /// <summary>
        /// Creates and wires the timer on first read only, so the tick handler is attached exactly
        /// once. Nothing here calls Start, so the caller must start it. A DispatcherTimer runs its
        /// Tick on the dispatcher of the thread that created it, so the first read decides which
        /// thread the handler runs on.
        /// </summary>
        public static DispatcherTimer Timer_LocalDateTime
        {
            get
            {
                if (localTimer == null)
                {
                    localTimer = new DispatcherTimer();
                    // With ticks 900 ms apart, each second normally gets at least one update, so
                    // the displayed clock does not appear to skip a second.
                    localTimer.Interval = TimeSpan.FromMilliseconds(900);
                    // Each tick makes three notifying writes (time, X, Y), so
                    // StaticPropertyChanged fires three times per tick.
                    localTimer.Tick += (s, e) =>
                    {
                        LocalConfig.Date_LocalDateTime = DateTime.Now;
                        PCDeviceHelper.Point point = new PCDeviceHelper.Point();
                        PCDeviceHelper.GetCursorPos(out point);
                        LocalConfig.Int_PointX = point.X;
                        LocalConfig.Int_PointY = point.Y;
                    };
                }
                return localTimer;
            }
        }
        #endregion

        #region 系统线程

        //系统线程

        /// <summary>
        /// 数据转移
        /// </summary>
        public static Thread Thread_DataTrans { get; set; }
        /// <summary>
        /// 小票打印
        /// </summary>
        public static Thread Thread_TicketPrint { get; set; }
        /// <summary>
        /// 审计上传
        /// </summary>
        public static Thread Thread_CheckAudit { get; set; }
        /// <summary>
        /// 自动更新
        /// </summary>
        public static Thread Thread_VersionUpdate { get; set; }
        /// <summary>
        /// 在线订单
        /// </summary>
        public static Thread Thread_OnlineOrder { get; set; }
        /// <summary>
        /// 信息获取
        /// </summary>
        public static Thread Thread_CheckMessageQueue { get; set; }

        #endregion

        #region 下载信息参数

        /// <summary>
        /// 系统检查更新间隔时间
        /// </summary>
        public static double CheckTimeAutoTick { get; set; } = 30;
        /// <summary>
        /// 练习模式开始时间
        /// </summary>
        public static DateTime PracticeStartDate { get; set; }
        /// <summary>
        /// 系统自带的一个会员类 - 会员信息 - 用于查询会员卡的信息
        /// </summary>
        public static StructMember Member { get; set; }
        /// <summary>
        /// 获取POS系统更新的版本号
        /// </summary>
        public static Version UpdateVersion { get; } = new System.Version(2, 0, 3, 2);
        /// <summary>
        /// 唯一码生成时间
        /// </summary>
        private static decimal RandomDate { get; set; }
        /// <summary>
        /// 唯一码同一时刻序号
        /// </summary>
        private static int RandomNum { get; set; }

        #endregion

        #region 系统下载引用参数

        /// <summary>
        /// 店铺信息
        /// </summary>
        public static ConfigShopInfoModel ShopInfo { get; set; }
        /// <summary>
        /// Backing field for CashWorkerInfo; null until the first read or set.
        /// </summary>
        private static ConfigCashWorkerModel cashWorkerInfo;
        public static ConfigCashWorkerModel CashWorkerInfo
        {
            get
            {
                // Reloads from T_SellWorker with the current Code_SellWorker whenever nothing is
                // cached or the cached model has SellWorker_ID 0. QueryCashWorker returns an empty
                // model on a miss or an error, so while the code matches no active worker, each
                // read repeats the query as long as that empty model carries ID 0.
                if (cashWorkerInfo == null || cashWorkerInfo.SellWorker_ID == 0M)
                {
                    cashWorkerInfo = LocalConfig.QueryCashWorker(Code_SellWorker);
                }
                return cashWorkerInfo;
            }
            // Assigning null, or a model with ID 0, makes the next read look the worker up again.
            set { cashWorkerInfo = value; }
        }
        /// <summary>
        /// 审计ID
        /// </summary>
        public static int ID_AuditTask { get; set; }
        /// <summary>
        /// 审核次数
        /// </summary>
        public static int Count_AuditNext { get; set; }
        /// <summary>
        /// 在线订单数量
        /// </summary>
        public static int Count_OnlineOrder { get; set; }
        /// <summary>
        /// 带打订单数量
        /// </summary>
        public static int? count_TakeOutOrder;
        /// <summary>
        /// 带打订单数量
        /// </summary>
        public static int Count_TakeOutOrder
        {
            get
            {
                // The nullable field acts as a load-once cache: null means not loaded yet, so the
                // first read calls SalesBaseData.GetTakeOutOrder and later reads return the stored
                // count. Assigning null to the public field forces a fresh query on the next read.
                if (!LocalConfig.count_TakeOutOrder.HasValue)
                {
                    LocalConfig.count_TakeOutOrder = new int?(SalesBaseData.GetTakeOutOrder());
                }
                return LocalConfig.count_TakeOutOrder.Value;
            }
            set
            {
                // Setting the count overwrites the cache directly and does not touch the database.
                LocalConfig.count_TakeOutOrder = new int?(value);
            }
        }
        public static DateTime Date_TakeOutOrder { get; set; }
        /// <summary>
        /// 挂起数量
        /// </summary>
        public static int Count_MobilePayPending { get; set; }
        public static int Count_BusinessLog { get; set; }
        public static int Count_CloudTransferFail { get; set; }
        /// <summary>
        /// 类别缓存
        /// </summary>
        public static List<CategoryModel> List_UserDefinedType { get; set; }
        /// <summary>
        /// 商品缓存
        /// </summary>
        public static List<CommodityModel> List_Commodity { get; set; }
        /// <summary>
        /// 物料缓存
        /// </summary>
        public static List<MaterialModel> List_Material { get; set; }
        /// <summary>
        /// 促销活动
        /// </summary>
        public static List<SalesPromotionModel> List_SalesPromote { get; set; }
        /// <summary>
        /// 控制指令
        /// </summary>
        public static List<ControlModel> List_ControlLogTrans { get; set; }
        /// <summary>
        /// 缓存银联扫码支付信息
        /// </summary>
        public static ConcurrentDictionary<MobilePayOperators, PayMerchant> MobilePayMerchantList { get; set; }
        /// <summary>
        /// 厨打机器设备
        /// </summary>
        public static ConcurrentDictionary<KitchenPrinter, string> KitchenList { get; set; }
        /// <summary>
        /// 交接班ID
        /// </summary>
        public static string SerialNo { get; set; }
        /// <summary>
        /// 会员卡卡号
        /// </summary>
        public static string MemberCode { get; set; }
        /// <summary>
        /// 电子券码
        /// </summary>
        public static string MemberEcode { get; set; }
        /// <summary>
        /// 会员名称
        /// </summary>
        public static string MemberName { get; set; }
        /// <summary>
        /// 优惠积分
        /// </summary>
        public static bool MemberPoint { get; set; }
        /// <summary>
        /// 当前第三方通道
        /// </summary>
        public static MobilePayOperators MobilePayChannel { get; set; }
        /// <summary>
        /// 远程控制GUID
        /// </summary>
        private static string Guid_PosRunLog { get; set; }

        #endregion

        #region 系统参数设计
        /// <summary>
        /// 云平台接口
        /// </summary>
        public static string Cloud_ApiServerUri { get; set; }
        /// <summary>
        /// 云平台WebSocket地址
        /// </summary>
        public static string Cloud_WebSocketUri { get; set; }
        /// <summary>
        /// 云平台Webservice地址
        /// </summary>
        public static string Cloud_WebServiceUri { get; set; }
        /// <summary>
        /// 管理平台 - 图片更新接口地址
        /// </summary>
        public static string Cloud_FileUploadUri { get; set; }
        /// <summary>
        /// 服务器地址
        /// </summary>
        public static string ServerIp { get; set; }
        /// <summary>
        /// 服务器端口
        /// </summary>
        public static string ServicePort { get; set; }
        /// <summary>
        /// 收银版本号
        /// </summary>
        public static string PosVersion { get; set; }
        /// <summary>
        /// 软件名称
        /// </summary>
        public static string Name_SoftWare { get; set; }
        /// <summary>
        /// 服务区名称
        /// </summary>
        public static string Name_ServerPart { get; set; }
        /// <summary>
        /// NVR - IP
        /// </summary>
        public static string NVR_IP { get; set; }
        /// <summary>
        /// NVR - Port
        /// </summary>
        public static string NVR_Port { get; set; }
        /// <summary>
        /// 标签小票打印机IP
        /// </summary>
        public static string Print_LabelIP { get; set; }
        /// <summary>
        /// 收银员名称
        /// </summary>
        public static string Name_SellWorker { get; set; }
        /// <summary>
        /// 网段编码
        /// </summary>
        public static string Code_ServerPart { get; set; }
        /// <summary>
        /// 店铺编码
        /// </summary>
        public static string Code_Shop { get; set; }
        /// <summary>
        /// 店铺名称
        /// </summary>
        public static string Name_Shop { get; set; }
        /// <summary>
        /// 机器编码
        /// </summary>
        public static string Code_Machine { get; set; }
        /// <summary>
        /// 收银员编码
        /// </summary>
        public static string Code_SellWorker { get; set; }
        /// <summary>
        /// 所属单位
        /// </summary>
        public static string OwnerUnit_ID { get; set; }
        /// <summary>
        /// 行政区划代码
        /// </summary>
        public static string ProvinceCode { get; set; }
        /// <summary>
        /// pos过期
        /// </summary>
        public static string ExpiryDate { get; set; }
        /// <summary>
        /// 有效天数
        /// </summary>
        public static string Effective_Day { get; set; }
        /// <summary>
        /// 电子称端口
        /// </summary>
        public static string Com_Scale { get; set; }
        /// <summary>
        /// LED客显端口
        /// </summary>
        public static string Com_LEDDisplay { get; set; }
        /// <summary>
        /// 移动支付商编号默认千丁银联
        /// </summary>
        public static string MobilePayOperators { get; set; }
        /// <summary>
        /// 发票商编号默认千丁银联
        /// </summary>
        public static string InvoiceOperators { get; set; }
        /// <summary>
        /// 发票平台授权密钥
        /// </summary>
        public static string InvoiceKey { get; set; }
        /// <summary>
        /// 发票平台授权密钥
        /// </summary>
        public static string InvoiceAuthorization { get; set; }
        /// <summary>
        /// 发票平台授权密钥
        /// </summary>
        public static string InvoiceSecret { get; set; }
        /// <summary>
        /// 发票纳税人识别号
        /// </summary>
        public static string InvoiceTaxNumber { get; set; }
        /// <summary>
        /// 收银小票走纸行数
        /// </summary>
        public static string PrintNum_PaperWalk { get; set; }
        /// <summary>
        /// 交班单打印张数
        /// </summary>
        public static string PrintNum_EndAccount { get; set; }
        /// <summary>
        /// 小票打印张数
        /// </summary>
        public static string PrintNum_Ticket { get; set; }
        /// <summary>
        /// 小票价格精准位置
        /// </summary>
        public static string Price_Accuracy { get; set; }
        /// <summary>
        /// 条码类型 - *不使用
        /// </summary>
        public static string BarcodeType { get; set; }
        /// <summary>
        /// 报表方式
        /// </summary>
        public static string Code_EndAccount { get; set; }
        /// <summary>
        /// 厨打打印机IP[扩展68台厨打机器设备]
        /// </summary>
        public static string KitchenPrintIP { get; set; }
        /// <summary>
        /// 厨打打印机IP[扩展68台厨打机器设备]
        /// </summary>
        public static string KitchenPrintIP2 { get; set; }
        /// <summary>
        /// 厨打打印机IP[扩展68台厨打机器设备]
        /// </summary>
        public static string KitchenPrintIP3 { get; set; }
        /// <summary>
        /// 厨打打印机IP[扩展68台厨打机器设备]
        /// </summary>
        public static string KitchenPrintIP4 { get; set; }
        /// <summary>
        /// 厨打打印机Port
        /// </summary>
        public static string KitchenPrintPort { get; set; }
        /// <summary>
        /// RFID对应开启的端口号
        /// </summary>
        public static string RFIDServicePlatePort { get; set; }

        #endregion

        #region 系统参数全局参数
        /// <summary>
        /// 是否开启练习模式
        /// </summary>
        public static bool IsPracticeMode { get; set; }
        /// <summary>
        /// 是否开启在线订单
        /// </summary>
        public static bool IsNewOnlineOrder { get; set; }
        /// <summary>
        /// RFID服务区吧台
        /// </summary>
        public static bool IsRFIDServicePlate { get; set; }
        /// <summary>
        /// 同款商品重复折扣
        /// </summary>
        public static bool IsRepeatDiscount { get; set; }
        /// <summary>
        /// 厨打分单
        /// </summary>
        public static bool IsKitchenPrintRow { get; set; }
        /// <summary>
        /// 输入法
        /// </summary>
        public static bool IsKeyInputMode { get; set; }
        /// <summary>
        /// 收银机是否触控
        /// </summary>
        public static bool IsTouch { get; set; }
        /// <summary>
        /// 自动登录
        /// </summary>
        public static bool IsAutoLogon { get; set; }
        /// <summary>
        /// 企业VIP
        /// </summary>
        public static bool IsEnterpriseVip { get; set; }
        /// <summary>
        /// 开启物料
        /// </summary>
        public static bool IsMaterial { get; set; }
        /// <summary>
        /// 发票打印
        /// </summary>
        public static bool IsInvoicePrint { get; set; }
        /// <summary>
        /// 称重解析
        /// </summary>
        public static bool IsScale { get; set; }
        /// <summary>
        /// 退款打印二维码
        /// </summary>
        public static bool IsPrintRefundQRCode { get; set; }
        /// <summary>
        /// 商品信息覆盖
        /// </summary>
        public static bool IsOverlayCommodity { get; set; }
        /// <summary>
        /// 代理第三方支付
        /// </summary>
        public static bool IsProxyMobilePay { get; set; }
        /// <summary>
        /// 启用普通会员价格
        /// </summary>
        public static bool IsMemberPrice { get; set; }
        /// <summary>
        /// 带打桌位号
        /// </summary>
        public static bool IsPrintTableNum { get; set; }
        /// <summary>
        /// 分类显示
        /// </summary>
        public static bool IsGroupType { get; set; }
        /// <summary>
        /// 音频播报
        /// </summary>
        public static bool IsTransaction { get; set; }
        /// <summary>
        /// 二维码支付
        /// </summary>
        public static bool IsQRCodePay { get; set; }
        /// <summary>
        /// 商户版
        /// </summary>
        public static bool IsMobilePayCopy { get; set; }
        /// <summary>
        /// 快捷销售
        /// </summary>
        public static bool IsQuickSale { get; set; } = true;
        /// <summary>
        /// 移动支付
        /// </summary>
        public static bool IsMobilePay { get; set; } = true;
        /// <summary>
        /// 小票打印
        /// </summary>
        public static bool IsPrintTicket { get; set; } = true;
        /// <summary>
        /// 小票覆盖
        /// </summary>
        public static bool IsOverlayTicket { get; set; } = true;
        /// <summary>
        /// 营业额
        /// </summary>
        public static bool IsTurnover { get; set; } = true;
        /// <summary>
        /// 标签打印
        /// </summary>
        public static bool IsPrintLabel { get; set; }
        /// <summary>
        /// 在线订单
        /// </summary>
        public static bool IsOnlineOrder { get; set; }
        /// <summary>
        /// 是否开启扫描枪
        /// </summary>
        public static bool IsScanInput { get; set; }
        /// <summary>
        /// 优惠券
        /// </summary>
        public static bool IsCouponPay { get; set; }
        /// <summary>
        /// 是否在执行跟新
        /// </summary>
        public static bool IsUpdateSoft { get; set; }
        /// <summary>
        /// 删除价格异常码
        /// </summary>
        public static string String_DeleteAbnormalityCode { get; set; }
        /// <summary>
        /// 删除产品文件时间
        /// </summary>
        public static DateTime Date_ProductDelete { get; set; }
        /// <summary>
        /// 电子称最近一次接收数据时间
        /// </summary>
        public static DateTime Date_ScaleStateCheck { get; set; }
        /// <summary>
        /// 在线订单语音播报时间
        /// </summary>
        public static DateTime Date_OnlineOrderSpeech { get; set; }
        /// <summary>
        /// 有效开始时间
        /// </summary>
        public static DateTime Date_EndAccountStart { get; set; }
        /// <summary>
        /// 人员在线时间
        /// </summary>
        public static DateTime Date_PersonsellStart { get; set; }
        /// <summary>
        /// 营业时间开始计算
        /// </summary>
        public static DateTime Date_NaturalDay { get; set; }
        /// <summary>
        /// 检查时间
        /// </summary>
        public static DateTime Date_EndaccountWarning { get; set; }
        /// <summary>
        /// 检查1分钟任务 - 在线订单
        /// </summary>
        public static DateTime Date_OneMinutesTask { get; set; }
        /// <summary>
        /// 检查10分钟任务 - 内存回收
        /// </summary>
        public static DateTime Date_TenMinutesTask { get; set; }
        /// <summary>
        /// 检查半小时任务 - 交接班
        /// </summary>
        public static DateTime Date_HalfHourTask { get; set; }
        /// <summary>
        /// 下单打印时间
        /// </summary>
        public static DateTime Date_PrintTime { get; set; }
        /// <summary>
        /// 补打时间
        /// </summary>
        public static DateTime Date_RePrintTime { get; set; }
        public static DateTime Date_LastEndAccount { get; set; }
        /// <summary>
        /// 移动支付时间
        /// </summary>
        public static Stopwatch Watch_MobilePay { get; set; }
        /// <summary>
        /// 系统服务器端下载下来的一个参数。
        /// </summary>
        public static string Version_ServerSoft { get; set; }
        /// <summary>
        /// 更新目录
        /// </summary>
        public static string Version_UpdateContent { get; set; }
        /// <summary>
        /// 绑定总记录数。
        /// </summary>
        public static decimal Count_ProductDelete { get; set; }
        /// <summary>
        /// 电子秤重量
        /// </summary>
        public static decimal Count_Scale { get; set; }
        /// <summary>
        /// 电子称对象
        /// </summary>
        public static SerialPortHelper ScaleSerialClass { get; set; }
        /// <summary>
        /// RFID服务区吧台扫描服务对象
        /// </summary>
        public static RFIDPlateHelper RFIDServicePlateCommod { get; set; }

        #endregion

        #region 练习模式参数设置

        /// <summary>
        /// 练习模式下的一个临时容器 - 当不是练习模式时，该变量无效。
        /// </summary>
        public static EndaccountPaymentModel PracticeEndaccount { get; set; } = new EndaccountPaymentModel();

        #endregion

        #region 云平台下行同步设置

        /// <summary>
        /// 商品临时数据容器
        /// </summary>
        public static List<CommodityTempModel> List_CommodityTemp { get; set; } = new List<CommodityTempModel>();
        /// <summary>
        /// 带打菜品缓存队列
        /// </summary>
        public static List<AbnormalCommodityModel> List_TakeOutOrderDetail { get; set; } = new List<AbnormalCommodityModel>();
        /// <summary>
        /// 在线订单下单结果反馈队列
        /// </summary>
        public static List<string> List_OnlineOrderDown { get; set; } = new List<string>();
        /// <summary>
        /// 参数缓存
        /// </summary>
        public static ConcurrentDictionary<TableDataType, DateTime> TableDataTypeList { get; set; } = new ConcurrentDictionary<TableDataType, DateTime>();
        /// <summary>
        /// 云端同步键值 - 控制类
        /// </summary>
        public static StateCurrentModel StateCurrent { get; set; } = new StateCurrentModel();

        #endregion

        #region 公共参数配置类

        /// <summary>
        /// Cache for MacAddress; if GetMacAddress returns a blank value the field stays blank, and
        /// the next read calls the helper again.
        /// </summary>
        private static string macAddress;
        /// <summary>
        /// 计算机起始计算机地址 - 调用函数
        /// </summary>
        public static string MacAddress
        {
            get
            {
                if (String.IsNullOrWhiteSpace(LocalConfig.macAddress))
                {
                    LocalConfig.macAddress = PCDeviceHelper.GetMacAddress();
                }
                return LocalConfig.macAddress;
            }
        }
        /// <summary>
        /// Cache for IPAddress; see the getter for when it is refreshed.
        /// </summary>
        private static string iPAddress;
        /// <summary>
        /// 计算机IP - 调用函数
        /// </summary>
        public static string IPAddress
        {
            get
            {
                // Re-queries while the cached value is blank or is the loopback address, so a
                // value read before the network was up is replaced on a later read. Any other
                // address is kept for the rest of the process.
                if (String.IsNullOrWhiteSpace(LocalConfig.iPAddress) || LocalConfig.iPAddress == "127.0.0.1")
                {
                    LocalConfig.iPAddress = PCDeviceHelper.GetAddressIP();
                }
                return LocalConfig.iPAddress;
            }
        }
        /// <summary>
        /// 云平台socket推送类
        /// </summary>
        private static CloudSuperSocketClient cloudSuperSocketClient;
        /// <summary>
        /// 云平台socket推送类
        /// </summary>
        public static CloudSuperSocketClient CloudSuperSocketClient
        {
            get
            {
                // The client is built once, from Cloud_WebSocketUri and the three codes as they
                // stand at the first read. The query string
                // ServerpartCode=A&ShopCode=B&MachineCode=C is appended to the URI. Later changes
                // to the URI or codes do not rebuild it, so LocalConfiguration has to run before
                // the first read. The logger handler is subscribed inside the null check, so it is
                // attached only once.
                if (LocalConfig.cloudSuperSocketClient == null)
                {
                    LocalConfig.cloudSuperSocketClient = new CloudSuperSocketClient(Cloud_WebSocketUri + "?ServerpartCode=" + Code_ServerPart + "&ShopCode=" + Code_Shop + "&MachineCode=" + Code_Machine);
                    LocalConfig.cloudSuperSocketClient.NotifyEvent += PublicStore.CloudLogger.SocketLoggerNotifyEvent;
                }

                return LocalConfig.cloudSuperSocketClient;
            }
        }
        /// <summary>
        /// CloudStateFeedback
        /// </summary>
        private static CloudStateFeedback stateFeedback;
        public static CloudStateFeedback StateFeedback
        {
            get
            {
                // Created on first read, with the logger subscribed only at creation, so one
                // instance and one subscription last for the whole process.
                if (LocalConfig.stateFeedback == null)
                {
                    LocalConfig.stateFeedback = new CloudStateFeedback();
                    LocalConfig.stateFeedback.NotifyEvent += PublicStore.CloudLogger.SocketLoggerNotifyEvent;
                }
                return LocalConfig.stateFeedback;
            }
        }
        /// <summary>
        /// Created by the first PosSpeechPlay call and reused by all later calls.
        /// </summary>
        private static SpeechSynthesizer posSpeech;

        /// <summary>
        /// Loads the configuration table into the static settings. After the loop, blank strings
        /// get defaults, the payment channel and cloud endpoints are derived, and the stored
        /// version is synced with the running build. Returns true only when the service-area, shop
        /// and machine codes are all non-blank. On any exception the error is logged and false is
        /// returned; settings assigned before the failure keep their new values, and the rest keep
        /// their previous or initial values.
        /// </summary>
        public static bool LocalConfiguration()
        {
            try
            {
                string queryState = "Select configuration_name,configuration_values From t_configuration";
                DataSet querySet = new DataSet();
                querySet = PublicStore.SyBaseHelper.QueryOdbc(queryState);
                // With no rows the loop is skipped, but the defaults below still apply, so each
                // string that has a non-empty default still ends up set.
                if (querySet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dRow in querySet.Tables[0].Rows)
                    {
                        // Names are lowercased before matching, so their stored case does not
                        // matter, but surrounding spaces do: a name stored with a trailing space
                        // matches no case and is ignored, as is any unknown name. If a name
                        // appears in more than one row, the later row overwrites the earlier
                        // value.
                        switch (dRow["configuration_name"].ToString().ToLower())
                        {
                            case "serialno":
                                {
                                    SerialNo = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "provincecode":
                                {
                                    ProvinceCode = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "server_ip":
                                {
                                    ServerIp = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "service_port":
                                {
                                    ServicePort = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "serverpartcode":
                                {
                                    Code_ServerPart = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "shopcode":
                                {
                                    Code_Shop = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "machinecode":
                                {
                                    Code_Machine = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "version":
                                {
                                    PosVersion = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "expirydate":
                                {
                                    ExpiryDate = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "softwarename":
                                {
                                    Name_SoftWare = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "serverpartname":
                                {
                                    Name_ServerPart = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "scalecom":
                                {
                                    Com_Scale = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "ownerunit_id":
                                {
                                    OwnerUnit_ID = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "effective_day":
                                {
                                    Effective_Day = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "mobilepayoperators":
                                {
                                    MobilePayOperators = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "invoicekey":
                                {
                                    InvoiceKey = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "invoicetaxnumber":
                                {
                                    InvoiceTaxNumber = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "invoiceauthorization":
                                {
                                    InvoiceAuthorization = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "paper_walk":
                                {
                                    PrintNum_PaperWalk = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "jbprint_num":
                                {
                                    PrintNum_EndAccount = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "xpprint_num":
                                {
                                    PrintNum_Ticket = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "price_accuracy":
                                {
                                    Price_Accuracy = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "invoiceoperators":
                                {
                                    InvoiceOperators = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "dispcom":
                                {
                                    Com_LEDDisplay = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "barcodetype":
                                {
                                    BarcodeType = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "kitchenprintip":
                                {
                                    KitchenPrintIP = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "kitchenprintip2":
                                {
                                    KitchenPrintIP2 = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "kitchenprintip3":
                                {
                                    KitchenPrintIP3 = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "kitchenprintip4":
                                {
                                    KitchenPrintIP4 = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "nvr_ip":
                                {
                                    NVR_IP = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "nvr_port":
                                {
                                    NVR_Port = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "labelprintip":
                                {
                                    Print_LabelIP = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "rfidserviceplateport":
                                {
                                    RFIDServicePlatePort = dRow["configuration_values"].ToString();
                                }
                                break;
                            case "input_mode":
                                {
                                    // Each flag becomes true only when the stored text is exactly
                                    // "1"; "true", " 1" or "01" give false. The assignment runs
                                    // whenever the row exists. So a present row with any other
                                    // value clears a flag whose initializer is true, such as
                                    // IsQuickSale or IsPrintTicket, while a missing row leaves
                                    // that initial true in place.
                                    IsKeyInputMode = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "istouch":
                                {
                                    IsTouch = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "autologon":
                                {
                                    IsAutoLogon = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "scalestate":
                                {
                                    IsScale = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "invoice":
                                {
                                    IsInvoicePrint = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "ismaterial":
                                {
                                    IsMaterial = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "paper_print":
                                {
                                    IsPrintTicket = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "commodity_overlay":
                                {
                                    IsOverlayCommodity = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "bill_overlap":
                                {
                                    IsOverlayTicket = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "ismemberprice":
                                {
                                    IsMemberPrice = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "printrefundqrcode":
                                {
                                    IsPrintRefundQRCode = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            // The kitchenprint row sets IsPrintTableNum; kitchenprintrow below
                            // sets IsKitchenPrintRow.
                            case "kitchenprint":
                                {
                                    IsPrintTableNum = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "kitchenprintrow":
                                {
                                    IsKitchenPrintRow = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "typegroup":
                                {
                                    IsGroupType = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "quick_sale":
                                {
                                    IsQuickSale = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "dbldiscount":
                                {
                                    IsRepeatDiscount = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "mobilepaycopy":
                                {
                                    IsMobilePayCopy = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "labelprint":
                                {
                                    IsPrintLabel = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "mobile_pay":
                                {
                                    IsMobilePay = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "onlineorder":
                                {
                                    IsOnlineOrder = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "isturnover":
                                {
                                    IsTurnover = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "rfidserviceplate":
                                {
                                    IsRFIDServicePlate = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "scaveng_switch":
                                {
                                    IsScanInput = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "coupon":
                                {
                                    IsCouponPay = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                            case "enterprisevip":
                                {
                                    IsEnterpriseVip = dRow["configuration_values"].ToString() == "1";
                                }
                                break;
                        }
                    }
                }

                #region 系统公共参数设置

                // Blank or whitespace-only values, including names absent from the table, are
                // replaced here; a stored value of spaces counts as missing. These defaults stay
                // in memory only and are not written back to the table.
                ServerIp = String.IsNullOrWhiteSpace(ServerIp) ? "pos.cashier.example" : ServerIp;
                ServicePort = String.IsNullOrWhiteSpace(ServicePort) ? "7083" : ServicePort;
                // This fallback lasts only until the version check below, which sets PosVersion to
                // the running build's version when the two differ.
                PosVersion = String.IsNullOrWhiteSpace(PosVersion) ? "YSv" + System.Windows.Forms.Application.ProductVersion : PosVersion;
                Name_SoftWare = String.IsNullOrWhiteSpace(Name_SoftWare) ? "示例统一收银系统" : Name_SoftWare;
                Name_ServerPart = String.IsNullOrWhiteSpace(Name_ServerPart) ? "服务区" : Name_ServerPart;
                Com_Scale = String.IsNullOrWhiteSpace(Com_Scale) ? "COM1" : Com_Scale;
                Com_LEDDisplay = String.IsNullOrWhiteSpace(Com_LEDDisplay) ? "2" : Com_LEDDisplay;
                OwnerUnit_ID = String.IsNullOrWhiteSpace(OwnerUnit_ID) ? "13" : OwnerUnit_ID;
                Effective_Day = String.IsNullOrWhiteSpace(Effective_Day) ? "60" : Effective_Day;
                InvoiceOperators = String.IsNullOrWhiteSpace(InvoiceOperators) ? "1002" : InvoiceOperators;
                BarcodeType = String.IsNullOrWhiteSpace(BarcodeType) ? "1001" : BarcodeType;
                PrintNum_PaperWalk = String.IsNullOrWhiteSpace(PrintNum_PaperWalk) ? "6" : PrintNum_PaperWalk;
                PrintNum_EndAccount = String.IsNullOrWhiteSpace(PrintNum_EndAccount) ? "2" : PrintNum_EndAccount;
                PrintNum_Ticket = String.IsNullOrWhiteSpace(PrintNum_Ticket) ? "1" : PrintNum_Ticket;
                Price_Accuracy = String.IsNullOrWhiteSpace(Price_Accuracy) ? "1" : Price_Accuracy;

                // The first kitchen printer address is defaulted first, and the second to fourth
                // then fall back to it. So with only KitchenPrintIP configured, all four point at
                // the same printer.
                KitchenPrintIP = String.IsNullOrWhiteSpace(KitchenPrintIP) ? "192.168.123.100" : KitchenPrintIP;
                KitchenPrintIP2 = String.IsNullOrWhiteSpace(KitchenPrintIP2) ? KitchenPrintIP : KitchenPrintIP2;
                KitchenPrintIP3 = String.IsNullOrWhiteSpace(KitchenPrintIP3) ? KitchenPrintIP : KitchenPrintIP3;
                KitchenPrintIP4 = String.IsNullOrWhiteSpace(KitchenPrintIP4) ? KitchenPrintIP : KitchenPrintIP4;

                // A blank NVR_IP becomes an empty string; it is the only setting here whose
                // default is empty.
                LocalConfig.NVR_IP = String.IsNullOrWhiteSpace(LocalConfig.NVR_IP) ? "" : LocalConfig.NVR_IP;
                LocalConfig.NVR_Port = String.IsNullOrWhiteSpace(LocalConfig.NVR_Port) ? "38800" : LocalConfig.NVR_Port;
                LocalConfig.ProvinceCode = String.IsNullOrWhiteSpace(ProvinceCode) ? "330000" : ProvinceCode;
                LocalConfig.RFIDServicePlatePort = String.IsNullOrWhiteSpace(LocalConfig.RFIDServicePlatePort) ? "COM1" : LocalConfig.RFIDServicePlatePort;

                MobilePayOperators = String.IsNullOrWhiteSpace(MobilePayOperators) ? "1005" : MobilePayOperators;
                try
                {
                    // Enum.Parse accepts a member name or a numeric string, and a numeric string
                    // converts even when no member has that value. Text that is neither, including
                    // a name in the wrong case, throws and falls through to the fixed channel in
                    // the catch.
                    MobilePayChannel = (libESPay.PayUtils.MobilePayOperators)Enum.Parse(typeof(libESPay.PayUtils.MobilePayOperators), MobilePayOperators);                    
                }
                catch
                {
                    MobilePayChannel = libESPay.PayUtils.MobilePayOperators.千丁银联;
                }

                // GetCloudServerIP may probe a URL over HTTP, so this call can hold up loading for
                // as long as that check takes.
                string cloudIP = GetCloudServerIP(ServerIp);
                // All four endpoints share one host and differ only by fixed port and path, so the
                // host chosen above moves every endpoint together.
                Cloud_ApiServerUri = "http://" + cloudIP + ":7198/webApi_publish";
                Cloud_WebSocketUri = "ws://" + cloudIP + ":7199/";
                Cloud_WebServiceUri = "http://" + cloudIP + ":17080/DataTransferService/Service.asmx";
                Cloud_FileUploadUri = "http://" + cloudIP + ":17080/PosDataUpload";
                // True only when the configured server differs from the built-in default host and
                // that default host did not answer the probe. If the configured server is the
                // default host, or the probe succeeds, the default host is used and the flag is
                // false.
                IsProxyMobilePay = cloudIP != "pos.cashier.example";

                // The stored version is rewritten whenever it differs from the running build's
                // product version prefixed with YSv. Example: a stored YSvA while the build
                // reports B writes YSvB to the table and to PosVersion, so after an upgrade the
                // table shows the new build on the first start.
                string serverSoftVersion = "YSv" + System.Windows.Forms.Application.ProductVersion;
                if (PosVersion != serverSoftVersion)
                {
                    UpdateLocalConfig("Version", serverSoftVersion);
                    PosVersion = serverSoftVersion;
                }

                #endregion

                // The three codes identify this till to the cloud and to the shop and worker
                // queries below, so a false result here means those lookups cannot match.
                return !String.IsNullOrWhiteSpace(Code_ServerPart) && !String.IsNullOrWhiteSpace(Code_Shop) && !String.IsNullOrWhiteSpace(Code_Machine);
            }
            catch (Exception ex)
            {
                LoggerHelper.WriteLogger("获取本地数据失败：" + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// SQL字符串转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlText(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal; for
            // example it's becomes it''s. null stays null, and concatenating null into the
            // statements below produces an empty literal.
            return value == null ? null : value.Replace("'", "''");
        }
        /// <summary>
        /// 获取收银本地配置参数
        /// </summary>
        /// <returns></returns>
        public static string GetLocalConfig(string ConfigUrationName, string defaultValue)
        {
            // Starts from defaultValue, so both a missing row and any query failure return it. A
            // row whose value is empty returns the empty string, not the default.
            string config_Values = defaultValue;
            try
            {
                // Lower on the column and Lcase on the argument make the name match
                // case-insensitive; if several rows match, the first returned one is used.
                string queryState = "Select Configuration_Values From T_Configuration Where Lower(Configuration_name) = Lcase('" + SqlText(ConfigUrationName) + "')";
                DataTable queryTable = PublicStore.SyBaseHelper.QueryOdbc(queryState).Tables[0];
                if (queryTable.Rows.Count > 0)
                {
                    config_Values = queryTable.Rows[0]["configuration_values"].ToString();
                }
            }
            catch
            { }
            return config_Values;
        }
        /// <summary>
        /// 更新收银POS本地参数
        /// </summary>
        /// <param name="ConfigUration_Name"></param>
        /// <param name="ConfigUration_Values"></param>
        /// <returns></returns>
        public static int UpdateLocalConfig(string ConfigUration_Name, string ConfigUration_Values)
        {
            // Uses local time in yyyy-MM-dd HH:mm:ss as the row date; the date is only used when
            // the row has to be inserted.
            return UpdateLocalConfig(ConfigUration_Name, ConfigUration_Values, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        /// <summary>
        /// 更新收银POS本地参数
        /// </summary>
        /// <param name="ConfigUration_Name"></param>
        /// <param name="ConfigUration_Values"></param>
        /// <param name="ConfigUration_Times"></param>
        /// <returns></returns>
        public static int UpdateLocalConfig(string ConfigUration_Name, string ConfigUration_Values, string ConfigUration_Times)
        {
            // Tries an update first and inserts only when no row was affected, which gives an
            // upsert keyed on the case-insensitive name. The result is the affected-row count of
            // whichever statement ran last. 0 means nothing was saved, which includes the case
            // where an exception was logged with the setting's name. The insert always passes 0 as
            // Configuration_ID and stores the name with the caller's casing.
            try
            {
                string Update_Sql = "Update T_Configuration Set Configuration_Values = '" + SqlText(ConfigUration_Values)
                    + "' Where Lower(Configuration_Name) = Lcase('" + SqlText(ConfigUration_Name) + "')";
                int rst_int = PublicStore.SyBaseHelper.ExecuteSqlTran(Update_Sql);
                if (rst_int == 0)
                {
                    Update_Sql = "Insert Into T_Configuration (Configuration_ID,Configuration_Date,Configuration_Name,"
                        + "Configuration_Values) Values (0,'" + SqlText(ConfigUration_Times)
                        + "','" + SqlText(ConfigUration_Name) + "','" + SqlText(ConfigUration_Values) + "')";
                    rst_int = PublicStore.SyBaseHelper.ExecuteSqlTran(Update_Sql);
                }
                return rst_int;
            }
            catch (Exception er)
            {
                LoggerHelper.WriteLogger("收银参数[" + ConfigUration_Name + "]保存失败。原因：" + er.Message);
                return 0;
            }
        }
        /// <summary>
        /// 语音播报
        /// </summary>
        /// <param name="textToSpeak"></param>
        public static void PosSpeechPlay(string textToSpeak)
        {
            // Reuses one synthesizer across calls. SpeakAsync queues the text and returns at once,
            // so calls made in quick succession are spoken one after another. Volume is set to
            // 100, the top of the synthesizer's 0 to 100 range, before each call. Any exception is
            // swallowed, so a failure to speak is silent.
            try
            {
                if (posSpeech == null)
                {
                    posSpeech = new SpeechSynthesizer();
                }
                posSpeech.Volume = 100;
                posSpeech.SpeakAsync(textToSpeak);
            }
            catch
            { }
        }
        /// <summary>
        /// 云平台IP，判断云平台ip访问自动切换。
        /// </summary>
        /// <param name="serverIP"></param>
        /// <returns></returns>
        public static string GetCloudServerIP(string serverIP)
        {
            // Keeps the given server unless it differs from the built-in default host and that
            // host's web API URL answers HttpHelper.UrlIsExist; in that case the default host is
            // returned. When the given server already is the default host, no probe is made.
            string cloudIP = serverIP;
            if (serverIP != "pos.cashier.example")
            {
                if (HttpHelper.UrlIsExist("http://pos.cashier.example:7198/webApi_publish"))
                {
                    cloudIP = "pos.cashier.example";
                }
            }
            return cloudIP;
        }
        /// <summary>
        /// 查询店铺信息
        /// </summary>
        /// <returns></returns>
        public static ConfigShopInfoModel QueryShopMessage()
        {
            // Selects the shop row for the current codes, with IsNull supplying defaults for empty
            // columns. The DataTable is serialized to JSON and deserialized into models, which
            // maps columns to properties by name; a column without a matching property is dropped.
            // No rows, or any error, returns a new empty model. Find returns null when no model
            // equals both codes, so callers can get null as well as an empty model.
            try
            {
                string queryState = @"Select IsNull(A.ServerpartShop_ID,0) As ServerpartShop_ID,
                        IsNull(A.Serverpart_ID,0) As Serverpart_ID,A.Serverpart_Name,
                        A.ServerpartCode,A.ShopCode,A.ShopName,
                        A.BusinessType,A.BusinessType_Name,
                        IsNull(A.Valid,1) As ServerpartShop_State,
                        IsNull(A.SaleAmount_Limit,300) As SaleAmount_Limit,
                        A.OwnerUnit_Name,IsNull(A.OwnerUnit_ID,0) As OwnerUnit_ID,
                        IsNull(A.UniformManage_Type,0) As UniformManage_Type,
                        IsNull(A.Revenue_UploadState,1) As Revenue_UploadState,
                        IsNull(A.Record_Discount,1) As Record_Discount,
                        IsNull(A.SaleCount_Limit,20) As SaleCount_Limit,
                        IsNull(A.Audit_UploadState,1) As Audit_UploadState,
                        IsNull(A.InSales_Type,0) As InSales_Type,
                        IsNull(A.StoreHouse_Type,0) As StoreHouse_Type
                    From T_ShopMessage A
                    Where ServerpartCode = '" + Code_ServerPart + "' And ShopCode = '" + Code_Shop + "'";
                DataTable queryTable = PublicStore.SyBaseHelper.QueryOdbc(queryState).Tables[0];
                if (queryTable.Rows.Count > 0)
                {
                    List<ConfigShopInfoModel> modelList = JsonConvert.DeserializeObject<List<ConfigShopInfoModel>>(JsonConvert.SerializeObject(queryTable));
                    return modelList.Find(p => p.ServerpartCode == Code_ServerPart && p.ShopCode == Code_Shop);
                }
                return new ConfigShopInfoModel();
            }
            catch
            {
                return new ConfigShopInfoModel();
            }
        }
        /// <summary>
        /// 查询收银员信息
        /// </summary>
        /// <param name="CashWorkerCode">顺序POS端登录收银员编码</param>
        /// <returns></returns>
        public static ConfigCashWorkerModel QueryCashWorker(string CashWorkerCode)
        {
            // Looks up an active worker (Valid = 1) in the current service area, comparing the
            // worker code case-insensitively; if several rows match, the first wins. A new empty
            // model is returned both when nothing matches and when the query fails, so callers
            // cannot tell the two apart.
            try
            {
                string queryState = @"Select SellWorker_ID,ServerpartCode,
                        SellWorkerCode,SellWorkerName,ProwerRight,ShopCode,
                        DownloadDate,Valid,Discount_Rate,SellWorkerPassWord
                    From T_SellWorker Where ServerpartCode = '" + Code_ServerPart + @"' And 
                        Upper(SellWorkerCode) = Upper('" + SqlText(CashWorkerCode) + "') And Valid = 1";
                DataTable queryTable = PublicStore.SyBaseHelper.QueryOdbc(queryState).Tables[0];
                if (queryTable.Rows.Count > 0)
                {
                    List<ConfigCashWorkerModel> modelList = JsonConvert.DeserializeObject<List<ConfigCashWorkerModel>>(JsonConvert.SerializeObject(queryTable));
                    return modelList[0];
                }
                return new ConfigCashWorkerModel();
            }
            catch
            {
                return new ConfigCashWorkerModel();
            }
        }
        /// <summary>
        /// 查询第三方移动支付配置
        /// </summary>
        /// <returns></returns>
        public static List<ConfigMobilePayModel> QueryMobilePayConfig()
        {
            // Loads every active payment configuration row, then keeps in memory only those whose
            // service-area and shop codes equal the current ones exactly. Returns an empty list
            // when none match and null when the query or the conversion throws, so callers have to
            // handle both.
            try
            {
                string queryState = @"Select ServerpartCode,ShopCode,MobilePayOperator,
                            MerchantCode,MerchantAppID,MerchantKey,MerchantPosCode,
                            MerchantShopCode,MobilePayOperatorURL
                        From T_MobilePayConfig
                        Where MobilePayConfig_State = 1";
                DataTable queryTable = PublicStore.SyBaseHelper.QueryOdbc(queryState).Tables[0];
                List<ConfigMobilePayModel> modelList = JsonConvert.DeserializeObject<List<ConfigMobilePayModel>>(JsonConvert.SerializeObject(queryTable));
                return modelList.FindAll(p => p.ServerpartCode == Code_ServerPart && p.ShopCode == Code_Shop);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Builds an identifier from the service-area, shop and machine codes, a millisecond
        /// timestamp, a two-digit per-millisecond counter and a trailing check digit. RandomDate
        /// remembers the last millisecond seen. A second call within the same millisecond gets
        /// counter 01, the next 02, and a call in a later millisecond resets the counter to 00.
        /// </summary>
        public static string CreateUniqueCode()
        {
            // The 17-digit yyyyMMddHHmmssfff text fits in a decimal, so two calls in the same
            // millisecond produce equal numbers.
            decimal Random_Date = decimal.Parse(DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            RandomNum = RandomDate == Random_Date ? RandomNum + 1 : 0;
            RandomDate = Random_Date;
            string createCode = Code_ServerPart + Code_Shop + Code_Machine + DateTime.Now.ToString("yyyyMMddHHmmssfff") + RandomNum.ToString().PadLeft(2, '0');
            int isu = 0;
            // Walks the code from its last character to its first. Characters at even indexes are
            // doubled and the digits of the product are summed; characters at odd indexes are
            // added unchanged. Example for 1234: index 3 adds 4, index 2 doubles 3 to 6, index 1
            // adds 2, index 0 doubles 1 to 2. The sum is 14, 14 % 10 is 4, the check digit is (10
            // - 4) % 10 = 6, and the result is 12346.
            for (int i = createCode.Length - 1; i >= 0; i--)
            {
                if (i % 2 == 0)
                {
                    int temp = (createCode[i] - '0') * 2;
                    // Adds the decimal digits of the doubled value one by one: 7 doubles to 14,
                    // which contributes 1 + 4 = 5.
                    while (temp > 0) { isu += temp % 10; temp /= 10; }
                }
                else
                {
                    isu += createCode[i] - '0';
                }
            }
            // The outer % 10 turns a remainder of 0 into check digit 0 instead of 10.
            isu %= 10; return createCode + ((10 - isu) % 10).ToString();
        }
        /// <summary>
        /// Returns the column's maximum plus one among rows matching whereSql; a maximum of 7 gives
        /// 8. An empty match gives a NULL maximum whose ToString is empty, so int.Parse throws and
        /// the result is 1; any other failure also returns 1. tableName, seqColumns and whereSql
        /// are placed into the statement as written, so they must be SQL fragments.
        /// </summary>
        public static int CreateNextSequence(string tableName, string seqColumns, string whereSql = "1=1")
        {
            try
            {
                return int.Parse(PublicStore.SyBaseHelper.QueryOdbc("SELECT MAX(" + seqColumns + ") FROM " + tableName + " WHERE " + whereSql).Tables[0].Rows[0][0].ToString()) + 1;
            }
            catch
            {
                return 1;
            }
        }
        /// <summary>
        /// 制小票号
        /// </summary>
        /// <returns></returns>
        public static string GetTicketCode()
        {
            // Produces the next five-digit ticket number for this machine today. It takes the
            // largest last-five-character suffix among today's tickets, adds one and left-pads
            // with zeros, so a highest suffix of 00041 gives 00042. With no tickets today, IsNull
            // yields 00000 and the result is 00001. A query failure or a non-numeric suffix also
            // gives 00001.
            try
            {
                // The day bounds are unquoted yyyyMMddHHmmss numbers, from today at 000000
                // inclusive to tomorrow at 000000 exclusive, so SellMaster_Date is compared as a
                // number in that format. MAX works on the five-character text, which orders the
                // same as the numbers because every suffix has the same width.
                string queryState = @"Select IsNull(Max(Right(Ticket_Code,5)),'00000') 
                    From T_YsSellMaster Where MachineCode='" + Code_Machine + @"' And 
                        SellMaster_Date >= " + DateTime.Today.ToString("yyyyMMddHHmmss") + @" And 
                        SellMaster_Date < " + DateTime.Today.AddDays(1).ToString("yyyyMMddHHmmss");
                DataTable queryTable = PublicStore.SyBaseHelper.QueryOdbc(queryState).Tables[0];
                if (queryTable.Rows.Count > 0)
                {
                    if (int.TryParse(queryTable.Rows[0][0].ToString(), out int intCode))
                    {
                        return (intCode + 1).ToString().PadLeft(5, '0');
                    }
                }
            }
            catch
            { }
            return "00001";
        }
        /// <summary>
        /// 最近同步时间
        /// </summary>
        /// <param name="tableName"></param>
        /// <param name="seqColumns"></param>
        /// <returns></returns>
        public static DateTime QueryDataVersion(string tableName, string seqColumns, string whereSql = "1=1")
        {
            // Returns the column's latest value parsed as a DateTime. When no rows match, the NULL
            // maximum becomes an empty string and fails to parse, so the result is
            // DateTime.MinValue, which sorts before any real timestamp; any other failure also
            // returns it. DateTime.Parse uses the current culture, so the column's text form must
            // be readable in that culture.
            try
            {
                return DateTime.Parse(PublicStore.SyBaseHelper.QueryOdbc("SELECT MAX(" + seqColumns + ") FROM " + tableName + " WHERE " + whereSql).Tables[0].Rows[0][0].ToString());
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// 电子称对象初始化
        /// </summary>
        /// <returns></returns>
        public static bool ScaleInitialize()
        {
            // Closes any previous scale port, creates a new one on Com_Scale, attaches the frame
            // parser and opens the port. If any of these steps throws, Count_Scale is set to -2
            // and false is returned. If only the old port's close fails, no new port is created.
            try
            {
                if (ScaleSerialClass != null)
                {
                    ScaleSerialClass.ClosePort();
                }
                ScaleSerialClass = new SerialPortHelper(LocalConfig.Com_Scale);
                ScaleSerialClass.DataReceived += delegate (object sender, SerialDataReceivedEventArgs e, byte[] bits)
                {
                    // BitConverter.ToString renders the bytes as hex pairs joined by '-', so
                    // splitting gives one two-character string per byte; frames shorter than seven
                    // bytes are ignored and change neither value below.
                    string[] bytes = BitConverter.ToString(bits).Split('-');
                    if (bytes.Length >= 7)
                    {
                        try
                        {
                            // Joins the second hex character of bytes 2 to 6 and divides the
                            // resulting number by 1000. Example: if those bytes render as 30 31 32
                            // 35 30, the characters are 0,1,2,5,0, giving 01250 / 1000 = 1.25. A
                            // hex letter in any of those positions makes decimal.Parse throw, and
                            // the catch sets Count_Scale to -1.
                            decimal weightValue = decimal.Parse(bytes[2].Substring(1) + bytes[3].Substring(1) + bytes[4].Substring(1) + bytes[5].Substring(1) + bytes[6].Substring(1)) / 1000;
                            if (LocalConfig.Count_Scale == 0 || LocalConfig.Count_Scale != weightValue)
                            {
                                LocalConfig.Count_Scale = weightValue;
                            }
                            // Updated only after a successful parse, so its age shows how long ago
                            // the last good frame arrived.
                            LocalConfig.Date_ScaleStateCheck = DateTime.Now;
                        }
                        catch
                        {
                            LocalConfig.Count_Scale = -1;
                        }
                    }
                };
                ScaleSerialClass.OpenPort();
                return true;
            }
            catch
            {
                LocalConfig.Count_Scale = -2;
                return false;
            }
        }
        /// <summary>
        /// 获取收银员权限
        /// </summary>
        /// <param name="authorityType"></param>
        /// <param name="prowerRight"></param>
        /// <returns></returns>
        public static int SellWorkerAuthority(AuthorityType authorityType, string prowerRight)
        {
            // Treats prowerRight as a string of digit flags indexed by the authority type's
            // numeric value. It returns 0 when the flag at that index is 1, and -1 when the flag
            // is anything else or the string is blank or too short. Example with 0101: value 1
            // gives 0, value 2 gives -1, and value 4 gives -1 because the length must be at least
            // value + 1 = 5.
            if (String.IsNullOrWhiteSpace(prowerRight)) { return -1; }
            if (prowerRight.Length < ((int)authorityType) + 1) { return -1; }
            if (int.TryParse(prowerRight.Substring((int)authorityType, 1), out int canManager))
            {
                if (canManager == 1) { return 0; }
            }
            return -1;
        }
        /// <summary>
        /// 获取管理权限
        /// </summary>
        /// <param name="serverPartCode"></param>
        /// <param name="sellWorkerCode"></param>
        /// <param name="SellWorkerPassword"></param>
        /// <param name="authorityType"></param>
        /// <returns></returns>
        public static int ManagerAuthority(string serverPartCode, string sellWorkerCode, string SellWorkerPassword, AuthorityType authorityType)
        {
            // Checks credentials and one permission in a single query. The row must match the
            // service area, the worker code (case-insensitive) and the password as given, and must
            // be valid. Result codes: 0 means the permission is granted; -1 means the login
            // matched but lacks it; -2 means no active worker matched those credentials; -3 means
            // the query failed.
            try
            {
                string querSQL = @"SELECT PROWERRIGHT FROM T_SELLWORKER 
                    WHERE SERVERPARTCODE = '" + SqlText(serverPartCode) + @"' AND 
                        UPPER(SELLWORKERCODE) = UPPER('" + SqlText(sellWorkerCode) + @"') AND 
                        SELLWORKERPASSWORD ='" + SqlText(SellWorkerPassword) + "' AND VALID = 1";
                DataTable queryTable = PublicStore.SyBaseHelper.QueryOdbc(querSQL).Tables[0];
                if (queryTable.Rows.Count > 0)
                {
                    return SellWorkerAuthority(authorityType, queryTable.Rows[0]["PROWERRIGHT"].ToString());
                }
                return -2;
            }
            catch
            {
                return -3;
            }
        }
        /// <summary>
        /// Fills an array of num values from Random.Next(minValue, maxValue), whose upper bound is
        /// exclusive, so maxValue itself never appears. The generator is seeded from a new Guid's
        /// hash, not from the clock. A negative num throws at the array allocation, and minValue
        /// greater than maxValue throws from Random.Next.
        /// </summary>
        public static int[] GetRandomNum(int num, int minValue, int maxValue)
        {
            Random ra = new Random(Guid.NewGuid().GetHashCode());
            int[] arrNum = new int[num];
            int tmp = 0;
            for (int i = 0; i <= num - 1; i++)
            {
                tmp = ra.Next(minValue, maxValue);
                arrNum[i] = GetNum(arrNum, tmp, minValue, maxValue, ra);
            }
            return arrNum;
        }
        /// <summary>
        /// Scans arrNum for tmp; on a match it draws a replacement from the same range and
        /// continues the scan from the next index, returning whatever value tmp holds at the end.
        /// </summary>
        private static int GetNum(int[] arrNum, int tmp, int minValue, int maxValue, Random ra)
        {
            for (int k = 0; k <= arrNum.Length - 1; k++)
            {
                if (arrNum[k] == tmp)
                {
                    tmp = ra.Next(minValue, maxValue);
                    GetNum(arrNum, tmp, minValue, maxValue, ra);
                }
            }
            return tmp;
        }
        /// <summary>
        /// 写入收银运行记录
        /// </summary>
        public static void YsPosRunLog()
        {
            // The first call in a process creates a GUID, keeps it in Guid_PosRunLog, and inserts
            // a run row stamped with the start time. Every later call updates that same row,
            // setting YsPosRunLog_State to 1 and SystemExit_Date to the current time, so the last
            // call's time is the one that remains. Times are written as unquoted yyyyMMddHHmmss
            // numbers, and any failure is swallowed.
            try
            {
                if (String.IsNullOrWhiteSpace(Guid_PosRunLog))
                {
                    // The "N" format gives 32 hex digits without hyphens, which is the key the
                    // update below looks for.
                    Guid_PosRunLog = Guid.NewGuid().ToString("N");
                    string insert_Sql = @"Insert Into T_YsPosRunLog (YsPosRunLog_Guid,SystemRun_Date) 
                        Values ('" + Guid_PosRunLog + "'," + DateTime.Now.ToString("yyyyMMddHHmmss") + ")";
                    PublicStore.SyBaseHelper.ExecuteSqlTran(insert_Sql);
                }
                else
                {
                    string update_Sql = @"Update T_YsPosRunLog Set YsPosRunLog_State = 1,
                            SystemExit_Date = " + DateTime.Now.ToString("yyyyMMddHHmmss") + @"                            
                        Where YsPosRunLog_Guid = '" + Guid_PosRunLog + "'";
                    PublicStore.SyBaseHelper.ExecuteSqlTran(update_Sql);
                }
            }
            catch
            { }
        }

        #endregion
    }
}
