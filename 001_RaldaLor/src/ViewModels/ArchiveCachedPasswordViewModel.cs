/*
 * Keeps a list of archive passwords in memory and mirrors it to a JSON file named
 * cachedpassword.json in a Config folder under the app's local cache folder. The constructor
 * starts with an empty list and then replaces it with whatever the file deserializes to, so a
 * missing, blank or unreadable file leaves the list empty. Lookups match an archive by its byte
 * length, but removal matches by full path. Each change made through the save or remove methods
 * rewrites the whole file, and SyncToConfig lets callers that edited entries directly persist
 * them. Read and write errors are swallowed.
 */
using RaldaLor.Models;
using RaldaLor.Utils;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.IO;

namespace RaldaLor.ViewModels
{
    public class ArchiveCachedPasswordViewModel : BindableBase
    {
        private FilePasswordModelCollection _cachedPasswordList;
        public FilePasswordModelCollection CachedPasswordList { get { return _cachedPasswordList; } set { _cachedPasswordList = value; } }
        public ArchiveCachedPasswordViewModel()
        {
            this._cachedPasswordList = new FilePasswordModelCollection();
            LoadPasswordFromConfig();
        }

        public FilePasswordModel GetArchivePassword(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                return null;
            }
            FileInfo fi = new FileInfo(fileName);
            // A zero-length file gets no entry; because the size is unsigned, this check only
            // catches zero.
            ulong size = (ulong)fi.Length;
            if (size <= 0u)
            {
                return null;
            }

            // The path is not compared here. The first entry in list order whose stored size
            // equals this file's length is returned, so a renamed or moved archive of the same
            // length still finds its password.
            foreach(var model in this.CachedPasswordList)
            {
                if(model.FileSize == size)
                {
                    return model;
                }
            }
            return null;
        }

        public void RemoveArchivePassword(string fileName)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName))
            {
                return;
            }
            // Unlike lookup, removal needs the exact stored path, and the file is rewritten even
            // when no entry matched.
            var item = this.CachedPasswordList.FirstOrDefault(t => { return t.FileFullName == fileName; });
            if(item!=null)
            {
                this.CachedPasswordList.Remove(item);
            }
            SavePasswordToConfig();
        }

        public void SaveOrUpdateArchivePassword(string fileName, string password)
        {
            if (string.IsNullOrWhiteSpace(fileName) || !File.Exists(fileName) || string.IsNullOrWhiteSpace(password))
            {
                return;
            }
            // An existing entry is found by size, so its stored path stays as it was first saved;
            // only the password and the timestamp change.
            FilePasswordModel model = GetArchivePassword(fileName);
            if (model != null)
            {
                if (!password.Equals(model.Password))
                {
                    model.Password = password;
                }
                // These are ticks of local time. The info view model sorts on this value to pick
                // the most recent passwords.
                model.LastUpdateTime = DateTime.Now.Ticks;
            }
            else
            {
                FileInfo fi = new FileInfo(fileName);
                ulong size = (ulong)fi.Length;
                if (size <= 0u)
                {
                    return;
                }
                FilePasswordModel tmpModel = new FilePasswordModel
                {
                    FileFullName = fileName,
                    FileSize = size,
                    Password = password,
                    LastUpdateTime = DateTime.Now.Ticks
                };


                this.CachedPasswordList.Add(tmpModel);
            }
            SavePasswordToConfig();
        }

        public void SyncToConfig()
        {
            SavePasswordToConfig();
        }

        private string GetConfigFilePath()
        {
            // The Config folder is created on first use, so the reader and writer never hit a
            // missing directory.
            string configDir = Path.Combine(Windows.Storage.ApplicationData.Current.LocalCacheFolder.Path, "Config");
            if (!Directory.Exists(configDir))
            {
                Directory.CreateDirectory(configDir);
            }
            return  Path.Combine(configDir, "cachedpassword.json");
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

                FilePasswordModelCollection deserializedList = JsonSerializer.Create().Deserialize<FilePasswordModelCollection>(jreader);
                // The list is replaced outright, not merged. A JSON null would leave it null, and
                // the save method then skips writing.
                this.CachedPasswordList = deserializedList;
            }
            catch
            {
            }
        }

        private void SavePasswordToConfig()
        {
            try
            {
                if(this.CachedPasswordList == null)
                {
                    return;
                }

                var cfg = this.GetConfigFilePath();
                if (string.IsNullOrWhiteSpace(cfg))
                {
                    return;
                }
                // StreamWriter truncates any existing file, so each save writes the full list
                // afresh.
                TextWriter tw = new StreamWriter(cfg);

                JsonSerializer ser = JsonSerializer.Create();
                ser.Serialize(tw, CachedPasswordList, typeof(FilePasswordModelCollection));
                tw.Flush();
                tw.Close();
            }
            catch 
            {
            }
        }
    }
}
