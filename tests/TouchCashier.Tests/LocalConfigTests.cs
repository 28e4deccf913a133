/*
 * Checks how LocalConfiguration turns rows in T_Configuration into LocalConfig fields. Config
 * clears the table and writes name/value pairs, and the tests read the resulting fields, derived
 * URIs and defaults. The last test resolves the login logo URI for the default owner unit and
 * looks it up among the image assembly's embedded resources.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Resources;
using TouchCashier.WorkUtils;
using TouchCashier.WorkUtils.Other;
using Xunit;

namespace TouchCashier.Tests
{
    public class LocalConfigTests
    {
        /// <summary>
        /// Takes alternating names and values, so an odd-length argument list would index past its
        /// end.
        /// </summary>
        static void Config(params string[] nameValues)
        {
            TestDatabase.Clear("T_Configuration");
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                LocalConfig.UpdateLocalConfig(nameValues[i], nameValues[i + 1]);
            }
        }

        [Fact]
        public void ConfiguredKeysReachLocalConfigAndBuildCloudUris()
        {
            // The key "ShopCode" in mixed case still ends up in Code_Shop.
            Config("serverpartcode", "348888", "ShopCode", "101", "machinecode", "01", "server_ip", "127.0.0.1",
                "xpprint_num", "2", "istouch", "1", "version", "YSv0.0.1");
            Assert.True(LocalConfig.LocalConfiguration());
            Assert.Equal("101", LocalConfig.Code_Shop);
            Assert.Equal("2", LocalConfig.PrintNum_Ticket);
            Assert.True(LocalConfig.IsTouch);
            // Both cloud URIs are built from server_ip, on ports 7198 and 7199.
            Assert.Equal("http://127.0.0.1:7198/webApi_publish", LocalConfig.Cloud_ApiServerUri);
            Assert.Equal("ws://127.0.0.1:7199/", LocalConfig.Cloud_WebSocketUri);
            Assert.True(LocalConfig.IsProxyMobilePay);
            // 本地版本号与程序不一致时改写为程序版本
            Assert.NotEqual("YSv0.0.1", LocalConfig.PosVersion);
            Assert.Equal(LocalConfig.PosVersion, LocalConfig.GetLocalConfig("version", ""));
        }

        [Fact]
        public void MissingMachineCodeFailsAndDefaultsApply()
        {
            // Sets these fields to null first, so the values seen afterwards come from this run.
            LocalConfig.Code_Machine = LocalConfig.ServerIp = LocalConfig.PrintNum_Ticket = LocalConfig.KitchenPrintIP2 = null;
            Config("serverpartcode", "348888", "shopcode", "101", "kitchenprintip", "127.0.0.1", "mobilepayoperators", "未知");
            // Returns false without machinecode, but the checks below show that defaults are still
            // applied.
            Assert.False(LocalConfig.LocalConfiguration());
            Assert.Equal("1", LocalConfig.PrintNum_Ticket);
            // With only kitchenprintip configured, its value appears in KitchenPrintIP2.
            Assert.Equal("127.0.0.1", LocalConfig.KitchenPrintIP2);
            // An operator name not in the enumeration falls back to this channel.
            Assert.Equal(libESPay.PayUtils.MobilePayOperators.千丁银联, LocalConfig.MobilePayChannel);
            Assert.Equal("http://pos.cashier.example:7198/webApi_publish", LocalConfig.Cloud_ApiServerUri);
            Assert.False(LocalConfig.IsProxyMobilePay);
        }

        [Fact]
        public void LoginLogoOfDefaultOwnerIsInImageAssembly()
        {
            LocalConfig.OwnerUnit_ID = null;
            Config("serverpartcode", "348888", "shopcode", "101");
            LocalConfig.LocalConfiguration();
            // 同MainWindow登录界面：默认业主单位13不在枚举中
            Enum.TryParse(LocalConfig.OwnerUnit_ID, out Enumeration.OwnerUnitName ownerName);
            // Splits the pack URI "/Assembly;Component/path" into the assembly name and the
            // resource path.
            string[] uri = OwnerLogoHelper.LogoNoNameByLogin(ownerName).TrimStart('/').Split(new[] { ";Component/" }, StringSplitOptions.None);
            using (var reader = new ResourceReader(Assembly.Load(uri[0]).GetManifestResourceStream(uri[0] + ".g.resources")))
            {
                // The path is lowercased because WPF stores resource keys in lowercase in the
                // .g.resources stream.
                Assert.Contains(uri[1].ToLowerInvariant(), reader.Cast<DictionaryEntry>().Select(entry => (string)entry.Key));
            }
        }
    }
}
