/*
 * Declares the handler signature that passes NotifyEventArgs together with a sender.
 */
using TouchCashier.Model.Other;

namespace TouchCashier.WorkUtils.Other
{
    public delegate void Notify(object sender, NotifyEventArgs e);
}
