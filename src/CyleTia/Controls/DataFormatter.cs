/*
 * Converts values to display text, and text back to typed values, using the current culture.
 * FormatText picks an output by DataFormat, first inferring a date or time format when Default is
 * given. Without a matching case it keeps the value's ToString. TryParse handles a fixed set of
 * types. For numbers it first extracts the first run of digits, signs and separators with a regex
 * built once from the culture, so surrounding text such as a unit is ignored.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using QuataTro.CyleTia.Api;
using CyleTia.Api;
using CyleTia.Api.Entity;


namespace CyleTia.Controls
{
    public static class DataFormatter
    {
        /// <summary>
        /// Built once from the culture current at type initialisation, so a later culture change
        /// does not alter which characters are accepted.
        /// </summary>
        private static Regex _rxNumberValue;

        static DataFormatter()
        {
            var pattern = new StringBuilder();
            pattern.Append(@"[\d");
            // Each culture symbol is escaped for use inside a character class. With "-", "+", ","
            // and "." the pattern is [\d\-+,.]+.
            pattern.Append(CharClassEscape(NumberFormatInfo.CurrentInfo.NegativeSign));
            pattern.Append(CharClassEscape(NumberFormatInfo.CurrentInfo.PositiveSign));
            pattern.Append(CharClassEscape(NumberFormatInfo.CurrentInfo.NumberGroupSeparator));
            pattern.Append(CharClassEscape(NumberFormatInfo.CurrentInfo.NumberDecimalSeparator));
            pattern.Append("]+");

            _rxNumberValue = new Regex(pattern.ToString(), RegexOptions.Singleline);
        }

        private static string CharClassEscape(string value)
        {
            // Backslash is replaced first so the backslashes added for the hyphen and the bracket
            // are not doubled.
            return value.Replace(@"\", @"\\").Replace(@"-", @"\-").Replace(@"]", @"\]");
        }


        /// <summary>
        /// Returns "" for null and otherwise starts from value.ToString(), so an unhandled type and
        /// format pair still yields text. decimalPlaces reaches the "F" and "P" formats through the
        /// cloned culture, and it also selects the millisecond TimeSpan layout.
        /// </summary>
        public static string FormatText(object value, DataFormat textFormat, int decimalPlaces)
        {
            if (value == null)
            {
                return "";
            }

            string result = value.ToString();
            // The clone is a writable copy, so the digit counts set here affect only this call.
            CultureInfo culture = (CultureInfo)CultureInfo.CurrentCulture.Clone();
            culture.NumberFormat.NumberDecimalDigits = decimalPlaces;
            culture.NumberFormat.PercentDecimalDigits = decimalPlaces;

            // With Default, a TimeSpan becomes a time of day, and a DateTime or DateTimeUtc
            // becomes a short date plus short time. Other types keep Default and fall through to
            // ToString.
            if (textFormat == DataFormat.Default)
            {
                if (value is TimeSpan)
                {
                    textFormat = DataFormat.TimeOfDay;
                }
                else if (value is DateTime)
                {
                    textFormat = DataFormat.DateTimeOfDay;
                }
                else if (value is DateTimeUtc)
                {
                    textFormat = DataFormat.DateTimeOfDay;
                }
            }

            switch (textFormat)
            {
                case DataFormat.Date:
                    if (value is DateTimeUtc)
                    {
                        var dt = (DateTimeUtc)value;
                        // An empty DateTimeUtc, or DateTime.MinValue below, counts as no date and
                        // is shown as empty text.
                        if (dt.IsEmpty)
                        {
                            result = "";
                        }
                        else
                        {
                            result = dt.LocalTime.ToShortDateString();
                        }
                    }
                    else if (value is DateTime)
                    {
                        var dt = (DateTime)value;
                        if (dt == DateTime.MinValue)
                        {
                            result = "";
                        }
                        else
                        {
                            result = dt.ToShortDateString();
                        }
                    }
                    break;

                case DataFormat.DateTimeOfDay:
                    if (value is DateTimeUtc)
                    {
                        var dt = (DateTimeUtc)value;
                        if (dt.IsEmpty)
                        {
                            result = "";
                        }
                        else
                        {
                            // "{0:d} {0:t}" gives the culture's short date pattern, a space, then
                            // its short time pattern, applied to the local time.
                            result = string.Format("{0:d} {0:t}", dt.LocalTime);
                        }
                    }
                    else if (value is DateTime)
                    {
                        var dt = (DateTime)value;
                        if (dt == DateTime.MinValue)
                        {
                            result = "";
                        }
                        else
                        {
                            result = string.Format("{0:d} {0:t}", dt);
                        }
                    }
                    break;

                case DataFormat.Decimal:
                    if (value is double)
                    {
                        result = ((double)value).ToString("F", culture);
                    }
                    else if (value is decimal)
                    {
                        // decimal uses a fixed two-place pattern, while double and float take
                        // decimalPlaces through "F". So 2.5 with decimalPlaces 3 prints 2.500 as a
                        // double but 2.50 as a decimal.
                        result = ((decimal)value).ToString("0.00", culture);
                    }

                    if (value is float)
                    {
                        result = ((float)value).ToString("F", culture);
                    }
                    break;

                case DataFormat.Percentage:
                    if (value is double || value is float || value is decimal)
                    {
                        // "P" multiplies by 100, so 0.256 with decimalPlaces 1 gives 25.6 with the
                        // culture's percent sign.
                        result = ((IFormattable)value).ToString("P", culture);
                    }
                    break;

                case DataFormat.YesNo:
                    if (value is bool)
                    {
                        result = (bool)value ? SharedStringResources.BoolTrue : SharedStringResources.BoolFalse;
                    }

                    break;

                case DataFormat.TimeOfDay:
                case DataFormat.TimeOfDayWithSeconds:
                    if (value is DateTimeUtc)
                    {
                        // Dates are reduced to their time part, DateTimeUtc after conversion to
                        // local time, so both take the TimeSpan branch below.
                        value = ((DateTimeUtc)value).LocalTime.TimeOfDay;
                    }
                    else if (value is DateTime)
                    {
                        value = ((DateTime)value).TimeOfDay;
                    }

                    if (value is TimeSpan)
                    {
                        if (textFormat == DataFormat.TimeOfDay)
                        {
                            // The ticks are turned into a DateTime so the culture's short ("t") or
                            // long ("T") time pattern formats them, showing the time without or
                            // with seconds.
                            result = string.Format("{0:t}", new DateTime(((TimeSpan)value).Ticks));
                        }
                        else
                        {
                            result = string.Format("{0:T}", new DateTime(((TimeSpan)value).Ticks));
                        }
                    }
                    break;
                case DataFormat.TimeSpan:
                    if (value is TimeSpan?)
                    {
                        if (((TimeSpan?)value).HasValue)
                        {
                            value = ((TimeSpan?)value).Value;
                        }
                    }
                    if (value is TimeSpan)
                    {
                        var ts = (TimeSpan)value;
                        // Branches are checked in order: more than two days either way uses the
                        // days format, decimalPlaces above 2 adds milliseconds, an hour or more
                        // uses hours, and otherwise minutes. Later parts are made absolute, so
                        // only the leading number carries the sign. For example, 90 minutes with
                        // decimalPlaces 2 takes the hours format with 1 hour and 30 minutes.
                        if (Math.Abs(ts.TotalDays) > 2.0)
                        {
                            result = string.Format(SharedStringResources.TimeSpanFormatDays,
                                ts.Days, Math.Abs(ts.Hours), Math.Abs(ts.Minutes), Math.Abs(ts.Seconds), Math.Abs(ts.Milliseconds));
                        }
                        else if (decimalPlaces > 2)
                        {
                            result = string.Format(SharedStringResources.TimeSpanFormatWithMs,
                                "0", (int)ts.TotalHours, Math.Abs(ts.Minutes), Math.Abs(ts.Seconds), Math.Abs(ts.Milliseconds));
                        }
                        else if (Math.Abs(ts.TotalHours) >= 1.0)
                        {
                            result = string.Format(SharedStringResources.TimeSpanFormatHours,
                                "0", (int)ts.TotalHours, Math.Abs(ts.Minutes), Math.Abs(ts.Seconds), Math.Abs(ts.Milliseconds));
                        }
                        else
                        {
                            result = string.Format(SharedStringResources.TimeSpanFormatMinutes,
                                "0", (int)ts.TotalHours, Math.Abs(ts.Minutes), Math.Abs(ts.Seconds), Math.Abs(ts.Milliseconds));
                        }
                    }
                    break;

                case DataFormat.ByteSize:
                    // Convert.ChangeType needs a convertible value. The thresholds are decimal
                    // while the divisors are binary, so 1,500,000,000 bytes shows as 1.40 GiB, and
                    // 500,000 bytes shows as 488 KiB through integer division.
                    long numberBytes = (long)Convert.ChangeType(value, typeof(long));
                    if (numberBytes > 1000000000)
                    {
                        result = string.Format("{0:0.00} GiB", numberBytes / 1073741824.0);
                    }
                    else if (numberBytes > 1000000)
                    {
                        result = string.Format("{0:0} MiB", numberBytes / 1048576.0);
                    }
                    else
                    {
                        result = string.Format("{0:0} KiB", numberBytes / 1024);
                    }
                    break;

                case DataFormat.PersonName:
                    // The value is cast to string and then converted to PersonName, so this format
                    // expects a string.
                    result = TemplateDefinitions.Person_NamePresentation.Format((PersonName)(string)value);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Empty text succeeds with a null result, meaning no value. Only these exact types are
        /// matched, so a nullable type such as int? must be unwrapped first. For numeric types only
        /// the first regex match is parsed, so "1,234 kg" gives 1234 under en-US.
        /// </summary>
        public static bool TryParse(string value, Type desiredType, out object result)
        {
            result = null;

            if (value == "")
            {
                return true;
            }


            bool succeeded = false;
            if (desiredType == typeof(string))
            {
                result = value;
                return true;
            }

            if (desiredType == typeof(int))
            {
                int i;
                Match m = _rxNumberValue.Match(value);
                if (m.Success)
                {
                    // Parsing uses the current culture's number format, the one values are
                    // formatted with.
                    succeeded = int.TryParse(m.Value, NumberStyles.Number, NumberFormatInfo.CurrentInfo,
                                             out i);
                    // When the match does not parse, result is still set, to 0, alongside a false
                    // return. When nothing matches, result stays null.
                    result = i;
                }

                return succeeded;
            }

            if (desiredType == typeof(long))
            {
                long l;
                Match m = _rxNumberValue.Match(value);
                if (m.Success)
                {
                    succeeded = long.TryParse(m.Value, NumberStyles.Number, NumberFormatInfo.CurrentInfo,
                                              out l);
                    result = l;
                }

                return succeeded;
            }

            if (desiredType == typeof(double))
            {
                double d;
                Match m = _rxNumberValue.Match(value);
                if (m.Success)
                {
                    succeeded = double.TryParse(m.Value, NumberStyles.Number, NumberFormatInfo.CurrentInfo,
                                                out d);
                    result = d;
                }

                return succeeded;
            }

            if (desiredType == typeof(DateTime))
            {
                DateTime aux;
                // Dates and time spans skip the regex and are parsed from the trimmed text as a
                // whole.
                succeeded = DateTime.TryParse(value.Trim(), out aux);
                result = aux;
                return succeeded;
            }

            if (desiredType == typeof(decimal))
            {
                decimal aux;
                Match m = _rxNumberValue.Match(value);
                if (m.Success)
                {
                    succeeded = decimal.TryParse(m.Value, NumberStyles.Number, NumberFormatInfo.CurrentInfo,
                                                 out aux);
                    result = aux;
                }

                return succeeded;
            }

            if (desiredType == typeof(TimeSpan))
            {
                TimeSpan aux;
                succeeded = TimeSpan.TryParse(value.Trim(), out aux);
                result = aux;
                return succeeded;
            }

            return false;
        }
    }
}
