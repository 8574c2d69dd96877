/*
 * Validates a pronunciation dictionary directory as one build step. The checks run in a fixed
 * order: silence phones, non-silence phones, then their overlap, then the lexicon files, extra
 * questions and phone distinguishability. The two phone sets are filled first because every later
 * check looks phones up in them. The extra-question pass fills the pair set that the last check
 * reads. Every problem is logged and recorded in HasError. A check that cannot continue makes Exec
 * throw at once, and any recorded error makes it throw at the end.
 */
using Jp.Co.Telleza.LMBuilder.Util;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuilder.Be
{
    public class ValidateDictDir : IStepFunc
    {
        /// <summary>
        /// Directory that holds silence_phones.txt, nonsilence_phones.txt, the lexicons,
        /// silprob.txt and extra_questions.txt.
        /// </summary>
        private string DictDir { get; }

        /// <summary>
        /// Becomes true on any recorded error and is never reset, so one error anywhere fails Exec
        /// at its final check.
        /// </summary>
        private bool HasError { get; set; }

        /// <summary>
        /// Logs the message and marks the run as failed, letting checks keep going and report every
        /// problem in one pass.
        /// </summary>
        private void SetError(string message)
        {
            HasError = true;
            BuildLMLogger.Error(message);
        }
        /// <summary>
        /// Filled from silence_phones.txt by CheckPhoneSets; read by the optional-silence, overlap,
        /// lexicon and extra-question checks.
        /// </summary>
        private HashSet<string> SilencePhoneSet { get; } = new HashSet<string>();
        /// <summary>
        /// Filled from nonsilence_phones.txt; it is also the full phone list that
        /// CheckExtraQuestion pairs against.
        /// </summary>
        private HashSet<string> NonSilencePhoneSet { get; } = new HashSet<string>();
        /// <summary>
        /// Ordered phone pairs that at least one extra-question line separates, stored both ways
        /// round. Tuple equality compares the contents, so CheckNonSilencePhonePair can look pairs
        /// up by value.
        /// </summary>
        private HashSet<Tuple<string, string>> PhonePairSet { get; } = new HashSet<Tuple<string, string>>();

        public ValidateDictDir(string dictDir)
        {
            DictDir = dictDir;
        }

        /// <summary>
        /// 実行
        /// </summary>
        public void Exec()
        {
            // These early throws happen only when a check returns false: an unreadable or empty
            // file, or a bad silprob line. Ordinary content errors only set HasError.
            if (!CheckSilencePhones())
            {
                throw new InvalidDataException("ValidateDictDir::CheckSilencePhones()");
            }

            if (!CheckNonSilencePhones())
            {
                throw new InvalidDataException("ValidateDictDir::CheckNonSilencePhones()");
            }

            // 両方のSetに重複がないかの確認
            CheckDisjoint();

            // Lexicons must come after both phone sets are loaded, since every pronunciation phone
            // is checked against them.
            if (!CheckLexiconFiles())
            {
                throw new InvalidDataException("ValidateDictDir::CheckLexiconFiles()");
            }

            // Must run before CheckNonSilencePhonePair, because it builds the PhonePairSet that
            // check depends on.
            CheckExtraQuestion(Path.Join(DictDir, "extra_questions.txt"), NonSilencePhoneSet);
            if (!CheckNonSilencePhonePair(Path.Join(DictDir, "nonsilence_phones.txt")))
            {
                throw new InvalidDataException("ValidateDictDir::CheckNonSilencePhonePair()");
            }

            // Catches errors that were recorded but did not stop an earlier step, such as the
            // overlap check or lexicon content errors.
            if (HasError)
            {
                BuildLMLogger.Error($"--> ERROR validating dictionary directory {DictDir} (see detailed error messages above)");
                throw new InvalidDataException("ValidateDictDir::Exec()");
            }

            BuildLMLogger.Info($"--> SUCCESS [validating dictionary directory {DictDir}]");
        }

        /// <summary>
        /// silence_phones.txtのチェック
        /// </summary>
        /// <returns></returns>
        private bool CheckSilencePhones()
        {
            // optional_silence.txt is only checked once the silence set is complete, because its
            // phone must be a member of that set.
            if (!CheckPhoneSets(Path.Join(DictDir, "silence_phones.txt"), SilencePhoneSet))
            {
                return false;
            }
            return CheckOptionalSilence(Path.Join(DictDir, "optional_silence.txt"), SilencePhoneSet);
        }

        /// <summary>
        /// nonsilence_phones.txtのチェック
        /// </summary>
        /// <returns></returns>
        private bool CheckNonSilencePhones()
        {
            return CheckPhoneSets(Path.Join(DictDir, "nonsilence_phones.txt"), NonSilencePhoneSet);
        }

        /// <summary>
        /// phone_setのファイルチェック を行う
        /// </summary>
        /// <param name="path"></param>
        /// <param name="phoneSets"></param>
        /// <returns></returns>
        private bool CheckPhoneSets(string path, HashSet<string> phoneSets)
        {
            // This flag only controls the "is OK" log line. The method still returns true when
            // content errors were found, and those reach Exec through HasError.
            var allOk = true;
            BuildLMLogger.Info($"Checking {path} ...");
            try
            {
                var lineno = 0;
                BuildLMLogger.Info($"--> reading {path}");
                // Each line is one group of phones, and every phone on it is added to the shared
                // set.
                foreach (var line in File.ReadLines(path))
                {
                    lineno++;
                    // Splits on single spaces only, so doubled spaces or a blank line yield
                    // empty-string phones.
                    var phoneSetLine = line.Split(' ');

                    if (phoneSetLine.Length == 0)
                    {
                        SetError($"--> ERROR: empty line in {path} (line {lineno})");
                        allOk = false;
                    }

                    foreach (var phone in phoneSetLine)
                    {
                        // Add returns false when the phone is already present, which catches
                        // repeats within a line and across lines.
                        if (!phoneSets.Add(phone))
                        {
                            SetError($"--> ERROR: phone \"{phone}\" duplicates in {path} (line {lineno})");
                            allOk = false;
                        }

                        // Rejected forms are a phone starting with "#", a phone ending in _B, _E,
                        // _S or _I, and the literal "<eps>".
                        if (Regex.IsMatch(phone, "^#") || Regex.IsMatch(phone, "_[BESI]$") || "<eps>".Equals(phone))
                        {
                            SetError($"--> ERROR: phone \"{phone}\"  has disallowed written form");
                            allOk = false;
                        }
                    }
                }

                // A file with zero lines is a hard failure, and Exec throws.
                if (lineno == 0)
                {
                    SetError($"--> ERROR: {path} is empty or not exists");
                    return false;
                }

                if (allOk)
                {
                    BuildLMLogger.Info($"--> {path} is OK");
                }

                // True means the file was read. Content errors have already been recorded through
                // SetError.
                return true;
            }
            catch (Exception)
            {
                // Uses the logger directly rather than SetError, so HasError stays unchanged.
                // Returning false still makes Exec throw.
                BuildLMLogger.Error($"--> ERROR: fail to open {path}");
                return false;
            }
        }

        /// <summary>
        /// optional_silence.txt
        /// </summary>
        /// <param name="path"></param>
        /// <param name="phoneSets"></param>
        /// <returns></returns>
        private bool CheckOptionalSilence(string path, HashSet<string> phoneSets)
        {
            var allOk = true;
            BuildLMLogger.Info($"Checking {path} ...");
            try
            {
                var lineno = 0;

                // The file must hold exactly one line containing exactly one phone.
                foreach (var line in File.ReadLines(path))
                {
                    lineno++;
                    var items = line.Split(' ');
                    // Any second line fails, as does a first line whose single-space split gives
                    // other than one field; "sil sp" is an example. Only a valid single field is
                    // then looked up in the silence set.
                    if (1 < lineno || 1 != items.Length)
                    {
                        SetError($"--> ERROR: only 1 phone expected in {path}");
                        allOk = false;
                    }
                    else if (!phoneSets.Contains(items[0]))
                    {
                        SetError($"--> ERROR: phone {items[0]} not found in {path}");
                        allOk = false;
                    }

                }

                // Zero lines is a hard failure, just like a missing silence list.
                if (lineno == 0)
                {
                    SetError($"--> ERROR: {path} is empty or not exists");
                    return false;
                }

                if (allOk)
                {
                    BuildLMLogger.Info($"--> {path} is OK");
                }

                return true;
            }
            catch (Exception)
            {
                BuildLMLogger.Error($"--> ERROR: fail to open {path}");
                return false;
            }
        }

        private void CheckDisjoint()
        {
            BuildLMLogger.Info("Checking disjoint: silence_phones.txt, nonsilence_phones.txt");
            // Intersects a copy so that SilencePhoneSet itself is left unchanged for later
            // lookups.
            var intersection = new HashSet<string>(SilencePhoneSet);
            intersection.IntersectWith(NonSilencePhoneSet);
            if (0 == intersection.Count)
            {
                BuildLMLogger.Info("--> disjoint property is OK");
                return;
            }
            SetError($"--> ERROR: silence_phones.txt and nonsilence_phones.txt has overlap: {string.Join(" ", intersection)}");
        }

        /// <summary>
        /// lexicon.txt, lexiconp.txt, lexiconp_silprob.txtのチェック
        /// </summary>
        /// <returns></returns>
        private bool CheckLexiconFiles()
        {
            // The two numbers given to CheckLexicon are the probability columns and the skipped
            // columns after the word. lexicon.txt has none of either.
            var lexiconPath = Path.Join(DictDir, "lexicon.txt");
            if (File.Exists(lexiconPath)) CheckLexicon(lexiconPath, 0, 0);

            var lexiconpPath = Path.Join(DictDir, "lexiconp.txt");
            // lexiconp.txt has one pronunciation probability after the word.
            if (File.Exists(lexiconpPath)) CheckLexicon(lexiconpPath, 1, 0);

            var lexiconpSilprobPath = Path.Join(DictDir, "lexiconp_silprob.txt");
            if (File.Exists(lexiconpSilprobPath))
            {
                // lexiconp_silprob.txt has two probability columns followed by two columns that
                // are skipped before the phones begin.
                CheckLexicon(lexiconpSilprobPath, 2, 2);
                // Reading silprob.txt is only required when the silprob lexicon exists. Its
                // failure is the only thing that makes this method return false.
                if (!CheckSilProb(Path.Join(DictDir, "silprob.txt")))
                {
                    return false;
                }
            }

            // At least one plain lexicon must exist. A missing pair is only recorded, so Exec
            // fails at its final HasError check.
            if (!File.Exists(lexiconPath) && !File.Exists(lexiconpPath))
            {
                SetError($"--> ERROR: neither lexicon.txt or lexiconp.txt exist in directory {DictDir}");
            }

            // The pair checks compare the word and phone columns line by line. This is why the
            // files must be in the same order.
            if (File.Exists(lexiconPath) && File.Exists(lexiconpPath))
            {
                CheckLexiconPair(lexiconPath, 0, 0, lexiconpPath, 1, 0);
            }

            // The column counts passed here make the pronunciations line up after each file's
            // extra columns are stripped.
            if (File.Exists(lexiconpPath) && File.Exists(lexiconpSilprobPath))
            {
                CheckLexiconPair(lexiconpPath, 1, 0, lexiconpSilprobPath, 2, 2);
            }

            return true;
        }

        /// <summary>
        /// lexicon.txt, lexiconp.txt, lexiconp_silprob.txtのチェック（個別）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="numProbCols"></param>
        /// <param name="numSkippedCols"></param>
        private void CheckLexicon(string path, int numProbCols, int numSkippedCols)
        {
            try
            {
                BuildLMLogger.Info($"Checking {path}");
                BuildLMLogger.Info($"--> reading {path}");

                // Tracks whole lines, so only exact duplicate lines are reported. The same word
                // with a different pronunciation is allowed.
                var seenLines = new HashSet<string>();
                var wordIsOk = true;
                int lineno = 0;

                foreach (var line in File.ReadLines(path))
                {
                    lineno++;
                    if (!seenLines.Add(line))
                    {
                        SetError($"--> ERROR: line {line} of {path} is repeated");
                        wordIsOk = false;
                    }

                    // start of Perl: my @A = split(" \t\n\f\r")
                    string[] fields;
                    // Splits on runs of whitespace. A line without whitespace becomes a single
                    // field.
                    if (Regex.IsMatch(line, @"[ \t\n\f\r]+")) fields = Regex.Split(line, @"[ \t\n\f\r]+");
                    else fields = new string[] { line };
                    // end

                    if (0 == fields.Length)
                    {
                        SetError($"--> ERROR: empty lexicon line in {path}");
                        wordIsOk = false;
                    }

                    // The first field is the word. Sentence markers and <eps> are not allowed as
                    // lexicon words.
                    var word = fields[0];
                    if ("<s>".Equals(word) || "</s>".Equals(word) || "<eps>".Equals(word))
                    {
                        SetError($"--> ERROR: lexicon.txt contains forbidden word {word}");
                        wordIsOk = false;
                    }

                    // Drops the word. The next numProbCols fields must be probabilities.
                    fields = fields[1..];
                    foreach (var token in fields[0..numProbCols])
                    {
                        // Each probability must parse and lie in (0, 1]. For example, 0.5 and 1
                        // pass, while 0 and 1.2 fail.
                        if (!double.TryParse(token, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double tokenDouble) || !(0 < tokenDouble) || !(tokenDouble <= 1.0))
                        {
                            SetError($"--> ERROR: bad pron-prob in lexicon-line'{line}', in {path}");
                            wordIsOk = false;
                        }
                    }

                    // Skips both the probability and skipped columns, leaving only phones. In the
                    // silprob lexicon, "w 0.9 0.8 0.7 0.6 a b" leaves [a, b].
                    fields = fields[(numProbCols + numSkippedCols)..];
                    if (0 == fields.Length)
                    {
                        SetError($"--> ERROR: lexicon.txt contains word {word} with empty pronunciation.");
                        wordIsOk = false;
                    }

                    // Each phone must belong to one of the two phone sets loaded earlier.
                    foreach (var phone in fields)
                    {
                        if (!SilencePhoneSet.Contains(phone) && !NonSilencePhoneSet.Contains(phone))
                        {
                            SetError($"phone \"{phone}\" is not in {{, non}}silence.txt (line {lineno})");
                            wordIsOk = false;
                        }
                    }
                }

                if (wordIsOk)
                {
                    BuildLMLogger.Info($"--> {path} is OK");
                }
            }
            catch (Exception)
            {
                // Any exception while reading or splitting a line is recorded here as an open
                // failure. This method returns nothing, so Exec only fails at the end.
                SetError($"--> ERROR: fail to open {path}");
            }
        }

        /// <summary>
        /// misc files
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool CheckSilProb(string path)
        {
            try
            {
                foreach (var line in File.ReadLines(path))
                {
                    // start of Perl: my @A = split(" \t\n\f\r")
                    string[] fields;
                    // Same whitespace splitting as the lexicon check.
                    if (Regex.IsMatch(line, @"[ \t\n\f\r]+")) fields = Regex.Split(line, @"[ \t\n\f\r]+");
                    else fields = new string[] { line };
                    // end

                    if (fields.Length != 2)
                    {
                        SetError($"--> ERROR: bad line \"{line}\"");
                        return false;
                    }

                    // The key decides the rule for the value.
                    switch (fields[0])
                    {
                        case "<s>":
                        case "overall":
                            {
                                // Sentence-start and overall entries are probabilities and must
                                // lie in (0, 1].
                                if (!double.TryParse(fields[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double prob) || !(0 < prob) || !(prob <= 1.0))
                                {
                                    SetError($"--> ERROR: bad probability in {path} \"{line}\"");
                                }
                                break;
                            }
                        case "</s>_s":
                        case "</s>_n":
                            {
                                // Sentence-end correction terms only need to be positive. For
                                // example, 2.5 is accepted, while 0 and -1 are rejected.
                                if (!double.TryParse(fields[1], NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out double pADouble) || pADouble <= 0)
                                {
                                    SetError($"--> ERROR: bad correction term in {path} \"{line}\"");
                                }
                                break;
                            }
                        // Any other key is recorded as an error, but reading continues.
                        default:
                            SetError($"--> ERROR: unexpected line in {path} \"{line}\"");
                            break;
                    }
                }

                // Bad values and unknown keys only set HasError. Only a line without exactly two
                // fields, or a read failure, returns false.
                return true;
            }
            catch (Exception)
            {
                SetError($"--> ERROR: fail to open {path}");
                return false;
            }
        }

        /// <summary>
        /// perl 2つのlexiconファイル（lexiconp.txt と lexiconp_silprob.txt）が同じ2列目以降であるかチェック
        /// </summary>
        /// <param name="lexPath1"></param>
        /// <param name="numProbCols1"></param>
        /// <param name="numSkippedCols1"></param>
        /// <param name="lexPath2"></param>
        /// <param name="numProbCols2"></param>
        /// <param name="numSkippedCols2"></param>
        private void CheckLexiconPair(string lexPath1, int numProbCols1, int numSkippedCols1,
            string lexPath2, int numProbCols2, int numSkippedCols2)
        {
            var allOk = true;
            try
            {
                // Both files are read whole because the lines are compared by index.
                var lineList1 = File.ReadAllLines(lexPath1);
                var lineList2 = File.ReadAllLines(lexPath2);
                BuildLMLogger.Info($"Checking lexicon pair {lexPath1} and {lexPath2}");

                // With different line counts no line is compared, and only that error is recorded.
                if (lineList1.Length != lineList2.Length)
                {
                    SetError($"--> ERROR: {lexPath1} and {lexPath2} have different number of lines");
                    allOk = false;
                }
                else
                {
                    for (var i = 0; i < lineList1.Length; i++)
                    {
                        // start of Perl: my @A = split(" \t\n\f\r")
                        string[] fields1, fields2;
                        // Both lines use the same whitespace split as CheckLexicon, so their
                        // fields line up.
                        if (Regex.IsMatch(lineList1[i], @"[ \t\n\f\r]+")) fields1 = Regex.Split(lineList1[i], @"[ \t\n\f\r]+");
                        else fields1 = new string[] { lineList1[i] };
                        if (Regex.IsMatch(lineList2[i], @"[ \t\n\f\r]+")) fields2 = Regex.Split(lineList2[i], @"[ \t\n\f\r]+");
                        else fields2 = new string[] { lineList2[i] };
                        // end

                        if (!fields1[0].Equals(fields2[0]))
                        {
                            SetError($"--> ERROR: {lexPath1} and {lexPath2} mismatch at line {(i + 1)}.sorting ?");
                            allOk = false;
                            break;
                        }

                        // Strips the word and each file's extra columns. For lexicon.txt "a x y"
                        // and lexiconp.txt "a 0.5 x y", this leaves [x, y] on both sides.
                        fields1 = fields1[(1 + numProbCols1 + numSkippedCols1)..];
                        fields2 = fields2[(1 + numProbCols2 + numSkippedCols2)..];
                        // Compares the phone sequences field by field and stops at the first
                        // mismatching line.
                        if (!fields1.SequenceEqual(fields2))
                        {
                            SetError($"--> ERROR: {lexPath1} and {lexPath2} mismatch at line {(i + 1)}.sorting ?");
                            allOk = false;
                            break;
                        }
                    }
                }

                if (allOk)
                {
                    BuildLMLogger.Info($"--> lexicon pair {lexPath1} and {lexPath2} match");
                }
            }
            catch (Exception)
            {
                SetError($"--> ERROR: fail to open {lexPath1} or {lexPath2}");
            }
        }

        /// <summary>
        /// Checking extra_questions.txt
        /// </summary>
        /// <param name="path"></param>
        /// <param name="phoneSets"></param>
        private void CheckExtraQuestion(string path, HashSet<string> phoneSets)
        {
            BuildLMLogger.Info($"Checking {path} ...");
            try
            {
                var allOk = true;
                var lineno = 0;
                // Each line is one question, that is, a set of phones that may appear together.
                foreach (var line in File.ReadLines(path))
                {
                    lineno++;
                    var fields = line.Split(' ');
                    if (0 == fields.Length)
                    {
                        SetError($"--> ERROR: empty line in {path}");
                        allOk = false;
                    }

                    int i;
                    // Every phone in a question must be a known silence or non-silence phone.
                    for (i = 0; i < fields.Length; i++)
                    {
                        var phn = fields[i];
                        if (!SilencePhoneSet.Contains(phn) && !NonSilencePhoneSet.Contains(phn))
                        {
                            SetError($"--> ERROR: phone \"{phn}\" is not in {{, non}}silence.txt (line {lineno}, block {(i + 1)})");
                            allOk = false;
                        }
                    }
                    // Duplicates within a question are removed before pairing.
                    var questionPhones = new HashSet<string>(fields);
                    foreach (var phnGot in questionPhones)
                    {
                        // Pairs each phone in the question with every non-silence phone outside
                        // it, in both directions, because the question tells them apart. With
                        // phones {a, b, c} and the question "a", the pairs are (a,b), (b,a), (a,c)
                        // and (c,a).
                        foreach (var phnAll in phoneSets)
                        {
                            if (!questionPhones.Contains(phnAll))
                            {
                                PhonePairSet.Add(new Tuple<string, string>(phnGot, phnAll));
                                PhonePairSet.Add(new Tuple<string, string>(phnAll, phnGot));
                            }
                        }
                    }
                }

                // An empty file is accepted. In that case no pairs are recorded, so any line with
                // two or more phones fails the next check.
                if (0 == lineno) BuildLMLogger.Info($"--> {path} is empty (this is OK)");
                else if (allOk) BuildLMLogger.Info($"--> {path} is OK");
            }
            catch (Exception)
            {
                // A missing or unreadable extra_questions.txt is recorded as an error and leaves
                // PhonePairSet empty.
                SetError($"fail to open {path}");
            }
        }

        /// <summary>
        /// Checking nonsilence_phones.txt phone pair
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        private bool CheckNonSilencePhonePair(string path)
        {
            try
            {
                var warningCount = 0;
                var warningValue = 10;
                // Phones on the same line share a tree root. Each distinct ordered pair must have
                // been separated by some extra question.
                foreach (var line in File.ReadLines(path))
                {
                    var fields = line.Split(' ');
                    foreach (var phn1 in fields)
                    {
                        foreach (var phn2 in fields)
                        {
                            // A failing pair is reported once for each order, because both (a,b)
                            // and (b,a) are checked.
                            if (!phn1.Equals(phn2) && !PhonePairSet.Contains(new Tuple<string, string>(phn1, phn2)))
                            {
                                // Set here directly because SetError stops being called after the
                                // first messages, yet every unseparated pair must still fail the
                                // run.
                                HasError = true;
                                // Pair messages are written while the count is 0 through 10, which
                                // is eleven messages. The count-10 pass also adds the stop notice.
                                if (warningCount <= warningValue)
                                {
                                    SetError($"--> ERROR: phones {phn1} and {phn2} share a tree root but can never be distinguished by extra_questions.txt.");
                                }
                                if (warningCount == warningValue)
                                {
                                    SetError($"... Not warning any more times about this issue.");
                                }
                                // The extra note about indistinguishable phones is attached only
                                // to the first pair found.
                                if (warningCount == 0)
                                {
                                    SetError($"    (note: we started checking for this only recently.  You can still build a system but");
                                    SetError($"     phones {phn1} and {phn2} will be acoustically indistinguishable).");
                                }
                                warningCount++;
                            }
                        }
                    }
                }
                // Unseparated pairs only set HasError. False is returned only when the file cannot
                // be read.
                return true;
            }
            catch (Exception)
            {
                SetError($"--> ERROR: fail to open {path} the second time");
                return false;
            }
        }
    }
}
