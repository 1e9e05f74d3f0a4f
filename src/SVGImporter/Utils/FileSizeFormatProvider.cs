/*
 * Custom formatter that renders byte counts with a binary unit suffix when the format string
 * starts with "fs". Every other case goes to the argument's own formatting. GetFormat returns this
 * object only for ICustomFormatter, so string.Format sends each placeholder through Format.
 */
using System;

namespace SVGImporter.Utils
{
    public class FileSizeFormatProvider : IFormatProvider, ICustomFormatter
    {
        private const string fileSizeFormat = "fs";
        private const decimal OneKiloByte = 1024M;
        private const decimal OneMegaByte = OneKiloByte * 1024M;
        private const decimal OneGigaByte = OneMegaByte * 1024M;

        public object GetFormat(Type formatType)
        {
            if (formatType == typeof(ICustomFormatter))
                return this;

            return null;
        }

        public string Format(string format, object arg, IFormatProvider formatProvider)
        {
            if (format == null || !format.StartsWith(fileSizeFormat))
                return defaultFormat(format, arg, formatProvider);

            // Strings fall back even when they hold digits, so "1024" is not scaled; values that
            // Convert.ToDecimal rejects with InvalidCastException also fall back.
            if (arg is string)
                return defaultFormat(format, arg, formatProvider);

            decimal size;
            try
            {
                size = Convert.ToDecimal(arg);
            }
            catch (InvalidCastException)
            {
                return defaultFormat(format, arg, formatProvider);
            }

            string suffix;
            // Comparisons are strict, so exactly 1024 stays in bytes, while 1536 becomes 1.5 with
            // the kB suffix.
            if (size > OneGigaByte)
            {
                size /= OneGigaByte;
                suffix = "GB";
            }
            else if (size > OneMegaByte)
            {
                size /= OneMegaByte;
                suffix = "MB";
            }
            else if (size > OneKiloByte)
            {
                size /= OneKiloByte;
                suffix = "kB";
            }
            else
            {
                suffix = " B";
            }

            // Text after "fs" is the digit count for N formatting and defaults to 2. For example,
            // "fs1" with 1536 gives 1.5kB, and plain "fs" with 500 gives 500.00 B.
            string precision = format.Substring(2);
            if (string.IsNullOrEmpty(precision))
                precision = "2";

            return string.Format("{0:N" + precision + "}{1}", size, suffix);
        }

        /// <summary>
        /// Uses IFormattable.ToString when the argument supports it, otherwise ToString, and
        /// returns an empty string for null.
        /// </summary>
        private static string defaultFormat(string format, object arg, IFormatProvider formatProvider)
        {
            IFormattable formattableArg = arg as IFormattable;
            if (formattableArg != null)
                return formattableArg.ToString(format, formatProvider);

            return arg != null ? arg.ToString() : string.Empty;
        }
    }

}
