/*
 * Converts numbers and flags to and from invariant-culture strings, mapping -10000 and 10000 to
 * the words "-inf" and "inf" and back.
 */
using System;
using System.Windows;
using System.Globalization;

namespace editor
{
    public static class Utils
	{
        public static string getIntegerDescription(double integer)
        {
            return stringFromInteger(integer);
        }

        public static String stringFromInteger(double integer)
        {
            if (integer == -10000)
                return "-inf";
            if (integer == 10000)
                return "inf";

            return integer.ToString(CultureInfo.InvariantCulture);
        }

        public static String stringFromBoolean(bool boolean)
        {
            if (boolean == true)
                return "1";
            return "0";
        }

        public static double integerFromString(String integerDescription)
        {
            if (integerDescription.Equals("-inf"))
                return -10000;
            if (integerDescription.Equals("inf"))
                return 10000;

            // Any other text goes to double.Parse, which throws FormatException on text it cannot
            // read.
            return double.Parse(integerDescription, CultureInfo.InvariantCulture);
        }

        public static bool boolFromString(String boolDescription)
        {
            // Only "0" gives false; any other text, such as "false", gives true.
            if (boolDescription.Equals("0"))
                return false;
            return true;
        }
	}
}
