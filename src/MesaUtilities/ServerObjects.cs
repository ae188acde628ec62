using System;
using System.Collections.Generic;

namespace MesaUtilities
{
    /// <summary>
    /// Names the object a save writes to: an empty ObjectId inserts a new object.
    /// </summary>
    public class CBObjectInfo
    {
        public int ObjectType { get; set; }
        public string ObjectId { get; set; }
    }

    /// <summary>
    /// What the server answers for a saved object: its id as text and its name.
    /// </summary>
    public class CBObjectData
    {
        public string ID { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// Asks for the given fields of the given objects of one type.
    /// </summary>
    public class ObjectListRequest
    {
        public List<Guid> ObjectIds { get; set; }
        public int ObjectType { get; set; }
        public List<int> Fields { get; set; }
    }

    public class ObjectListResult
    {
        public List<BasicObject> Objects { get; set; } = new List<BasicObject>();
    }

    /// <summary>
    /// One object of a list answer, with the values of the fields asked for.
    /// </summary>
    public class BasicObject
    {
        public string Name { get; set; }
        public Dictionary<int, object> Data { get; set; } = new Dictionary<int, object>();

        /// <summary>
        /// The value of the field, or null when it was not loaded.
        /// </summary>
        public object GetDataValue(int fieldId)
        {
            object value;
            return Data.TryGetValue(fieldId, out value) ? value : null;
        }
    }

    /// <summary>
    /// An object type of the server's schema, e.g. Name "Invoices" and SingularName "Invoice".
    /// </summary>
    public class SchemaObject
    {
        public string Name { get; set; }
        public string SingularName { get; set; }
    }
}
