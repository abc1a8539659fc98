/*
 * Holds the metadata of one save slot: version, display name, data file, preview image, mode, date
 * and chapter. An instance is built from plain values, read from a meta file on disk with
 * BinaryFormatter limited by MetaBinder, or parsed from an object array. GetMeta writes the array
 * in the same index order that Parse reads it. The static VERSION is the version that GetMeta
 * writes and that CheckSavesVersion compares.
 */
using System;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

public class SaveLoadData
{
    /// <summary>
    /// Listed from oldest to newest; Parse relies on this order through IndexOf.
    /// </summary>
    private static string[] VALID_VERSIONS = new string[] { "2.1", "2.2", "2.4" };
    public static string LAST_VERSION = VALID_VERSIONS.Last();
    public static string VERSION = LAST_VERSION;
    /// <summary>
    /// Saves older than this version have no chapter entry at index 6.
    /// </summary>
    private static string VERSION_CHAPTERS = "2.2";

    public string name { get; private set; }
    public string file { get; private set; }
    public byte[] preview { get; private set; }
    public string path { get; private set; }
    public ChaptersSettings.Chapters chapter { get; private set; }

    public bool Valid { get; private set; }
    public string version { get; private set; }
    public int mode { get; private set; }
    public DateTime date { get; private set; }

    /// <summary>
    /// This constructor leaves Valid false and version and path null.
    /// </summary>
    public SaveLoadData(string _name, string _file, byte[] _preview, int _mode, DateTime _date, ChaptersSettings.Chapters _chapter)
    {
        name = _name;
        file = _file;
        preview = _preview;
        mode = _mode;
        date = _date;
        chapter = _chapter;
    }

    public SaveLoadData(string _path)
    {
        if (File.Exists(_path))
        {
            path = _path;
            BinaryFormatter serializer = new BinaryFormatter { Binder = new MetaBinder() };
            object meta = null;
            // FileShare.ReadWrite allows the read even while another handle has the file open for
            // writing.
            using (FileStream ms = File.Open(_path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    meta = serializer.Deserialize(ms);
                }
                catch (Exception)
                {
                    // A corrupt meta file, or one holding other types: not a valid save.
                }
            }

            // The file's write time is stored first and passed as the fallback date; a failed read
            // leaves meta null, so Parse marks the slot invalid.
            Parse(meta as object[], Path.GetDirectoryName(_path), date = File.GetLastWriteTime(_path));
        }
        else
        {
            this.Valid = false;
        }
    }

    public SaveLoadData(object[] values)
    {
        // The path is built from the saves directory and the file's base name; for example, file
        // "slot1.dat" gives "slot1.bin".
        Parse(values, SaveLoadManager.GetSavesPath(), DateTime.Now);

        if (Valid)
        {
            path = Path.Combine(SaveLoadManager.GetSavesPath(), Path.GetFileNameWithoutExtension(file) + ".bin");
        }
    }

    public object[] GetMeta()
    {
        // Index order is 0 version, 1 name, 2 file, 3 preview, 4 mode as a string, 5 date as a
        // long, 6 chapter as an int; the version written is the static VERSION.
        return new object[] { VERSION, name, file, preview, mode.ToString(), date.ToBinary(), (int)chapter };
    }

    public string GetDebugString()
    {
        return string.Format("Version: '{0}', name: '{1}', file: '{2}', path: '{3}' mode: '{4}', date: '{5}', chapter: '{6}', valid: '{7}'", VERSION,
            name, file, path, mode.ToString(), date, chapter, Valid);
    }

    private void Parse(object[] values, string _default_directory, DateTime _default_date)
    {
        Valid = values != null;

        if (Valid)
        {
            version = values[0] as string;
            name = values[1] as string;
            file = values[2] as string;
            preview = values[3] as byte[];
            int value = 0;
            // A mode that is missing or not numeric becomes 0.
            bool parsed = values.Length >= 5 ? int.TryParse(values[4].ToString(), out value) : false;
            if (parsed)
                this.mode = value;
            else
                this.mode = 0;

            bool has_date = values.Length >= 6;
            if (has_date)
                this.date = DateTime.FromBinary((long)values[5]);
            else
                this.date = _default_date;

            // An unlisted version gives index -1, which is below the index 1 of "2.2", so it gets
            // Main just as "2.1" does; "2.2" and "2.4" read index 6. The following line then marks
            // unlisted versions invalid.
            this.chapter = Array.IndexOf(VALID_VERSIONS, version) < Array.IndexOf(VALID_VERSIONS, VERSION_CHAPTERS) ? ChaptersSettings.Chapters.Main : (ChaptersSettings.Chapters)Convert.ToInt32(values[6]);
            this.Valid = VALID_VERSIONS.Contains(version);

            // Only the file name is kept, and it is rebased onto the given directory.
            file = Path.Combine(_default_directory, Path.GetFileName(file));
        }
    }

    public static bool CheckSavesVersion(string valid)
    {
        float ver_val = 0.0f, ver_valid = 0.0f;
        // With the invariant culture, "2.4" parses the same in every locale; VERSION "2.4" against
        // "2.2" returns true.
        if (!float.TryParse(VERSION, NumberStyles.Float, CultureInfo.InvariantCulture, out ver_val) || !float.TryParse(valid, NumberStyles.Float, CultureInfo.InvariantCulture, out ver_valid))
            return false;

        return ver_val >= ver_valid;
    }

    // The meta (GetMeta) holds only strings, a byte array, an int and a long in an object array: no other type is built.
    private sealed class MetaBinder : SerializationBinder
    {
        /// <summary>
        /// Any other type name throws, and the meta-file constructor catches that and treats the
        /// save as invalid.
        /// </summary>
        static readonly Type[] Allowed = { typeof(object[]), typeof(string), typeof(byte[]), typeof(int), typeof(long) };

        public override Type BindToType(string assemblyName, string typeName)
        {
            Type type = Allowed.FirstOrDefault(t => t.FullName == typeName);
            if (type == null)
                throw new SerializationException("Save meta holds " + typeName);
            return type;
        }
    }
}
