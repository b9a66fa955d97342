/*
 * Loads and saves XML-serialized settings of type T, keyed by an id. Each id has a base file under
 * the current working directory, which this class never writes, and a per-user file under local
 * application data. The constructor creates both directories. GetSettings prefers the user copy
 * over the base copy. DeleteAllUserSettings clears user files, so later reads fall back to the
 * base copies.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Jaldalix.OxSettingsManager
{
    public class SettingsManager<T> where T : class
    {
        private readonly string _userSettingsFilesDirectory;
        private readonly string _baseSettingsFilesDirectory;

        /// <summary>
        /// Ids come only from the base directory, so an id saved only as user settings is not
        /// listed; every file counts regardless of extension.
        /// </summary>
        public string[] AvailableIds
        {
            get
            {
                var fileNames = Directory.GetFiles(_baseSettingsFilesDirectory);
                for (int index = 0; index < fileNames.Length; index++)
                {
                    fileNames[index] = Path.GetFileNameWithoutExtension(fileNames[index]);
                }
                return fileNames;
            }
        }

        public SettingsManager(string baseDirectoryName, string userDirectoryName)
        {
            // This path depends on the working directory at construction time, not on where the
            // executable lives.
            _baseSettingsFilesDirectory = Path.Combine(Environment.CurrentDirectory, baseDirectoryName);
            _userSettingsFilesDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), userDirectoryName);
            Directory.CreateDirectory(_baseSettingsFilesDirectory);
            Directory.CreateDirectory(_userSettingsFilesDirectory);
        }

        public T GetSettings(string id)
        {
            var userSettingsFile = GetUserSettingsFile(id);
            var baseSettingsFile = GetBaseSettingsFile(id);
            string settingsFile;

            // A user file shadows the base file of the same id; if neither exists, the call throws
            // ApplicationException.
            if (File.Exists(userSettingsFile))
                settingsFile = userSettingsFile;
            else if (File.Exists(baseSettingsFile))
                settingsFile = baseSettingsFile;
            else
                throw new ApplicationException(string.Format("Id {0} not supported", id));

            return Load(settingsFile);
        }

        public void SaveUserSettings(T settings, string id)
        {
            var file = GetUserSettingsFile(id);
            Save(settings, file);
        }

        public void DeleteAllUserSettings()
        {
            var files = Directory.GetFiles(_userSettingsFilesDirectory, "*.xml");
            foreach (var file in files)
            {
                File.Delete(file);
            }
        }

        private string GetSettingsFileName(string id)
        {
            // For example, id "theme" maps to "theme.xml" in either directory.
            return string.Format("{0}.xml", id);
        }

        private string GetUserSettingsFile(string id)
        {
            return Path.Combine(_userSettingsFilesDirectory, GetSettingsFileName(id));
        }

        private string GetBaseSettingsFile(string id)
        {
            return Path.Combine(_baseSettingsFilesDirectory, GetSettingsFileName(id));
        }

        private T Load(string file)
        {
            var xmlSerializer = new XmlSerializer(typeof(T));

            using (var stream = new StreamReader(file))
            {
                return (T)xmlSerializer.Deserialize(stream);
            }
        }

        private void Save(T settings, string file)
        {
            // Null settings return silently, leaving any existing file unchanged.
            if (settings == null) { return; }
            var xmlSerializer = new XmlSerializer(typeof(T));

            // Passing false for append truncates an existing file, so each save replaces the
            // previous user settings.
            using (var stream = new StreamWriter(file, false))
            {
                xmlSerializer.Serialize(stream, settings);
                stream.Close();
            }
        }
    }
}
