/*
 * Lets staff give each commodity of the current shop a numeric hotkey, a numeric index (container
 * code) and a user-defined category, reading and writing T_CommodityEx through
 * PublicStore.SyBaseHelper. On load, the filter combo gets the categories of the current service
 * area and business type, plus an all entry and an unconfigured entry, and the edit combo gets the
 * plain category list. Choosing a filter reloads the grid. Selecting a grid row copies its values
 * into the edit boxes and keeps the row in EditCommodity. ButtonSave_Click needs that row before
 * it checks the hotkey for duplicates and runs the update.
 */
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Text.RegularExpressions;

using TouchCashier.WorkUtils;
using PublicStore = TouchCashier.WorkUtils.PublicStore;

namespace TouchCashier.ChildWindow.UserWindow
{
    /// <summary>
    /// 商品快捷键与索引设置
    /// </summary>
    public partial class CommodityIndexSetting : Window
    {
        #region 变量定义
        /// <summary>
        /// Row being edited, taken from the grid's current DataTable; it is null until a row is
        /// selected and becomes null again after a successful save, so Save does nothing until
        /// another row is picked.
        /// </summary>
        private DataRow EditCommodity { get; set; }                        //编辑项
        #endregion

        #region 初始化
        public CommodityIndexSetting()
        {
            this.InitializeComponent();
        }
        #endregion

        #region 加载界面
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            this.tbShopName.Text = "当前门店：" + LocalConfig.Name_Shop;

            string strSql = @"Select UserDefinedType_ID,UserDefinedType_Name 
                From T_UserDefinedType 
                Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    BusinessType = " + LocalConfig.ShopInfo.BusinessType;
            DataTable dt = PublicStore.SyBaseHelper.QueryOdbc(strSql).Tables[0];

            // The synthetic ID -1 entry goes first and means no filter in LoadCommodity; ID 0 goes
            // last and matches commodities with no category, because LoadCommodity compares
            // IsNull(UserDefinedType_ID,0).
            DataRow dr = dt.NewRow();
            dr["UserDefinedType_ID"] = -1;
            dr["UserDefinedType_Name"] = "全部";
            dt.Rows.InsertAt(dr, 0);
            DataRow dr1 = dt.NewRow();
            dr1["UserDefinedType_ID"] = 0;
            dr1["UserDefinedType_Name"] = "未配置";
            dt.Rows.Add(dr1);

            this.cbCommodityType.ItemsSource = dt.DefaultView;
            this.cbCommodityType.DisplayMemberPath = "UserDefinedType_Name";
            this.cbCommodityType.SelectedValuePath = "UserDefinedType_ID";
            // Selecting index 0 raises SelectionChanged; when ComboBoxType_SelectionChanged is
            // attached to this combo, that is what fills the grid the first time, since nothing
            // else in this window calls LoadCommodity on startup.
            this.cbCommodityType.SelectedIndex = 0;

            this.LoadUserDefinedType();
        }
        #endregion

        #region 用户自定义类别
        /// <summary>
        /// Fills the edit combo with only the real categories, without the -1 and 0 entries, so a
        /// commodity can be given an existing category or none.
        /// </summary>
        private void LoadUserDefinedType()
        {
            string strSql = @"Select UserDefinedType_ID,UserDefinedType_Name 
                From T_UserDefinedType 
                Where ServerpartCode = '" + LocalConfig.Code_ServerPart + @"' And 
                    BusinessType = " + LocalConfig.ShopInfo.BusinessType;
            DataTable dt = PublicStore.SyBaseHelper.QueryOdbc(strSql).Tables[0];

            this.cbUserType.ItemsSource = dt.DefaultView;
            this.cbUserType.DisplayMemberPath = "UserDefinedType_Name";
            this.cbUserType.SelectedValuePath = "UserDefinedType_ID";

            // With an empty list the edit combo has nothing to choose from, and the message tells
            // the user that categories must be added elsewhere first.
            if (dt.Rows.Count == 0)
            {
                this.tbMessage.Text = "未添加自定义类别，请到综管平台添加。";
            }
        }
        #endregion

        #region 加载商品
        private void LoadCommodity()
        {
            // With nothing selected the filter falls back to -1, which adds no category condition
            // to the query.
            string strType = "-1";
            if (cbCommodityType.SelectedValue != null)
            {
                strType = cbCommodityType.SelectedValue.ToString();
            }

            // Rows without a category come back with UserDefinedType_ID 0 and sort last through
            // the 99999 substitute. Within a category, rows sort by container code as an integer,
            // so 9 comes before 10 and missing codes come last. Choosing the unconfigured entry
            // appends And IsNull(A.UserDefinedType_ID,0) = 0.
            string strSql = string.Format(@"Select Convert(Int,A.Container_Code) As Container_Code,
                    A.Commodity_Barcode,A.Commodity_Code,A.Commodity_Type,A.Commodity_Symbol,
                    A.Commodity_Name,A.Commodity_RetailPrice,A.Commodity_MemberPrice,
                    A.Commodity_Unit,A.Commodity_Rule,IsNull(A.MeteringMethod,1) As MeteringMethod,
                    A.Commodity_Name As CommodityMulti_Name,A.Commodity_Code As CommodityMulti_Code,
                    Convert(Int,IsNull(A.UserDefinedType_ID,0)) As UserDefinedType_ID,
                    B.UserDefinedType_Name,A.Commodity_Hotkey
                From T_CommodityEx A Left Join T_UserDefinedType B 
                    On A.UserDefinedType_ID = B.UserDefinedType_ID 
                Where A.IsValid = 1 And A.ServerpartCode = '{0}' And 
                    A.ServerpartShop_ID = {1} 
                    {2}
                Order By IsNull(A.UserDefinedType_ID,99999) Asc,Convert(Int,IsNull(A.Container_Code,'99999')) Asc",
                LocalConfig.Code_ServerPart,
                LocalConfig.ShopInfo.ServerpartShop_ID,
                strType == "-1" ? "" : " And IsNull(A.UserDefinedType_ID,0) = " + strType);
            DataTable dt = PublicStore.SyBaseHelper.QueryOdbc(strSql).Tables[0];

            this.gridCommodity.AutoGenerateColumns = false;
            this.gridCommodity.SelectionMode = DataGridSelectionMode.Single;
            this.gridCommodity.ItemsSource = dt.DefaultView;
        }

