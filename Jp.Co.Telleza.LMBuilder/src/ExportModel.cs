/*
 * Packages a built model into outModelDir. The decoding graph and its symbol table go under wfst,
 * and the acoustic model and configuration directories are copied whole into am and conf. The
 * lexicon is copied and the ARPA model is gzip-compressed into lm. A JSON engine configuration is
 * written beside the directory, and progress is logged between stages.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder {
    public class ExportModel {
        public static void Export(string modelName, string amDir, string confDir, string lmDir,
            string wfstDir, string outModelDir) {
            FileUtil.CreateDirIfNotExists(outModelDir);
            var exportWfstDir = Path.Join(outModelDir, "wfst");
            FileUtil.CreateDirIfNotExists(exportWfstDir);
            FileUtil.CopyFile(Path.Join(wfstDir, "words.txt"), Path.Join(exportWfstDir, "words.txt"));
            FileUtil.CopyFile(Path.Join(wfstDir, "HCLG.fst"), Path.Join(exportWfstDir, "HCLG.fst"));
            Progress.Toward(90);

            FileUtil.CopyDirectory(amDir, Path.Join(outModelDir, "am"));
            Progress.Toward(95);

            FileUtil.CopyDirectory(confDir, Path.Join(outModelDir, "conf"));

            var exportLmDir = Path.Join(outModelDir, "lm");
            FileUtil.CreateDirIfNotExists(exportLmDir);
            FileUtil.CopyFile(Path.Join(lmDir, "lexicon.txt"), Path.Join(exportLmDir, "lexicon.txt"));
            var lmGzPath = Path.Join(exportLmDir, "lm.arpa.gz");
            // Compression runs directly rather than through a StepBuilder, so it gets no progress
            // notification of its own.
            var encodeCmd = new EncodeNGram(Path.Join(lmDir, "lm.arpa"), lmGzPath);
            encodeCmd.Exec();
            Progress.Toward(98);

            // Written as a sibling file named after the directory: outModelDir "out/m1" gives
            // "out/m1.json". It is written last, after every copy has succeeded.
            File.WriteAllText(outModelDir + ".json", GetConfigString(modelName));
        }

        private static string GetConfigString(string modelName) {
            // The decoder arguments are relative paths such as wfst/HCLG.fst and am/final.mdl,
            // matching the layout Export creates. So amDir must hold final.mdl and confDir the
            // three named .conf files.
            var engine_options = new Dictionary<string, object> {
                { "process_name", "draviria-online2-wav-nnet3-latgen-faster-continuous" },
                {
                    "args", new string[] {
                        "--word-symbol-table=wfst/words.txt",
                        "--config=conf/default.conf",
                        "--config=conf/online_chain_decoding.conf",
                        "--config=conf/kaldi.conf",
                        "am/final.mdl",
                        "wfst/HCLG.fst",
                        "ark:-",
                        "ark:/dev/null"
                    }
                },
                { "process_dir", "kaldi" },
                { "working_dir", modelName },
            };

            var model = new Dictionary<string, object> {
                { "class_path", "Jp.Co.Telleza.RDService.KaldiDraviriaEngine.KaldiDraviriaEngine" },
                { "name", modelName },
                { "lang", "ja" },
                { "model_id", "telleza" },
                { "engine_type", "draviria" },
                { "engine_options", engine_options }
            };

            var options = new JsonSerializerOptions {
                WriteIndented = true,
            };
            return JsonSerializer.Serialize(model, options);
        }
    }
}
