using System;
using System.Collections.Generic;
using System.ComponentModel;
using TouchCashier.Model.Other;

namespace TouchCashier.WorkUtils.PublicStore
{
    /// <summary>
    /// 枚举辅助类
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// 获取枚举值的描述（[Description]），没有描述时返回名称
        /// </summary>
        public static string GetEnumDesc(Enum e)
        {
            string name = e.ToString();
            var field = e.GetType().GetField(name);
            var desc = field == null ? null : (DescriptionAttribute)Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute));
            return desc == null ? name : desc.Description;
        }

        /// <summary>
        /// 枚举转为列表（名称、值、描述）
        /// </summary>
        public static List<EnumEntity> EnumToList<T>() where T : struct, Enum
        {
            var list = new List<EnumEntity>();
            foreach (Enum e in Enum.GetValues(typeof(T)))
            {
                list.Add(new EnumEntity { EnumName = e.ToString(), EnumValue = Convert.ToInt32(e), Desction = GetEnumDesc(e) });
            }
            return list;
        }
    }
}

namespace TouchCashier.WorkUtils
{
    /// <summary>
    /// 枚举扩展方法（放在TouchCashier.WorkUtils，只引用该命名空间的窗口也可调用）
    /// </summary>
    public static class EnumExtension
    {
        /// <summary>
        /// 获取枚举值的描述
        /// </summary>
        public static string GetEnumDesc(this Enum e) => PublicStore.EnumHelper.GetEnumDesc(e);
    }
}
