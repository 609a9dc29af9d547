// Stand-in for JWC.MruStripMenu in the form the configurator calls: a most-recently-used file list
// shown under a menu item and kept in the appSettings of a System.Configuration.Configuration.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

namespace JWC {

    /// <summary>
    /// The newest file comes first, each at most once, MaxEntries in all. They are kept under the
    /// appSettings keys mru1..mru{MaxEntries}, read when the menu is made and written by
    /// SaveToAppSettings. Choosing an entry calls the handler with its number (from 1) and path.
    /// </summary>
    public class MruStripMenu {
        public delegate void ClickedHandler(int number, string filename);

        public const int MaxEntries = 4;
        const string KeyPrefix = "mru";
        readonly ToolStripMenuItem recentFileMenuItem;
        readonly ClickedHandler clickedHandler;
        readonly Configuration config;
        readonly List<string> files = new List<string>();

        public MruStripMenu(ToolStripMenuItem recentFileMenuItem, ClickedHandler clickedHandler, Configuration config) {
            this.recentFileMenuItem = recentFileMenuItem;
            this.clickedHandler = clickedHandler;
            this.config = config;
            for (int i = 1; i <= MaxEntries; i++) {
                KeyValueConfigurationElement setting = config.AppSettings.Settings[KeyPrefix + i];
                if (setting != null && !string.IsNullOrEmpty(setting.Value)) files.Add(setting.Value);
            }
            ShowFiles();
        }

        public void AddFile(string filename) {
            if (string.IsNullOrEmpty(filename)) return;
            string path = Path.GetFullPath(filename);
            files.RemoveAll(f => SamePath(f, path));
            files.Insert(0, path);
            if (files.Count > MaxEntries) files.RemoveRange(MaxEntries, files.Count - MaxEntries);
            ShowFiles();
        }

        public void RemoveFile(string filename) {
            if (string.IsNullOrEmpty(filename)) return;
            string path = Path.GetFullPath(filename);
            files.RemoveAll(f => SamePath(f, path));
            ShowFiles();
        }

        public void SaveToAppSettings() {
            KeyValueConfigurationCollection settings = config.AppSettings.Settings;
            for (int i = 1; i <= MaxEntries; i++) settings.Remove(KeyPrefix + i);
            for (int i = 0; i < files.Count; i++) settings.Add(KeyPrefix + (i + 1), files[i]);
            config.Save(ConfigurationSaveMode.Modified);
        }

        static bool SamePath(string a, string b) {
            return string.Equals(a, b, Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }

        void ShowFiles() {
            recentFileMenuItem.DropDownItems.Clear();
            for (int i = 0; i < files.Count; i++) {
                int number = i + 1;
                string file = files[i];
                var item = new ToolStripMenuItem("&" + number + " " + file);
                item.Click += delegate { clickedHandler(number, file); };
                recentFileMenuItem.DropDownItems.Add(item);
            }
        }
    }
}
