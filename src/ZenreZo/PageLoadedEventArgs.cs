using System;

namespace ZenreZo
{
    /// <summary>
    /// Raised by an attachment source when a page of data has been loaded.
    /// </summary>
    public class PageLoadedEventArgs : EventArgs
    {
    }
}
