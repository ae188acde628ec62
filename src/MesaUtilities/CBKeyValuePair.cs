using System.Collections.Generic;

namespace MesaUtilities
{
    /// <summary>
    /// One field value sent to the server: Key is the field key (see MesaUtilsBase.GetFieldId), or
    /// an object's Guid as text in lookup lists, and Value the text stored or shown.
    /// </summary>
    public class CBKeyValuePair
    {
        public string Key { get; set; }
        public string Value { get; set; }

        public CBKeyValuePair()
        {
        }

        public CBKeyValuePair(string key, string value)
        {
            Key = key;
            Value = value;
        }
    }

    public class CBKeyValuePairCollection : List<CBKeyValuePair>
    {
        public void Add(string key, string value)
        {
            Add(new CBKeyValuePair(key, value));
        }

        /// <summary>
        /// Adds the value under the key of the object type's field.
        /// </summary>
        public void Add(int objectType, int fieldId, string value)
        {
            Add(objectType.GetFieldId(fieldId), value);
        }
    }
}
