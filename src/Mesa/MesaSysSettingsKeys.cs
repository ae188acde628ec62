namespace Mesa
{
    /// <summary>
    /// Names of server settings.
    /// </summary>
    public static class MesaSysSettingsKeys
    {
        /// <summary>
        /// bool: invoices start as pre-bills and take payments only once posted.
        /// </summary>
        public const string UsePrebills = "UsePrebills";
    }
}
