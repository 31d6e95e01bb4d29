/*
 * Stores appended text in one file under Application.persistentDataPath. A size limit is checked
 * before each write, and a copy of the last read is kept in memory.
 */
using System.IO;
using UnityEngine;

public class PersistenceLayer
{
    private int _maxLength;
    private string _path;
    private FileInfo _file;
    private string _cache;

    /// <summary>
    /// The default limit is 512000. The path is fixed here, but the file is created only by the
    /// first Append.
    /// </summary>
    public PersistenceLayer(string name, int maxLength = 512000)
    {
        _path = Application.persistentDataPath + "/" + name;

        _maxLength = maxLength;
    }

    /// <summary>
    ///   Save a line in the persistence layer
    ///
    /// </summary>
    /// <param name="data">The data to add in the file</param>
    public void Append(string data)
    {
        // Writes nothing when the limit would be reached, without reporting it. After a write the
        // cached text is dropped, so the next Load reads the file again.
        if (!WillBeFullAfterInserting(data))
        {
            Debug.Log("appending at " + _path);
            File.AppendAllText(_path, data);

            if (!string.IsNullOrEmpty(_cache))
            {
                _cache = string.Empty;
            }
        }
    }

    public string Load()
    {
        if (!File.Exists(_path))
        {
            return string.Empty;
        }

        // An empty cache counts as not loaded, so an empty file is read again on every call.
        if (!string.IsNullOrEmpty(_cache))
        {
            return _cache;
        }

        _cache = File.ReadAllText(_path);

        return _cache;
    }

    public void Empty()
    {
        _cache = string.Empty;
        // File.Delete does not throw when the file is absent, so emptying twice does not fail.
        File.Delete(_path);
    }

    public bool IsEmpty()
    {
        return !File.Exists(_path);
    }

    public bool WillBeFullAfterInserting(string data)
    {
        if (IsEmpty())
        {
            return false;
        }
        // Counts two per character as a size estimate against the file's byte length. A
        // 511000-byte file with 500 new characters reaches the 512000 default and is refused. A
        // missing file accepts any data.
        return new FileInfo(_path).Length + (2 * data.Length) >= _maxLength;
    }

}
