using System;
using EFT_LORDATIX.Utilities;

namespace EFT_LORDATIX.Models
{
    /// <summary>
    /// Error with English and French text. Description picks the language at read time.
    /// </summary>
    public class Error
    {
        private int code;
        private string descEn;
        private string descFr;
        private static ILanguage lang;

        public Error(int code, string englishDescription, string frenchDescription)
        {
            this.code = code;
            this.descEn = englishDescription;
            this.descFr = frenchDescription;
            // Creates a default language source on first construction only. An instance injected
            // earlier is kept.
            if (lang == null) lang = new LanguageUtil();
        }

        public static void injectDependency(ILanguage ilang)
        {
            lang = ilang;
        }

        public int Code { get => this.code; }
        /// <summary>
        /// Only the code "fr" selects French, and every other code falls back to English.
        /// </summary>
        public String Description { get => lang.getLanguageCode().Equals("fr") ? this.descFr : this.descEn; }
        public String DescriptionEn { get => this.descEn;}
        public String DescriptionFr { get => this.descFr;}
    }
}
