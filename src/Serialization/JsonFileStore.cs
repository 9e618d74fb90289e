using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BGC.IO;
using LightJson;

namespace Serialization
{
    /// <summary>
    /// One JSON file per name in a folder of the data folder (the file name is the escaped name), read once and
    /// cached per name: Get returns the same instance until Save replaces it.
    /// </summary>
    internal sealed class JsonFileStore<T> where T : class
    {
        private const string EXTENSION = ".json";

        private readonly string subDirectory;
        private readonly Func<JsonObject, string, string, T> read;
        private readonly Dictionary<string, T> loaded = new Dictionary<string, T>();
        private string loadedDirectory;

        /// <param name="read">Makes an item from its JSON, its name and its file path.</param>
        public JsonFileStore(string subDirectory, Func<JsonObject, string, string, T> read)
        {
            this.subDirectory = subDirectory;
            this.read = read;
        }

        private string Directory
        {
            get
            {
                string directory = DataManagement.PathForDataSubDirectory(subDirectory);
                if (directory != loadedDirectory)
                {
                    // The data folder moved (e.g. a test folder): forget what was read from the old one.
                    loaded.Clear();
                    loadedDirectory = directory;
                }

                return directory;
            }
        }

        public string GetPath(string name) => Path.Combine(Directory, Uri.EscapeDataString(name) + EXTENSION);

        public T Get(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            string path = GetPath(name);
            if (!loaded.TryGetValue(name, out T item) && File.Exists(path))
            {
                item = read(JsonReader.Parse(File.ReadAllText(path)), name, path);
                loaded[name] = item;
            }

            return item;
        }

        public IEnumerable<string> GetNames() =>
            System.IO.Directory.GetFiles(Directory, "*" + EXTENSION)
                .Select(x => Uri.UnescapeDataString(Path.GetFileNameWithoutExtension(x)))
                .OrderBy(x => x, StringComparer.OrdinalIgnoreCase)
                .ToList();

        /// <summary>Writes the item's JSON under its name; Get then returns this item.</summary>
        public void Save(string name, T item, JsonObject json)
        {
            File.WriteAllText(GetPath(name), json.ToString(true));
            loaded[name] = item;
        }
    }
}
