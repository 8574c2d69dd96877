/*
 * バージョン情報
 */

using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;
using VRRS100.Json;

namespace VRRS100.Info
{
    public class InfoVersion
    {
        private Function _func;
        public const string SUBKEY_UNINSTALL = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";


        private const string VALUE_UNINSTALL_DISPLAY_NAME = "DisplayName";
        private const string VALUE_UNINSTALL_DISPLAY_VERSION = "DisplayVersion";
        private const string VALUE_UNINSTALL_SERIAL = "Inno Setup: User Info: Serial";

        private const string HTML_VERSION_TAG = "<meta name=\"build-version\" content=.*?/>";

        public const string VR_RS100_NAME = "RS-100";
        public const string VR_RS100_APPID = "FentebexRS-100_is1";

        private const string VR_RS100_MODULE_NAME_TR = "　音声認識";
        private const string VR_RS100_MODULE_EXE_TR = "VR-RS100-Server.exe";

        private const string VR_RS100_MODULE_NAME_DL = "　ダウンロード";
        private const string VR_RS100_MODULE_EXE_DL = "VR-RS100-Download.exe";

        private const string VR_RS100_WVP_MODULE_NAME_FE = "　web voice player：フロントエンド";
        private const string VR_RS100_WVP_MODULE_HTML_FE = "build\\index.html";

        private const string VR_RS100_WVP_MODULE_NAME_BE = "　web voice player：バックエンド";
        private const string VR_RS100_WVP_MODULE_EXE_BE = "VR-RS100-Web.exe";

        private const string VR_RS100_MODULE_NAME_VC = "　VoiceConverter";
        private const string VR_RS100_MODULE_EXE_VC = "VoiceConverter.exe";

        private const string VR_RS100_DB_NAME_SETTING = "　データベース：設定";
        private const string VR_RS100_DB_NAME_INDEX = "　データベース：インデックス";

        private const string RUBY_DICTATION_FOR_WIN = "Ruby Dictation WR";
        private const string UNINSTALL_NAME_RUBY_DICTATION_FOR_WIN = "Ruby Dictation WR";
        private const string RUBY_DICTATION_FOR_WIN_V2 = "Ruby Dictation for Windows";
        private const string UNINSTALL_NAME_RUBY_DICTATION_FOR_WIN_V2 = "Ruby Dictation for Windows";

        private const string RUBY_DICTATION_LM_BUILD_TOOL = "Ruby Dictation Language Model Build Tool";
        private const string UNINSTALL_NAME_RUBY_DICTATION_LM_BUILD_TOOL = "Ruby Dictation Language Model Build Tool";
        private const string RUBY_DICTATION_BUILD_LM_SERVICE = "Ruby Dictation Build Language Model Service";
        private const string UNINSTALL_NAME_RUBY_DICTATION_BUILD_LM_SERVICE = "Ruby Dictation Build Language Model Service";

        public JsonWebAPIVersionInfo Data { get; }
        public bool Ruby_Dictation_V3 { get; private set; }

        public string Serial {
            get;
        } = string.Empty;


