namespace ZenmeTec.App
{
    public static class MiriRenTerminal
    {
        /// <summary>
        /// Values of request.ManualEntry: 0 disables manual card entry, any other value allows it.
        /// </summary>
        public static class ManualEntry
        {
            public const int Disabled = 0;
        }
    }
}
