using System;
using Models;

namespace ZenreZo
{
    /// <summary>
    /// Supplies paged attachment data for rendering.
    /// </summary>
    public interface IAttachmentModel
    {
        /// <summary>
        /// Gets the total number of attachment rows currently available for rendering.
        /// </summary>
        int RowCount { get; }

        /// <summary>
        /// Gets the attachment for the specified row index.
        /// </summary>
        Attachment GetAttachment(int rowIndex);

        /// <summary>
        /// Raised when a new page of data has been loaded.
        /// </summary>
        event EventHandler<PageLoadedEventArgs> PageLoaded;
    }
}
