/*
 * Lets staff keep five lists of add-on options for one goods type, each list tied to a PID value
 * from 1 to 5 in T_MATERIAL. On load each list is filled from the database and then given an Add
 * button at its end. Pressing Add puts a blank Insert entry just before it. Entering a name on
 * that entry writes a new row and turns it into a saved entry, and a click on a saved entry marks
 * its row invalid and removes it. Every change is written to the database at once, so saving or
 * closing only ends the dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using TouchCashier.ChildWindow.Material.UserControls;
using System.Data;
using TouchCashier.WorkUtils;

namespace TouchCashier.ChildWindow.Material
{
    /// <summary>
    /// MaterialAdd.xaml 的交互逻辑
    /// </summary>
    public partial class MaterialAdd : Window
    {
        /// <summary>
        /// Goods type shown in the title; it filters which rows load and is stored as
        /// COMMODITY_TYPE on every row inserted here.
        /// </summary>
        private string GoodsTypeName = "";

        //构造函数
        public MaterialAdd(string goodsTypeName)
        {
            InitializeComponent();

            GoodsTypeName = goodsTypeName;

            TxtTitle.Text = goodsTypeName + "配料调整";
        }

        /// <summary>
        /// 窗口加载
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //配料
            LoadMateral("ListOptional", 1);

            //配料做法
            LoadMateral("ListOptional2", 2);

            //配料口味
            LoadMateral("ListOptional3", 3);

            //配料份量
            LoadMateral("ListOptional4", 4);

            //配料时间
            LoadMateral("ListOptional5", 5);

            //配料Add按钮
            GoodsMateralButton GoodsMateralOptional = new GoodsMateralButton("", "Add") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
            // Each list's buttons must use the handler for that same list, because each handler
            // hard-codes the list and PID it works on.
            GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked;
            // Added after LoadMateral so the Add button is the last item; the Add branches insert
            // at Count - 1 and rely on this to put new entries in front of it.
            this.ListOptional.Items.Insert(this.ListOptional.Items.Count, GoodsMateralOptional);

            //配料做法Add按钮
            GoodsMateralButton GoodsMateralOptional2 = new GoodsMateralButton("", "Add") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
            GoodsMateralOptional2.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked1;
            this.ListOptional2.Items.Insert(this.ListOptional2.Items.Count, GoodsMateralOptional2);

            //配料口味Add按钮
            GoodsMateralButton GoodsMateralOptional3 = new GoodsMateralButton("", "Add") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
            GoodsMateralOptional3.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked2;
            this.ListOptional3.Items.Insert(this.ListOptional3.Items.Count, GoodsMateralOptional3);

            //配料份量Add按钮
            GoodsMateralButton GoodsMateralOptional4 = new GoodsMateralButton("", "Add") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
            GoodsMateralOptional4.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked3;
            this.ListOptional4.Items.Insert(this.ListOptional4.Items.Count, GoodsMateralOptional4);

            //配料时间Add按钮
            GoodsMateralButton GoodsMateralOptional5 = new GoodsMateralButton("", "Add") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
            GoodsMateralOptional5.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked4;
            this.ListOptional5.Items.Insert(this.ListOptional5.Items.Count, GoodsMateralOptional5);
        }

        /// <summary>
        /// 禁止滚动条弹性
        /// </summary>
        private void SCManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops WPF's default boundary feedback, which shifts the
            // whole window when a touch scroll reaches the end of a list.
            e.Handled = true;
        }

        /// <summary>
        /// 关闭事件
        /// </summary>
        private void btnReturn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region 配料
        /// <summary>
        /// 配料按钮
        /// </summary>
        private void GoodsMateralButton_OptionalBtnClicked(object sender, EventArgs e)
        {
            // GoodsMateralButton raises the event with itself as sender, so this cast yields the
            // pressed entry.
            GoodsMateralButton _GoodsMateralButton = sender as GoodsMateralButton;

            // Dispatch on the entry's mode: Add creates a blank entry and Insert saves the typed
            // name. Anything else deletes the entry, including the null CreateType that
            // database-loaded buttons carry and the empty one set after a save.
            if (_GoodsMateralButton.CreateType == "Add")
            {
                GoodsMateralButton GoodsMateralOptional = new GoodsMateralButton("", "Insert") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
                GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked;
                // Count - 1 is the Add button's index, so the new blank entry lands just before
                // it; with items [A, B, Add] it goes to index 2, giving [A, B, new, Add].
                this.ListOptional.Items.Insert(this.ListOptional.Items.Count - 1, GoodsMateralOptional);
            }
            else if (_GoodsMateralButton.CreateType == "Insert")
            {
                InsertMateral(_GoodsMateralButton, 1);
            }
            else
            {
                DeleteMateral(_GoodsMateralButton, 1, ListOptional);
            }
        }

        /// <summary>
        /// 配料做法按钮
        /// </summary>
        private void GoodsMateralButton_OptionalBtnClicked1(object sender, EventArgs e)
        {
            GoodsMateralButton _GoodsMateralButton = sender as GoodsMateralButton;

            if (_GoodsMateralButton.CreateType == "Add")
            {
                GoodsMateralButton GoodsMateralOptional2 = new GoodsMateralButton("", "Insert") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
                GoodsMateralOptional2.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked1;
                this.ListOptional2.Items.Insert(this.ListOptional2.Items.Count - 1, GoodsMateralOptional2);
            }
            else if (_GoodsMateralButton.CreateType == "Insert")
            {
                // PID 2 must match the value LoadMateral uses for ListOptional2, or a saved row
                // would reappear in a different list on the next load.
                InsertMateral(_GoodsMateralButton, 2);
            }
            else
            {
                DeleteMateral(_GoodsMateralButton, 2, ListOptional2);
            }
        }

        /// <summary>
        /// 配料口味按钮
        /// </summary>
        private void GoodsMateralButton_OptionalBtnClicked2(object sender, EventArgs e)
        {
            GoodsMateralButton _GoodsMateralButton = sender as GoodsMateralButton;

            if (_GoodsMateralButton.CreateType == "Add")
            {
                GoodsMateralButton GoodsMateralOptional3 = new GoodsMateralButton("", "Insert") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
                GoodsMateralOptional3.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked2;
                this.ListOptional3.Items.Insert(this.ListOptional3.Items.Count - 1, GoodsMateralOptional3);
            }
            else if (_GoodsMateralButton.CreateType == "Insert")
            {
                InsertMateral(_GoodsMateralButton, 3);
            }
            else
            {
                DeleteMateral(_GoodsMateralButton, 3, ListOptional3);
            }
        }

        /// <summary>
        /// 配料份量按钮
        /// </summary>
        private void GoodsMateralButton_OptionalBtnClicked3(object sender, EventArgs e)
        {
            GoodsMateralButton _GoodsMateralButton = sender as GoodsMateralButton;

            if (_GoodsMateralButton.CreateType == "Add")
            {
                GoodsMateralButton GoodsMateralOptional4 = new GoodsMateralButton("", "Insert") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
                GoodsMateralOptional4.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked3;
                this.ListOptional4.Items.Insert(this.ListOptional4.Items.Count - 1, GoodsMateralOptional4);
            }
            else if (_GoodsMateralButton.CreateType == "Insert")
            {
                InsertMateral(_GoodsMateralButton, 4);
            }
            else
            {
                DeleteMateral(_GoodsMateralButton, 4, ListOptional4);
            }
        }

        /// <summary>
        /// 配料可添加时间按钮
        /// </summary>
        private void GoodsMateralButton_OptionalBtnClicked4(object sender, EventArgs e)
        {
            GoodsMateralButton _GoodsMateralButton = sender as GoodsMateralButton;

            if (_GoodsMateralButton.CreateType == "Add")
            {
                GoodsMateralButton GoodsMateralOptional5 = new GoodsMateralButton("", "Insert") { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
                GoodsMateralOptional5.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked4;
                this.ListOptional5.Items.Insert(this.ListOptional5.Items.Count - 1, GoodsMateralOptional5);
            }
            else if (_GoodsMateralButton.CreateType == "Insert")
            {
                InsertMateral(_GoodsMateralButton, 5);
            }
            else
            {
                DeleteMateral(_GoodsMateralButton, 5, ListOptional5);
            }
        }

        /// <summary>
        /// 插入配料按钮
        /// </summary>
        private void InsertMateral(GoodsMateralButton goodsMateralButton, decimal Pid)
        {
            // The new key comes from LocalConfig.CreateNextSequence over MATERIAL_ID; the same
            // value is later kept on the button so a delete can target this row.
            decimal nextid = LocalConfig.CreateNextSequence("T_MATERIAL", "MATERIAL_ID", "1=1");

            // Names pass through EscapeSql so a quote inside them does not end the SQL literal;
            // the row is written valid (ISVALID = 1) with this list's PID and the current goods
            // type.
            string AddSql = string.Format(@"INSERT INTO T_MATERIAL (MATERIAL_ID,MATERIAL_NAME,
                ISVALID,COMMODITY_TYPE,PID) VALUES ({0},'{1}',1,'{2}',{3})", nextid, EscapeSql(goodsMateralButton.txtMateralName.Text), EscapeSql(GoodsTypeName), Pid);
            try
            {
                // The entry becomes a saved one only after this call returns without throwing.
                // Clearing CreateType sends its next click to the delete branch, and the typed
                // name moves into the label while the text box is hidden.
                TouchCashier.WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran(AddSql);

                (goodsMateralButton).CreateType = "";
                (goodsMateralButton).btnEnter.Visibility = Visibility.Hidden;
                (goodsMateralButton).btnDel.Visibility = Visibility.Visible;
                (goodsMateralButton).MateralId = nextid;
                (goodsMateralButton).MateralName = (goodsMateralButton).txtMateralName.Text;
                (goodsMateralButton).txtTypeName.Text = (goodsMateralButton).txtMateralName.Text;
                (goodsMateralButton).txtMateralName.Visibility = Visibility.Hidden;
            }
            catch (Exception ex)
            {
                // On failure the entry keeps its Insert mode and typed text, so the user can press
                // enter again to retry.
                txtMessage.Text = "保存失败，请重试！";
                TouchCashier.WorkUtils.PublicStore.LoggerHelper.WriteLogger("商品配料添加失败。原因：" + ex.Message);
            }
        }

        /// <summary>
        /// 删除配料按钮
        /// </summary>
        private void DeleteMateral(GoodsMateralButton _GoodsMateralButton, decimal Pid, ListBox listBox)
        {
            // Soft delete: the row stays in T_MATERIAL, but LoadMateral reads only ISVALID = 1, so
            // it stops appearing. The extra ISVALID = 1 condition makes a repeated delete change
            // nothing.
            string UserSql = string.Format(@"UPDATE T_MATERIAL SET ISVALID = 0
                WHERE MATERIAL_ID = {0} AND ISVALID = 1", _GoodsMateralButton.MateralId);
            try
            {
                TouchCashier.WorkUtils.PublicStore.SyBaseHelper.ExecuteSqlTran(UserSql);
                // The entry leaves the list only after the update succeeds, so a failed delete
                // leaves it visible for another try.
                listBox.Items.Remove(_GoodsMateralButton);
            }
            catch (Exception ex)
            {
                txtMessage.Text = "删除失败请重试!";
                TouchCashier.WorkUtils.PublicStore.LoggerHelper.WriteLogger("商品配料删除失败。原因：" + ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote, so O'Neil becomes O''Neil; null becomes an empty string.
            return value == null ? "" : value.Replace("'", "''");
        }

        /// <summary>
        /// 根据配料类型加载按钮
        /// </summary>
        /// <param name="listBoxName">列表名称</param>
        /// <param name="Pid">配料类型</param>
        private void LoadMateral(string listBoxName, decimal Pid)
        {
            // Rows with no PID count as PID 1. For PID 1 the inner format also accepts rows with
            // no goods type, so untyped entries appear under every type, while other PIDs need an
            // exact match. For example, PID 3 with type Tea gives ISNULL(PID,1) = 3 AND
            // COMMODITY_TYPE = 'Tea'.
            string Sql = string.Format(@"SELECT MATERIAL_ID,MATERIAL_NAME,MATERIAL_TYPE 
                FROM T_MATERIAL WHERE ISVALID = 1 AND ISNULL(PID,1) = {0} {1}", Pid,
                string.Format(Pid != 1 ? " AND COMMODITY_TYPE = '{0}' " : " AND (COMMODITY_TYPE = '{0}' OR COMMODITY_TYPE IS NULL ) ", EscapeSql(GoodsTypeName)));
            try
            {
                DataTable SqlData = TouchCashier.WorkUtils.PublicStore.SyBaseHelper.QueryOdbc(@Sql).Tables[0];
                if (SqlData.Rows.Count > 0)
                {
                    foreach (DataRow dr in SqlData.Rows)
                    {
                        // MATERIAL_ID is cast straight to decimal, so the column must come back as
                        // a decimal. Any exception here ends the loop and is only logged, leaving
                        // the rest of the list unfilled. No mode is passed, so CreateType stays
                        // null and a click on this entry deletes it.
                        GoodsMateralButton GoodsMateralOptional = new GoodsMateralButton(dr["MATERIAL_NAME"].ToString(), "", (decimal)dr["MATERIAL_ID"]) { Width = 135, Height = 55, Margin = new Thickness(10, 8, 6, 6) };
                        // A name outside the five cases creates a button that is never added to
                        // any list.
                        switch (listBoxName)
                        {
                            case "ListOptional":
                                GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked;
                                this.ListOptional.Items.Add(GoodsMateralOptional);
                                break;
                            case "ListOptional2":
                                GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked1;
                                this.ListOptional2.Items.Add(GoodsMateralOptional);
                                break;
                            case "ListOptional3":
                                GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked2;
                                this.ListOptional3.Items.Add(GoodsMateralOptional);
                                break;
                            case "ListOptional4":
                                GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked3;
                                this.ListOptional4.Items.Add(GoodsMateralOptional);
                                break;
                            case "ListOptional5":
                                GoodsMateralOptional.OptionalBtnClicked += GoodsMateralButton_OptionalBtnClicked4;
                                this.ListOptional5.Items.Add(GoodsMateralOptional);
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Load errors are logged without any message to the user; Window_Loaded still
                // appends the Add button afterwards.
                TouchCashier.WorkUtils.PublicStore.LoggerHelper.WriteLogger("商品配料修改加载异常:" + ex.Message);
            }
        }

        //保存
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is written here because each insert and delete was already committed;
            // setting DialogResult only makes the caller's ShowDialog return true.
            this.DialogResult = true;
            this.Close();
        }

        private void BtnReturn_TouchDown(object sender, TouchEventArgs e)
        {
            // Touch path for the close button, closing straight from the touch-down.
            this.Close();
        }
    }
}
