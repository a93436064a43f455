/*
 * Parses a float that accepts either '.' or ',' as the decimal mark by swapping the other mark for
 * the current culture's separator, returning defVal on failure.
 */
using System.Globalization;

namespace Assets.Scripts.Common
{
	internal class NumbersParser
	{
		private static readonly string Separator = NumberFormatInfo.CurrentInfo.NumberDecimalSeparator;

		private static readonly string NoSeparator = (Separator != ".") ? "." : ",";

		internal static float ParseFloat(string str, float defVal = 0f)
		{
			float result;
			if (!float.TryParse(str.Replace(NoSeparator, Separator), out result))
			{
				return defVal;
			}
			return result;
		}
	}
}
