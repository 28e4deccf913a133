using System.Windows.Controls;

namespace TouchCashier.PosUserControl
{
    /// <summary>
    /// 收银用户控件基类
    /// </summary>
    public class UserControlBase : UserControl
    {
    }
}
