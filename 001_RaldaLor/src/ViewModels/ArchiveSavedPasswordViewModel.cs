/*
 * Holds the user's named saved passwords and persists them to savedpassword.json in the same
 * Config folder as the cached-password file. The constructor loads the file and leaves an empty
 * list when the file is missing, blank or unreadable. This class has no add or remove methods, so
 * callers change SavedPasswordList and then call SyncToConfig to rewrite the file. File and JSON
 * errors are swallowed, so a failed load or save happens silently.
 */
using RaldaLor.Models;
using RaldaLor.Utils;
using Newtonsoft.Json;
using System.Windows;
using System.IO;
using Windows.Storage;

namespace RaldaLor.ViewModels
{
    public class ArchiveSavedPasswordViewModel : BindableBase
    {
        private SavedPasswordModelCollection _savedPasswordList;
        public SavedPasswordModelCollection SavedPasswordList { get { return _savedPasswordList; } set { _savedPasswordList = value; } }
        public ArchiveSavedPasswordViewModel()
        {
            this._savedPasswordList = new SavedPasswordModelCollection();
            LoadPasswordFromConfig();
        }

        public void SyncToConfig()
        {
            SavePasswordToConfig();
        }

        private string GetConfigFilePath()
        {
            // The folder is created on first use, so later reads and writes find it.
            string configDir = Path.Combine(Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path, "Config");
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }
            return  Path.Combine(configDir, "savedpassword.json");
        }

        private void LoadPasswordFromConfig()
        {
            try
            {
                var cfg = this.GetConfigFilePath();
                if (string.IsNullOrWhiteSpace(cfg) || !File.Exists(cfg))
                {
                    return;
                }
                string jsonString = File.ReadAllText(cfg);
                if (string.IsNullOrWhiteSpace(jsonString))
                {
                    return;
                }
                StringReader sr = new StringReader(jsonString);
                JsonReader jreader = new JsonTextReader(sr);

                SavedPasswordModelCollection deserializedList = JsonSerializer.Create().Deserialize<SavedPasswordModelCollection>(jreader);
                // This replaces the empty list made by the constructor. A JSON null leaves the
                // property null, and saving then does nothing.
                this.SavedPasswordList = deserializedList;
            }
            catch
            {
            }
        }

        private void SavePasswordToConfig()
        {
            try
            {
                if (this.SavedPasswordList == null)
                {
                    return;
                }

                var cfg = this.GetConfigFilePath();
                if (string.IsNullOrWhiteSpace(cfg))
                {
                    return;
                }
                // Opening the writer truncates the file, so each save replaces its whole content.
                TextWriter tw = new StreamWriter(cfg);

                JsonSerializer ser = JsonSerializer.Create();
                ser.Serialize(tw, SavedPasswordList, typeof(SavedPasswordModelCollection));
                tw.Flush();
                tw.Close();
            }
            catch
            {
            }
        }
    }
}
