/*
 * Turns the probability lexicon, the phone lists and an n-gram model into phone and word symbol
 * tables, word-position phones, integer and colon-joined id lists, the HMM topology, the lexicon
 * FST and the grammar FST. The constructor creates the directories and copies files at once, and
 * queues every other step in Funcs. Each queued step reads files that earlier steps wrote, so the
 * queue order is a dependency order. For example, phones.txt and words.txt must exist before any
 * Sym2Int conversion. All steps share WorkingDir and its tmp and phones subdirectories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Be;

// ReSharper disable once InconsistentNaming
public class PrepareFst : StepBuilder
{
    private string WorkingDir { get; }
    private string TempOutputDir => Path.Join(WorkingDir, "tmp");
    private string PhoneOutputDir => Path.Join(WorkingDir, "phones");
    public string DstWordsPath { get; }

    /// <summary>
    /// State counts handed to GenTopo: five for each silence phone and three for each non-silence
    /// phone.
    /// </summary>
    private const int NumSilStates = 5;
    private const int NumNonSilStates = 3;

    /// <summary>
    /// Passed to MakeLexiconFst together with the optional silence phone.
    /// </summary>
    private const double SilProb = 0.5;
    
    public PrepareFst(string workingDir, string amLanguageDir, string lmNgramPath, string dictDir)
    {
        WorkingDir = workingDir;

        // Both subdirectories are made before any step runs, because the queued File.WriteAllLines
        // and StreamWriter calls do not create directories.
        FileUtil.CreateDirIfNotExists(TempOutputDir);
        FileUtil.CreateDirIfNotExists(PhoneOutputDir);

        Progress.Toward(25);

        var lexiconPath = Path.Join(dictDir, "lexiconp.txt");
        // This file is read now, not when the steps run, so if it is missing, construction fails.
        // Its trimmed text is used as the phone paired with <eps> in the aligned lexicon and as
        // the silence symbol for the lexicon FST.
        var optionalSilPhone = File.ReadAllText(Path.Join(dictDir, "optional_silence.txt")).Trim();

        // 言語モデルフォルダの中身を WorkingDir にコピー
        FileUtil.CopyDirectory(amLanguageDir, WorkingDir);

        Progress.Toward(30);

        // Queued first, so it runs before any step reads dictDir.
        Funcs.Add(new ValidateDictDir(dictDir));
        // Every later lexicon step reads this position-tagged copy in tmp, not the dictionary's
        // own lexiconp.txt.
        Funcs.Add(new CreateLexiconWithPos(lexiconPath, Path.Join(TempOutputDir, "lexiconp.txt")));
        Funcs.Add(new CreateLexiconDisambig(
            Path.Join(TempOutputDir, "lexiconp.txt"),
            Path.Join(TempOutputDir, "lexiconp_disambig.txt"),
            Path.Join(TempOutputDir, "lex_ndisambig"),
            Path.Join(PhoneOutputDir, "disambig.txt")
        ));

        // Ids follow file order, so silence phones get the lowest ids after <eps> and
        // disambiguation symbols get the highest. No step here writes silence.txt or
        // nonsilence.txt, so they must already be in the phones folder.
        Funcs.Add(new CreatePhones(new[]
            {
                Path.Join(PhoneOutputDir, "silence.txt"),
                Path.Join(PhoneOutputDir, "nonsilence.txt"),
                Path.Join(PhoneOutputDir, "disambig.txt")
            },
            Path.Join(WorkingDir, "phones.txt")));
        // Only the silence and non-silence lists are read, so disambiguation symbols get no
        // boundary line.
        Funcs.Add(new CreateWordBoudary(new[]
            {
                Path.Join(PhoneOutputDir, "silence.txt"),
                Path.Join(PhoneOutputDir, "nonsilence.txt")
            },
            Path.Join(PhoneOutputDir, "word_boundary.txt")));
        Funcs.Add(new CreateWords(Path.Join(TempOutputDir, "lexiconp.txt"), Path.Join(WorkingDir, "words.txt")));

        // These three steps form a chain. The first drops the probability column. The second
        // removes duplicates, sorts and doubles the word column. The third maps words and phones
        // to ids, so it needs phones.txt and words.txt from the steps above.
        Funcs.Add(new CreateAlignedLexiconTextWithSil(Path.Join(TempOutputDir, "lexiconp.txt"), optionalSilPhone,
            Path.Join(TempOutputDir, "align_lexicon.txt")));
        Funcs.Add(new CreateAlignedLexiconText(Path.Join(TempOutputDir, "align_lexicon.txt"),
            Path.Join(PhoneOutputDir, "align_lexicon.txt")));
        Funcs.Add(new CreateAlignedLexiconInt(Path.Join(PhoneOutputDir, "align_lexicon.txt"),
            Path.Join(WorkingDir, "phones.txt"), Path.Join(WorkingDir, "words.txt"),
            Path.Join(PhoneOutputDir, "align_lexicon.int")));

        // No step here writes oov.txt or wdisambig.txt, so they must already be in WorkingDir and
        // its phones folder.
        Funcs.Add(new CallSym2IntSimple(Path.Join(WorkingDir, "oov.txt"), Path.Join(WorkingDir, "words.txt"),
            Path.Join(WorkingDir, "oov.int"), null, null));
        Funcs.Add(new CallSym2IntSimple(Path.Join(PhoneOutputDir, "wdisambig.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "wdisambig_phones.int"), null, null));
        Funcs.Add(new CallSym2IntSimple(Path.Join(PhoneOutputDir, "wdisambig.txt"), Path.Join(WorkingDir, "words.txt"),
            Path.Join(PhoneOutputDir, "wdisambig_words.int"), null, null));

        Funcs.Add(new CreateCSLFile(Path.Join(PhoneOutputDir, "silence.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "silence.int"), Path.Join(PhoneOutputDir, "silence.csl")));
        Funcs.Add(new CreateCSLFile(Path.Join(PhoneOutputDir, "nonsilence.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "nonsilence.int"), Path.Join(PhoneOutputDir, "nonsilence.csl")));
        Funcs.Add(new CreateCSLFile(Path.Join(PhoneOutputDir, "optional_silence.txt"),
            Path.Join(WorkingDir, "phones.txt"), Path.Join(PhoneOutputDir, "optional_silence.int"),
            Path.Join(PhoneOutputDir, "optional_silence.csl")));
        Funcs.Add(new CreateCSLFile(Path.Join(PhoneOutputDir, "disambig.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "disambig.int"), Path.Join(PhoneOutputDir, "disambig.csl")));

        // context_indep.txt, like sets.txt, extra_questions.txt and roots.txt below, is written by
        // no step here and must already be present.
        Funcs.Add(new CreateCSLFile(Path.Join(PhoneOutputDir, "context_indep.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "context_indep.int"), Path.Join(PhoneOutputDir, "context_indep.csl")));

        Funcs.Add(new CallSym2IntSimple(Path.Join(PhoneOutputDir, "sets.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "sets.int"), null, null));
        Funcs.Add(new CallSym2IntSimple(Path.Join(PhoneOutputDir, "extra_questions.txt"),
            Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "extra_questions.int"), null, null));
        // A start index of 2 makes the conversion begin at the third field of each roots line.
        Funcs.Add(new CallSym2IntSimple(Path.Join(PhoneOutputDir, "roots.txt"), Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "roots.int"), 2, null));

        // A start and end of 0 convert only the phone in each "phone label" line from
        // CreateWordBoudary and keep the label as text. For example, "k_B begin" becomes the id of
        // k_B followed by "begin".
        Funcs.Add(new CallSym2IntSimple(Path.Join(PhoneOutputDir, "word_boundary.txt"),
            Path.Join(WorkingDir, "phones.txt"),
            Path.Join(PhoneOutputDir, "word_boundary.int"), 0, 0));

        // This step reads the two .csl files written by the CreateCSLFile steps above, so it must
        // stay after them.
        Funcs.Add(new CreateTopo(
            Path.Join(PhoneOutputDir, "silence.csl"),
            Path.Join(PhoneOutputDir, "nonsilence.csl"),
            Path.Join(WorkingDir, "topo")
        ));

        // This step needs lexiconp_disambig.txt and lex_ndisambig from CreateLexiconDisambig, and
        // the wdisambig id files from the Sym2Int steps above.
        Funcs.Add(new BuildLanguageDisambigFst(
            Path.Join(TempOutputDir, "lexiconp_disambig.txt"),
            Path.Join(WorkingDir, "phones.txt"),
            Path.Join(WorkingDir, "words.txt"),
            Path.Join(PhoneOutputDir, "wdisambig_phones.int"),
            Path.Join(PhoneOutputDir, "wdisambig_words.int"),
            Path.Join(TempOutputDir, "lex_ndisambig"),
            optionalSilPhone,
            Path.Join(WorkingDir, "L_disambig.fst")
        ));
        
        // Gを作る
        Funcs.Add(new CreateGFst(lmNgramPath, Path.Join(WorkingDir, "words.txt"),
            Path.Join(WorkingDir, "G.fst")));

        // The path is set here, but words.txt exists only after the queued steps have run.
        DstWordsPath = Path.Join(WorkingDir, "words.txt");
    }

    /// <summary>
    /// Tags each phone with its place in the word. A one-phone word gets _S. Otherwise the first
    /// phone gets _B, every middle phone gets _I and the last gets _E.
    /// </summary>
    class CreateLexiconWithPos : IStepFunc
    {
        public string InLexiconPath { get; }

        public string OutLexiconPath { get; }

        public CreateLexiconWithPos(string inLexiconPath, string outLexiconPath)
        {
            InLexiconPath = inLexiconPath;
            OutLexiconPath = outLexiconPath;
        }

        public void Exec()
        {
            Progress.Toward(31);
            LineProcessor.Run(
                new[] { InLexiconPath },
                OutLexiconPath,
                null,
                (string text, TextWriter writer) =>
                {
                    // The line is split on single spaces. A line with fewer than three fields
                    // (word, probability, at least one phone) is logged and left out.
                    var words = text.Split(' ');
                    if (words.Length < 3)
                    {
                        BuildLMLogger.Warn($"Invalid word format, Ignored. : {text.Trim()}");
                        return true;
                    }

                    var spell = words[0];
                    var prob = words[1];
                    words = words.Skip(2).ToArray();

                    var phones = new List<string>();
                    // For example, "cat 1.0 k a t" becomes "cat 1.0 k_B a_I t_E", and "a 1.0 a"
                    // becomes "a 1.0 a_S".
                    if (words.Length == 1)
                    {
                        phones.Add(words[0].Trim() + "_S");
                    }
                    else
                    {
                        phones.Add(words[0].Trim() + "_B");
                        for (var i = 1; i < words.Length - 1; i++)
                        {
                            phones.Add(words[i].Trim() + "_I");
                        }

                        phones.Add(words[^1].Trim() + "_E");
                    }

                    writer.WriteLine($"{spell} {prob} {string.Join(" ", phones)}");

                    return true;
                }
            );
        }
    }

    class CreateLexiconDisambig : IStepFunc
    {
        public string LexiconPath { get; }
        public string OutLexiconPath { get; }
        public string OutNumDisambigPath { get; }
        public string OutDisambigPath { get; }

        public CreateLexiconDisambig(string lexiconPath, string outLexiconPath, string outNumDisambigPath,
            string outDisambigPath)
        {
            LexiconPath = lexiconPath;
            OutLexiconPath = outLexiconPath;
            OutNumDisambigPath = outNumDisambigPath;
            OutDisambigPath = outDisambigPath;
        }

        public void Exec()
        {
            Progress.Toward(32);
            // The returned lines go to lexiconp_disambig.txt, which BuildLanguageDisambigFst later
            // compiles.
            var (lines, num) = AddLexDisambig.Execute(LexiconPath);
            // The stored count is one more than the returned number, and the loop writes #0
            // through #num inclusive. A returned 2 gives "3" in lex_ndisambig and four lines, #0
            // to #3, in disambig.txt.
            num += 1;
            File.WriteAllText(OutNumDisambigPath, num.ToString());
            File.WriteAllLines(OutLexiconPath, lines);
            using var writer = new StreamWriter(OutDisambigPath);
            for (var i = 0; i <= num; i++)
            {
                writer.WriteLine("#" + i);
            }
        }
    }

    class CreatePhones : IStepFunc
    {
        private string[] InPhoneFiles { get; }
        private string OutPhonePath { get; }

        public CreatePhones(string[] inPhoneFiles, string outPhonePath)
        {
            InPhoneFiles = inPhoneFiles;
            OutPhonePath = outPhonePath;
        }

        public void Exec()
        {
            Progress.Toward(33);
            // Both callbacks capture id, so <eps> takes 0 and lines from the three files continue
            // across file borders. For example, two silence, three non-silence and four
            // disambiguation lines get ids 1 to 9.
            int id = 0;
            LineProcessor.Run(
                InPhoneFiles,
                OutPhonePath,
                (TextWriter writer) => { writer.WriteLine($"{"<eps>"} {id++}"); },
                (string text, TextWriter writer) =>
                {
                    writer.WriteLine($"{text} {id++}");
                    return true;
                }
            );
        }
    }

    class CreateWordBoudary : IStepFunc
    {
        private string[] InPhoneFiles { get; }
        private string OutBoundaryPath { get; }

        public CreateWordBoudary(string[] inPhoneFiles, string outBoundaryPath)
        {
            InPhoneFiles = inPhoneFiles;
            OutBoundaryPath = outBoundaryPath;
        }

        public void Exec()
        {
            Progress.Toward(34);
            var labels = new Dictionary<string, string>
            {
                { "_I", "internal" }, { "_B", "begin" }, { "_S", "singleton" }, { "_E", "end" }
            };

            LineProcessor.Run(
                InPhoneFiles,
                OutBoundaryPath,
                null,
                (string text, TextWriter writer) =>
                {
                    var key = "nonword";

                    var suffix = string.Empty;
                    // Only the last two characters are checked, and only when the text is longer
                    // than two characters. Any line without a known suffix is labelled nonword.
                    // For example, "k_B" maps to begin, while a two-character line such as "_E"
                    // stays nonword.
                    if (2 < text.Length)
                    {
                        suffix = text.Substring(text.Length - 2);
                    }

                    if (labels.ContainsKey(suffix))
                    {
                        key = labels[suffix];
                    }

                    writer.WriteLine($"{text} {key}");
                    return true;
                }
            );
        }
    }

    class CreateWords : IStepFunc
    {
        private string LexiconPath { get; }

        private string OutputPath { get; }

        public CreateWords(string lexiconPath, string outputPath)
        {
            LexiconPath = lexiconPath;
            OutputPath = outputPath;
        }

        public void Exec()
        {
            Progress.Toward(35);
            var list = new List<string>();
            using (TextReader reader =
                   new StreamReader(new FileStream(LexiconPath, FileMode.Open, FileAccess.Read)))
            {
                while (reader.ReadLine() is { } text)
                {
                    // Only the first space-separated field, the word, is kept.
                    list.Add(text.Split(' ')[0]);
                }
            }

            // Distinct keeps the order of first appearance, so ids follow the lexicon's order. For
            // example, three distinct words give <eps> 0, the words 1 to 3, #0 4, <s> 5 and </s>
            // 6.
            var distinctWords = list.Distinct().ToArray();

            var index = 0;

            using TextWriter writer =
                new StreamWriter(new FileStream(OutputPath, FileMode.Create));
            // "\n" is written explicitly, so the table has LF line endings on every platform.
            writer.Write($"{"<eps>"} {index++}\n");
            foreach (var str in distinctWords)
            {
                writer.Write($"{str} {index++}\n");
            }

            // #0 has to be in this table because CreateGFst passes it to arpa2fst as the
            // disambiguation symbol.
            writer.Write($"{"#0"} {index++}\n");
            writer.Write($"{"<s>"} {index++}\n");
            writer.Write($"{"</s>"} {index}\n");
        }
    }

    class CreateAlignedLexiconTextWithSil : IStepFunc
    {
        private string InLexiconPath { get; }

        private string SilPhone { get; }

        private string OutLexiconPath { get; }

        public CreateAlignedLexiconTextWithSil(string inLexiconPath, string silPhone, string outLexiconPath)
        {
            InLexiconPath = inLexiconPath;
            SilPhone = silPhone;
            OutLexiconPath = outLexiconPath;
        }

        public void Exec()
        {
            Progress.Toward(36);
            LineProcessor.Run(
                new[] { InLexiconPath },
                OutLexiconPath,
                null,
                (string text, TextWriter writer) =>
                {
                    // Drops field 1, the probability: "cat 1.0 k_B a_I t_E" becomes "cat k_B a_I
                    // t_E". The last callback adds one line that pairs <eps> with the optional
                    // silence phone. The next step sorts, so where that line lands does not
                    // matter.
                    var words = text.Split(' ');
                    writer.WriteLine($"{words[0]} {string.Join(" ", words.Skip(2))}");
                    return true;
                },
                (TextWriter writer) => { writer.WriteLine($"{"<eps>"} {SilPhone}"); }
            );
        }
    }

    class CreateAlignedLexiconText : IStepFunc
    {
        public string InLexiconPath { get; }

        public string OutLexiconPath { get; }

        public CreateAlignedLexiconText(string inLexiconPath, string outLexiconPath)
        {
            InLexiconPath = inLexiconPath;
            OutLexiconPath = outLexiconPath;
        }

        public void Exec()
        {
            Progress.Toward(37);
            var lines = File.ReadAllLines(InLexiconPath);
            // Removes exact duplicates and sorts ordinally for a stable order, then repeats the
            // word: "cat k_B a_I t_E" becomes "cat cat k_B a_I t_E".
            lines = lines.Distinct().ToArray();
            Array.Sort(lines, StringComparer.Ordinal);

            using TextWriter writer =
                new StreamWriter(new FileStream(OutLexiconPath, FileMode.Create));

            foreach (var line in lines)
            {
                var words = line.Split(' ');
                writer.WriteLine($"{words[0]} {words[0]} {string.Join(" ", words.Skip(1))}");
            }
        }
    }

    class CreateAlignedLexiconInt : IStepFunc
    {
        public string InLexiconPath { get; }

        public string InPhonesPath { get; }

        public string InWordsPath { get; }

        public string OutLexiconPath { get; }

        public CreateAlignedLexiconInt(string inLexiconPath, string inPhonesPath, string inWordsPath,
            string outLexiconPath)
        {
            InLexiconPath = inLexiconPath;
            InPhonesPath = inPhonesPath;
            InWordsPath = inWordsPath;
            OutLexiconPath = outLexiconPath;
        }

        public void Exec()
        {
            Progress.Toward(38);
            // 音素を数値に変換するLexiconを生成
            var converted = Sym2Int.Convert(InLexiconPath, InPhonesPath, 2);
            // The first pass starts at index 2, the first phone after the doubled word. This pass
            // maps fields 0 to 1, both word copies, through words.txt.
            converted = Sym2Int.Convert(converted.ToArray(), InWordsPath, 0, 1);

            File.WriteAllLines(OutLexiconPath, converted);
        }
    }

    class CallSym2IntSimple : IStepFunc
    {
        private string InSymbolPath { get; }

        private string InSymbolTablePath { get; }

        private string OutIntPath { get; }

        /// <summary>
        /// シンボル表上の1行目対応を記載するインデックス
        /// </summary>
        private int? StartIndex { get; }

        /// <summary>
        /// シンボル表上の最終行対応を記載するインデックス
        /// </summary>
        private int? EndIndex { get; }

        /// <summary>
        /// シンボルコンバートクラス化
        /// </summary>
        /// <param name="inSymbolPath"></param>
        /// <param name="inSymbolTablePath"></param>
        /// <param name="outIntPath"></param>
        /// <param name="startIndex">シンボル表上の1行目対応を記載するインデックス</param>
        /// <param name="endIndex">シンボル表上の最終行対応を記載するインデックス</param>
        public CallSym2IntSimple(string inSymbolPath, string inSymbolTablePath, string outIntPath, int? startIndex,
            int? endIndex)
        {
            InSymbolPath = inSymbolPath;
            InSymbolTablePath = inSymbolTablePath;
            OutIntPath = outIntPath;
            StartIndex = startIndex;
            EndIndex = endIndex;
        }

        public void Exec()
        {
            File.WriteAllLines(OutIntPath, Sym2Int.Convert(InSymbolPath, InSymbolTablePath, StartIndex, EndIndex));
        }
    }

    class CreateCSLFile : IStepFunc
    {
        private string InSymbolPath { get; }

        private string InPhonePath { get; }

        private string OutIntPath { get; }

        private string OutCslPath { get; }

        public CreateCSLFile(string inSymbolPath, string inPhonePath, string outIntPath, string outCslPath)
        {
            InSymbolPath = inSymbolPath;
            InPhonePath = inPhonePath;
            OutIntPath = outIntPath;
            OutCslPath = outCslPath;
        }

        public void Exec()
        {
            File.WriteAllLines(OutIntPath, Sym2Int.Convert(InSymbolPath, InPhonePath, null, null));

            // The id file is read back and joined with colons into one line: ids 1, 2 and 3 give
            // "1:2:3", and an empty symbol file gives an empty line.
            var lines = File.ReadAllLines(OutIntPath);
            File.WriteAllLines(OutCslPath, new[] { string.Join(":", lines) });
        }
    }

    class CreateTopo : IStepFunc
    {
        private string InSilSymbolPath { get; }
        public string InNonSilSymbolPath { get; }
        public string OutTopoPath { get; }

        public CreateTopo(
            string inSilSymbolPath,
            string inNonSilSymbolPath,
            string outTopoPath)
        {
            InSilSymbolPath = inSilSymbolPath;
            InNonSilSymbolPath = inNonSilSymbolPath;
            OutTopoPath = outTopoPath;
        }

        public void Exec()
        {
            Progress.Toward(41);
            // In both pairs the non-silence values come first: count 3 with nonsilence.csl, then
            // count 5 with silence.csl. Trim removes the line break that File.WriteAllLines added
            // to each .csl file.
            var lines = GenTopo.Execute(NumNonSilStates, NumSilStates,
                File.ReadAllText(InNonSilSymbolPath).Trim(),
                File.ReadAllText(InSilSymbolPath).Trim());
            
            File.WriteAllLines(OutTopoPath, lines);
        }
    }

    class BuildLanguageDisambigFst : IStepFunc
    {
        /// <summary>
        /// The property is static, so a runner passed to any constructor replaces the runner for
        /// every instance of this class from then on.
        /// </summary>
        private static ExtRunner Runner { get; set; } = new();
        private string InLexiconPath { get; }
        private string InPhonesPath { get; }
        private string InWordsPath { get; }
        private string InPhonesIntPath { get; }
        private string InWordsIntPath { get; }
        private string InNumDisambigPath { get; }
        private string InSilSymbol { get; }
        private string OutFstPath { get; }

        public BuildLanguageDisambigFst(
            string inLexiconPath, string inPhonesPath, string inWordsPath,
            string inPhonesIntPath, string inWordsIntPath, string inNumDisambigPath,
            string inSilSymbol, string outFstPath, ExtRunner? extRunner = null)
        {
            InLexiconPath = inLexiconPath;
            InPhonesPath = inPhonesPath;
            InWordsPath = inWordsPath;
            InPhonesIntPath = inPhonesIntPath;
            InWordsIntPath = inWordsIntPath;
            InNumDisambigPath = inNumDisambigPath;
            InSilSymbol = inSilSymbol;
            OutFstPath = outFstPath;

            if (extRunner != null)
            {
                Runner = extRunner;
            }
        }

        public void Exec()
        {
            Progress.Toward(42);

            // ここから一時的に生成したファイル
            var compiledFstPath = OutFstPath + "_fst_tmp";
            // Both temporary files sit next to the output under fixed suffixes. They are deleted
            // only after all three tools have finished, so if a run throws, they stay behind.
            var selfLoopFstPath = OutFstPath + "_fst_selfloop_tmp";

            // The highest disambiguation symbol comes from lex_ndisambig: a stored 3 gives "#3".
            var fstLines = MakeLexiconFst.Execute(
                InLexiconPath,
                SilProb,
                InSilSymbol,
                $"#{File.ReadAllText(InNumDisambigPath).Trim()}"
            );

            // The text FST from MakeLexiconFst goes in on standard input ("-"). phones.txt and
            // words.txt name the input and output labels, and neither table is stored in the
            // binary result.
            Runner.Run(Path.Join("fstcompile.exe"), new[]
            {
                "--isymbols=" + FileUtil.EnclosePathStr(InPhonesPath),
                "--osymbols=" + FileUtil.EnclosePathStr(InWordsPath),
                "--keep_isymbols=false",
                "--keep_osymbols=false",
                "-",
                FileUtil.EnclosePathStr(compiledFstPath)
            }, input: fstLines.ToArray()).Wait();

            // Adds self-loops using the ids from wdisambig_phones.int and wdisambig_words.int.
            Runner.Run(Path.Join("fstaddselfloops.exe"), new[]
            {
                FileUtil.EnclosePathStr(InPhonesIntPath),
                FileUtil.EnclosePathStr(InWordsIntPath),
                FileUtil.EnclosePathStr(compiledFstPath),
                FileUtil.EnclosePathStr(selfLoopFstPath)
            }).Wait();

            // Sorting arcs by output label writes the final L_disambig.fst. Each Wait keeps the
            // three tools strictly in sequence, since each one reads the previous tool's output.
            Runner.Run(Path.Join("fstarcsort.exe"), new[]
            {
                "--sort_type=olabel",
                FileUtil.EnclosePathStr(selfLoopFstPath),
                FileUtil.EnclosePathStr(OutFstPath)
            }).Wait();

            // 一時ファイルを削除
            File.Delete(compiledFstPath);
            File.Delete(selfLoopFstPath);
        }
    }

    class CreateGFst : IStepFunc
    {
        /// <summary>
        /// Static like the lexicon runner, so a runner passed to one constructor is used by every
        /// instance afterwards.
        /// </summary>
        private static ExtRunner Runner { get; set; } = new();
        private string InLmNgramPath { get; }
        private string InWordsPath { get; }
        private string OutputPath { get; }

        public CreateGFst(string inLmNgramPath, string inWordsPath, string outputPath, ExtRunner? extRunner = null)
        {
            InLmNgramPath = inLmNgramPath;
            InWordsPath = inWordsPath;
            OutputPath = outputPath;

            if (extRunner != null)
            {
                Runner = extRunner;
            }
        }

        public void Exec()
        {
            Progress.Toward(46);
            // arpa2fst reads the n-gram model and labels its words through words.txt. It uses #0,
            // which CreateWords appended, as the disambiguation symbol, and Wait blocks until
            // G.fst is written.
            Runner.Run(Path.Join("arpa2fst.exe"), new[]
            {
                "--disambig-symbol=#0",
                "--read-symbol-table=" + FileUtil.EnclosePathStr(InWordsPath),
                FileUtil.EnclosePathStr(InLmNgramPath),
                FileUtil.EnclosePathStr(OutputPath),
            }).Wait();
        }
    }
}
