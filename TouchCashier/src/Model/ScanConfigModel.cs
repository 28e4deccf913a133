/*
 * Wraps an array of key-value string pairs held in the k and v properties.
 */
using Newtonsoft.Json;

namespace TouchCashier.Model
{
    public class ScanConfigModel
    {
        public Configuration[] Configuration { get; set; }
    }
    public class Configuration
    {
        public string k { get; set; }
        public string v { get; set; }
    }
}
