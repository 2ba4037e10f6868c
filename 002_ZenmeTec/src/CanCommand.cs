namespace ZenmeTec
{
    /// <summary>
    /// Framing bytes of the terminal replies: fields are separated by FS and a frame ends with EOT.
    /// </summary>
    public enum CanCommand
    {
        EOT = 0x04,
        FieldSeparator = 0x1C
    }
}
