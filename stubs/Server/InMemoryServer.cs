// Stand-in for the program's server behind ICBRequestManager; the server itself is not part of
// these files. It keeps objects, settings and what the program saves in memory: a test or an
// example seeds it, and it answers from what it holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using MesaUtilities;
using Newtonsoft.Json;

namespace ServerStandIn
{
    /// <summary>
    /// One stored object: its type, its name and its field values under their keys
    /// ("objectType_fieldId").
    /// </summary>
    public class StoredObject
    {
        public Guid Id { get; set; }
        public int ObjectType { get; set; }
        public string Name { get; set; }
        public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

        /// <summary>
        /// The field's value under this type's key, else under another type's key with the same
        /// field number (the program writes some fields under another type's key); null when unset.
        /// </summary>
        public string Get(int fieldId)
        {
            string value;
            if (Values.TryGetValue(ObjectType.GetFieldId(fieldId), out value))
            {
                return value;
            }
            string suffix = "_" + fieldId.ToString(CultureInfo.InvariantCulture);
            return Values.Where(x => x.Key.EndsWith(suffix, StringComparison.Ordinal)).Select(x => x.Value).FirstOrDefault();
        }
    }

    /// <summary>
    /// The server, in memory. Objects, settings, trust accounts and schema types are seeded by the
    /// caller; saves are kept and read back.
    /// </summary>
    public partial class InMemoryServer : ICBRequestManager
    {
        private int _lastNumber;
        private readonly Dictionary<string, string> _serverSettings = new Dictionary<string, string>();
        private readonly Dictionary<Tuple<Guid, string>, string> _objectSettings = new Dictionary<Tuple<Guid, string>, string>();
        private readonly Dictionary<Tuple<Guid, Type>, string> _typedSettings = new Dictionary<Tuple<Guid, Type>, string>();
        private readonly Dictionary<Tuple<Guid, DefaultAccountSettings>, int> _storedAccountSettings = new Dictionary<Tuple<Guid, DefaultAccountSettings>, int>();

        #region What it holds

        public Dictionary<Guid, StoredObject> Objects { get; } = new Dictionary<Guid, StoredObject>();

        /// <summary>
        /// Object types of the schema by the connective object they connect to.
        /// </summary>
        public Dictionary<int, List<SchemaObject>> ObjectTypes { get; } = new Dictionary<int, List<SchemaObject>>();

        /// <summary>
        /// Links made by LinkObjects.
        /// </summary>
        public List<Tuple<Guid, bool, Guid>> Links { get; } = new List<Tuple<Guid, bool, Guid>>();

        /// <summary>
        /// Entities saved by SaveEntity, e.g. the payment processor's log items.
        /// </summary>
        public List<object> Entities { get; } = new List<object>();

        /// <summary>
        /// The queries GetSuggestions was asked, in order.
        /// </summary>
        public List<string> SuggestionQueries { get; } = new List<string>();

        #endregion

        #region Seeding

