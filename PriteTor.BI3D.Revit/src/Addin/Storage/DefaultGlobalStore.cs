/*
 * Persists settings as one text file per key, named <key>.setting, in a .3dbi-for-revit folder
 * under the local application data directory. Reads return null for a missing file, and writes
 * replace the whole file. The same folder serves as the app's temp directory, which is used as the
 * browser cache and the hasher's directory. The exporter's default option values are stored there
 * as JSON.
 */
using Newtonsoft.Json;

namespace PriteTor.BI3D.Revit.Addin.Storage
{
    internal class DefaultGlobalStore : IGlobalStore
    {
        private const string DIRECTORY_NAME = ".3dbi-for-revit";
        private const string SETTINGS_FILE_EXTENSION = ".setting";

        private const string KEY_KEY = "key";
        private const string KEY_TOKEN = "token";
        private const string KEY_DEFAULT_OPTION_VALUES = "defaultOptionValues";

        public string GetKey()
        {
            string key = Read(KEY_KEY);
            return key;
        }

        public string GetToken()
        {
            string token = Read(KEY_TOKEN);
            return token;
        }

        public void SetKey(string key)
        {
            Write(KEY_KEY, key);
        }

        public void SetToken(string token)
        {
            Write(KEY_TOKEN, token);
        }

        /// <summary>
        /// Returns null when the file is absent, and GetKey and GetToken pass that null through.
        /// </summary>
        private string? Read(string key)
        {
            string path = BuildPath(key);
            if(!File.Exists(path)) return null;

            string content = File.ReadAllText(path);
            return content;
        }

        private void Write(string key, string? value)
        {
            string path = BuildPath(key);
            File.WriteAllText(path, value);
        }

        /// <summary>
        /// Creates the folder on every call. CreateDirectory does nothing if the folder exists, so
        /// callers never need to create it first.
        /// </summary>
        private string BuildFolderPath()
        {
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            string path = Path.Combine(appDataPath, DIRECTORY_NAME);
            Directory.CreateDirectory(path);
            return path;
        }

        private string BuildPath(string key)
        {
            string path = BuildFolderPath();
            string filePath = Path.Combine(path, key + SETTINGS_FILE_EXTENSION);
            return filePath;
        }

        public string GetAppTempDirectoryPath()
        {
            return BuildFolderPath();
        }

        /// <summary>
        /// Missing or malformed content ends in the caught exception, and the empty dictionary is
        /// returned. Stored JSON of null yields null.
        /// </summary>
        public Dictionary<string, object> GetDefaultExporterChosenOptionValues()
        {
            Dictionary<string, object> defaults = new Dictionary<string, object>();

            string json = Read(KEY_DEFAULT_OPTION_VALUES);

            try
            {   
                defaults = JsonConvert.DeserializeObject<Dictionary<string, object>>(json);
            }
            catch { }

            return defaults;
        }

        /// <summary>
        /// Overwrites the whole stored set with the serialized dictionary.
        /// </summary>
        public void SetDefaultExporterChosenOptionValues(Dictionary<string, object> valuesDictionary)
        {
            string json = JsonConvert.SerializeObject(valuesDictionary);
            Write(KEY_DEFAULT_OPTION_VALUES, json);
        }
    }
}
