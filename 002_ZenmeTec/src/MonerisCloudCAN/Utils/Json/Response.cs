/*
 * Maps a JSON reply whose single Receipt member deserializes as Detail.
 */
using Newtonsoft.Json;

namespace ZenmeTec.MonerisCloudCAN.Utils.Json
{
    public class Response
    {
        public Detail Receipt { get; set; }
    }

}
