/*
 * Turns this till's day-end revenue records into QR codes and shows them one at a time for
 * scanning and upload. On load the window asks how many days back to include. A background thread
 * then reads the unsent day-end rows, with their related rows, from the local database, packs each
 * into a signed URL and renders it as a bitmap, handing the result to the UI thread through the
 * dispatcher. F2 or the enter button steps through the codes; after the last one the collected
 * file names and day-end codes are marked as sent, so the next query leaves those records out.
 * Loading item sales repeats the generation and adds extra codes after each day-end code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static TouchCashier.Model.ScanDataModel;
using TouchCashier.Properties;
using TouchCashier.WorkUtils.Other;

namespace TouchCashier.ChildWindow.ScanUpload
{
    /// <summary>
    /// ScanDataUpload.xaml 的交互逻辑
    /// </summary>
    public partial class ScanDataUpload : Window
    {
        /// <summary>
        /// Single worker used for every QR generation; the IsAlive checks stop a second load from
        /// starting and keep the step button inactive while codes are still being built.
        /// </summary>
        Thread QRCodeThread { get; set; }

        /// <summary>
        /// Decides whether the tips text invites loading item sales; it starts from the shop's
        /// sales or storehouse type and is set to true once sales are loaded.
        /// </summary>
        private bool IsInventory { get; set; }
        /// <summary>
        /// Zero-based position in ScanIcons of the code currently shown.
        /// </summary>
        private int ScanIndex { get; set; }

        /// <summary>
        /// Number of days back to upload; left at zero, the load handler asks for it through the
        /// UploadDay dialog.
        /// </summary>
        public int UploadDays { get; set; } = 0;
        /// <summary>
        /// Rendered codes in display order, filled only on the UI thread by dispatcher callbacks
        /// queued from the worker.
        /// </summary>
        private List<ScanIcon> ScanIcons { get; set; } = new List<ScanIcon>();

        /// <summary>
        /// Upload file names derived from each day-end end time; on completion the matching
        /// T_DataFileUpload rows get state 9.
        /// </summary>
        private List<string> ZipFileNames { get; set; } = new List<string>();
        /// <summary>
        /// Day-end codes packed into the shown codes; on completion their T_Endaccount_New rows get
        /// Transfer_State 1, which the query in CreateEndaccountData excludes.
        /// </summary>
        private List<string> EndaccountCodes { get; set; } = new List<string>();

        public ScanDataUpload()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // When InSales_Type or StoreHouse_Type equals 1, the load sales button is hidden from
            // the start.
            IsInventory = WorkUtils.LocalConfig.ShopInfo.InSales_Type == 1 || WorkUtils.LocalConfig.ShopInfo.StoreHouse_Type == 1;
            if (IsInventory)
            {
                btnLoadSale.Visibility = Visibility.Hidden;
            }

            //设置日结营收标题
            tbOwnerUnitName.Text = WorkUtils.LocalConfig.ShopInfo.OwnerUnit_Name;
            // The owner unit id, formatted with no decimals, is parsed as an enum name or number;
            // if parsing fails, ounName keeps the enum's default value.
            Enum.TryParse(WorkUtils.LocalConfig.ShopInfo.OwnerUnit_ID.ToString("F0"), out Enumeration.OwnerUnitName ounName);
            if (ounName == Enumeration.OwnerUnitName.stig)
            {
                imgOwnerLogo.Visibility = Visibility.Hidden;
            }
            else
            {
                imgOwnerLogo.Source = new BitmapImage(new Uri(OwnerLogoHelper.LogoNoNameByLogin(ounName), UriKind.Relative));
            }

            // A nonzero UploadDays means the caller set the range before showing the window, so no
            // dialog is shown.
            if (UploadDays == 0)
            {
                UploadDay uploadDay = new UploadDay
                {
                    Owner = this
                };
                uploadDay.ShowDialog();
                if (uploadDay.DialogResult != true)
                {
                    Close();
                }
                UploadDays = uploadDay.UpLoadDays;
            }

            // The worker copies UploadDays when it starts, so the value must be final before this
            // point.
            if (QRCodeThread == null || QRCodeThread.IsAlive == false)
            {
                QRCodeThread = new Thread(() => {
                    //生成二维码
                    int uploadDay = UploadDays;
                    // Runs the whole generation synchronously on the worker; the notice below is
                    // queued only after it returns, so it appears once the codes are ready.
                    CreateQRCode(WorkUtils.LocalConfig.Code_ServerPart, WorkUtils.LocalConfig.Code_Shop, WorkUtils.LocalConfig.Code_Machine, uploadDay, IsInventory);

                    //提示消息
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        GridMessage.Visibility = Visibility.Visible;

                        // Fades the notice in from opacity 0 to 1 over 0.2 seconds.
                        DoubleAnimationUsingKeyFrames d_uk_animation = new DoubleAnimationUsingKeyFrames();
                        d_uk_animation.KeyFrames.Add(new SplineDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))));
                        d_uk_animation.KeyFrames.Add(new SplineDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.2))));
                        GridMessage.BeginAnimation(Grid.OpacityProperty, d_uk_animation);

                        // FillBehavior Stop drops the animated text once the last frame ends, and
                        // the Completed handler then hides the notice.
                        StringAnimationUsingKeyFrames s_uk_animation = new StringAnimationUsingKeyFrames()
                        {
                            FillBehavior = FillBehavior.Stop
                        };
                        // Countdown frames: i runs 4, 3, 2, 1, giving texts ending in 3s, 2s, 1s
                        // and 0s at 0, 1, 2 and 3 seconds.
                        for (int i = 3 + 1; i >= 1; i--)
                        {
                            s_uk_animation.KeyFrames.Add(new DiscreteStringKeyFrame
                            {
                                Value = $"单个二维码仅需扫描一次，请勿重复扫码上传！（{i - 1}s）",
                                KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(3 + 1 - i))
                            });
                        }
                        s_uk_animation.Completed += (s, agrs) => {
                            GridMessage.Visibility = Visibility.Hidden;
                        };
                        tbMessage.BeginAnimation(TextBlock.TextProperty, s_uk_animation);
                    }));
                })
                {
                    // Background thread, so a generation still running does not keep the process
                    // alive after the window closes.
                    IsBackground = true
                };
                QRCodeThread.Start();
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Keyboard shortcuts mirror the buttons; F1 acts only while the load sales button is
            // visible.
            switch (e.Key)
            {
                case Key.Escape:
                    ButtonClose_Click(btnReturn, null);
                    break;
                case Key.F1:
                    if (btnLoadSale.Visibility == Visibility.Visible)
                    {
                        ButtonLoadSale_Click(btnLoadSale, null);
                    }
                    break;
                case Key.F2:
                    ButtonEnter_Click(btnEnter, null);
                    break;
            }
            // Alt+Escape arrives as a system key; marking it handled stops further processing of
            // that key.
            if (e.SystemKey == Key.Escape)
                e.Handled = true;
        }

        private void ButtonLoadSale_Click(object sender, RoutedEventArgs e)
        {
            //加载商品销售数据
            if (QRCodeThread == null || QRCodeThread.IsAlive == false)
            {
                QRCodeThread = new Thread(() => {
                    //生成二维码
                    int uploadDay = UploadDays;
                    // The clearing is queued before any icon additions from CreateQRCode.
                    // Dispatcher operations of equal priority run in queue order, so the old codes
                    // are gone before the new ones arrive.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        lbQRcodeEnd.Items.Clear();
                        lbQRcodeSale.Items.Clear();
                        ScanIcons.Clear();
                    }));
                    //生成QRCode
                    IsInventory = true;
                    // Rebuilds the day-end codes as well, with createSaleData true, so each
                    // day-end code is followed by its sales codes.
                    CreateQRCode(WorkUtils.LocalConfig.Code_ServerPart, WorkUtils.LocalConfig.Code_Shop, WorkUtils.LocalConfig.Code_Machine, uploadDay, true);
                })
                {
                    IsBackground = true
                };
                // The button is hidden at once, so sales can be loaded only once per window.
                QRCodeThread.Start();
                (sender as Button).Visibility = Visibility.Hidden;
            }
            else
            {
                // A reload is refused while a generation is still running.
                MessageWarningMain messageWarning = new MessageWarningMain(false, "当前加载未完成不能重新加载!")
                {
                    Owner = this
                };
                messageWarning.ShowDialog();
            }
        }

        private void ButtonEnter_Click(object sender, RoutedEventArgs e)
        {
            // Nothing to step through while the worker is still building codes or when no day-end
            // was found.
            if ((QRCodeThread != null && QRCodeThread.IsAlive) || ScanIcons.Count == 0)
            {
                return;
            }
            // Not yet on the last code: after confirmation the next code replaces the current one.
            // Example: with 3 codes and ScanIndex 1, confirming moves to index 2 and the tips read
            // 3/3.
            if (ScanIcons.Count > 0 && ScanIndex < ScanIcons.Count - 1)
            {
                MessageWarningMain messageWarning = new MessageWarningMain(true, "确认当前二维码已扫描上传，继续扫描下一个？")
                {
                    Owner = this
                };
                messageWarning.ShowDialog();
                if (messageWarning.DialogResult == true)
                {
                    ScanIndex += 1;
                    lbQRcodeEnd.Items.Clear();
                    lbQRcodeEnd.Items.Add(ScanIcons[ScanIndex]);
                    tbTips.Text = $"本次共需扫描【{ScanIcons.Count}】个二维码，请逐个扫描上传。"
                                + $"【{ScanIndex + 1}/{ScanIcons.Count}】。{(IsInventory ? "" : "如需上传单品，请点击【加载单品】")}";
                }
                // The label shows whether the next press finishes; when ScanIndex + 1 equals the
                // count, the current code is the last.
                if (ScanIndex + 1 == ScanIcons.Count)
                {
                    (sender as Button).Content = $" 扫描完成退出[F2] ";
                }
                else
                {
                    (sender as Button).Content = $" 扫描下一个[F2] ";
                }
            }
            else
            {
                // Last code reached: after confirmation the status updates are written and the
                // window closes; declining leaves everything unchanged.
                MessageWarningMain messageWarning = new MessageWarningMain(true, "日结营收扫码上传完成，按确认键返回！")
                {
                    Owner = this
                };
                messageWarning.ShowDialog();
                if (messageWarning.DialogResult == true)
                {
                    // File names go through SqlText so quotes are escaped before being embedded in
                    // the statement.
                    for (int i = 0; i < ZipFileNames.Count; i++)
                    {
                        WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran($@"Update T_DataFileUpload Set DataFileUpload_State = 9 
                            Where DataFileUpload_Name = '{SqlText(ZipFileNames[i])}'");
                    }
                    // Once Transfer_State is 1, CreateEndaccountData no longer selects these
                    // day-ends on later runs.
                    for (int i = 0; i < EndaccountCodes.Count; i++)
                    {
                        WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran($@"Update T_Endaccount_New Set Transfer_State = 1 
                            Where Endaccount_Code = '{SqlText(EndaccountCodes[i])}'");
                    }
                    Close();
                }
            }
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            // Leaving by button or Escape always asks first, and nothing is written to the
            // database on this path.
            MessageWarningMain messageWarning = new MessageWarningMain(true, "确认退出日结营收扫码上传？")
            {
                Owner = this
            };
            messageWarning.ShowDialog();
            if (messageWarning.DialogResult == true)
            {
                // DialogResult false tells the opener that the upload was left unfinished.
                DialogResult = false;
                Close();
            }
        }

        private void CreateQRCode(string serverPartCode, string shopCode, string machineCode, int uploadDay, bool createSaleData = false)
        {
            // Runs on the worker thread; every step below that touches controls goes through
            // Dispatcher.BeginInvoke.
            List<EndaccountData> EndaccountDataList = CreateEndaccountData(serverPartCode, shopCode, machineCode, uploadDay);
            int i = 0;
            try
            {
                // With no day-end rows, no code is shown and only the progress panel is hidden.
                if (EndaccountDataList != null && EndaccountDataList.Count > 0)
                {
                    // Reset on each run so a reload records only the current file names.
                    ZipFileNames = new List<string>();
                    foreach (EndaccountData endaccountData in EndaccountDataList)
                    {
                        // Progress is reported before each record: with 4 records it reads 25, 50,
                        // 75 and then 100.
                        WaitMessage(Visibility.Visible, "正在加载二维码列表请稍侯.....", (i + 1) * 100d / EndaccountDataList.Count);
                        string zipRealName = "EndAccount";
                        // The name joins the three codes and the end time as yyyyMMddHHmmss, then
                        // adds _EndAccount.zip.
                        string fileBase = $"{serverPartCode}{shopCode}{machineCode}{endaccountData.DataEndDate.Value:yyyyMMddHHmmss}";
                        string zipFileName = $"{fileBase}_{zipRealName}.zip";
                        ZipFileNames.Add(zipFileName);
                        //生成日结营收二维码
                        string endAccountQRCodeContent1 = $"p={WorkUtils.LocalConfig.ShopInfo.OwnerUnit_ID.ToString("F0")}"
                            + $"&a={endaccountData.EndAccountDataString}&b={endaccountData.PersonDataString}&c={endaccountData.InspectionDataString}&d={endaccountData.DifferenceDataString}";
                        // The URL base comes from the EndAccountURL config key, with a built-in
                        // default, and type=1 marks a day-end code. The sign covers only the p, a,
                        // b, c and d part, so the v parameter appended next is not included in it.
                        string endAccountQRCodeContent2 = $"{WorkUtils.LocalConfig.GetLocalConfig("EndAccountURL", "http://scan.example/Scan/judge.html")}?type=1&{endAccountQRCodeContent1}&sign={CreateMD5(endAccountQRCodeContent1)}";
                        endAccountQRCodeContent2 += $"&v={System.Windows.Forms.Application.ProductVersion}";
                        // Renders a 420 by 420 pixel QR code from UTF-8 text with no ECI segment.
                        var endAccountQRCode = new ZXing.BarcodeWriter
                        {
                            Format = ZXing.BarcodeFormat.QR_CODE,
                            Options = new ZXing.QrCode.QrCodeEncodingOptions
                            {
                                DisableECI = true,//设置内容编码
                                CharacterSet = "UTF-8",  //设置字符编码
                                Width = 420,
                                Height = 420
                            }
                        };
                        System.Drawing.Bitmap bitmap = endAccountQRCode.Write(endAccountQRCodeContent2);
                        string endTime = endaccountData.DataEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                        i++;
                        // The bitmap and time are handed to the UI thread, where the icon is
                        // created and appended; icons keep the order in which their operations
                        // were queued.
                        Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                            ScanIcon scanIcon = new ScanIcon(endTime, "日结", bitmap)
                            {
                                Height = 480,
                                Width = 480,
                                Padding = new Thickness(-1)
                            };
                            ScanIcons.Add(scanIcon);
                        }));

                        // Sales codes follow their own day-end code in ScanIcons, one for each
                        // chunk produced by CreateSaleData.
                        if (createSaleData && endaccountData.CommoditySaleDataList != null &&  endaccountData.CommoditySaleDataList.Count > 0)
                        {
                            for (int j = 0; j < endaccountData.CommoditySaleDataList.Count; j++)
                            {
                                // Chunk position and total; for example, the second of three
                                // chunks gives 2-3.
                                string dataIndex = $"{endaccountData.CommoditySaleDataList[j].DataIndex}-{endaccountData.CommoditySaleDataList.Count}";
                                //生成商品销售二维码
                                string commoditySaleQRCodeContent1 = $"p={WorkUtils.LocalConfig.ShopInfo.OwnerUnit_ID.ToString("F0")}"
                                    + $"&s={endaccountData.CommoditySaleDataList[j].CommoditySaleDataString}&i={dataIndex}";
                                // Same layout as the day-end URL, but taken from the
                                // CommoditySaleURL key with type=2 and signed over the p, s and i
                                // part.
                                string commoditySaleQRCodeContent2 = $"{WorkUtils.LocalConfig.GetLocalConfig("CommoditySaleURL", "http://scan.example/Scan/judge.html")}?type=2&{commoditySaleQRCodeContent1}&sign={CreateMD5(commoditySaleQRCodeContent1)}";
                                commoditySaleQRCodeContent2 += $"&v={System.Windows.Forms.Application.ProductVersion}";
                                var commoditySaleQRCode = new ZXing.BarcodeWriter
                                {
                                    Format = ZXing.BarcodeFormat.QR_CODE,
                                    Options = new ZXing.QrCode.QrCodeEncodingOptions
                                    {
                                        DisableECI = true,//设置内容编码
                                        CharacterSet = "UTF-8",  //设置字符编码
                                        Width = 420,
                                        Height = 420
                                    }
                                };
                                System.Drawing.Bitmap bitmap_Sale = commoditySaleQRCode.Write(commoditySaleQRCodeContent2);
                                string saleTime = endaccountData.CommoditySaleDataList[j].DataEndDate.Value.ToString("yyyy-MM-dd HH:mm:ss");
                                Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                                    ScanIcon scanIcon = new ScanIcon(saleTime, "单品", bitmap_Sale)
                                    {
                                        Height = 480,
                                        Width = 480,
                                        Padding = new Thickness(-1)
                                    };
                                    ScanIcons.Add(scanIcon);
                                }));
                            }
                        }
                    }

                    // Queued after all icon additions, so ScanIcons is complete when the first
                    // code is displayed and the counter starts at 1.
                    Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                        lbQRcodeEnd.Items.Clear();
                        lbQRcodeEnd.Items.Add(ScanIcons[0]);
                        ScanIndex = 0;
                        tbTips.Text = $"本次共需扫描【{ScanIcons.Count}】个二维码，请逐个扫描上传。"
                                    + $"【{ScanIndex + 1}/{ScanIcons.Count}】。{(createSaleData ? "" : "如需上传单品，请点击【加载单品】")}";
                    }));
                }
            }
            catch (Exception ex)
            {
                // A failure while building codes is logged. Icons already queued are still added,
                // but the first-code display is not queued.
                WorkUtils.PublicStore.LoggerHelper.WriteLogger("扫码上传二维码生成失败：" + ex.Message);
            }
            // Runs after success, after a logged failure, or when nothing was found, so the
            // progress panel is hidden in each of these cases.
            WaitMessage(Visibility.Collapsed);
        }

        /// <summary>
        /// 数据加载
        /// </summary>
        /// <param name="pbVisibility">进度条显示/隐藏</param>
        /// <param name="message">显示消息</param>
        /// <param name="pbValue">进度条值 0-100</param>
        private void WaitMessage(Visibility pbVisibility, string message = "", double pbValue = 0)
        {
            // Callable from any thread, because the update is queued to the dispatcher rather than
            // applied to controls directly.
            Dispatcher.BeginInvoke(DispatcherPriority.Normal, new ThreadStart(() => {
                GridWaitMessage.Visibility = pbVisibility;
                txtMessage.Text = message;
                pbLoad.Value = pbValue;
            }));
        }

        private List<EndaccountData> CreateEndaccountData(string serverPartCode, string shopCode, string machineCode, int uploadDay)
        {
            // The query takes this till's rows of types 1, 2, 5 and 6 that are not yet marked
            // transferred and whose ENDDATE falls after midnight uploadDay days before today. For
            // example, uploadDay 3 run on the 10th takes rows after 00:00 on the 7th. Rows come
            // oldest first.
            List<EndaccountData> EndaccountDataList = new List<EndaccountData>();
            //组合日结营收数据，按日结档分组
            DataTable dt_EndaccountTable = WorkUtils.PublicStore.SyBaseHelper.QueryOdbc($@"SELECT A.ENDACCOUNT_ID,A.STARTDATE,A.ENDDATE,A.SERVERPARTCODE,
                    A.SHOPCODE,A.MACHINECODE,A.ENDPERSON_CODE,A.TICKET_COUNT,
                    A.TOTAL_COUNT,A.TOTAL_AMOUNT,A.TOTAL_OFFAMOUNT,A.CASHPAY,
                    A.BANKPAY,0 AS TICKETBILL,A.MEMBERPAY,A.COUPONPAY,0 AS OTHERPAY,
                    A.CONTRIBUTION_AMOUNT,A.ENDACCOUNT_TYPE,A.PAYMENT_DETAILS,A.ENDACCOUNT_CODE
                FROM T_ENDACCOUNT_NEW A 
                WHERE A.SERVERPARTCODE = '{SqlText(serverPartCode)}' AND A.SHOPCODE = '{SqlText(shopCode)}' AND 
                    A.MACHINECODE = '{SqlText(machineCode)}' AND ISNULL(TRANSFER_STATE,0) <> 1 AND 
                    A.ENDACCOUNT_TYPE IN (1,2,5,6) AND A.ENDDATE > DATETIME('{DateTime.Today.AddDays(uploadDay * -1).ToString("yyyy/MM/dd HH:mm:ss")}')
                ORDER BY A.ENDDATE ASC").Tables[0];
            // Only type 1 rows form groups, keyed by server part, shop, machine and start date;
            // rows of other types join a day-end only when their STARTDATE equals its own.
            var EndaccountDataGroup = (from t in dt_EndaccountTable.AsEnumerable()
                                       where t.Field<decimal>("ENDACCOUNT_TYPE") == 1//只打印日结
                                       group t by new { t1 = t.Field<string>("SERVERPARTCODE"), t2 = t.Field<string>("SHOPCODE"), t3 = t.Field<string>("MACHINECODE"), t4 = t.Field<DateTime>("STARTDATE") }
                            into m
                                       select new { SERVERPARTCODE = m.Key.t1, SHOPCODE = m.Key.t2, MACHINECODE = m.Key.t3, STARTDATE = m.Key.t4 });
            // EndaccountCodes is replaced only when at least one day-end exists; with none, it
            // keeps its previous contents.
            if (EndaccountDataGroup.Count() > 0)
            {
                EndaccountCodes = new List<string>();
                EndaccountDataGroup.ToList().ForEach(p => {
                    EndaccountData endaccountData = new EndaccountData();
                    // Pulls every fetched row, of any type, that has the group's key values.
                    DataRow[] drArr = dt_EndaccountTable.Select($@" SERVERPARTCODE = '{p.SERVERPARTCODE}' AND SHOPCODE = '{p.SHOPCODE}' AND " 
                                                    + string.Format(@" MACHINECODE = '{0}' AND STARTDATE = '{1}' ", p.MACHINECODE, p.STARTDATE));
                    int index = 0;
                    endaccountData.DataIndex = ++index;
                    foreach (DataRow dr in drArr)
                    {
                        // Each row becomes one pipe-separated string in SELECT order, without
                        // PAYMENT_DETAILS and ENDACCOUNT_CODE: 19 fields from the 21 selected
                        // columns. Dates become yyyyMMddHHmmss and other values have ".00"
                        // removed, so 120.00 becomes 120.
                        string endaccountDataString = "";
                        for (int i = 0; i < dt_EndaccountTable.Columns.Count; i++)
                        {
                            if (dt_EndaccountTable.Columns[i].ColumnName != "TICKETBILL" && dt_EndaccountTable.Columns[i].ColumnName != "OTHERPAY" && dt_EndaccountTable.Columns[i].ColumnName != "PAYMENT_DETAILS"  && dt_EndaccountTable.Columns[i].ColumnName != "ENDACCOUNT_CODE")
                            {
                                endaccountDataString += (endaccountDataString == "" ? "" : "|")
                                + (dt_EndaccountTable.Columns[i].DataType.ToString() == "System.DateTime" ? Convert.ToDateTime(dr[i]).ToString("yyyyMMddHHmmss") : dr[i].ToString().Replace(".00", ""));
                            }
                            else
                            {
                                // PAYMENT_DETAILS is read as comma-separated KEY:VALUE pairs, with
                                // keys compared ignoring case. Pieces without a colon are skipped,
                                // and a key repeated within one value makes Add throw.
                                string[] payDetail = dr["PAYMENT_DETAILS"].ToString().Split(',');
                                Dictionary<string, string> paymentDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                                for (int j = 0; j < payDetail.Length; j++)
                                {
                                    if (payDetail[j].Split(':').Length > 1)
                                    {
                                        paymentDictionary.Add(payDetail[j].Split(':')[0], payDetail[j].Split(':')[1]);
                                    }
                                }
                                switch (dt_EndaccountTable.Columns[i].ColumnName)
                                {
                                    case "TICKETBILL":
                                        // The TICKETBILL slot carries the WECHATPAY amount, or 0
                                        // when that key is absent.
                                        if (paymentDictionary.ContainsKey("WECHATPAY"))
                                        {
                                            endaccountDataString += "|" + paymentDictionary["WECHATPAY"].Replace(".00", "");
                                        }
                                        else
                                        {
                                            endaccountDataString += "|0";
                                        }
                                        break;
                                    case "OTHERPAY":
                                        // The OTHERPAY slot is UNIONPAY plus ALIPAY, skipping
                                        // amounts that fail to parse. Example:
                                        // "WECHATPAY:12.00,ALIPAY:3.50,UNIONPAY:1" yields 12 for
                                        // TICKETBILL and 4.50 here.
                                        decimal otherPay = 0;
                                        if (paymentDictionary.ContainsKey("UNIONPAY"))
                                        {
                                            if (decimal.TryParse(paymentDictionary["UNIONPAY"], out decimal unionPay))
                                            {
                                                otherPay += unionPay;
                                            }
                                        }
                                        if (paymentDictionary.ContainsKey("ALIPAY"))
                                        {
                                            if (decimal.TryParse(paymentDictionary["ALIPAY"], out decimal aliPay))
                                            {
                                                otherPay += aliPay;
                                            }
                                        }
                                        endaccountDataString += "|" + otherPay.ToString("F2").Replace(".00", "");
                                        break;
                                    // These columns add nothing to the string.
                                    case "ENDACCOUNT_CODE":
                                        break;
                                    case "PAYMENT_DETAILS":
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                        // Rows are routed by type. Type 1 supplies the main string and dates and
                        // triggers the cashier and sales lookups. Types 5 and 6 accumulate,
                        // comma-separated, into InspectionDataString and DifferenceDataString.
                        // Type 2 rows fall to the default case and add nothing.
                        switch (dr["ENDACCOUNT_TYPE"].ToString())
                        {
                            case "1"://日结
                                endaccountData.EndAccountDataString = endaccountDataString;
                                endaccountData.DataStartDate = (DateTime)dr["STARTDATE"];
                                endaccountData.DataEndDate = (DateTime)dr["ENDDATE"];
                                // Cashier and sales data are read per day-end code, with one query
                                // each.
                                endaccountData.PersonDataString = CreatePersonData(serverPartCode, shopCode, machineCode, dr["ENDACCOUNT_CODE"].ToString());
                                endaccountData.CommoditySaleDataList = CreateSaleData(dr["ENDACCOUNT_CODE"].ToString());
                                // Recorded here so ButtonEnter_Click marks exactly these day-ends
                                // as transferred.
                                EndaccountCodes.Add(dr["ENDACCOUNT_CODE"].ToString());
                                break;
                            case "5"://结账
                                endaccountData.InspectionDataString = endaccountData.InspectionDataString + (string.IsNullOrWhiteSpace(endaccountData.InspectionDataString) ? "" : ",") + endaccountDataString;
                                break;
                            case "6"://暂存
                                endaccountData.DifferenceDataString = endaccountData.DifferenceDataString + (string.IsNullOrWhiteSpace(endaccountData.DifferenceDataString)? "" : ",") + endaccountDataString;
                                break;
                            default:
                                break;
                        }
                    }
                    EndaccountDataList.Add(endaccountData);
                });
            }
            // List order follows the first appearance of each group in the ENDDATE-ascending rows.
            return EndaccountDataList;
        }

        /// <summary>
        /// 人员结账数据生成
        /// </summary>
        /// <param name="serverPartCode"></param>
        /// <param name="shopCode"></param>
        /// <param name="machineCode"></param>
        /// <param name="endaccountCode"></param>
        /// <returns></returns>
        private string CreatePersonData(string serverPartCode, string shopCode, string machineCode, string endaccountCode)
        {
            // The result holds one entry per T_PERSONSELL_NEW row of the day-end, ordered by
            // PERSONSELL_ID and joined with commas; it is empty when there are no such rows.
            string personDataString = "";
            DataTable dt_PersonTable = WorkUtils.PublicStore.SyBaseHelper.QueryOdbc($@"SELECT A.PERSONSELL_ID,A.SERVERPARTCODE,A.SHOPCODE,A.MACHINECODE,
                    A.STARTDATE,A.ENDDATE,A.SELLWORKER_CODE,A.TICKET_COUNT,A.TOTAL_COUNT,
                    A.TOTAL_AMOUNT,A.TOTAL_OFFAMOUNT,A.CASHPAY,0 AS TICKETBILL,A.BANKPAY,
                    A.MEMBERPAY,A.COUPONPAY,0 AS OTHERPAY,A.CONTRIBUTION_AMOUNT,
                    A.SELLWORKER_CODE AS ENDPERSONCODE,A.PAYMENT_DETAILS 
                FROM T_PERSONSELL_NEW A
                WHERE A.SERVERPARTCODE = '{SqlText(serverPartCode)}' AND A.SHOPCODE = '{SqlText(shopCode)}' AND 
                    A.MACHINECODE = '{SqlText(machineCode)}' AND A.ENDACCOUNT_CODE = '{SqlText(endaccountCode)}' 
                ORDER BY A.PERSONSELL_ID ASC").Tables[0];
            // Each row yields 19 fields in SELECT order, without PAYMENT_DETAILS. Here TICKETBILL
            // sits before BANKPAY, whereas in the day-end string it follows BANKPAY, so the two
            // layouts differ in position.
            foreach (DataRow dr in dt_PersonTable.Rows)
            {
                string personDataString_Detail = "";
                for (int i = 0; i < dt_PersonTable.Columns.Count; i++)
                {
                    if (dt_PersonTable.Columns[i].ColumnName != "TICKETBILL" && dt_PersonTable.Columns[i].ColumnName != "OTHERPAY" && dt_PersonTable.Columns[i].ColumnName != "PAYMENT_DETAILS")
                    {
                        personDataString_Detail += (personDataString_Detail == "" ? "" : "|")
                        + (dt_PersonTable.Columns[i].DataType.ToString() == "System.DateTime" ? Convert.ToDateTime(dr[i]).ToString("yyyyMMddHHmmss") : dr[i].ToString().Replace(".00", ""));
                    }
                    else
                    {
                        // Same KEY:VALUE parsing and the same WECHATPAY and UNIONPAY plus ALIPAY
                        // mapping as in CreateEndaccountData.
                        string[] payDetail = dr["PAYMENT_DETAILS"].ToString().Split(',');
                        Dictionary<string, string> paymentDictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                        for (int j = 0; j < payDetail.Length; j++)
                        {
                            if (payDetail[j].Split(':').Length > 1)
                            {
                                paymentDictionary.Add(payDetail[j].Split(':')[0], payDetail[j].Split(':')[1]);
                            }
                        }
                        switch (dt_PersonTable.Columns[i].ColumnName)
                        {
                            case "TICKETBILL":
                                if (paymentDictionary.ContainsKey("WECHATPAY"))
                                {
                                    personDataString_Detail += "|" + paymentDictionary["WECHATPAY"].Replace(".00", "");
                                }
                                else
                                {
                                    personDataString_Detail += "|0";
                                }
                                break;
                            case "OTHERPAY":
                                decimal otherPay = 0;
                                if (paymentDictionary.ContainsKey("UNIONPAY"))
                                {
                                    if (decimal.TryParse(paymentDictionary["UNIONPAY"], out decimal unionPay))
                                    {
                                        otherPay += unionPay;
                                    }
                                }
                                if (paymentDictionary.ContainsKey("ALIPAY"))
                                {
                                    if (decimal.TryParse(paymentDictionary["ALIPAY"], out decimal aliPay))
                                    {
                                        otherPay += aliPay;
                                    }
                                }
                                personDataString_Detail += "|" + otherPay.ToString("F2").Replace(".00", "");
                                break;
                            case "PAYMENT_DETAILS":
                                break;
                            default:
                                break;
                        }
                    }
                }
                // Rows that yield an empty string are skipped, so no empty entry appears between
                // commas.
                if (!string.IsNullOrWhiteSpace(personDataString_Detail))
                {
                    personDataString = personDataString + (personDataString == "" ? "" : ",") + personDataString_Detail;
                }
            }

            return personDataString;
        }

        /// <summary>
        /// 商品销售数据生成
        /// </summary>
        /// <param name="endaccountCode"></param>
        /// <returns></returns>
        private List<CommoditySaleData> CreateSaleData(string endaccountCode)
        {
            // Returns an empty list when the day-end has no sales rows, and CreateQRCode then
            // makes no sales code for it.
            List<CommoditySaleData> CommoditySaleDataList = new List<CommoditySaleData>();
            // Joins sales to their day-end to get the header values, and sums count and amount per
            // commodity symbol, ordered by symbol.
            DataTable dt_CommoditySaleTable = WorkUtils.PublicStore.SyBaseHelper.QueryOdbc($@"Select B.ServerpartCode,B.ShopCode,B.MachineCode,
                    B.StartDate,B.EndDate,A.Commodity_Symbol,
                    Sum(A.Total_Count) As Total_Count,
                    Sum(A.Total_Amount) As Total_Amount 
                From T_CommoditySale_New A,T_EndAccount_New B
                Where A.EndAccount_Code = B.EndAccount_Code And 
                    B.EndAccount_Code = '{SqlText(endaccountCode)}'
                Group By B.ServerpartCode,B.ShopCode,B.MachineCode,
                    B.StartDate,B.EndDate,A.Commodity_Symbol
                Order By A.Commodity_Symbol").Tables[0];
            if (dt_CommoditySaleTable != null && dt_CommoditySaleTable.Rows.Count > 0)
            {
                string commoditySaleDataString = "";
                for (int i = 0; i < dt_CommoditySaleTable.Rows.Count; i++)
                {
                    // Each commodity becomes symbol^count^amount, with entries separated by
                    // commas.
                    commoditySaleDataString += (string.IsNullOrWhiteSpace(commoditySaleDataString) ? "" : ",")
                        + dt_CommoditySaleTable.Rows[i]["Commodity_Symbol"].ToString() + "^"
                        + dt_CommoditySaleTable.Rows[i]["Total_Count"].ToString().Replace(".00", "") + "^"
                        + dt_CommoditySaleTable.Rows[i]["Total_Amount"].ToString().Replace(".00", "");
                    // A chunk closes once its text passes 500 characters, so it can exceed 500 by
                    // up to one entry; it also closes at the last row. Example: 30-character
                    // entries reach 495 after 16 and 526 after 17, so each chunk holds 17 entries.
                    if (commoditySaleDataString.Length > 500 || i + 1 == dt_CommoditySaleTable.Rows.Count)
                    {
                        // DataIndex counts chunks from 1. Each chunk carries the header
                        // server|shop|machine|start|end, taken from the current row, before its
                        // entries.
                        CommoditySaleData commoditySaleData = new CommoditySaleData
                        {
                            DataIndex = CommoditySaleDataList.Count + 1,
                            DataStartDate = (DateTime)dt_CommoditySaleTable.Rows[i]["StartDate"],
                            DataEndDate = (DateTime)dt_CommoditySaleTable.Rows[i]["EndDate"],
                            CommoditySaleDataString = dt_CommoditySaleTable.Rows[i]["ServerpartCode"].ToString() + "|" +
                                dt_CommoditySaleTable.Rows[i]["ShopCode"].ToString() + "|" +
                                dt_CommoditySaleTable.Rows[i]["MachineCode"].ToString() + "|" +
                                ((DateTime)dt_CommoditySaleTable.Rows[i]["StartDate"]).ToString("yyyyMMddHHmmss") + "|" +
                                ((DateTime)dt_CommoditySaleTable.Rows[i]["EndDate"]).ToString("yyyyMMddHHmmss") + "|" +
                                commoditySaleDataString
                        };
                        CommoditySaleDataList.Add(commoditySaleData);
                        commoditySaleDataString = "";
                    }
                }
            }
            return CommoditySaleDataList;
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string SqlText(string value)
        {
            // Doubles single quotes for use inside a quoted SQL literal, so A'B becomes A''B; null
            // stays null.
            return value?.Replace("'", "''");
        }

        /// <summary>
        /// 生成MD5加密码串
        /// </summary>
        /// <param name="text">加密前数据</param>
        /// <returns>加密后数据</returns>
        private string CreateMD5(string text)
        {
            //创建MD5类的默认实例：MD5CryptoServiceProvider
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hash = new System.Security.Cryptography.MD5CryptoServiceProvider();
            //使用指定的字节数组对象计算hash值
            byte[] encoderText = md5Hash.ComputeHash(Encoding.UTF8.GetBytes(text));
            // Keeps bytes 4 to 11 of the 16-byte digest as uppercase hex, giving a 16-character
            // string.
            string strNew = BitConverter.ToString(encoderText, 4, 8).Replace("-", "");
            return strNew;
        }

        #region SCView鼠标触屏滑动控制
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the boundary feedback as handled stops WPF from moving the window when a
            // touch scroll reaches the end of the scroll viewer.
            e.Handled = true;
        }
        #endregion
    }
}
