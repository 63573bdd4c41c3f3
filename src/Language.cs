using System.Globalization;

namespace XNetAPI
{
    /// <summary>
    /// Chooses the text of a message by the current UI language: Chinese for a zh culture,
    /// English for any other.
    /// </summary>
    public static class Language
    {
        public static string GetString(string zh, string en)
        {
            return CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "zh" ? zh : en;
        }
    }
}
