/*
 * Describes the supported scale protocols. Each entry gives the text that ends a frame and a
 * function that turns the frame, minus that ending, into weight text for RS232 to parse.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace POS.SerialPort
{
    /// <summary>
    /// 电子秤型号
    /// </summary>
    public class ElectronicScale
    {
        /// <summary>
        /// 型号名（execScale 的 scaleName）
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 说明（页面显示）
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// 每帧的结束符
        /// </summary>
        internal string End;

        /// <summary>
        /// 从一帧（不含结束符）取出重量
        /// </summary>
        internal Func<string, string> Weight;
    }

    public class ElectronicScaleHelper
    {
        /// <summary>
        /// "ST,GS" takes the first signed number, so "ST,GS,+0001.250kg" yields "+0001.250";
        /// "XK3190-A9" reverses the characters, so "05.2100" yields "0012.50".
        /// </summary>
        private static readonly List<ElectronicScale> scales = new List<ElectronicScale>
        {
            new ElectronicScale { Name = "ST,GS", Description = "通用连续输出：ST,GS,+0001.250kg 回车换行", End = "\r\n", Weight = f => Regex.Match(f, @"[-+]?\d+(\.\d+)?").Value },
            new ElectronicScale { Name = "XK3190-A9", Description = "耀华 XK3190-A9 连续输出：=05.2100（重量倒序）", End = "=", Weight = f => new string(f.Reverse().ToArray()) },
        };

        /// <summary>
        /// 支持的电子秤型号
        /// </summary>
        public static List<ElectronicScale> GetAllElectronicScale()
        {
            // Returns the shared list itself, not a copy.
            return scales;
        }
    }
}
