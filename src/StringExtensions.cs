namespace MELLAFEN
{
    /// <summary>
    /// Calls on a string that read it as a number or as a localization key.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Same as ParseHelper.ParseInt: empty gives 0, other non-numeric text throws.
        /// </summary>
        public static int ParseInt(this string value)
        {
            return ParseHelper.ParseInt(value);
        }

        /// <summary>
        /// The localized text of this key in the current language.
        /// </summary>
        public static string Get(this string key)
        {
            return Localization.Get(key);
        }
    }
}
