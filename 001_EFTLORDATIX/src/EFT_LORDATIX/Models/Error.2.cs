namespace EFT_LORDATIX.Models
{
    /// <summary>
    /// Error.
    /// </summary>
    public class Error
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="T:EFT_LORDATIX.Models.Error"/> class.
        /// </summary>
        /// <param name="code">Code.</param>
        /// <param name="message">Message.</param>
        public Error(int code, string message)
        {
            this.code = code;
            this.message = message;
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
    }
}
