/*
 * Nests two data holders: an end-account record with several string payloads and a list of
 * commodity-sale records, where each record carries an optional index, optional start and end
 * dates, and its own MD5 string.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace TouchCashier.Model
{
    public class ScanDataModel
    {
        public class EndaccountData
        {
            public decimal? DataIndex { get; set; }
            public DateTime? DataStartDate { get; set; }
            public DateTime? DataEndDate { get; set; }
            public string EndAccountDataString { get; set; }
            public string PersonDataString { get; set; }
            public string InspectionDataString { get; set; }
            public string DifferenceDataString { get; set; }
            public string DataMD5String { get; set; }
            /// <summary>
            /// Null until assigned; each CommoditySaleData in it keeps its own DataMD5String,
            /// separate from the parent record's.
            /// </summary>
            public List<CommoditySaleData> CommoditySaleDataList { get; set; }
        }
        public class CommoditySaleData
        {
            public decimal? DataIndex { get; set; }
            public DateTime? DataStartDate { get; set; }
            public DateTime? DataEndDate { get; set; }
            public string CommoditySaleDataString { get; set; }
            public string DataMD5String { get; set; }
        }
    }
}
