using System;
using EFT_LORDATIX.Utilities;

namespace EFT_LORDATIX.Models
{
    /// <summary>
    /// Error with English and French text. Description picks the language at read time.
    /// </summary>
    public class Error
    {
        private static ILanguage lang;

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EFT_LORDATIX.Models.Error"/> class.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="message">Message.</param>
        public Error(int code, string message)
        {
            this.code = code;
            this.message = message;
            if (lang == null) lang = new LanguageUtil();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:EFT_LORDATIX.Models.Error"/> class.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="messageEN">Message en.</param>
        /// <param name="messageFR">Message fr.</param>
        public Error(int code, string messageEN, string messageFR)
        {
            this.code = code;
            this.messageEN = messageEN;
            this.messageFR = messageFR;
            // Creates a default language source on first construction only. An instance injected
            // earlier is kept.
            if (lang == null) lang = new LanguageUtil();
        }

        public static void injectDependency(ILanguage ilang)
        {
            lang = ilang;
        }

        /// <summary>
        /// Gets or sets the message.
        /// </summary>
        /// <value>The message.</value>
        public string message { get; set; }

        /// <summary>
        /// Gets or sets the timestamp.
        /// </summary>
        /// <value>The timestamp.</value>
        public long timestamp { get; set; }

        /// <summary>
        /// Gets or sets the code.
        /// </summary>
        /// <value>The code.</value>
        public int code { get; set; }

        /// <summary>
        /// Gets or sets the message en.
        /// </summary>
        /// <value>The message en.</value>
        public string messageEN { get; set; }

        /// <summary>
        /// Gets or sets the message fr.
        /// </summary>
        /// <value>The message fr.</value>
        public string messageFR { get; set; }

        public int Code { get => this.code; }
        /// <summary>
        /// Only the code "fr" selects French, and every other code falls back to English. An error
        /// built from a single message has neither text and gives that message.
        /// </summary>
        public String Description { get => (lang.getLanguageCode().Equals("fr") ? this.messageFR : this.messageEN) ?? this.message; }
        public String DescriptionEn { get => this.messageEN;}
        public String DescriptionFr { get => this.messageFR;}
    }
}
