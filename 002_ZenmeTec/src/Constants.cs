namespace ZenmeTec
{
    public static class Constants
    {
        /// <summary>
        /// Device models with a behaviour of their own: PosPad is the Moneris P400 in POSPAD mode
        /// (LanvaliaEftDeviceModel.Verifone_P400_Pospad), the only one that loads BIN ranges.
        /// </summary>
        public enum Eft_Device_Type
        {
            PosPad = 16
        }
    }
}
