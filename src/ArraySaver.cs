/*
 * Keeps a set of unique strings in a PersistenceLayer file, each written as an entry prefixed with
 * the delimiter. The entries are mirrored in an in-memory list, so duplicate checks and repeated
 * reads avoid splitting the file again.
 */
using System.Collections.Generic;

public class ArraySaver {
    private PersistenceLayer _store;
    private string _delimiter;
    private List<string> _cache;

    public ArraySaver(string name, string delimiter = "\n") {
        _store = new PersistenceLayer(name);
        _delimiter = delimiter;
        _cache = new List<string>();
    }

    /// <summary>
    /// Loads the file into the cache first so the duplicate check also sees entries from earlier
    /// sessions. An entry already present, or one that would push the file over its limit, is
    /// dropped without notice.
    /// </summary>
    public void Append(string data) {
        if(_cache.Count == 0)
        {
            Load();
        }
        if(!_cache.Contains(data) && !_store.WillBeFullAfterInserting(_delimiter + data))
        {
            _store.Append(_delimiter + data);
            _cache.Add(data);
        } 
    }
    public string[] Load() {
        if(_store.IsEmpty())
        {
            return new string[0];
        }
        if(_cache.Count > 0)
        {
            return _cache.ToArray();
        }
        // Each entry is written with a leading delimiter, so the file starts with one.
        // RemoveEmptyEntries drops the empty piece this leaves: with a newline delimiter,
        // appending a then b writes newline, a, newline, b, which splits back to just a and b.
        _cache = new List<string>(_store.Load().Split(new string[]{_delimiter}, System.StringSplitOptions.RemoveEmptyEntries));
        return _cache.ToArray();
    }

    public bool IsEmpty() {
        return _store.IsEmpty();
    }

    public void Empty() {
        _cache.Clear();
        _store.Empty();
    }
}
