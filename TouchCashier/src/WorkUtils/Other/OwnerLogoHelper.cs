/*
 * Builds component resource paths to owner logo images in libESImage. Each public method passes
 * its own name via nameof as the file name.
 */
using System;

namespace TouchCashier.WorkUtils.Other
{
    /// <summary>
    /// 业主单位Logo图片路径（libESImage资源程序集中按业主单位分目录）
    /// </summary>
    public static class OwnerLogoHelper
    {
        /// <summary>
        /// 副屏带名称Logo
        /// </summary>
        public static string LogoNameByAuxiliary(Enumeration.OwnerUnitName ownerUnitName)
        {
            return LogoPath(ownerUnitName, nameof(LogoNameByAuxiliary));
        }

        /// <summary>
        /// 销售主界面带名称Logo
        /// </summary>
        public static string LogoNameByMain(Enumeration.OwnerUnitName ownerUnitName)
        {
            return LogoPath(ownerUnitName, nameof(LogoNameByMain));
        }

        /// <summary>
        /// 登录界面不带名称Logo
        /// </summary>
        public static string LogoNoNameByLogin(Enumeration.OwnerUnitName ownerUnitName)
        {
            return LogoPath(ownerUnitName, nameof(LogoNoNameByLogin));
        }

        private static string LogoPath(Enumeration.OwnerUnitName ownerUnitName, string logoName)
        {
            // 未定义的业主单位（如默认的13）用通用Logo目录0
            string folder = Enum.IsDefined(typeof(Enumeration.OwnerUnitName), ownerUnitName) ? ownerUnitName.ToString() : "0";
            // gsyw with LogoNameByMain gives
            // "/libESImage;Component/Image/Logo/gsyw/LogoNameByMain.png". A default value of 0 is
            // undefined and goes to folder 0. Renaming a method changes which file it loads.
            return "/libESImage;Component/Image/Logo/" + folder + "/" + logoName + ".png";
        }
    }
}
