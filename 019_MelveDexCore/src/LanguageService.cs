/*
 * Defines a fixed set of languages, each pairing a display name with a short language code, and
 * hands them out as a list.
 */
using System.Collections.Generic;

namespace MelveDex.Core
{
    public class LanguageService
    {
        /// <summary>
        /// These are public static fields without readonly, so a reassignment is picked up by later
        /// GetLangList calls.
        /// </summary>
        public static Language Arabic = new Language("Arabic", "ar");
        public static Language Danish = new Language("Danish", "da");
        public static Language English = new Language("English", "en");
        public static Language German = new Language("German", "de");
        public static Language Spanish = new Language("Spanish", "es");
        public static Language Finnish = new Language("Finnish", "fi");
        public static Language French = new Language("French", "fr");
        public static Language Hindi = new Language("Hindi", "hi");
        public static Language Icelandic = new Language("Icelandic", "is");
        public static Language Norwegian = new Language("Norwegian", "nb");
        public static Language Dutch = new Language("Dutch", "nl");
        public static Language Polish = new Language("Polish", "pl");
        public static Language Portuguese = new Language("portuguese", "pt");
        public static Language Russian = new Language("Russian", "ru");
        public static Language Swedish = new Language("Swedish", "sv");
        public static Language Chinese = new Language("Chinese", "zh");

        public static List<Language> GetLangList()
        {
            // A new list is built on each call, so callers can add or remove entries without
            // affecting each other, though the Language objects are shared. The order is as
            // written here, not sorted by name or code.
            return new List<Language> { Arabic, Danish, English, German, Spanish, Finnish, French, Hindi, Icelandic, Norwegian, Dutch, Polish, Portuguese, Russian, Swedish, Chinese };
        }
    }

    /// <summary>
    /// Plain holder of a display name and a language code, both in public mutable fields.
    /// </summary>
    public class Language
    {
        public string Name;
        public string Code;

        public Language(string name, string code)
        {
            Name = name;
            Code = code;
        }
    }
}