        public void SetServerSetting(string key, object value)
        {
            _serverSettings[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        public void SetObjectSetting(Guid objectId, string group, string key, object value)
        {
            _objectSettings[Tuple.Create(objectId, group + "_" + key)] = Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Typed settings of the server (no objectId) or of one object. They are kept serialized,
        /// so each read gives a fresh copy.
        /// </summary>
        public void SetSettings<T>(T settings, Guid? objectId = null)
        {
            _typedSettings[Tuple.Create(objectId ?? Guid.Empty, typeof(T))] = JsonConvert.SerializeObject(settings);
        }

        public void SetStoredAccountSetting(Guid objectId, DefaultAccountSettings setting, int accountId)
        {
            _storedAccountSettings[Tuple.Create(objectId, setting)] = accountId;
        }

        /// <summary>
        /// Stores an object as a save would, with the given name.
        /// </summary>
        public Guid AddObject(int objectType, string name, params CBKeyValuePair[] values)
        {
            Guid id = MesaUtilsBase.ParseGuid(SaveObject(new CBObjectInfo { ObjectType = objectType }, ToCollection(values)).ID);
            Objects[id].Name = name;
            return id;
        }

        /// <summary>
        /// The stored value of the object's field, or null.
        /// </summary>
        public string Value(Guid objectId, int fieldId)
        {
            return FindObject(objectId).Get(fieldId);
        }

        #endregion

        #region Objects

        public CBObjectData SaveObject(CBObjectInfo info, CBKeyValuePairCollection values)
        {
            Guid id = MesaUtilsBase.ParseGuid(info.ObjectId);
            StoredObject stored;
            if (id == Guid.Empty)
            {
                _lastNumber++;
                stored = new StoredObject { Id = Guid.NewGuid(), ObjectType = info.ObjectType, Name = "#" + _lastNumber.ToString(CultureInfo.InvariantCulture) };
                Objects.Add(stored.Id, stored);
            }
            else
            {
                stored = FindObject(id);
            }

            foreach (CBKeyValuePair pair in values)
            {
                stored.Values[pair.Key] = pair.Value;
            }
            return new CBObjectData { ID = stored.Id.ToString(), Name = stored.Name };
        }

        public CBObjectData SaveObject(Guid objectId, int objectType, params CBKeyValuePair[] values)
        {
            return SaveObject(new CBObjectInfo { ObjectType = objectType, ObjectId = objectId.ToString() }, ToCollection(values));
        }

        public void DeleteObject(Guid objectId)
        {
            Objects.Remove(objectId);
        }

        public ObjectListResult ObjectListRequest(ObjectListRequest request)
        {
            IEnumerable<StoredObject> found = request.ObjectIds == null
                ? Objects.Values
                : request.ObjectIds.Where(Objects.ContainsKey).Select(x => Objects[x]);

            ObjectListResult result = new ObjectListResult();
            foreach (StoredObject stored in found.Where(x => x.ObjectType == request.ObjectType))
            {
                BasicObject basic = new BasicObject { Name = stored.Name };
                foreach (int fieldId in request.Fields ?? new List<int>())
                {
                    string value = stored.Get(fieldId);
                    if (value != null)
                    {
                        basic.Data[fieldId] = fieldId == BalanceField ? OpenBalance(stored).ToString(CultureInfo.InvariantCulture) : value;
                    }
                }
                result.Objects.Add(basic);
            }
            return result;
        }

        public void LinkObjects(Guid objectId, bool isParent, Guid linkedObjectId)
        {
            Links.Add(Tuple.Create(objectId, isParent, linkedObjectId));
        }

        public List<SchemaObject> GetObjectTypeList(bool activeOnly, int connectiveObject)
        {
            List<SchemaObject> types;
            return ObjectTypes.TryGetValue(connectiveObject, out types) ? types.ToList() : new List<SchemaObject>();
        }

        public ListItem[] GetSuggestions(int objectType, string query, int maxResults, int startIndex)
        {
            SuggestionQueries.Add(query);
            IEnumerable<StoredObject> found = Objects.Values
                .Where(x => x.ObjectType == objectType && (query == "*" || (x.Name ?? string.Empty).IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(x => x.Name)
                .Skip(startIndex);
            if (maxResults >= 0)
            {
                found = found.Take(maxResults);
            }
            return found.Select(x => new ListItem { ItemId = x.Id.ToString(), Description = new[] { new CBKeyValuePair("Name", x.Name) } }).ToArray();
        }

        public void SaveEntity<T>(T entity)
        {
            Entities.Add(entity);
        }

        private StoredObject FindObject(Guid objectId)
        {
            StoredObject stored;
            if (!Objects.TryGetValue(objectId, out stored))
            {
                throw new KeyNotFoundException(string.Format("The server holds no object {0}.", objectId));
            }
            return stored;
        }

        private static CBKeyValuePairCollection ToCollection(IEnumerable<CBKeyValuePair> values)
        {
            CBKeyValuePairCollection collection = new CBKeyValuePairCollection();
            collection.AddRange(values);
            return collection;
        }

        #endregion

        #region Settings

        public string GetServerSetting(string key)
        {
            string value;
            return _serverSettings.TryGetValue(key, out value) ? value : null;
        }

        public bool GetServerSettingBool(string key, bool defaultValue)
        {
            return MesaUtilsBase.ParseBoolean(GetServerSetting(key), defaultValue);
        }

        public int GetServerSettingInt(string key, int defaultValue)
        {
            return MesaUtilsBase.ParseInteger(GetServerSetting(key), defaultValue);
        }

        public T GetServerSettings<T>()
        {
            return (T)(GetTypedSettings(Guid.Empty, typeof(T)) ?? Activator.CreateInstance<T>());
        }

        public string GetObjectSetting(Guid objectId, string group, string key)
        {
            string value;
            return _objectSettings.TryGetValue(Tuple.Create(objectId, group + "_" + key), out value) ? value : null;
        }

        public string GetObjectThenSystemSetting(Guid objectId, string group, string key)
        {
            return GetObjectSetting(objectId, group, key) ?? GetServerSetting(group + "_" + key);
        }

        /// <summary>
        /// The settings of the object, else of the objects named through each field in turn
        /// (e.g. an invoice's matter, then the matter's client), else the server's.
        /// </summary>
        public T GetObjectSettings<T>(Guid? objectId, int[] fieldsToLoad)
        {
            List<Guid> chain = new List<Guid>();
            if (objectId.HasValue)
            {
                chain.Add(objectId.Value);
            }
            foreach (int fieldId in fieldsToLoad ?? new int[0])
            {
                Guid named = chain.Where(Objects.ContainsKey).Select(x => Objects[x].Get(fieldId).ParseGuid()).FirstOrDefault(x => x != Guid.Empty);
                if (named != Guid.Empty)
                {
                    chain.Add(named);
                }
            }
            object settings = chain.Select(x => GetTypedSettings(x, typeof(T))).FirstOrDefault(x => x != null);
            return settings == null ? GetServerSettings<T>() : (T)settings;
        }

        public PaymentSettings GetPaymentSettings()
        {
            return GetServerSettings<PaymentSettings>();
        }

        public int GetStoredAccountSetting(Guid objectId, DefaultAccountSettings setting)
        {
            int accountId;
            return _storedAccountSettings.TryGetValue(Tuple.Create(objectId, setting), out accountId) ? accountId : 0;
        }

        private object GetTypedSettings(Guid objectId, Type type)
        {
            string json;
            return _typedSettings.TryGetValue(Tuple.Create(objectId, type), out json) ? JsonConvert.DeserializeObject(json, type) : null;
        }

        #endregion
    }
}
