/*
 * Keeps a list of unlock entries read from a JSON array, each with an object id, an unlock level
 * and display strings. Setup must run before ReloadData or GetUnlockInfo, because it creates the
 * list they use, and Teardown sets it back to null. ReloadData refills the list with one entry per
 * array element. GetUnlockInfo finds an entry by id with a linear search.
 */
using System.Collections.Generic;
using Json;
public class UnlockableObjectsData : IStaticData {
    public class UnlockableObjectEntry {
        private string _objectId;
        public string ObjectId {
            get {
                return _objectId;
            }
        }
        private int _unlockLevel;
        public int UnlockLevel {
            get {
                return _unlockLevel;
            }
        }
        private string _name;
        public string Name {
            get {
                return _name;
            }
        }
        private string _icon;
        public string Icon {
            get {
                return _icon;
            }
        }
        private string _description;
        public string Description {
            get {
                return _description;
            }
        }
        private string _vfxName;
        public string VfxName {
            get {
                return _vfxName;
            }
        }
        private string _cost;
        public string Cost {
            get {
                return _cost;
            }
        }
        /// <summary>
        /// Reads the seven fields by key; Cost stays a string and is not parsed as a number.
        /// </summary>
        public static UnlockableObjectEntry FromJson(Value v) {
            UnlockableObjectEntry objEntry = new UnlockableObjectEntry() {
                _objectId = v["ObjectId"].AsString,
                _unlockLevel = v["UnlockLevel"].AsInt,
                _name = v["Name"].AsString,
                _icon = v["Icon"].AsString,
                _description = v["Description"].AsString,
                _vfxName = v["VfxName"].AsString,
                _cost = v["Cost"].AsString,
            };
            return objEntry;
        }
    }
    private List<UnlockableObjectEntry> _unlockableObjects;
    public List<UnlockableObjectEntry> getUnlockableObjects() {
        // Callers get a new list, so adding or removing items leaves the stored list alone, but
        // the entry objects are shared.
        return new List<UnlockableObjectEntry>(_unlockableObjects);
    }
    public void Setup() {
        _unlockableObjects = new List<UnlockableObjectEntry>();
    }
    public void Teardown() {
        _unlockableObjects = null;
    }
    public UnlockableObjectEntry GetUnlockInfo(string objectId) {
        UnlockableObjectEntry retEntry = null;
        // The loop stops at the first match, so with ids "a", "b", "a" a search for "a" returns
        // the first entry. It returns null when no id matches.
        for(int i = 0, n = _unlockableObjects.Count; (i < n) && retEntry == null; i++) {
            UnlockableObjectEntry oEntry = _unlockableObjects[i];
            if (oEntry.ObjectId == objectId) {
                retEntry = oEntry;
            }
        }
        return retEntry;
    }
    public void ReloadData(Value jsonRoot) {
        // Clearing first makes a reload replace the entries instead of appending to them. After
        // Teardown the list is null, so this throws.
        _unlockableObjects.Clear();
        jsonRoot.ForeachArray((int i, Value v) => {
            UnlockableObjectEntry oEntry = UnlockableObjectEntry.FromJson(v);
            _unlockableObjects.Add(oEntry);
        });
    }
}
