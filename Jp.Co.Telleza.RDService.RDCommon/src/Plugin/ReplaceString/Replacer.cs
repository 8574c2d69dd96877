/*
 * Reads the rule list once from a JSON file, logs every rule and exposes the rules in file order,
 * which is the order ReplaceString applies them.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Jp.Co.Telleza.RDService.RDCommon.Plugin.ReplaceString
{
    public class Replacer
    {
        /// <summary>
        /// Null when loading failed, because the exception is caught and the constructor returns
        /// normally; callers have to cope with that.
        /// </summary>
        public List<ReplaceConfig> Config { get; }
        /// <summary>
        /// 特定複数の単語を、別の特定複数の単語に置き換えるプラグイン
        /// </summary>
        /// <param name="confFilePath">ReplaceStringのjsonファイルパス</param>
        public Replacer(string confFilePath)
        {
            try
            {
                // A missing file, unreadable text or JSON that is not an array of rules all land
                // in the catch below.
                Config = JsonIO.JsonToObject<List<ReplaceConfig>>(File.ReadAllText(confFilePath));
                foreach (var conf in Config)
                {
                    RDLogger.Debug("Replacer:" + conf.Name);
                    RDLogger.Debug("Replace Source Text:" + conf.Source);
                    RDLogger.Debug("Replace Destination Text:" + conf.Destination);
                    RDLogger.Debug("Replace Source Confidence:" + conf.SourceConfidence);
                    RDLogger.Debug("Replaced PartOfSpeech:" + conf.ReplacedPartOfSpeech);
                    RDLogger.Debug("Replaced Pronounce:" + conf.ReplacedPronounce);
                    RDLogger.Debug("Replaced Confidence:" + conf.ReplacedConfidence);
                    RDLogger.Debug("Deleted Text:" + conf.DeletedText);
                    RDLogger.Debug("Deleted PartOfSpeech:" + conf.DeletedPartOfSpeech);
                    RDLogger.Debug("Deleted Pronounce:" + conf.DeletedPronounce);
                    RDLogger.Debug("Deleted Confidence:" + conf.DeletedConfidence);
                    RDLogger.Debug("EarlyStopping:" + conf.EarlyStopping);
                }

            }
            catch (Exception e)
            {
                // Errors are logged, not rethrown, so construction succeeds even without usable
                // rules.
                RDLogger.Error(e, confFilePath + " load failed.");
                RDLogger.Error(e.StackTrace);
                RDLogger.Error(e.Message);

            }
            return;

        }
    }
}
