/*
 * Records one change of this machine's local settings as paired _Old and _New strings for each
 * setting, plus a Guid-named string, a Mac-named string and an operation time; nothing here checks
 * the format of any value.
 */
using System;

namespace TouchCashier.Model
{
    public class MachineChangeLogModel
    {
        public string MachineChangeLog_Guid { get; set; }
        public string MachineChangeLog_Mac { get; set; }
        public string MachineCode_Old { get; set; }
        public string MachineCode_New { get; set; }
        public string ServerpartCode_Old { get; set; }
        public string ServerpartCode_New { get; set; }
        public string ServerpartName_Old { get; set; }
        public string ServerpartName_New { get; set; }
        public string ShopCode_Old { get; set; }
        public string ShopCode_New { get; set; }
        public string ShopName_Old { get; set; }
        public string ShopName_New { get; set; }
        public string ServerIP_Old { get; set; }
        public string ServerIP_New { get; set; }
        public string ServicePort_Old { get; set; }
        public string ServicePort_New { get; set; }
        public string DataServicePort_Old { get; set; }
        public string DataServicePort_New { get; set; }
        public string MobilePayOperators_Old { get; set; }
        public string MobilePayOperators_New { get; set; }
        public string ExpiryDate_Old { get; set; }
        public string ExpiryDate_New { get; set; }
        /// <summary>
        /// Operate_Date is a non-nullable DateTime, so an instance whose time was never set carries
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime Operate_Date { get; set; }
    }
}
