/*
 * Holds settings for a tip entry prompt as plain properties: two prompt text lines, four
 * independent flags, and an array of named presets.
 */
namespace ZenmeTec
{
    public class TerminalTipEntry
    {
        public string Prompt               { get; set; }
        public string PromptSecondLine     { get; set; }
        public bool   OpenTip              { get; set; }
        public bool   NoTip                { get; set; }
        public bool   DirectButtonLayout   { get; set; }
        public bool   IsTipBeforeTax       { get; set; }
        public TipPreset[] Presets         { get; set; }
    }

    public class TipPreset
    {
        public string Name    { get; set; }
        /// <summary>
        /// Percent is an int, so it holds only whole numbers.
        /// </summary>
        public int    Percent { get; set; }
    }
}
