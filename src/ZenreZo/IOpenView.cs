using System;
using System.Collections.Generic;
using MesaUtilities;

namespace ZenreZo
{
    /// <summary>
    /// The view that displays a form for the user to select an Image from and the
    /// data associated with it
    /// </summary>
    public interface IOpenView
    {
        /// <summary>
        /// Attachments reach the view either as a full list through LoadAttachments or as a paged
        /// source through LoadAttachmentsVirtual.
        /// </summary>
        void LoadObjectTypes(List<FieldInformation> objectTypes);
        void LoadAttachments(List<global::Models.Attachment> attachments);
        void SetLoading(bool loading);
        void ShowError(Exception ex);
        /// <summary>
        /// Returns the attachment the user has selected in the view.
        /// </summary>
        global::Models.Attachment GetSelectedAttachment();
        void SetAttachmentFilter(global::Models.AttachmentFilter filter);

        /// <summary>
        /// Loads a virtualized attachment data source into the view for on-demand paging.
        /// </summary>
        void LoadAttachmentsVirtual(IAttachmentModel dataSource);
    }
}
