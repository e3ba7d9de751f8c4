/*
 * Small helpers that cut text around separators, trim trailing characters and parse integers,
 * giving "" or 0 instead of throwing when a separator or a number is missing.
 */
using System;
using System.Collections.Generic;

namespace Common
{
    /// <summary>
    /// 字符串处理
    /// </summary>
    public class StringOper
    {
        /// <summary>
        /// 从start位置起按分隔符拆分为list，空项不要
        /// </summary>
        public static List<string> StrToList(string str, int start, char separator)
        {
            // A start past the end of str throws, while a start equal to its length gives an empty
            // list; "a,,b" with start 0 and ',' gives ["a", "b"].
            return new List<string>(str.Substring(start).Split(new char[] { separator }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// 第一个sep左边的文本，没有sep时为空串
        /// </summary>
        public static string GetLeftStr(string str, string sep)
        {
            int i = str.IndexOf(sep);
            return i < 0 ? "" : str.Substring(0, i);
        }

        /// <summary>
        /// 第一个sep右边的文本，没有sep时为空串
        /// </summary>
        public static string GetRightStr(string str, string sep)
        {
            int i = str.IndexOf(sep);
            // Only the first sep splits: GetRightStr("k=v=w", "=") gives "v=w", and GetLeftStr on
            // the same input gives "k".
            return i < 0 ? "" : str.Substring(i + sep.Length);
        }

        /// <summary>
        /// 第一个left与其后第一个right之间的文本，缺一时为空串
        /// </summary>
        public static string GetMidStr(string str, string left, string right)
        {
            int i = str.IndexOf(left);
            if (i < 0) return "";
            i += left.Length;
            // The search for right begins after left, so GetMidStr("[a][b]", "[", "]") gives "a",
            // not the text up to an earlier right.
            int j = str.IndexOf(right, i);
            return j < 0 ? "" : str.Substring(i, j - i);
        }

        /// <summary>
        /// 转为整数，null或非数字时为0
        /// </summary>
        public static int ObjectToInt(object obj)
        {
            int val;
            // int.TryParse accepts surrounding whitespace, so " 12 " gives 12, while "3.5" and a
            // value beyond int's range both give 0.
            return obj != null && int.TryParse(obj.ToString(), out val) ? val : 0;
        }

        /// <summary>
        /// 去掉右端的字符c
        /// </summary>
        public static string DelRightChar(string str, char c)
        {
            // Every trailing c goes, not only one: "1,2,," gives "1,2".
            return str.TrimEnd(c);
        }
    }
}
