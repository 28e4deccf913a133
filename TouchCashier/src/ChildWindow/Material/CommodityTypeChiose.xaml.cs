/*
 * Lists each valid commodity type as a touch button showing how many distinct materials it has,
 * then hands the chosen type to a MaterialAdd dialog. Window_Loaded runs one query and builds one
 * CommodityTypeButton per result row, wiring each to the same click handler. The handler records
 * the button's type name in a field and opens the material dialog modally. This chooser closes
 * once that dialog returns true, or when the user presses the return button or Escape.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.ChildWindow.Material.UserControls;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.Material
{
    /// <summary>
    /// CommodityTypeChiose.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityTypeChiose : Window
    {
        /// <summary>
        /// Keeps the last clicked type name between clicks; if a sender is not a
        /// CommodityTypeButton, the previous value is used again.
        /// </summary>
        private string CommodityTypeName;
        public CommodityTypeChiose()
        {
            InitializeComponent();
        }

        #region 窗体加载并初始化商品类型
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // The LEFT JOIN keeps valid types that have no material rows, and COUNT(DISTINCT
                // B.MATERIAL_ID) gives 0 for them because COUNT skips nulls. For example, a type
                // joined to material ids 7, 7 and 9 counts 2.
                DataTable dtCommodityType = SyBaseHelper.QueryOdbc(@"SELECT A.COMMODITY_TYPE,COUNT(DISTINCT B.MATERIAL_ID) AS COUNT 
                FROM T_COMMODITYEX A LEFT JOIN T_MATERIAL B ON A.COMMODITY_TYPE = B.COMMODITY_TYPE 
                WHERE A.ISVALID = 1 GROUP BY A.COMMODITY_TYPE").Tables[0];

                if (dtCommodityType.Rows.Count > 0)
                {
                    foreach (DataRow dr in dtCommodityType.Rows)
                    {
                        decimal _countVal;
                        // If the COUNT text does not parse, TryParse leaves _countVal at 0, so the
                        // button shows zero instead of throwing.
                        decimal.TryParse(dr["COUNT"].ToString(), out _countVal);

                        CommodityTypeButton btnType = new CommodityTypeButton(dr["COMMODITY_TYPE"].ToString(), _countVal)
                        {
                            Margin = new Thickness(15, 8, 10, 6),
                            Width = 135,
                            Height = 55
                        };
                        // Every button shares one handler, which tells the types apart by the
                        // sender's own text.
                        btnType.OptionalBtnClicked += CommodityTypeButton_OptionalBtnClicked;
                        this.ListOptional.Items.Add(btnType);
                    }
                }
            }
            catch (Exception ex)
            {
                // A query or build failure is only logged, so the window stays open with any
                // buttons added before the exception.
                LoggerHelper.WriteLogger("配料设置：商品类别数据加载失败。原因：" + ex.Message);
            }

            if (this.ListOptional.Items.Count > 0)
            {
                // Loaded priority defers focusing until the list has generated its item
                // containers; ContainerFromIndex can return null before that, which the null check
                // covers.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    FrameworkElement element = this.ListOptional.ItemContainerGenerator.ContainerFromIndex(0) as FrameworkElement;
                    if (element != null)
                    {
                        element.Focus();
                    }
                }), System.Windows.Threading.DispatcherPriority.Loaded);
            }
        }
        #endregion

        #region 选择「商品类别」跳转到配料列表窗口
        /// <summary>
        /// 选择「商品类别」跳转到配料列表窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void CommodityTypeButton_OptionalBtnClicked(object sender, EventArgs e)
        {
            CommodityTypeButton button = sender as CommodityTypeButton;
            if (button != null)
            {
                CommodityTypeName = button.txtTypeName.Text;
            }
            // An empty name opens nothing.
            if (CommodityTypeName != "")
            {
                MaterialAdd materialAdd = new MaterialAdd(CommodityTypeName)
                {
                    Owner = this
                };
                materialAdd.ShowDialog();

                // Only a true result closes the chooser as well; any other result returns the user
                // to the type list.
                if (materialAdd.DialogResult == true)
                {
                    this.Close();
                }
            }
        }
        #endregion

        #region 单击退出
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// Marking the event handled stops the window-level bounce that WPF shows when a touch pan
        /// reaches the scroll edge.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region 窗体键盘事件
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                // Return is matched but has no action.
                case Key.Return:
                    break;
                case Key.Escape:
                    this.Close();
                    break;
            }
        }
        #endregion

    }
}
