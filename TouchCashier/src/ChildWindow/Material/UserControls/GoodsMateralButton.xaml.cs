/*
 * Entry button for one add-on option, working in three modes set by the constructor: an Add tile,
 * a blank Insert entry with a name box and enter action, or a saved entry with a delete action.
 * Its only event passes the control itself as sender, so the owning window can read and change its
 * fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace TouchCashier.ChildWindow.Material.UserControls
{
    /// <summary>
    /// GoodsMateralButton.xaml 的交互逻辑
    /// </summary>
    public partial class GoodsMateralButton : UserControl
    {
        public delegate void BtnClickHandle(object sender, EventArgs e);

        public event BtnClickHandle OptionalBtnClicked;

        //配料名称
        public string CreateType, MateralName;
        /// <summary>
        /// Stays zero until the entry is loaded from or saved to the database.
        /// </summary>
        public decimal MateralId;

        public GoodsMateralButton(string materalName, string createType = "", decimal materalId = 0)
        {
            InitializeComponent();
            MateralId = materalId;
            // An empty name means a new entry, so the text box for typing a name is shown instead
            // of a label.
            if (materalName != "")
            {
                this.MateralName = materalName;
                this.txtTypeName.Text = materalName;
            }
            else
            {
                this.txtMateralName.Visibility = Visibility.Visible;
            }

            // CreateType is assigned only for Add or Insert, so any other mode leaves it null.
            if (createType == "Add")
            {
                this.CreateType = createType;
                this.gridAdd.Visibility = Visibility.Visible;
                this.gridContext.Visibility = Visibility.Hidden;
            }

            if (createType == "Insert")
            {
                this.CreateType = createType;
                this.btnDel.Visibility = Visibility.Hidden;
                this.btnEnter.Visibility = Visibility.Visible;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (OptionalBtnClicked != null)
                this.OptionalBtnClicked(this, new EventArgs());
        }
    }
}
