/*
 * Lists the promotions active right now for the configured service area and shop in one grid, and
 * the explanations for the selected row in a second grid. Promotions that share a start date, end
 * date and name are grouped into one row. That row carries a comma-joined PROMOTION_ID list, which
 * links the two queries. Loading selects the first row, and that selection raises SelectionChanged
 * to fill the detail grid. Failures from either query are shown in txtMsg and logged, and the
 * window stays open.
 */
using System;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using TouchCashier.WorkUtils.PublicStore;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Promotion;

namespace TouchCashier.ChildWindow.SalesPromotion
{
    /// <summary>
    /// SalesPromotionInfo.xaml 的交互逻辑
    /// </summary>
    public partial class SalesPromotionInfo : Window
    {
        public SalesPromotionInfo()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 界面加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The query keeps only rows with state 1 whose start and end enclose the current time,
            // ordered by latest end date first. LIST(DISTINCT … ORDER BY) joins the grouped ids in
            // ascending order, e.g. "3,7". The config values pass through EscapeSqlText before
            // being placed in the quoted literals.
            try
            {
                //获取促销信息
                var dt = SyBaseHelper.QueryOdbc(@"SELECT A.PROMOTION_STARTDATE AS SALESPROMOTE_STARTDATE,
                        A.PROMOTION_ENDDATE AS SALESPROMOTE_ENDDATE,
                        A.PROMOTION_NAME AS SALESPROMOTE_NAME,
                        LIST(DISTINCT A.PROMOTION_ID ORDER BY A.PROMOTION_ID) AS PROMOTION_ID
                    FROM T_Promotion_new A
                    WHERE A.SERVERPARTCODE = '" + EscapeSqlText(LocalConfig.Code_ServerPart) + @"' AND 
                        A.SHOPCODE = '" + EscapeSqlText(LocalConfig.Code_Shop) + @"' AND 
                        A.PROMOTION_ENDDATE >= DATETIME('" + DateTime.Now.ToString() + @"') AND 
                        A.PROMOTION_STARTDATE <= DATETIME('" + DateTime.Now.ToString() + @"') AND A.Promotion_State = 1
                    GROUP BY A.PROMOTION_STARTDATE,A.PROMOTION_ENDDATE,A.PROMOTION_NAME
                    ORDER BY A.PROMOTION_ENDDATE DESC").Tables[0];
                // Columns are not generated from the table, so the grid shows only the columns
                // declared for it.
                gridPromotion.AutoGenerateColumns = false;
                gridPromotion.SelectionMode = DataGridSelectionMode.Single;
                // Binding the DefaultView makes each item a DataRowView, which the selection
                // handler relies on when it casts.
                gridPromotion.ItemsSource = dt.DefaultView;

                //获取第一行记录
                if (gridPromotion.Items.Count > 0)
                {
                    //加载促销信息
                    LocalConfig.List_SalesPromote = PromotionSaleHelper.SalesPromotionRead();
                    //默认选择第一行
                    var cell = DataGridHelper.GetCell(gridPromotion, 0, 0);
                    // Focusing a cell first puts keyboard focus in the grid. Setting SelectedItem
                    // then raises SelectionChanged, which loads the details for that group.
                    cell.Focus();
                    gridPromotion.SelectedItem = gridPromotion.Items[0];
                }
            }
            catch (Exception ex)
            {
                // This catches failures from the query, the binding, the promotion read and the
                // cell focus alike.
                txtMsg.Text = "促销数据加载失败,请重试!";
                LoggerHelper.WriteLogger("促销活动信息加载失败。原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 行改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void gridPromotion_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged also fires when the selection is cleared (SelectedIndex -1), which
            // this check skips.
            if (gridPromotion != null && gridPromotion.Items.Count > 0 && gridPromotion.SelectedIndex > -1)
            {
                // The as-cast gives null for any item that is not a DataRowView, and such items
                // are ignored.
                var dataRowView = gridPromotion.Items[gridPromotion.SelectedIndex] as DataRowView;

                if (dataRowView != null)
                {
                    // The id list is rebuilt by NumericIdList before it is placed in the IN
                    // clause, so " 3, 7" becomes "3,7".
                    try
                    {
                        //获取促销详细信息
                        var dt = SyBaseHelper.QueryOdbc(@"SELECT PROMOTION_EXPLAIN AS SALESPROMOTE_TYPE 
                            FROM T_PROMOTION_NEW A 
                            WHERE A.PROMOTION_ID IN (" + NumericIdList(dataRowView.Row["PROMOTION_ID"].ToString()) + ")").Tables[0];
                        gridPromotionDetils.AutoGenerateColumns = false;
                        gridPromotionDetils.SelectionMode = DataGridSelectionMode.Single;
                        gridPromotionDetils.ItemsSource = dt.DefaultView;

                        // Clears any earlier error once the details load.
                        txtMsg.Text = "";
                    }
                    catch (Exception ex)
                    {
                        txtMsg.Text = "促销详细数据加载失败，请重试！";
                        LoggerHelper.WriteLogger("促销活动详细信息加载失败。原因：" + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            // Doubling each quote keeps it inside the SQL literal, so A'B becomes A''B. A null
            // value becomes empty text.
            return Convert.ToString(value).Replace("'", "''");
        }

        /// <summary>
        /// 仅保留数字形式的促销编号
        /// </summary>
        private static string NumericIdList(string ids)
        {
            // Splits on commas, trims each token and keeps only integers with an optional leading
            // minus. For example, " 12, 5a,-3" yields "12,-3", and input with no valid token
            // yields an empty string.
            return string.Join(",", ids.Split(',')
                .Select(id => id.Trim())
                .Where(id => Regex.IsMatch(id, @"^-?[0-9]+$")));
        }

        /// <summary>
        /// 按下键盘
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Escape is acted on here; it closes the window without setting a DialogResult.
            switch (e.Key)
            {
                case Key.Escape:
                    {
                        this.Close();
                    }
                    break;

            }
        }

        /// <summary>
        /// 返回按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Behaves the same as Escape.
            this.Close();
        }

        //屏蔽触摸滑动到边界时的窗口回弹
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

    }
}
