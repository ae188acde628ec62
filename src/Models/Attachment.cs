namespace Models
{
    /// <summary>
    /// A document attached to an object, as listed in the open view.
    /// </summary>
    public class Attachment
    {
    }

    /// <summary>
    /// What the open view lists attachments by.
    /// </summary>
    public class AttachmentFilter
    {
    }
}
