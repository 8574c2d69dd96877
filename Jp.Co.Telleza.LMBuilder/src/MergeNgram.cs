/*
 * Builds the merged ARPA model lm.arpa in the working directory. Execute unzips the base model
 * when one is given, converts and normalizes the utterances, and estimates a new model of the
 * requested order with estimate-ngram. It then either copies that model as the result or linearly
 * interpolates it with the base model via interpolate-ngram; when target text is given, its
 * normalized form is passed to the tool with -op. ExecuteUseOnlyBaseLm only cuts the base model to
 * the order. The normalizer and tool names are internal settable members, read at call time.
 */
using System.IO;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.LMBuilder.Fe;
using Jp.Co.Telleza.LMBuilder.Fe.TextNormalizer;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder {
    public static class MergeNgram {
        internal static Action<string, string, string> NormalizeText { get; set; } = TextNormalizer.Execute;
        internal static string EstimateNgramExecPath { get; set; } = "estimate-ngram";
        internal static string InterpolateNgramExecPath { get; set; } = "interpolate-ngram";

        public static void Execute(string workingDir, uint ngramOrder, string utterancePath, string baseNgramPath,
            string userWordPath, string lmTargetPath) {
            // Runs first whenever a base path is given, so the decoded base file exists before
            // interpolation. With no base path it returns null and nothing is decoded.
            var baseNgramDecPath = GenerateDecodedNgramPath(workingDir, baseNgramPath);

            // 新規に追加される文書
            var utteranceConvPath = Path.Join(workingDir, "utterance.txt");
            ConvUtterance.Execute(utterancePath, utteranceConvPath);
            // moseses tokenizer normalize のための set text ← MecabUserDic.csvから作成した単語もここで
            var additionalNormalizedTextPath = Path.Join(workingDir, "normalized_text");
            // ChangeExtension on the extension-less name gives normalized_text.tmp beside it. The
            // temporary file is deleted once post-processing has written the final text.
            var normalizedPathTmp = Path.ChangeExtension(additionalNormalizedTextPath, ".tmp");
            NormalizeText(utteranceConvPath, userWordPath, normalizedPathTmp);
            PostProcessNormalize(normalizedPathTmp, additionalNormalizedTextPath);
            File.Delete(normalizedPathTmp);

            // 追加学習言語モデル作成

            var additionalLmPath = Path.Join(workingDir, "additional_lm.arpa");
            var extRunner = new ExtRunner();
            // Wait blocks until the tool exits. A non-zero exit makes ExtRunner throw, and Wait
            // rethrows that inside an AggregateException, so later steps never run on a missing
            // model.
            extRunner.Run(
                EstimateNgramExecPath,
                new string[] {
                    $"-text {FileUtil.EnclosePathStr(additionalNormalizedTextPath)} -order {ngramOrder} -write-lm {FileUtil.EnclosePathStr(additionalLmPath)}"
                },
                null,
                null).Wait();

            // 追加学習言語モデルと元の言語モデルを補間

            var mergedLmArpaPath = Path.Join(workingDir, "lm.arpa");
            // File.Copy without overwrite throws if lm.arpa already exists in the working
            // directory.
            if (baseNgramPath == null) {
                File.Copy(additionalLmPath, mergedLmArpaPath);
                return;
            }

            ProcessInterpolate(lmTargetPath, workingDir, userWordPath, extRunner, ngramOrder, baseNgramDecPath,
                additionalLmPath, mergedLmArpaPath);
        }

        private static void ProcessInterpolate(
            string lmTargetPath,
            string workingDir,
            string userWordPath,
            ExtRunner extRunner,
            uint ngramOrder,
            string baseNgramDecPath,
            string additionalLmPath,
            string mergedLmArpaPath) {
            // Without target text the two models are interpolated with LI alone. The base model is
            // listed first in the -lm argument and the new model second.
            if (lmTargetPath == null) {
                extRunner.Run(
                    InterpolateNgramExecPath,
                    new string[] {
                        $"-lm \"{baseNgramDecPath}, {additionalLmPath}\" -interpolation LI -order {ngramOrder} -wl {FileUtil.EnclosePathStr(mergedLmArpaPath)}"
                    },
                    null,
                    null).Wait();
                return;
            }

            var normalizedTargetTextPath = Path.Join(workingDir, "normalized_target_text");
            var normalizedTargetPathTmp = Path.ChangeExtension(normalizedTargetTextPath, ".tmp");
            // The target text takes the same normalize and tag-stripping path as the utterances,
            // so both are tokenized the same way.
            NormalizeText(lmTargetPath, userWordPath, normalizedTargetPathTmp);
            PostProcessNormalize(normalizedTargetPathTmp, normalizedTargetTextPath);
            File.Delete(normalizedTargetPathTmp);

            extRunner.Run(
                InterpolateNgramExecPath,
                new string[] {
                    $"-lm \"{baseNgramDecPath}, {additionalLmPath}\" -interpolation LI -order {ngramOrder} -wl {FileUtil.EnclosePathStr(mergedLmArpaPath)} -op {FileUtil.EnclosePathStr(normalizedTargetTextPath)}"
                },
                null,
                null).Wait();
        }

        /// <summary>
        ///     Normalizeの結果に対してタグを除去し、複数スペースを単スペース化する処理
        /// </summary>
        /// <param name="infilePath">処理対象のファイルパス</param>
        /// <param name="outfilePath">書き込み対象のファイルパス</param>
        private static void PostProcessNormalize(string infilePath, string outfilePath) {
            // Example: "<s> a  <sp> b </s>" loses its tags to become " a   b ", is trimmed, and
            // its whitespace runs then collapse to give "a b".
            var lines = from l in File.ReadLines(infilePath)
                let removeTags = Regex.Replace(l, @"<s>|</s>|<sp>", "").Trim()
                select Regex.Replace(removeTags, @"\s+", " ");

            File.WriteAllLines(outfilePath, lines);
        }

        public static void ExecuteUseOnlyBaseLm(
            string workingDir,
            uint ngramOrder,
            string baseNgramPath) {
            var lmArpaPath = Path.Join(workingDir, "lm.arpa");
            // No utterances or interpolation are involved. The result goes to the same lm.arpa
            // name that Execute uses.
            CutNgramOrder.Execute(ngramOrder, baseNgramPath, lmArpaPath);
        }

        /// <summary>
        ///     Ngramをデコードする
        /// </summary>
        /// <param name="workingDir">一時ディレクトリ名</param>
        /// <param name="baseNgramPath">元の言語モデルのパス</param>
        /// <returns>デコードしたパス</returns>
        private static string GenerateDecodedNgramPath(string workingDir, string baseNgramPath) {
            string decNgramPath = null;

            if (baseNgramPath != null) {
                // Example: base "x/lm.arpa.gz" drops only its last extension, giving "baselm.arpa"
                // in the working directory.
                decNgramPath = Path.Join(workingDir,
                    "base" + Path.GetFileNameWithoutExtension(baseNgramPath));
                var decodeStep = new DecodeNGram(baseNgramPath, decNgramPath);
                decodeStep.Exec();
            }

            return decNgramPath;
        }
    }
}
