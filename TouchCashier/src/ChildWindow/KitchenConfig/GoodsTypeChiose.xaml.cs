/*
 * Lets the user choose which commodity types go to one kitchen printer, using two lists of
 * CommodityTypeButton tiles. ListGoodsType holds unassigned types with insert tiles, and
 * ListSelectGoodsType holds this printer's types with delete tiles. On load, a background thread
 * runs two queries and hands each tile creation to the UI thread through the Dispatcher, hiding
 * the gridMessage overlay last. A tile click writes or deletes a T_KITCHENCONFIG row and, on
 * success, swaps the tile for one of the opposite kind in the other list. The printer's enum
 * value, cast to int, is the KITCHENCONFIG_INDEX that ties rows to this printer.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.ChildWindow.KitchenConfig.UserControls;
using TouchCashier.WorkUtils;
using PublicStore = TouchCashier.WorkUtils.PublicStore;
using static TouchCashier.WorkUtils.Other.Enumeration;

namespace TouchCashier.ChildWindow.KitchenConfig
{
    /// <summary>
    /// GoodsTypeChiose.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsTypeChiose : Window
    {
        /// <summary>
        /// Set once in the constructor. Its int value filters and tags every T_KITCHENCONFIG row
        /// this window reads or writes, and its enum description forms the title.
        /// </summary>
        private KitchenPrinter KitchenPrinter { get; set; }
        public GoodsTypeChiose(KitchenPrinter kitchenPrinter)
        {
            InitializeComponent();
            KitchenPrinter = kitchenPrinter;
            this.TxtTitle.Text = PublicStore.EnumHelper.GetEnumDesc(kitchenPrinter) + "商品类别设置";
        }

        /// <summary>
        /// Handles buttons by Name, and only btnReturn acts, closing the window. Database changes
        /// are written on each tile click, so nothing is saved on close.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement obj = sender as FrameworkElement;
            switch (obj.Name)
            {
                case "btnReturn":
                    this.Close();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Marking the event handled suppresses the window-level bounce WPF shows when a touch
        /// scroll reaches the end of a list.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The message overlay goes up first and Load hides it when finished. The thread is a
        /// background thread, so it will not keep the process alive if the window closes mid-load.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            gridMessage.Visibility = Visibility.Visible;
            Thread threadLoad = new Thread(Load)
            {
                IsBackground = true
            };
            threadLoad.Start();
        }

        /// <summary>
        /// ButtonType is the mode of the clicked tile and o is that tile: "Insert" assigns the type
        /// to this printer, and any other value removes it. In both branches the replacement tile
        /// is built before the database call, but the lists change only after the SQL succeeds. On
        /// an exception the tiles stay where they were and only the message is shown.
        /// </summary>
        void TypeButton_CallBackButtonClick(string ButtonType, string TypeName, object o)
        {
            if (ButtonType == "Insert")
            {
                CommodityTypeButton button = new CommodityTypeButton("Delete", TypeName)
                {
                    Margin = new Thickness(30, 8, 15, 6),
                    Width = 135,
                    Height = 55,
                };
                button.CallBackButtonClick += this.TypeButton_CallBackButtonClick;
                try
                {
                    // The new KITCHENCONFIG_ID is obtained from LocalConfig.CreateNextSequence
                    // before the insert runs.
                    int nextNo = LocalConfig.CreateNextSequence("T_KITCHENCONFIG", "KITCHENCONFIG_ID", "1=1");

                    // The type name is formatted straight into the SQL, so single quotes are
                    // doubled (a'b becomes a''b), and a null name is written as an empty string.
                    PublicStore.SyBaseHelper.ExecuteSqlTran(string.Format(
                        @"INSERT INTO T_KITCHENCONFIG (KITCHENCONFIG_ID,SERVERPARTCODE,
                            SHOPCODE,COMMODITYTYPE,KITCHENCONFIG_INDEX) 
                        VALUES({0},'{1}','{2}',
                            '{3}',{4})",
                        nextNo,
                        LocalConfig.Code_ServerPart,
                        LocalConfig.Code_Shop,
                        (TypeName ?? "").Replace("'", "''"),
                        (int)KitchenPrinter));
                    this.ListSelectGoodsType.Items.Add(button);
                    this.ListGoodsType.Items.Remove(o);
                    // The new tile was just added last, so scrolling to the final item brings it
                    // into view.
                    this.ListSelectGoodsType.ScrollIntoView(this.ListSelectGoodsType.Items[this.ListSelectGoodsType.Items.Count - 1]);
                }
                catch (Exception ex)
                {
                    this.txtMesg.Text = "添加失败,请重试!";
                    PublicStore.LoggerHelper.WriteLogger("厨房打印机商品类别添加失败。原因：" + ex.Message);
                }
            }
            else
            {
                CommodityTypeButton button = new CommodityTypeButton("Insert", TypeName)
                {
                    Margin = new Thickness(30, 8, 15, 6),
                    Width = 135,
                    Height = 55,
                };
                button.CallBackButtonClick += this.TypeButton_CallBackButtonClick;
                try
                {
                    // Deletes by server part, shop, printer index and type together, so the same
                    // type assigned to another printer keeps its row.
                    PublicStore.SyBaseHelper.ExecuteSqlTran(string.Format(
                        @"DELETE FROM T_KITCHENCONFIG 
                        WHERE SERVERPARTCODE = '{0}' AND 
                            SHOPCODE = '{1}' AND 
                            KITCHENCONFIG_INDEX = {2} AND 
                            COMMODITYTYPE = '{3}'",
                        LocalConfig.Code_ServerPart,
                        LocalConfig.Code_Shop,
                        (int)KitchenPrinter,
                        (TypeName ?? "").Replace("'", "''")));
                    this.ListGoodsType.Items.Add(button);
                    this.ListSelectGoodsType.Items.Remove(o);
                }
                catch (Exception ex)
                {
                    this.txtMesg.Text = "删除失败,请重试!";
                    PublicStore.LoggerHelper.WriteLogger("厨房打印机商品类别删除失败。原因：" + ex.Message);
                }
            }
        }

        /// <summary>
        /// Runs on the background thread started by Window_Loaded, so every control access is
        /// posted to the UI thread with BeginInvoke. Posts at the same priority run in order, which
        /// queues the overlay hide after all tile additions.
        /// </summary>
        void Load()
        {
            try
            {
                // Available types are valid commodities of this server part and shop. NOT EXISTS
                // drops any type that appears anywhere in T_KITCHENCONFIG, whatever its shop or
                // printer, and GROUP BY yields each type once.
                DataTable dtCommodityType = PublicStore.SyBaseHelper.QueryOdbc(string.Format(
                    @"SELECT A.COMMODITY_TYPE 
                    FROM T_COMMODITYEX A 
                    WHERE A.ISVALID = 1 AND A.SERVERPARTCODE = '{0}' AND 
                        A.SERVERPARTSHOP_ID = '{1}' AND 
                        NOT EXISTS(SELECT B.COMMODITYTYPE 
                            FROM T_KITCHENCONFIG B 
                            WHERE A.COMMODITY_TYPE = B.COMMODITYTYPE) 
                    GROUP BY A.COMMODITY_TYPE",
                        LocalConfig.Code_ServerPart,
                        LocalConfig.ShopInfo.ServerpartShop_ID)).Tables[0];
                for (int i = 0; i < dtCommodityType.Rows.Count; i++)
                {
                    // The value is read into a variable declared inside the loop, so each queued
                    // delegate captures its own type name rather than a shared one.
                    string str_CommodityType = dtCommodityType.Rows[i]["COMMODITY_TYPE"].ToString();

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate
                    {
                        CommodityTypeButton b = new CommodityTypeButton("Insert", str_CommodityType)
                        {
                            Margin = new Thickness(30, 8, 15, 6),
                            Width = 135,
                            Height = 55,
                        };
                        b.CallBackButtonClick += this.TypeButton_CallBackButtonClick;
                        this.ListGoodsType.Items.Add(b);
                    }));
                }

                // Types already assigned to this printer are matched on Code_Shop, whereas the
                // first query matches the shop by ServerpartShop_ID.
                DataTable dtKitchenType = PublicStore.SyBaseHelper.QueryOdbc(string.Format(
                    @"SELECT A.COMMODITYTYPE 
                    FROM T_KITCHENCONFIG A
                    WHERE A.SERVERPARTCODE = '{0}' AND 
                        A.SHOPCODE = '{1}' AND 
                        A.KITCHENCONFIG_INDEX = {2}
                    GROUP BY A.COMMODITYTYPE",
                        LocalConfig.Code_ServerPart,
                        LocalConfig.Code_Shop,
                        (int)KitchenPrinter)).Tables[0];
                for (int i = 0; i < dtKitchenType.Rows.Count; i++)
                {
                    string str_CommodityType = dtKitchenType.Rows[i]["COMMODITYTYPE"].ToString();
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate
                    {
                        CommodityTypeButton b = new CommodityTypeButton("Delete", str_CommodityType)
                        {
                            Margin = new Thickness(30,8, 15, 6),
                            Width = 135,
                            Height = 55,
                        };
                        b.CallBackButtonClick += this.TypeButton_CallBackButtonClick;
                        this.ListSelectGoodsType.Items.Add(b);
                    }));
                }

                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate
                {
                    gridMessage.Visibility = Visibility.Collapsed;
                }));
            }
            catch (Exception ex)
            {
                // The failure message is also marshalled to the UI thread, and the overlay is
                // hidden so the window stays usable. Tiles queued before the exception still
                // appear.
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new ThreadStart(delegate
                {
                    this.txtMesg.Text = "加载失败,请重试!";
                    gridMessage.Visibility = Visibility.Collapsed;
                }));

                PublicStore.LoggerHelper.WriteLogger("厨房打印机商品类别加载失败。原因：" + ex.Message);
            }
        }
    }
}
