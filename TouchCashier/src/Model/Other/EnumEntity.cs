/*
 * Pairs an enum member's name and int value with a description string.
 */
using System;

namespace TouchCashier.Model.Other
{
    public class EnumEntity
    {
        public String Desction { get; set; }
        public String EnumName { get; set; }
        public int EnumValue { get; set; }

    }
}
