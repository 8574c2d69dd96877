/*
 * Runs the graph-building part of a scenario model build. Build queues the steps of
 * PrepareDictionary, PrepareFst and MakeGraph on a shared StepBuilder and runs them in that order.
 * It then copies the resulting words.txt and HCLG.fst into the wfst directory under the working
 * directory. The temporary dict, lang and graph directories all sit inside that wfst directory:
 * the dictionary step writes dict for the FST step, and the FST step writes lang for graph making.
 * Progress is logged once the steps succeed and again after the copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Jp.Co.Telleza.LMBuilder.Be;

namespace Jp.Co.Telleza.LMBuilder {
    public class BuildLM {

        #region Process | 進捗状態

        /// <summary>
        /// Static, so every instance shares one builder. A constructor given a non-null builder
        /// replaces it for all instances, and Build appends its steps to that builder's list.
        /// </summary>
        private static StepBuilder stepBuilder { get; set; } = new StepBuilder();

        #endregion

        #region Props | プロパティ

        /// <summary>
        ///     作業用ディレクトリを表すプロパティ
        /// </summary>
        private string WorkingDir { get; }

        /// <summary>
        ///     出力される wfst ディレクトリを表すプロパティ
        /// </summary>
        public string OutputWfstDir => Path.Join(WorkingDir, "wfst");

        /// <summary>
        ///     辞書の一時ディレクトリを表すプロパティ
        /// </summary>
        private string TmpDictDir => Path.Join(OutputWfstDir, "dict");

        /// <summary>
        ///     FST の一時ディレクトリを表すプロパティ
        /// </summary>
        private string TmpFstDir => Path.Join(OutputWfstDir, "lang");

        /// <summary>
        ///     グラフファイルの一時ディレクトリを表すプロパティ
        /// </summary>
        private string TmpGraphDir => Path.Join(OutputWfstDir, "graph");

        /// <summary>
        ///     出力される words.txt のパスを表すプロパティ
        /// </summary>
        private string OutputWordsPath => Path.Join(OutputWfstDir, "words.txt");

        /// <summary>
        ///     出力される HCLG.fst のパスを表すプロパティ
        /// </summary>
        private string OutputHCLGPath => Path.Join(OutputWfstDir, "HCLG.fst");

        #endregion

        /// <summary>
        ///     コンストラクタ
        /// </summary>
        /// <param name="workingDir">作業をする一時ディレクトリのパス</param>
        /// <param name="stepBuilder">実行するステップを取得するビルダー</param>
        public BuildLM(string workingDir, StepBuilder stepBuilder = null) {
            WorkingDir = workingDir;

            if (stepBuilder != null) {
                BuildLM.stepBuilder = stepBuilder;
            }
        }

        /// <summary>
        ///     シナリオ言語モデル作成を実行する
        /// </summary>
        /// <param name="lmCommonDir">lm_common と名前が付けられた作業用ディレクトリ</param>
        /// <param name="baseModelDir">base_model と名前が付けられた作業用ディレクトリ</param>
        /// <param name="srcNGramPath">targetModel と名前が付けられた作業用ディレクトリ配下の utterance.ngram.gz</param>
        /// <param name="srcLexiconPath">拡張シナリオ言語モデルの作成で指定した lexicon.txt</param>
        /// <returns>成功なら true, 失敗なら false</returns>
        public bool Build(string lmCommonDir, string baseModelDir, string srcNGramPath, string srcLexiconPath) {
            // Any null or empty path ends the build before any step is queued or any directory is
            // touched.
            if (
                string.IsNullOrEmpty(lmCommonDir) ||
                string.IsNullOrEmpty(baseModelDir) ||
                string.IsNullOrEmpty(srcNGramPath) ||
                string.IsNullOrEmpty(srcLexiconPath)
            ) {
                return false;
            }

            var prepareDict = new PrepareDictionary(Path.Join(lmCommonDir, "dict"), srcLexiconPath, TmpDictDir);
            var prepareFst = new PrepareFst(TmpFstDir, Path.Join(lmCommonDir, "lang"), srcNGramPath, TmpDictDir);
            var makeGraph = new MakeGraph(Path.Join(baseModelDir, "am"), TmpFstDir, TmpGraphDir);

            // The append order is the run order. The dictionary step must fill TmpDictDir before
            // PrepareFst reads it, and PrepareFst must fill TmpFstDir before MakeGraph reads it.
            stepBuilder.Funcs.AddRange(prepareDict.Funcs);
            stepBuilder.Funcs.AddRange(prepareFst.Funcs);
            stepBuilder.Funcs.AddRange(makeGraph.Funcs);

            // With the base StepBuilder, false comes only from a progress callback asking to stop,
            // and an exception from a step propagates out of Build; either way nothing is copied.
            if (!stepBuilder.Execute()) {
                return false;
            }

            Util.Progress.Toward(76);

            // CopyFile overwrites, so building again in the same working directory replaces
            // words.txt and HCLG.fst.
            Util.FileUtil.CreateDirIfNotExists(OutputWfstDir);
            Util.FileUtil.CopyFile(prepareFst.DstWordsPath, OutputWordsPath);
            Util.FileUtil.CopyFile(makeGraph.DstGraphPath, OutputHCLGPath);

            Util.Progress.Toward(78);

            return true;
        }
    }
}
