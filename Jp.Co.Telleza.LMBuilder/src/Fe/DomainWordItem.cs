/*
 * Holds one line of a domain word file: the domain name, the entry text and a priority that
 * defaults to 10.
 */
namespace Jp.Co.Telleza.LMBuilder.Fe
{
    /// <summary>
    /// ドメインの単語管理ファイルの１語\n
    /// </summary>
    public class DomainWordItem
    {
        private const float DefaultPriority = 10;

        /// <summary>
        /// ドメイン名（@xxxのxxx）
        /// </summary>
        public string Domain { get; } = string.Empty;

        /// <summary>
        /// 語の優先度
        /// </summary>
        public float Priority { get; } = DefaultPriority;

        /// <summary>
        /// 語（単語の条件、複合語の条件のどちらかが入る）
        /// </summary>
        public string Entry { get; } = string.Empty;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DomainWordItem(string domain, string entry, float priority)
        {
            // Null or empty arguments keep the empty-string defaults, so Domain and Entry are
            // never null. A NaN priority, which DomainWordMap passes when the third field is
            // missing or unreadable, keeps the default of 10.
            if (!string.IsNullOrEmpty(domain)) Domain = domain;
            if (!string.IsNullOrEmpty(entry)) Entry = entry;
            if (!float.IsNaN(priority)) Priority = priority;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DomainWordItem(string domain, string entry) : this(domain, entry, DefaultPriority) { }


    }
}
