/*
 * Spells a money amount in Chinese capital numerals with their units, and builds the next
 * sequential code from a date template and the latest existing code.
 */
using System;

namespace BELSABEX
{
    public class text
    {
        //大小写转换
        public static string ConvertToCn(decimal num)
        {
            string digitChars = "零壹贰叁肆伍陆柒捌玖";
            string unitChars = "万仟佰拾亿仟佰拾万仟佰拾元角分";
            string digit = "";
            string numStr = "";
            string result = "";
            int index;
            int length;
            string digitText = "";
            string unitText = "";
            int zeroCount = 0;

            // The sign is dropped and the amount is rounded to fen, so each digit of the string is
            // a fen place. More than 15 digits means more than 13 yuan digits, which is rejected.
            num = Math.Round(Math.Abs(num), 2);   //保留两位小数
            numStr = ((long)(num * 100)).ToString();   //以分为单位
            length = numStr.Length;
            if (length > 15)
            {
                return "溢出";
            }

            // Keeps the last length units so each digit lines up with its unit, with 分 always
            // last. Example: 1005.30 gives 100530, length 6, and the units 仟佰拾元角分.
            unitChars = unitChars.Substring(15 - length);   //取出对应位数的单位
            for (index = 0; index < length; index++)
            {
                digit = numStr.Substring(index, 1);
                int digitValue = Convert.ToInt32(digit);
                // The offsets length-3, -7, -11 and -15 are the 元, 万, 亿 and top 万 positions, which
                // can keep their unit after zeros. Elsewhere a zero writes nothing and is counted,
                // so the next nonzero digit gets a single 零. Tracing 100530: 壹仟, two zeros
                // skipped, 零伍元, 叁角, and a final zero adds nothing, giving 壹仟零伍元叁角.
                if (index != length - 3 && index != length - 7 && index != length - 11 && index != length - 15)
                {
                    //非元、万、亿位
                    if (digit == "0")
                    {
                        digitText = "";
                        unitText = "";
                        zeroCount++;
                    }
                    else if (digit != "0" && zeroCount != 0)
                    {
                        digitText = "零" + digitChars.Substring(digitValue, 1);
                        unitText = unitChars.Substring(index, 1);
                        zeroCount = 0;
                    }
                    else
                    {
                        digitText = digitChars.Substring(digitValue, 1);
                        unitText = unitChars.Substring(index, 1);
                        zeroCount = 0;
                    }
                }
                else
                {
                    //元、万、亿位
                    if (digit != "0" && zeroCount != 0)
                    {
                        digitText = "零" + digitChars.Substring(digitValue, 1);
                        unitText = unitChars.Substring(index, 1);
                        zeroCount = 0;
                    }
                    else if (digit != "0" && zeroCount == 0)
                    {
                        digitText = digitChars.Substring(digitValue, 1);
                        unitText = unitChars.Substring(index, 1);
                        zeroCount = 0;
                    }
                    else if (digit == "0" && zeroCount >= 3)
                    {
                        digitText = "";
                        unitText = "";
                        zeroCount++;
                    }
                    else if (length >= 11)
                    {
                        digitText = "";
                        unitText = unitChars.Substring(index, 1);
                        zeroCount++;
                    }
                    else
                    {
                        digitText = "";
                        unitText = unitChars.Substring(index, 1);
                        zeroCount++;
                    }
                }
                // The 元 and 亿 units are forced even when their digit is zero; for example, 100
                // gives 壹佰元, which then receives 整.
                if (index == length - 11 || index == length - 3)
                {
                    //亿位和元位必须写单位
                    unitText = unitChars.Substring(index, 1);
                }
                result = result + digitText + unitText;
            }

            // Zero gives 零元, which then receives 整 like any amount ending in whole yuan.
            if (num == 0)
            {
                result = "零元";
            }
            if (result[result.Length - 1] == '元')
            {
                result += "整";
            }
            return result;
        }


         /// <summary>
        /// 根据规则生成编码
        /// 思路分解：
        /// ② 分离规则中的数字部分，作为循环号的长度
        /// ③ 找到当前数据最大值，比较后，取大于当前数据最大值的值
        /// 规则格式（格式说明：yy年 MM月 dd日 HH时 mm分 ss秒 体现在流水号中：00    采购单号格式：PPYYMMDD00    流水号计算规则：每天重新计数，可以以PPMM对LIKE查询
        /// 采购单号格式：PPYYMMDD00
        /// 流水号计算规则：每天重新计数，可以以PPMM对LIKE查询
        /// 参数说明：规则 codeRole eg. yyMMdd00
        /// 编排方式：yyMMdd（日期部分）  00（流水号部分）
        /// </summary>
        public static string getRoleCode(string codeRole, string nowCode)
        {
            string[] timeLetter = new string[] { "yy", "MM", "dd", "HH", "mm", "ss" };
            int wIndex = -1;
            int wLength = 1;
            string wWriteLetter = "";
            // Only the first run of zeros counts: its position and width locate the serial number,
            // and the zeros themselves become the number format. Positions are taken before date
            // tokens are replaced; this still lines up because each of yy, MM, dd, HH, mm and ss
            // becomes exactly two digits.
            System.Text.RegularExpressions.MatchCollection mList = System.Text.RegularExpressions.Regex.Matches(codeRole, @"0{1,}");
            if (mList.Count > 0)
            {
                wIndex = codeRole.IndexOf(mList[0].Value);
                wLength = mList[0].Value.Length;
                wWriteLetter = mList[0].Value;
            }
            foreach (string t in timeLetter)
            {
                codeRole = codeRole.Replace(t, DateTime.Now.ToString(t));
            }
            int nIndex = 0;
            // The serial is what is left of nowCode after the dated prefix and suffix are removed.
            // Example: template PPyyMMdd00 and a nowCode made of today's prefix followed by 07
            // gives 7, so the new code ends in 08. A null or too-short nowCode starts at 01.
            if (nowCode != null && nowCode.Length >= wIndex + wLength)
            {
                string numStr = nowCode.Replace(codeRole.Substring(0, wIndex), "");
                if (nowCode.Length > wIndex + wLength)
                    numStr = numStr.Replace(codeRole.Substring(wIndex + wLength), "");
                if (!int.TryParse(numStr, out nIndex))
                {
                    nIndex = 0;
                }
            }
            nIndex++;
            // The incremented serial is formatted with the zero run, so it can grow wider: serial
            // 100 with format 00 prints as 100.
            if (wIndex > -1 && wWriteLetter != "")
                codeRole = codeRole.Substring(0, wIndex) + nIndex.ToString(wWriteLetter) + codeRole.Substring(wIndex + wLength);
            return codeRole;
        }
    }
}
