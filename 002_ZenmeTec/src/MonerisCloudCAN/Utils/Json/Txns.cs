/*
 * Holds four transaction values as strings, SetlAmount, SetlStat, SalesDoc and RetRef, which JSON
 * binds by property name.
 */
using Newtonsoft.Json;

namespace ZenmeTec.MonerisCloudCAN.Utils.Json
{
    public class Txns
    {
        public string SetlAmount { get; set; }
        public string SetlStat { get; set; }
        public string SalesDoc { get; set; }
        public string RetRef { get; set; }
    }
}
