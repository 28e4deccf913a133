using System.Linq;

namespace TouchCashier.WorkUtils.Print
{
    /// <summary>
    /// ESC/POS 打印指令（厨房网络打印机）；文字由调用方按 GBK 编码
    /// </summary>
    static class PrinterCmdUtils
    {
        const byte ESC = 0x1B, GS = 0x1D;

        /// <summary>初始化打印机 ESC @</summary>
        public static byte[] init_printer() { return new byte[] { ESC, 0x40 }; }

        /// <summary>打印并走纸 n 行 ESC d n</summary>
        public static byte[] nextLine(int lineNum) { return new byte[] { ESC, 0x64, (byte)lineNum }; }

        /// <summary>左对齐 ESC a 0</summary>
        public static byte[] alignLeft() { return new byte[] { ESC, 0x61, 0 }; }

        /// <summary>居中 ESC a 1</summary>
        public static byte[] alignCenter() { return new byte[] { ESC, 0x61, 1 }; }

        /// <summary>右对齐 ESC a 2</summary>
        public static byte[] alignRight() { return new byte[] { ESC, 0x61, 2 }; }

        /// <summary>加粗 ESC E 1</summary>
        public static byte[] boldOn() { return new byte[] { ESC, 0x45, 1 }; }

        /// <summary>取消加粗 ESC E 0</summary>
        public static byte[] boldOff() { return new byte[] { ESC, 0x45, 0 }; }

        /// <summary>字体放大 num 倍（宽高同时）GS ! n，1 为正常</summary>
        public static byte[] fontSizeSetBig(int num) { return new byte[] { GS, 0x21, (byte)((num - 1) * 0x11) }; }

        /// <summary>字体加高 num 倍（宽度正常）GS ! n</summary>
        public static byte[] fontSizeSetHeight(int num) { return new byte[] { GS, 0x21, (byte)(num - 1) }; }

        /// <summary>走纸到切刀位置并半切 GS V 66 0</summary>
        public static byte[] feedPaperCutPartial() { return new byte[] { GS, 0x56, 0x42, 0 }; }

        /// <summary>按顺序合并多段指令</summary>
        public static byte[] byteMerger(byte[][] byteList) { return byteList.SelectMany(b => b).ToArray(); }
    }
}
