/*
 * Code-behind for an upload display control that only loads its XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TouchCashier
{
    public partial class UploadTime : UserControl
    {
        public UploadTime()
        {
            InitializeComponent();
        }
    }
}
