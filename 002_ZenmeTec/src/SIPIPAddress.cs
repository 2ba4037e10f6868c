/*
 * Serializable pair of an IP address string and a selection flag.
 */
using System;

namespace ZenmeTec
{
    [Serializable]
    public class SIPIPAddress
    {
        public string IPAddress { get; set; }
        public bool IsSelected { get; set; }
    }
}
