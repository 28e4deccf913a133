/*
 * Tile showing one commodity type name with either its insert or its delete button visible, chosen
 * by the mode passed in. A click raises CallBackButtonClick with that mode, the name and the tile
 * itself, so the host can act on the type and remove the tile from its list.
 */
using System.Windows;
using System.Windows.Controls;

namespace TouchCashier.ChildWindow.KitchenConfig.UserControls
{
    /// <summary>
    /// CommodityTypeButton.xaml 的交互逻辑
    /// </summary>
    public partial class CommodityTypeButton : UserControl
    {
        public delegate void CallBackClick(string ButtonType, string TypeName, object o);

        public event CallBackClick CallBackButtonClick;

        string ButtonType = "";
        string TypeName = "";

        public CommodityTypeButton(string buttonType, string typeName)
        {
            InitializeComponent();
            ButtonType = buttonType;
            TypeName = typeName;
            txtTypeName.Text = typeName;
            // Modes other than "Insert" or "Delete" leave both buttons at their XAML defaults.
            switch (buttonType)
            {
                case "Insert":
                    this.btnDel.Visibility = Visibility.Collapsed;
                    this.btnInser.Visibility = Visibility.Visible;
                    break;
                case "Delete":
                    this.btnDel.Visibility = Visibility.Visible;
                    this.btnInser.Visibility = Visibility.Collapsed;
                    break;
                default:
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            // With no subscriber the click does nothing.
            if (CallBackButtonClick != null)
            {
                this.CallBackButtonClick(ButtonType, TypeName, this);
            }
        }
    }
}