        /// <summary>
        /// 商品类别选择变化
        /// </summary>
        private void ComboBoxType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.LoadCommodity();
        }

        /// <summary>
        /// 页签选中
        /// </summary>
        private void DataGridRow_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                DataRowView drv = (DataRowView)e.AddedItems[0];
                this.tbGoodName.Text = drv["Commodity_Name"].ToString();
                this.tbIndex.Text = drv["Container_Code"].ToString();
                this.tbHotkey.Text = drv["Commodity_Hotkey"].ToString();
                // A 0 ID from the query matches no item in cbUserType, so the combo shows no
                // selection, and a later save writes Null for the category.
                this.cbUserType.SelectedValue = drv["UserDefinedType_ID"];
                // Save reads the barcode and name from this row; the edit boxes hold only the
                // values the user may change.
                this.EditCommodity = drv.Row;
                // The hotkey box gets focus with its text selected, so typed digits replace the
                // old hotkey at once.
                this.tbHotkey.Focus();
                this.tbHotkey.SelectAll();
            }
        }
        #endregion

        #region 保存
        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            if (this.EditCommodity != null)
            {
                string strHotkey = this.tbHotkey.Text;
                // A blank hotkey skips the uniqueness check, so any number of commodities can be
                // saved without a hotkey.
                if (!string.IsNullOrWhiteSpace(strHotkey))
                {
                    // Looks for another valid commodity in the same service area and shop, with a
                    // different barcode, that already uses this hotkey; single quotes are doubled
                    // so the text stays inside the SQL string literal.
                    string strSql = string.Format(@"Select 1 From T_Commodityex
                    Where IsValid = 1 And Commodity_Hotkey = '{0}' And 
                        Commodity_Barcode <> '{1}' And
                        ServerpartCode = '{2}' And 
                        ServerpartShop_ID = {3}",
                        strHotkey.Replace("'", "''"), this.EditCommodity["Commodity_Barcode"].ToString().Replace("'", "''"),
                        LocalConfig.Code_ServerPart,
                        LocalConfig.ShopInfo.ServerpartShop_ID);

                    DataTable dt = PublicStore.SyBaseHelper.QueryOdbc(strSql).Tables[0];

                    if (dt.Rows.Count > 0)
                    {
                        this.tbMessage.Text = "快捷键【" + strHotkey + "】已存在，请核对后重新设置。";
                        return;
                    }
                }

                // The word Null goes into the SQL unquoted, which clears the category when nothing
                // is selected in the edit combo.
                string strType = "Null";
                if (this.cbUserType.SelectedValue != null)
                    strType = this.cbUserType.SelectedValue.ToString();

                // Updates every row with this barcode in the current shop, including rows whose
                // IsValid is not 1, and stores the index as text exactly as typed, empty included.
                string strSql1 = string.Format(@"Update T_Commodityex Set Commodity_Hotkey = '{0}',
                        UserDefinedType_ID = {1},Container_Code = '{2}' 
                    Where Commodity_Barcode = '{3}' And 
                        ServerpartCode = '{4}' And 
                        ServerpartShop_ID = {5}",
                    strHotkey.Replace("'", "''"), strType, this.tbIndex.Text.Replace("'", "''"),
                    this.EditCommodity["Commodity_Barcode"].ToString().Replace("'", "''"),
                    LocalConfig.Code_ServerPart,
                    LocalConfig.ShopInfo.ServerpartShop_ID);

                int intResult = PublicStore.SyBaseHelper.ExecuteSqlTran(strSql1);
                // If no row is updated, nothing is reported and the edit state is kept, so the
                // user can press Save again.
                if (intResult > 0)
                {
                    this.tbMessage.Text = "商品【" + this.EditCommodity["Commodity_Name"].ToString() + "】设置保存成功。";
                    this.EditCommodity = null;
                    // Reloading rebuilds the grid from the database, so the new values and sort
                    // positions show.
                    this.LoadCommodity();
                }
            }
        }
        #endregion

        #region 按键事件
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }

            // Alt+F4 arrives as Key.System with F4 in SystemKey; marking it handled stops that
            // shortcut from closing the window, leaving Escape and the close button.
            if (e.SystemKey == Key.F4)
            {
                e.Handled = true;
            }
        }
        #endregion

        #region 脱离Scrollcontentpresender滑动范围事件
        /// <summary>
        /// Handling boundary feedback stops WPF from shifting the whole window when a touch pan
        /// reaches the end of a scroll viewer.
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }
        #endregion

        #region 关闭窗体
        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion

        #region 文本框只能输入数字
        /// <summary>
        /// 文本框只能输入数字
        /// </summary>
        private void TextBoxIndex_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any non-digit character, so typed text containing one is
            // rejected as a whole: 12 passes and 1a is dropped.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }

        /// <summary>
        /// 文本框只能输入数字
        /// </summary>
        private void TextBoxHotkey_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Applies the same digit-only rule as the index box to typed hotkeys.
            Regex regex = new Regex("[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
        #endregion
    }
}
