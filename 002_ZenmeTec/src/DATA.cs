namespace ZenmeTec
{
    /// <summary>
    /// Link bytes of the POSPAD exchange: ACK/NACK acknowledge a frame, EOT ends it.
    /// </summary>
    public enum DATA
    {
        EOT = 0x04,
        ACK = 0x06,
        NACK = 0x15
    }
}
