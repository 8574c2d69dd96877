/*
 * Loads a domain definition file into a lookup keyed by domain name, with one "domain entry
 * [priority]" line per item, separated by whitespace. Lines with fewer than two fields are logged
 * and skipped. When a domain appears again, the later line replaces the earlier one, but
 * DefaultItem keeps the first item that was added. Get returns null for a null or unknown key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// ドメイン毎単語管理用のデータクラス
    /// </summary>
    public class DomainWordMap
    {
        private const string DomainEntrySeparator = @"\s+";

        private readonly Dictionary<string, DomainWordItem> DomainWords = new();

        /// <summary>
        /// デフォルト単語
        /// </summary>
        public DomainWordItem DefaultItem { get; private set; }

        /// <summary>
        /// ドメインをキーにして、文字列と優先度を取得する
        /// </summary>
        /// <param name="key">ドメイン</param>
        public DomainWordItem Get(string key)
        {
            return key != null && DomainWords.ContainsKey(key) ? DomainWords[key] : null;
        }

        private void Add(DomainWordItem item)
        {
            DomainWords[item.Domain] = item;
            // DefaultItem is set only from the first valid line and stays null if the file has no
            // valid line. A later line for the same domain updates the map but not DefaultItem.
            DefaultItem ??= item;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DomainWordMap(string domainDefPath)
        {
            // The file is opened read-only, and the reader is disposed even if parsing throws.
            using (TextReader reader = new StreamReader(new FileStream(domainDefPath, FileMode.Open, FileAccess.Read)))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    DomainWordItem item = ParseEntry(line);
                    if (item != null) Add(item);
                }
            }
        }

        /// <summary>
        /// ドメイン内の文字列と優先度を返す
        /// </summary>
        private static DomainWordItem ParseEntry(string text)
        {
            // Trimming first stops leading blanks from producing an empty first field. An empty
            // line still splits into one empty field and is warned about.
            string[] entry = Regex.Split(text.Trim(), DomainEntrySeparator);
            if (entry.Length < 2)
            {
                BuildLMLogger.Warn(string.Format("Invalid word entry, ignore. : {0}", text));
                return null;
            }

            float priority = float.NaN;
            // TryParse uses the current culture and sets priority to 0 when it fails, so the value
            // is reset to NaN, which DomainWordItem turns into 10. Any fields after the third are
            // ignored.
            if (3 <= entry.Length && !float.TryParse(entry[2], out priority)) priority = float.NaN;

            return new DomainWordItem(entry[0], entry[1], priority);
        }
    }
}
