namespace CyleTia.Controls
{
    /// <summary>
    /// Display strings of DataFormatter. The days format takes {0} days, {1} hours and {2}
    /// minutes; the others take {1} whole hours, {2} minutes, {3} seconds and {4} milliseconds.
    /// </summary>
    internal static class SharedStringResources
    {
        public const string BoolTrue = "Yes";
        public const string BoolFalse = "No";
        public const string TimeSpanFormatDays = "{0} d {1:00}:{2:00}";
        public const string TimeSpanFormatWithMs = "{1}:{2:00}:{3:00}.{4:000}";
        public const string TimeSpanFormatHours = "{1}:{2:00}:{3:00}";
        public const string TimeSpanFormatMinutes = "{2}:{3:00}";
    }
}
