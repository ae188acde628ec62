using System;

namespace MesaUtilities
{
    /// <summary>
    /// Describes one field of an object for editing, or one object type in a type list (Label and
    /// ObjectType).
    /// </summary>
    public class FieldInformation
    {
        public string Label { get; set; }
        public int ObjectType { get; set; }
        public string FieldId { get; set; }
        /// <summary>
        /// The field's type name, e.g. "Date", "YesNo", "Memo" or "Number".
        /// </summary>
        public string DataType { get; set; }
        public string Value { get; set; }
        public string DisplayText { get; set; }
        public bool Required { get; set; }
        public DropDownValue[] DropDownValues { get; set; }
    }

    public class DropDownValue
    {
        public string DisplayText { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// Names one stored object: its id, its object type and its name.
    /// </summary>
    public class NameGuidType
    {
        public Guid GuidId { get; set; }
        public int Type { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// One suggestion from the server: ItemId is the object's Guid as text and Description the
    /// texts shown for it, the name first.
    /// </summary>
    public class ListItem
    {
        public string ItemId { get; set; }
        public CBKeyValuePair[] Description { get; set; }
    }
}