        public InfoVersion(string dbPassword)
        {
            Data = new JsonWebAPIVersionInfo();
            _func = new Function();
            List<JsonWebAPIVersionItem> list = new List<JsonWebAPIVersionItem>();
            try {
                string startupPath = _func.GetStartupPath();

                string path;

                // Reads DisplayVersion of the setup package's own uninstall key from the 32-bit
                // registry view; a missing key still adds the row, with an empty version.
                object obj = GetUninstallValue(VR_RS100_APPID, VALUE_UNINSTALL_DISPLAY_VERSION, RegistryView.Registry32);
                if (obj != null) {
                    list.Add(AddVersionItem(VR_RS100_NAME, obj.ToString()));
                }
                else {
                    list.Add(AddVersionItem(VR_RS100_NAME, string.Empty));
                }

                // Serial stays empty unless the same uninstall key exists; a key without this
                // value also yields empty, because GetUninstallValue passes string.Empty as the
                // default.
                obj = GetUninstallValue(VR_RS100_APPID, VALUE_UNINSTALL_SERIAL, RegistryView.Registry32);
                if (obj != null) {
                    Serial = obj.ToString();
                }

                path = string.Format("{0}\\{1}", startupPath, VR_RS100_MODULE_EXE_TR);
                list.Add(AddVersionItem(VR_RS100_MODULE_NAME_TR, GetFileVersion(path)));

                // Unlike the other programs, this one is looked up in an x64 subfolder under the
                // startup path.
                path = string.Format("{0}\\x64\\{1}", startupPath, VR_RS100_MODULE_EXE_DL);
                list.Add(AddVersionItem(VR_RS100_MODULE_NAME_DL, GetFileVersion(path)));

                path = string.Format("{0}\\{1}", startupPath, VR_RS100_WVP_MODULE_HTML_FE);
                list.Add(AddVersionItem(VR_RS100_WVP_MODULE_NAME_FE, GetHTMLFileVersion(path)));

                path = string.Format("{0}\\{1}", startupPath, VR_RS100_WVP_MODULE_EXE_BE);
                list.Add(AddVersionItem(VR_RS100_WVP_MODULE_NAME_BE, GetFileVersion(path)));

                path = string.Format("{0}\\{1}", startupPath, VR_RS100_MODULE_EXE_VC);
                list.Add(AddVersionItem(VR_RS100_MODULE_NAME_VC, GetFileVersion(path)));

                // Both databases are opened with the same password passed to the constructor; a
                // failed open gives an empty version, not an exception.
                list.Add(AddVersionItem(VR_RS100_DB_NAME_SETTING, GetDatabaseVersion("setting_caltevex.db", dbPassword)));
                list.Add(AddVersionItem(VR_RS100_DB_NAME_INDEX, GetDatabaseVersion("index_caltevex.db", dbPassword)));

                // Adds a row whose name and version are both empty, between the server's own rows
                // and the dictation-engine rows.
                list.Add(AddVersionItem(string.Empty, string.Empty));
                // Substring search in the 64-bit view. When the first product name is found, its
                // row is added and Ruby_Dictation_V3 becomes true; otherwise the second name's row
                // is always added, even with an empty version.
                string str = GetUninstallVersion(RUBY_DICTATION_FOR_WIN, true, RegistryView.Registry64);
                if (str != null && str != string.Empty) {
                    list.Add(AddVersionItem(UNINSTALL_NAME_RUBY_DICTATION_FOR_WIN, str));
                    Ruby_Dictation_V3 = true;
                }
                else {
                    list.Add(AddVersionItem(UNINSTALL_NAME_RUBY_DICTATION_FOR_WIN_V2, GetUninstallVersion(RUBY_DICTATION_FOR_WIN_V2, true, RegistryView.Registry64)));
                    Ruby_Dictation_V3 = false;
                }
                list.Add(AddVersionItem(UNINSTALL_NAME_RUBY_DICTATION_LM_BUILD_TOOL, GetUninstallVersion(RUBY_DICTATION_LM_BUILD_TOOL, true, RegistryView.Registry64)));
                list.Add(AddVersionItem(UNINSTALL_NAME_RUBY_DICTATION_BUILD_LM_SERVICE, GetUninstallVersion(RUBY_DICTATION_BUILD_LM_SERVICE, true, RegistryView.Registry64)));

                // The array is assigned only after every lookup succeeds, so callers never see a
                // partial list.
                Data.Data = list.ToArray();
            }
            catch (Exception ex) {
                // Any exception in the steps above discards every row collected so far: Data.Data
                // becomes an empty array and the error is logged. Serial and Ruby_Dictation_V3
                // keep whatever was set before the failure.
                list = new List<JsonWebAPIVersionItem>();
                Data.Data = list.ToArray();
                Log.WriteLog(string.Format("バージョン情報取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
        }


        private JsonWebAPIVersionItem AddVersionItem(string name, string version)
        {
            return new JsonWebAPIVersionItem() { Name = name, Version = version };
        }


        /// <summary>
        /// Returns empty when the file is absent. FileVersionInfo gives null for a file with no
        /// version resource, so the row's Version can be null.
        /// </summary>
        private string GetFileVersion(string path)
        {
            string ver = string.Empty;
            if (_func.FileExists(path)) {
                ver = FileVersionInfo.GetVersionInfo(path).FileVersion;
            }
            return ver;
        }


        /// <summary>
        /// The SQLiteDB connection is closed whether or not it opened. SelectVersion runs only when
        /// ConnectionOpen returns 0, so any other result leaves the version empty.
        /// </summary>
        private string GetDatabaseVersion(string name, string dbPassword)
        {
            SQLiteDB sqlite = new SQLiteDB();
            string ver = string.Empty;
            if (sqlite.ConnectionOpen(name, dbPassword) == 0) {
                sqlite.SelectVersion(name, ref ver);
            }
            sqlite.ConnectionClose();
            return ver;
        }


        /// <summary>
        /// Returns null when the uninstall subkey for appId is missing. When the subkey exists but
        /// lacks the value, it returns string.Empty instead.
        /// </summary>
        private object GetUninstallValue(string appId, string name, RegistryView registryView)
        {
            object ret = null;
            // A 32-bit Windows has no separate 64-bit view, so any requested view is replaced by
            // the 32-bit one. GetUninstallVersion applies the same rule.
            if (Environment.Is64BitOperatingSystem == false) {
                registryView = RegistryView.Registry32;
            }

            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            if (localKey == null) {
                return ret;
            }

            RegistryKey key = localKey.OpenSubKey(string.Format("{0}\\{1}", SUBKEY_UNINSTALL, appId), false);
            if (key != null) {
                ret = key.GetValue(name, string.Empty);
                key.Close();
            }
            localKey.Close();
            return ret;
        }


        /// <summary>
        /// Walks every subkey under the uninstall root and returns the DisplayVersion of the first
        /// one whose DisplayName equals displayName (partial false) or contains it (partial true).
        /// Returns empty when nothing matches or the root cannot be opened.
        /// </summary>
        private string GetUninstallVersion(string displayName, bool partial, RegistryView registryView)
        {
            string key_ver = string.Empty;

            if (Environment.Is64BitOperatingSystem == false) {
                registryView = RegistryView.Registry32;
            }

            RegistryKey localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, registryView);
            if (localKey == null) {
                return key_ver;
            }

            RegistryKey root = localKey.OpenSubKey(SUBKEY_UNINSTALL, false);
            if (root == null) {
                localKey.Close();
                return key_ver;
            }

            // Enumeration order decides which entry wins when several DisplayNames match. Keys
            // without a DisplayName, or with an empty one, are skipped.
            foreach (string appName in root.GetSubKeyNames()) {
                string key_name = null;
                RegistryKey key = localKey.OpenSubKey(string.Format("{0}\\{1}", SUBKEY_UNINSTALL, appName), false);
                if (key != null) {
                    if (key.GetValue(VALUE_UNINSTALL_DISPLAY_NAME) != null) {
                        key_name = key.GetValue(VALUE_UNINSTALL_DISPLAY_NAME).ToString();
                    }
                }
                if (key_name != null && key_name.Length > 0) {
                    if (partial == false) {
                        if (displayName == key_name) {
                            // A name match without a DisplayVersion does not stop the loop, so a
                            // later matching key can still supply the version.
                            if (key.GetValue(VALUE_UNINSTALL_DISPLAY_VERSION) != null) {
                                key_ver = key.GetValue(VALUE_UNINSTALL_DISPLAY_VERSION).ToString();
                                break;
                            }
                        }
                    }
                    else {
                        // Ordinal position is not checked, so a DisplayName with extra words
                        // before or after the search text still matches.
                        if (key_name.IndexOf(displayName) >= 0) {
                            if (key.GetValue(VALUE_UNINSTALL_DISPLAY_VERSION) != null) {
                                key_ver = key.GetValue(VALUE_UNINSTALL_DISPLAY_VERSION).ToString();
                                break;
                            }
                        }
                    }
                }
            }

            root.Close();
            localKey.Close();
            return key_ver;
        }


        /// <summary>
        /// Reads the whole HTML file as UTF-8 and takes only the first tag matched by
        /// HTML_VERSION_TAG, case-insensitively. The lazy .*? ends the match at the first "/&gt;"
        /// after content=.
        /// </summary>
        private string GetHTMLFileVersion(string path)
        {
            string ver = string.Empty;
            if (_func.FileExists(path)) {
                using (StreamReader sr = new StreamReader(path, Encoding.UTF8)) {
                    var re = new Regex(HTML_VERSION_TAG, RegexOptions.IgnoreCase);
                    var matchs = re.Matches(sr.ReadToEnd()); // HTML内容
                    if (matchs != null && matchs.Count > 0) {
                        try {
                            ver = matchs[0].Value;
                            // Drops the first 35 characters of the matched tag, then removes every
                            // double quote and "/>". A match of 35 characters or fewer is returned
                            // whole and unchanged.
                            if (ver.Length > 35) {
                                ver = ver.Substring(35, (ver.Length - 35));
                                ver = ver.Replace("\"", "").Replace("/>", "");
                            }
                        }
                        catch (Exception ex) {
                            Log.WriteLog(string.Format("バージョンの取得失敗。HTMLタグ。{0}", ex.Message), Log.TypeNLog.Warn);
                            ver = string.Empty;
                        }
                    }
                }
            }
            return ver;
        }


        /// <summary>
        /// Writes Data as indented JSON. It returns false, with a log entry, for a null or empty
        /// path, a null Data, or any I/O or serialization exception.
        /// </summary>
        public bool SetJsonFile(string path)
        {
            if (path == null || path.Length == 0) {
                Log.WriteLog("バージョン情報出力失敗。パス異常。", Log.TypeNLog.Warn);
                return false;
            }

            if (Data == null) {
                Log.WriteLog("バージョン情報出力失敗。データ異常。", Log.TypeNLog.Warn);
                return false;
            }

            try {
                // ファイル出力
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                string jsonData = _func.JsonConvertSerialize(Data, true);
                // append is false, so an existing file is overwritten, not extended.
                using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8)) {
                    sw.Write(jsonData);
                    sw.Flush();
                }
            }
            catch (Exception ex) {
                Log.WriteLog(string.Format("バージョン情報出力失敗。{0}", ex.Message), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }


        /// <summary>
        /// Returns the version of the first row whose name equals name exactly, or empty when none
        /// does. The full-width leading space of the module rows must be part of the argument.
        /// </summary>
        public string GetItemVersion(string name)
        {
            string ver = string.Empty;
            if (Data != null) {
                try {
                    // Data.Data is assigned on every constructor path, so an exception here is
                    // only logged, and empty is returned.
                    foreach (var item in Data.Data) {
                        if (item.Name == name) {
                            ver = item.Version;
                            break;
                        }
                    }
                }
                catch (Exception ex) {
                    Log.WriteLog(string.Format("個別バージョン情報取得失敗。{0}", ex.Message), Log.TypeNLog.Warn);
                }
            }
            return ver;
        }
    }
}
