namespace ZenreZo.Utilities
{
    /// <summary>
    /// Values are explicit, so default(SaveMode) is always New.
    /// </summary>
    public enum SaveMode
    {
        /// <summary>
        /// Save as a new file
        /// </summary>
        New = 0,
        /// <summary>
        /// Overwrite the previous file
        /// </summary>
        Overwrite = 1,
        /// <summary>
        /// Save as a revision of the previous file
        /// </summary>
        Revision = 2
    }
}
