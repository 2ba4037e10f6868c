/*
 * Holds EMV card-read values as strings for Newtonsoft.Json; three properties map to JSON keys
 * that contain spaces, and the rest bind by their own names.
 */
namespace ZenmeTec.MonerisCloudCAN.Utils.Json
{
    public class EmvTagData
    {
        public string Tvr { get; set; }
        public string Arc { get; set; }
        public string Pin { get; set; }
        public string Signature { get; set; }
        public string Mode { get; set; }
        public string Tsi { get; set; }
        /// <summary>
        /// A C# name can't hold spaces, so without this mapping the spaced key wouldn't bind to
        /// this property.
        /// </summary>
        [Newtonsoft.Json.JsonPropertyAttribute("Application Preferred Name")]
        public string ApplicationPreferredName { get; set; }
        public string Aid { get; set; }
        public string Iad { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("Entry Method")]
        public string EntryMethod { get; set; }
        [Newtonsoft.Json.JsonPropertyAttribute("Application Label")]
        public string ApplicationLabel { get; set; }
    }
}
