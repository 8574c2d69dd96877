/*
 * Validates a speech-recognition language directory in a fixed order. It first reads phones.txt
 * and words.txt into paired forward and reverse maps, then loads the silence, nonsilence and
 * disambig phone sets, and checks every derived file against those shared maps and sets. Most
 * checks report through SetError or SetWarning, which log and raise a flag but do not stop, so
 * later checks still run. Only unreadable symbol tables or bad word-level disambiguation files
 * throw at once. Transducer checks run external tools through ExtRunner, hand temporary files from
 * step to step and parse the printed text. Exec throws at the end if any error was recorded.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using Jp.Co.Telleza.LMBuilder.Util;

namespace Jp.Co.Telleza.LMBuilder.Be;

/// <summary>
/// The maps and sets below are filled during Exec and never cleared. A second Exec on the same
/// instance therefore meets every ID again in CheckSymbolMapping's TryAdd and returns false there.
/// </summary>
public class ValidateLang : IStepFunc {
  /// <summary>
  /// Set only by SetError and never reset. It is read at the end of Exec for the verdict, and in
  /// CheckPhonesWordBoundary to decide whether to compare word counts.
  /// </summary>
  private bool HasError { get; set; }
  private bool HasWarning { get; set; }
  /// <summary>
  /// Root for every relative data path the checks build with Path.Join.
  /// </summary>
  private string LangDir { get; }

  public ValidateLang(string langDir) {
    this.LangDir = langDir;
  }

  /// <summary>
  /// Logging and flagging rather than throwing lets one Exec report every problem it finds instead
  /// of only the first.
  /// </summary>
  private void SetError(string message) {
    BuildLMLogger.Error(message);
    HasError = true;
  }

  private void SetWarning(string message) {
    BuildLMLogger.Warn(message);
    HasWarning = true;
  }

  private const bool SkipDetCheck = false;
  private const bool SkipDisambigCheck = false;

  /// <summary>
  /// Internal setters let callers point the checks at other tool locations. The last two entries
  /// carry no directory part.
  /// </summary>
  internal string FstcompileExecPath { get; set; } = "bin/fstcompile";
  internal string FstcomposeExecPath { get; set; } = "bin/fstcompose";
  internal string FstprojectExecPath { get; set; } = "bin/fstproject";
  internal string FstrandgenExecPath { get; set; } = "bin/fstrandgen";
  internal string FstrmepsilonExecPath { get; set; } = "bin/fstrmepsilon";
  internal string FsttopsortExecPath { get; set; } = "bin/fsttopsort";
  internal string FstprintExecPath { get; set; } = "bin/fstprint";
  internal string FstinfoExecPath { get; set; } = "bin/fstinfo";
  internal string FsttablecomposeExecPath { get; set; } = "fsttablecompose";
  internal string FstdeterminizestarExecPath { get; set; } = "fstdeterminizestar";

  /// <summary>
  /// Filled by CheckPhones and CheckWords. Each reverse map is built from its forward map, so a
  /// symbol repeated in the file survives only with its last ID.
  /// </summary>
  private Dictionary<string, int> PhoneSym2IntMap { get; } = new();
  private Dictionary<int, string> Int2PhoneSymMap { get; } = new();
  private Dictionary<string, int> WordSym2IntMap { get; } = new();
  private Dictionary<int, string> Int2WordSymMap { get; } = new();
  /// <summary>
  /// Filled by CheckDisjoint, then read by CheckSummation, CheckTxtInt's coverage test,
  /// CheckOptionalSilence, CheckTopo and CheckWordBoundary, so CheckPhonesDir must run before
  /// those.
  /// </summary>
  private HashSet<string> SilencePhoneSymSet { get; } = new();
  private HashSet<string> NonSilencePhoneSymSet { get; } = new();
  private HashSet<string> DisambigPhoneSymSet { get; } = new();
  /// <summary>
  /// Filled by CheckWordLevelDisambigSymbol. CheckPhonesWordBoundary reads it to keep these IDs out
  /// of its random word sequences.
  /// </summary>
  private HashSet<int> DisambigWordIdSet { get; } = new();

  /// <summary>
  /// The order matters. The two symbol-table checks must succeed first because every later check
  /// reads their maps. CheckPhonesDir loads the phone sets the following checks use.
  /// CheckWordLevelDisambigSymbol must precede CheckPhonesWordBoundary.
  /// </summary>
  public void Exec() {
    if (!CheckPhones()) {
      throw new InvalidDataException("ValidateLang::CheckPhones()");
    }
    if (!CheckWords()) {
      throw new InvalidDataException("ValidateLang::CheckWords()");
    }

    CheckPhonesDir();

    CheckOptionalSilence();
    CheckDisambiguationSymbols();
    CheckTopo();
    CheckWordBoundary();

    if (!CheckWordLevelDisambigSymbol()) {
      throw new InvalidDataException("ValidateLang::CheckWordLevelDisambigSymbol()");
    }

    CheckPhonesWordBoundary();
    CheckOOV();

    CheckLFst();
    CheckLDisambig();
    CheckGFst();

    CheckDeterminizability();

    // Errors outrank warnings: any recorded error throws, even if warnings were also logged.
    if (HasError) {
      BuildLMLogger.Error("--> ERROR (see error messages above)");
      throw new InvalidDataException("ValidateLang::Exec()");
    } else if (HasWarning) {
      BuildLMLogger.Warn("--> WARNING (check output above for warnings)");
    } else {
      BuildLMLogger.Info($"--> SUCCESS [validating lang directory {LangDir}]");
    }
  }

  internal bool CheckPhones() {
    return CheckSymbolMapping(Path.Join(LangDir, "phones.txt"), PhoneSym2IntMap, Int2PhoneSymMap);
  }

  private bool CheckWords() {
    return CheckSymbolMapping(Path.Join(LangDir, "words.txt"), WordSym2IntMap, Int2WordSymMap);
  }

  /// <summary>
  /// Every line must be exactly "symbol id" split on single spaces. For example "a 5" passes, but
  /// "a  5" splits into three fields and fails. A first pass fills the forward map and a second
  /// builds the reverse map, rejecting shared IDs. Format and duplicate failures log without
  /// setting HasError, so the false return is the only signal, which Exec turns into an exception.
  /// </summary>
  private bool CheckSymbolMapping(string path, Dictionary<string, int> sym2intMap, Dictionary<int, string> int2symMap) {
    BuildLMLogger.Info($"Checking {path}...");
    try {
      var lineNo = 0;
      foreach (var line in File.ReadLines(path)) {
        lineNo++;
        var split = line.Split(' ');
        if (split.Length != 2) {
          BuildLMLogger.Error($"--> ERROR: expect 2 columns in {path} (break at line {lineNo})");
          return false;
        }
        int id;
        if (!int.TryParse(split[1], out id)) {
          BuildLMLogger.Error(
              $"--> ERROR: fail to convert Symbole ID to int in {path} (break at line {lineNo})");
          return false;
        }

        // Indexer assignment overwrites, so a symbol listed twice keeps the later ID without
        // complaint.
        sym2intMap[split[0]] = id;
      }

      // Reached with zero lines only for an empty file. A missing file makes File.ReadLines throw
      // and ends in the catch instead.
      if (lineNo == 0) {
        BuildLMLogger.Error($"--> ERROR: {path} is empty or does not exist");
        return false;
      }

      // Example: "a 3" and "b 3" both map to ID 3, so the second TryAdd fails and the table is
      // rejected.
      foreach (var symbol in sym2intMap.Keys) {
        if (!int2symMap.TryAdd(sym2intMap[symbol], symbol)) {
          BuildLMLogger.Error($"--> ERROR: ID \"{sym2intMap[symbol]}\" duplicates");
          return false;
        }
      }

      BuildLMLogger.Info($"--> {path} is OK");
      return true;
    } catch (Exception) {
      SetError($"--> ERROR: fail to open {path}");
      return false;
    }
  }

  /// <summary>
  /// Checks three files sharing one base name. The .txt file has one symbol per line. The .int file
  /// has, line for line, that symbol's phones.txt ID. The .csl file is one line of colon-separated
  /// IDs in the same order. Example: .txt "sil" and "spn" with IDs 1 and 2 need .int lines "1" and
  /// "2" and .csl "1:2". The stages stop at the first failure.
  /// </summary>
  private void CheckTxtIntCsl(string basePath, Dictionary<string, int> phoneSym2Int) {
    BuildLMLogger.Info($"Checking {basePath}.{{txt, int, csl}} ...");
    if (!GetTxtEntryCount(out var txtLineCount, out var entry) ||
        !CheckTxtIntEntryCount(txtLineCount, entry) ||
        !CheckTxtIntCslEntryCount(txtLineCount, entry)) {
      return;
    }

    BuildLMLogger.Info($"-->{basePath}.{{txt, int, csl}} are OK");

    // The entry dictionary is keyed by 1-based line number, so the later files can be compared
    // position by position.
    bool GetTxtEntryCount(out int txtLineCount, out Dictionary<int, string> entry) {
      txtLineCount = 0;
      entry = new();
      var path = $"{basePath}.txt";
      try {
        foreach (var line in File.ReadLines(path)) {
          txtLineCount++;
          var split = line.Split(' ');
          if (split.Length != 1) {
            SetError($"--> ERROR: expect 1 column in {path} (break at line {txtLineCount})");
            return false;
          }

          entry.Add(txtLineCount, split[0]);
        }

        if (txtLineCount == 0) {
          SetWarning($"--> WARNING: {path} is empty");
        } else {
          BuildLMLogger.Info($"--> {txtLineCount} entry/entries in {path} is empty");
        }

        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        return false;
      }
    }

    bool CheckTxtIntEntryCount(int txtLineCount, Dictionary<int, string> entry) {
      var path = $"{basePath}.int";
      var _lineNo = 0;
      try {
        foreach (var line in File.ReadLines(path)) {
          var lineNo = ++_lineNo;
          var split = line.Split(' ');
          if (split.Length != 1) {
            SetError($"--> ERROR: expect 1 column in {path} (break at line {lineNo})");
            return false;
          }

          int id;
          string sym;
          // A line passes only if it parses as an integer, has a .txt line at the same position,
          // and equals that symbol's ID in the phone map.
          if (!int.TryParse(split[0], out id) || !entry.TryGetValue(lineNo, out sym) || phoneSym2Int[sym] != id) {
            SetError($"--> ERROR: {basePath}.int doesn't correspond to {basePath}.txt (break at line {lineNo})");
            return false;
          }
        }

        if (_lineNo == 0) {
          SetWarning($"--> WARNING: {path} is empty");
        }

        // Line counts must agree too; a .int file that is shorter or longer than the .txt file
        // fails here.
        if (_lineNo != txtLineCount) {
          SetError($"--> ERROR: {basePath}.int doesn't correspond to {basePath}.txt (break at line {_lineNo})");
          return false;
        }

        BuildLMLogger.Info($"--> {basePath}.int corresponds to {basePath}.txt");
        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        return false;
      }
    }

    bool CheckTxtIntCslEntryCount(int txtLineCount, Dictionary<int, string> entry) {
      var path = $"{basePath}.csl";
      var lineNo = 0;
      try {
        foreach (var line in File.ReadLines(path)) {
          lineNo++;
          var block = line.Split(':');
          // Each .csl line must have exactly one block per .txt entry. For example, three entries
          // need the form "x:y:z".
          if (block.Length != txtLineCount) {
            SetError($"--> ERROR: expect {txtLineCount} block/blocks in {path} (break at line {lineNo})");
            return false;
          }

          for (var i = 1; i <= txtLineCount; i++) {
            string sym;
            int id;
            if (!entry.TryGetValue(i, out sym) || !int.TryParse(block[i - 1], out id) || phoneSym2Int[sym] != id) {
              SetError($"--> ERROR: {path} doesn't correspond to {path} (break at line {lineNo}, block {i})");
              return false;
            }
          }
        }

        if (lineNo == 0) {
          SetWarning($"--> WARNING: {path} is empty");
        }

        // A non-empty .txt requires exactly one .csl line; an empty .txt accepts zero or one line.
        if (txtLineCount != 0) {
          if (lineNo != 1) {
            SetError($"--> ERROR: expect 1 line in {path}");
            return false;
          }
        } else if (lineNo != 1 && lineNo != 0) {
          SetError($"--> ERROR: expect 0 or 1 line in {path}, since empty .txt,int");
          return false;
        }

        BuildLMLogger.Info($"--> {basePath}.csl correspond to {basePath}.txt");
        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        return false;
      }
    }
  }

  /// <summary>
  /// Checks files whose lines hold several symbols: roots, sets, extra_questions, word_boundary and
  /// oov. Both the .txt and .int lines are stripped by the same patterns, then compared token by
  /// token through the given map. With doSymCheck, a symbol may appear only once across the whole
  /// file, and every silence and nonsilence phone must appear.
  /// </summary>
  private void CheckTxtInt(string basePath, Dictionary<string, int> psym2int, bool doSymCheck) {
    BuildLMLogger.Info($"Checking {basePath}.{{txt, int}} ...");

    // Removes the "shared split"-style prefix and the word-position suffixes, leaving only the
    // symbol list. For example, "shared split a b" becomes "a b" and "sil nonword" becomes "sil".
    List<string> PATTERNS = new List<string> {
      "^(shared|not-shared) (split|not-split) ",
      " nonword$",
      " begin$",
      " end$",
      " internal$",
      " singleton$",
    };

    // Filled by GetTxtEntryCount and read by CheckTxtIntEntryCount, which shares it through the
    // enclosing scope.
    var entry = new Dictionary<int, string>();
    if (!GetTxtEntryCount(out var txtLineCount) ||
        !CheckTxtIntEntryCount(txtLineCount)) {
      return;
    }

    BuildLMLogger.Info($"--> {basePath}.{{txt,int}} are OK");

    bool GetTxtEntryCount(out int txtLineCount) {
      var path = $"{basePath}.txt";
      txtLineCount = 0;
      try {
        foreach (var line in File.ReadLines(path)) {
          txtLineCount++;
          var phoneSeq = line;
          foreach (var pattern in PATTERNS) {
            phoneSeq = Regex.Replace(phoneSeq, pattern, "");
          }

          entry.Add(txtLineCount, phoneSeq);
        }

        if (txtLineCount == 0) {
          SetError($"--> ERROR: {path} is empty");
          return false;
        }

        BuildLMLogger.Info($"--> {txtLineCount} entry/entries in {path} is empty");
        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        return false;
      }
    }

    bool CheckTxtIntEntryCount(int txtLineCount) {
      var phoneSymSet = new HashSet<string>();
      var path = $"{basePath}.int";
      var lineNo = 0;
      try {
        foreach (var line in File.ReadLines(path)) {
          lineNo++;
          var phoneSeq = line;
          foreach (var pattern in PATTERNS) {
            phoneSeq = Regex.Replace(phoneSeq, pattern, "");
          }

          var intFields = phoneSeq.Split(' ');
          string[] symbols;
          string sym;
          // Token counts must match per line. Example: .txt "a b" against .int "3" fails before
          // any ID is compared.
          if (!entry.TryGetValue(lineNo, out sym) || (symbols = sym.Split(' ')).Length != intFields.Length) {
            SetError($"--> ERROR: {basePath}.int doesn't correspond to {basePath}.txt (break at line {lineNo})");
            return false;
          }

          for (int i = 0; i < symbols.Length; i++) {
            int id;
            // The map is the phone map for files under phones and the word map for oov, depending
            // on the caller.
            if (!int.TryParse(intFields[i], out id) || psym2int[symbols[i]] != id) {
              SetError(
                  $"--> ERROR: {basePath}.int doesn't correspond to {basePath}.txt (break at line {lineNo}, block {i + 1})");
              return false;
            }

            // The set persists across lines, so a phone repeated on another line of roots or sets
            // is caught, not only one repeated within a line.
            if (doSymCheck && phoneSymSet.Contains(symbols[i])) {
              SetError(
                  $"--> ERROR: {basePath}.int and {basePath}.txt contain duplicate symbols (break at line {lineNo}, block {i + 1})");
              return false;
            }

            phoneSymSet.Add(symbols[i]);
          }
        }

        if (lineNo == 0) {
          SetError($"--> ERROR: {path} is empty");
          return false;
        }

        if (txtLineCount != lineNo) {
          SetError($"--> ERROR: {basePath}.int doesn't correspond to {basePath}.txt (break at line {lineNo + 1})");
          return false;
        }

        BuildLMLogger.Info($"--> {basePath}.int corresponds to {basePath}.txt");

        // Together with the duplicate test, this makes roots and sets cover the silence and
        // nonsilence phones exactly once each; extra symbols are not rejected here.
        if (doSymCheck) {
          foreach (var phoneSym in SilencePhoneSymSet) {
            if (!phoneSymSet.Contains(phoneSym)) {
              SetError($"--> ERROR: {basePath}.txt and {basePath}.int do not contain all silence phones");
              return false;
            }
          }

          foreach (var phoneSym in NonSilencePhoneSymSet) {
            if (!phoneSymSet.Contains(phoneSym)) {
              SetError($"--> ERROR: {basePath}.txt and {basePath}.int do not contain all non-silence phones");
              return false;
            }
          }
        }

        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        return false;
      }
    }
  }

  /// <summary>
  /// Loads the three shared phone sets from the first field of each line, then tests the three
  /// pairs for overlap. A file that cannot be read returns early, which leaves the following sets
  /// empty for the later checks. Duplicate phones are flagged, but reading continues.
  /// </summary>
  private void CheckDisjoint(string phonesDir) {
    BuildLMLogger.Info("Checking disjoint: silence.txt, nonsilence.txt, disambig.txt ...");
    if (!ReadPhoneFromFile(Path.Join(phonesDir, "silence.txt"), SilencePhoneSymSet)) {
      return;
    }

    if (!ReadPhoneFromFile(Path.Join(phonesDir, "nonsilence.txt"), NonSilencePhoneSymSet)) {
      return;
    }

    if (!ReadPhoneFromFile(Path.Join(phonesDir, "disambig.txt"), DisambigPhoneSymSet)) {
      return;
    }

    var flag = true;
    if (!AreDisjoint(SilencePhoneSymSet, NonSilencePhoneSymSet, "silence.txt", "nonsilence.txt")) {
      flag = false;
    }

    if (!AreDisjoint(SilencePhoneSymSet, DisambigPhoneSymSet, "silence.txt", "disambig.txt")) {
      flag = false;
    }

    if (!AreDisjoint(DisambigPhoneSymSet, NonSilencePhoneSymSet, "disambig.txt", "nonsilence.txt")) {
      flag = false;
    }

    if (flag) {
      BuildLMLogger.Info("--> disjoint property is OK");
    }

    // Returns false only when the file cannot be opened; duplicates are recorded but still count
    // as read.
    bool ReadPhoneFromFile(string path, HashSet<string> phoneSet) {
      try {
        var lineNo = 0;
        foreach (var line in File.ReadLines(path)) {
          lineNo++;
          var phone = line.Split(' ')[0];
          if (!phoneSet.Add(phone)) {
            SetError($"--> ERROR: phone \"{phone}\" duplicates in {path} (line {lineNo})");
          }
        }

        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        return false;
      }
    }

    // Returns true when the two sets are disjoint. Any overlapping phones are listed in the error
    // message.
    bool AreDisjoint(HashSet<string> set1, HashSet<string> set2, string file1, string file2) {
      var set = new HashSet<string>(set1);
      set.IntersectWith(set2);
      if (set.Count != 0) {
        SetError($"--> ERROR: {file1} and {file2} have intersection -- \n{string.Join(" ", set.ToArray())}");
        return false;
      }

      BuildLMLogger.Info($"--> {file1} and {file2} are disjoint");
      return true;
    }
  }

  /// <summary>
  /// The union of the three phone sets plus the fixed symbol added below must equal the phones.txt
  /// symbols exactly. set1 is that union intersected with phones.txt. If set1 is smaller than the
  /// union, some listed phones are absent from phones.txt. If it is smaller than phones.txt, some
  /// table entries are not listed anywhere.
  /// </summary>
  private void CheckSummation(string phonesDir) {
    BuildLMLogger.Info("Checking sumation: silence.txt, nonsilence.txt, disambig.txt ...");
    // Empty silence or nonsilence sets end the check, but an empty disambig set only warns, since
    // the union is still meaningful without it.
    if (SilencePhoneSymSet.Count == 0) {
      SetError($"--> ERROR: {Path.Join(phonesDir, "silence.txt")} is empty or does not exist");
      return;
    }

    if (NonSilencePhoneSymSet.Count == 0) {
      SetError($"--> ERROR: {Path.Join(phonesDir, "nonsilence.txt")} is empty or does not exist");
      return;
    }

    if (DisambigPhoneSymSet.Count == 0) {
      SetWarning($"--> WARNING: {Path.Join(phonesDir, "disambig.txt")} is empty or does not exist");
    }

    var phonesSet = new HashSet<string>(SilencePhoneSymSet);
    phonesSet.UnionWith(NonSilencePhoneSymSet);
    phonesSet.UnionWith(DisambigPhoneSymSet);
    phonesSet.Add("<esp>");

    var set1 = new HashSet<string>(phonesSet);
    set1.IntersectWith(PhoneSym2IntMap.Keys);
    if (set1.Count < phonesSet.Count) {
      var except = new HashSet<string>(phonesSet);
      except.ExceptWith(set1);
      SetError("--> ERROR: phones in silence.txt, nonsilence.txt, disambig.txt but not in phones.txt\n" +
               string.Join(" ", except.ToList()));
    }

    if (set1.Count < PhoneSym2IntMap.Keys.Count) {
      var except = new HashSet<string>(PhoneSym2IntMap.Keys);
      except.ExceptWith(set1);
      SetError("--> ERROR: phones in phones.txt but not in silence.txt, nonsilence.txt, disambig.txt\n" +
               string.Join(" ", except.ToList()));
    }

    if (set1.Count == phonesSet.Count && set1.Count == PhoneSym2IntMap.Keys.Count) {
      BuildLMLogger.Info("--> summation property is OK");
    }
  }

  /// <summary>
  /// CheckDisjoint must come first: it fills the phone sets that CheckSummation and CheckTxtInt's
  /// coverage test read.
  /// </summary>
  private void CheckPhonesDir() {
    var phonesDir = Path.Join(LangDir, "phones");
    CheckDisjoint(phonesDir);
    CheckSummation(phonesDir);

    var txtIntCslBases = new List<string> { "context_indep", "nonsilence", "silence", "optional_silence" };
    var txtIntBases = new List<string> { "roots", "sets" };

    txtIntCslBases.Add("disambig");
    foreach (var arFile in txtIntCslBases) {
      CheckTxtIntCsl(Path.Join(phonesDir, arFile), PhoneSym2IntMap);
    }

    foreach (var arIntFile in txtIntBases) {
      CheckTxtInt(Path.Join(phonesDir, arIntFile), PhoneSym2IntMap, true);
    }

    // extra_questions is fully checked when either file has content. Otherwise both files must
    // still exist, even if empty.
    var basePath = Path.Join(phonesDir, "extra_questions");
    if ((File.Exists($"{basePath}.txt") && 0 < new FileInfo($"{basePath}.txt").Length) ||
        (File.Exists($"{basePath}.int") && 0 < new FileInfo($"{basePath}.int").Length)) {
      CheckTxtInt(basePath, PhoneSym2IntMap, false);
    } else {
      BuildLMLogger.Info($"Checking {basePath}.{{txt, int}} ...\n");
      if (!File.Exists($"{basePath}.txt") || !File.Exists($"{basePath}.int")) {
        SetError($"--> ERROR: {basePath}.{{txt, int}} do not exist (they may be empty, but should be present)");
      }
    }

    // word_boundary is optional and checked only when its .txt file exists.
    basePath = Path.Join(phonesDir, "word_boundary");
    if (File.Exists($"{basePath}.txt")) {
      CheckTxtInt(basePath, PhoneSym2IntMap, false);
    }
  }

  /// <summary>
  /// optional_silence.txt must hold exactly one line with one phone, and that phone must be a
  /// silence phone. Every extra line logs its own error, and an empty file is an error.
  /// </summary>
  private void CheckOptionalSilence() {
    var path = Path.Join(LangDir, "phones", "optional_silence.txt");
    BuildLMLogger.Info("Checking optional_silence.txt ...");
    try {
      var flag = true;
      var lineNo = 0;
      foreach (var line in File.ReadLines(path)) {
        lineNo++;
        var split = line.Split(' ');
        if (lineNo > 1 || split.Length > 1) {
          SetError($"--> ERROR: only 1 phone expected in {path}");
          flag = false;
        } else if (!SilencePhoneSymSet.Contains(split[0])) {
          SetError($"--> ERROR: phone {split[0]} not found in {path}");
          flag = false;
        }
      }

      if (lineNo == 0) {
        SetError($"--> ERROR: {path} is empty or does not exist");
        flag = false;
      }

      if (flag) {
        BuildLMLogger.Info($"--> {path} is OK");
      }
    } catch (Exception) {
      SetError($"--> ERROR: fail to open {path}");
    }
  }

  /// <summary>
  /// Produces only warnings: a missing "#0" or "#1" never fails the run.
  /// </summary>
  private void CheckDisambiguationSymbols() {
    var path = Path.Join(LangDir, "phones", "disambig.txt");
    BuildLMLogger.Info("Checking disambiguation symbols: #0 and #1");
    if (DisambigPhoneSymSet.Count == 0) {
      SetWarning($"--> WARNING: {path} is empty or does not exist");
    }

    if (DisambigPhoneSymSet.Contains("#0") && DisambigPhoneSymSet.Contains("#1")) {
      BuildLMLogger.Info($"--> {path} has \"#0\" and \"#1\"\n" +
                         $"--> {path} is OK");
    } else {
      SetWarning($"--> WARNING: {path} doesn't have \"#0\" or \"#1\"\n" +
                 $"-->          this would not be OK with a conventional ARPA-type language\n" +
                 $"-->          model or a conventional lexicon (L.fst)");
    }
  }

  /// <summary>
  /// Lines that start with '&lt;' and end with '&gt;', optionally followed by spaces, are skipped;
  /// this covers tag lines and whole state lines. Every other line is read as space-separated phone
  /// IDs, for example "1 2 3". Each ID may appear once and must exist in phones.txt. Together the
  /// IDs must name exactly the silence and nonsilence phones.
  /// </summary>
  private void CheckTopo() {
    BuildLMLogger.Info("Checking topo ...");
    var phoneIntSet = new HashSet<int>();
    var phoneSymSet = new HashSet<string>();
    var flag = true;

    var path = Path.Join(LangDir, "topo");
    try {
      var lineNo = 0;
      foreach (var line in File.ReadLines(path)) {
        lineNo++;
        if (!Regex.IsMatch(line, "^<.*>[ ]*$")) {
          foreach (var phoneIdStr in line.Split(' ')) {
            int phoneId;
            if (!int.TryParse(phoneIdStr, out phoneId) || phoneIntSet.Contains(phoneId)) {
              flag = false;
              SetError($"--> ERROR: {path} has phone {phoneIdStr} twice");
            }

            if (!Int2PhoneSymMap.ContainsKey(phoneId)) {
              flag = false;
              SetError($"--> ERROR: {path} has phone {phoneIdStr} which is not in phones.txt");
            }

            phoneIntSet.Add(phoneId);
            phoneSymSet.Add(Int2PhoneSymMap[phoneId]);
          }
        }
      }

      if (lineNo == 0) {
        SetError($"--> ERROR: {path} is empty or does not exist");
      }

      var set1 = new HashSet<string>(SilencePhoneSymSet);
      set1.UnionWith(NonSilencePhoneSymSet);

      // Coverage runs both ways: every real phone must be named, and every named ID must map to a
      // real phone.
      foreach (var phoneSym in set1) {
        if (!phoneSymSet.Contains(phoneSym)) {
          flag = false;
          SetError($"--> ERROR: {path} does not cover phone {PhoneSym2IntMap[phoneSym]} (label = {phoneSym})");
        }
      }

      foreach (var phoneInt in phoneIntSet) {
        if (!Int2PhoneSymMap.TryGetValue(phoneInt, out var phoneSym) ||
            !set1.Contains(phoneSym)) {
          flag = false;
          SetError($"--> ERROR: {path} covers phone {phoneInt} (label = {phoneSym}) which is not a real phone");
        }
      }

      if (flag) {
        BuildLMLogger.Info($"--> {path} is OK");
      }
    } catch (Exception) {
      SetError($"--> ERROR: fail to open {path}");
    }
  }

  /// <summary>
  /// Each word_boundary.txt line is a phone followed by a position word. The recognised suffix is
  /// stripped, so "a_B begin" leaves "a_B". A line with no recognised suffix, or with more than one
  /// remaining token, is an error and skipped. The collected phones must contain no disambiguation
  /// symbols and must match the silence and nonsilence union.
  /// </summary>
  private void CheckWordBoundary() {
    var path = Path.Join(LangDir, "phones", "word_boundary.txt");
    if (File.Exists(path)) {
      BuildLMLogger.Info(
          $"Checking word_boundary.txt: silence.txt, nonsilence.txt, disambig.txt ...");
      var phoneSymSet = new HashSet<string>();
      try {
        var lineNo = 0;
        foreach (var line in File.ReadLines(path)) {
          lineNo++;
          string[] split = null;
          var trimmed = line;
          var checks = new List<(string, string)> {
            { new("^.*nonword$", " nonword") },
            { new("^.*begin$", " begin$") },
            { new("^.*end$", " end$") },
            { new("^.*internal$", " internal$") },
            { new("^.*singleton$", " singleton$") }
          };
          foreach (var check in checks) {
            var (pattern, replacement) = check;
            if (Regex.IsMatch(trimmed, pattern)) {
              trimmed = Regex.Replace(trimmed, replacement, "");
              split = trimmed.Split(" ");
            }
          }

          if (split == null || split.Length != 1) {
            SetError($"--> ERROR: expect 1 column in {path} (line {lineNo})");
            continue;
          }

          phoneSymSet.Add(split[0]);
        }

        var flag = true;

        var set1 = new HashSet<string>(phoneSymSet);
        set1.IntersectWith(DisambigPhoneSymSet);
        if (set1.Count != 0) {
          flag = false;
          SetError($"--> ERROR: {path} has disambiguation symbols -- " + string.Join(" ", set1.ToList()));
        } else {
          BuildLMLogger.Info($"--> {path} doesn't include disambiguation symbols");
        }

        var isUnionOk = true;
        var realPhones = new HashSet<string>(SilencePhoneSymSet);
        realPhones.UnionWith(NonSilencePhoneSymSet);

        set1 = new HashSet<string>(phoneSymSet);
        set1.IntersectWith(realPhones);
        // Both directions are tested: set1 smaller than realPhones means real phones are missing, and
        // smaller than phoneSymSet means unknown phones are present.
        if (set1.Count < realPhones.Count) {
          isUnionOk = false;
          SetError($"--> ERROR: phones in nonsilence.txt and silence.txt but not in word_boundary.txt -- " +
                   string.Join(" ", realPhones.ToList()));
        }

        if (set1.Count < phoneSymSet.Count) {
          isUnionOk = false;
          SetError(
              $"--> ERROR: phones in word_boundary.txt but not in nonsilence.txt or silence.txt -- " +
              string.Join(" ", phoneSymSet.ToList()));
        }

        if (isUnionOk) {
          BuildLMLogger.Info($"--> {path} is the union of nonsilence.txt and silence.txt");
        }

        if (flag && isUnionOk) {
          BuildLMLogger.Info($"--> {path} is OK");
        }
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
      }
    }
  }

  /// <summary>
  /// When wdisambig.txt is absent, the words.txt ID of "#0" is used if present, and the method
  /// returns true. Otherwise three parallel files must agree line by line. For example, "#0" in
  /// wdisambig.txt, with word ID 100 and phone ID 50, needs "100" in the words .int file and "50"
  /// in the phones .int file. Only unreadable or mismatching files return false, and Exec then
  /// throws.
  /// </summary>
  private bool CheckWordLevelDisambigSymbol() {
    var phonesDir = Path.Join(LangDir, "phones");
    var disambigFile = Path.Join(phonesDir, "wdisambig.txt");
    var wdWordsIntFile = Path.Join(phonesDir, "wdisambig_words.int");
    var wdPhonesIntFile = Path.Join(phonesDir, "wdisambig_phones.int");

    BuildLMLogger.Info("Checking word-level disambiguation symbols...");
    if (!File.Exists(disambigFile)) {
      BuildLMLogger.Info($"--> no {disambigFile} (older prepare_lang.sh)");
      if (WordSym2IntMap.ContainsKey("#0")) {
        BuildLMLogger.Info($"{Path.Join(LangDir, "words.txt")} has \"#0\"");
        DisambigWordIdSet.Add(WordSym2IntMap["#0"]);
      } else {
        BuildLMLogger.Warn($"--> WARNING: {Path.Join(LangDir, "words.txt")} doesn't have \"#0\"\n" +
                           $"-->          (if you are using ARPA-type language models, you will normally\n" +
                           $"-->          need the disambiguation symbol \"#0\" to ensure determinizability)");
      }

      return true;
    }

    BuildLMLogger.Info($"--> {disambigFile} exists (newer prepare_lang.sh)");
    List<string> disambigSymbols;
    // Short-circuiting stops at the first unreadable file, so later lists may stay unassigned; the
    // early return keeps them from being used.
    if (!ReadLines(disambigFile, out disambigSymbols) ||
        !ReadLines(wdWordsIntFile, out var wordIds) ||
        !ReadLines(wdPhonesIntFile, out var phoneIds)) {
      return false;
    }

    if (disambigSymbols.Count != wordIds.Count) {
      SetError($"--> ERROR: files {disambigFile} and {wdWordsIntFile} have different lengths");
      return false;
    }

    if (disambigSymbols.Count != phoneIds.Count) {
      SetError($"--> ERROR: files {disambigFile} and {wdPhonesIntFile} have different lengths");
      return false;
    }

    for (var i = 0; i < disambigSymbols.Count; i++) {
      int id;
      if (!WordSym2IntMap.TryGetValue(disambigSymbols[i], out id) ||
          !int.TryParse(wordIds[i], out var id2) ||
          id != id2) {
        SetError($"--> ERROR: line {i + 1} of files {disambigFile} and {wdWordsIntFile} mismatch");
        return false;
      }
    }

    for (var i = 0; i < disambigSymbols.Count; i++) {
      int id;
      if (!PhoneSym2IntMap.TryGetValue(disambigSymbols[i], out id) ||
          !int.TryParse(phoneIds[i], out var id2) ||
          id != id2) {
        SetError($"--> ERROR: line {i + 1} of files {disambigFile} and {wdPhonesIntFile} mismatch");
        return false;
      }
    }

    // Every line here already passed TryParse in the word comparison loop, so Parse cannot fail on
    // format.
    foreach (var line in wordIds) {
      var id = int.Parse(line, CultureInfo.InvariantCulture);
      DisambigWordIdSet.Add(id);
    }

    return true;

    bool ReadLines(string path, out List<string> lines) {
      try {
        lines = File.ReadAllLines(path).ToList();
        return true;
      } catch (Exception) {
        SetError($"--> ERROR: fail to open {path}");
        lines = null;
        return false;
      }
    }
  }

  /// <summary>
  /// Builds a random word sequence, maps it to phones through L.fst and L_disambig.fst, and replays
  /// the phones through a word-position state machine. The number of word starts it counts must
  /// equal the number of words generated. The check is skipped when word_boundary.int is absent.
  /// </summary>
  private void CheckPhonesWordBoundary() {
    // The pipeline compiles the linear word acceptor and composes the lexicon with it, so only
    // paths emitting those words remain. It projects to the phone side, samples one path with
    // fstrandgen, removes epsilons, topologically sorts the states and prints them. Each file
    // feeds the next step. Any failure reports an error and yields an empty string.
    string GetPhoneSeq(string fstPath, string wordSeq) {
      try {
        var extRunner = new ExtRunner();
        var stdOut = new List<string>();

        // Create temporary file names
        var wordFstPath = Path.GetRandomFileName();
        var composedFstPath = Path.GetRandomFileName();
        var projectedFstPath = Path.GetRandomFileName();
        var randGenFstPath = Path.GetRandomFileName();
        var noEpsFstPath = Path.GetRandomFileName();
        var sortedFstPath = Path.GetRandomFileName();

        try {
          // fstcompile reads its input from standard input when given "-"; wordSeq is handed to
          // the run for that input.
          extRunner.Run(FstcompileExecPath, new[] { "-", wordFstPath }, null, new[] { wordSeq }).Wait();
          extRunner.Run(FstcomposeExecPath, new[] { fstPath, wordFstPath, composedFstPath }).Wait();
          extRunner.Run(FstprojectExecPath, new[] { composedFstPath, projectedFstPath }).Wait();
          extRunner.Run(FstrandgenExecPath, new[] { projectedFstPath, randGenFstPath }).Wait();
          extRunner.Run(FstrmepsilonExecPath, new[] { randGenFstPath, noEpsFstPath }).Wait();
          extRunner.Run(FsttopsortExecPath, new[] { noEpsFstPath, sortedFstPath }).Wait();
          extRunner.Run(FstprintExecPath, new[] { sortedFstPath }, (_, e) => {
            if (e.Data != null) {
              stdOut.Add(e.Data);
            }
          }).Wait();
        } finally {
          // The temporary names come from GetRandomFileName without a directory, so they sit in
          // the working directory. They are removed even when a step throws.
          File.Delete(wordFstPath);
          File.Delete(composedFstPath);
          File.Delete(projectedFstPath);
          File.Delete(randGenFstPath);
          File.Delete(noEpsFstPath);
          File.Delete(sortedFstPath);
        }

        var sequence = new List<string>();
        foreach (var line in stdOut) {
          // Arc lines printed by fstprint are "src dst ilabel olabel [weight]", while final-state
          // lines have one or two fields. The length test keeps only arcs and takes the input
          // label, which is the phone.
          var flds = line.Trim().Split();
          if (2 < flds.Length) {
            sequence.Add(flds[2].Trim());
          }
        }

        return string.Join(' ', sequence);
      } catch (Exception) {
        SetError($"--> ERROR: while processing convert wordseq to phoneseq in {fstPath}: {wordSeq}");
        return string.Empty;
      }
    }

    // Maps a phone ID, as text, to its position word from word_boundary.int.
    var phoneToBoundaryKind = new Dictionary<string, string>();
    var disambigPhoneSet = new HashSet<string>();
    var wordBoundaryPath = Path.Join(LangDir, "phones", "word_boundary.int");
    if (!File.Exists(wordBoundaryPath)) {
      return;
    }

    BuildLMLogger.Info("Checking word_boundary.int and disambig.int");
    try {
      foreach (var line in File.ReadLines(wordBoundaryPath)) {
        var split = line.Split(' ');
        if (split.Length == 2) {
          phoneToBoundaryKind[split[0]] = split[1];
        } else
          SetError(
              $"--> ERROR: bad line {line} in {wordBoundaryPath}");
      }
    } catch (Exception) {
      SetError($"--> ERROR: fail to open {wordBoundaryPath}");
    }

    var disambigPath = Path.Join(LangDir, "phones", "disambig.int");
    try {
      foreach (var line in File.ReadLines(disambigPath)) {
        var split = line.Split(' ');
        if (split.Length == 1) {
          disambigPhoneSet.Add(split[0]);
        } else {
          SetError($"--> ERROR: bad line {line} in {disambigPath}");
        }
      }
    } catch (Exception) {
      SetError($"--> ERROR: fail to open {disambigPath}");
    }

    // Each lexicon is tested with its own sequence of randNum words, between 0 and 99. For IDs 7
    // and 12 the acceptor text is "0 1 7 7 0", then "1 2 12 12 0", then final state "2 0".
    foreach (var fstFile in new[] { "L.fst", "L_disambig.fst" }) {
      var random = new Random();
      var randNum = random.Next(100);
      var wordSeq = "";
      var wordSeqSym = "";
      var stateId = 0;
      BuildLMLogger.Info($"--> Generating  a {randNum + 1} word sequence");
      for (var i = 0; i < randNum; i++) {
        // Draws from 0 to Count-1 and redraws until the ID is not a disambiguation word, not the
        // sentence markers, and not 0.
        var wordId = random.Next(Int2WordSymMap.Count);
        while (DisambigWordIdSet.Contains(wordId) ||
               "<s>".Equals(Int2WordSymMap[wordId]) ||
               "</s>".Equals(Int2WordSymMap[wordId]) ||
               wordId == 0) {
          wordId = random.Next(Int2WordSymMap.Count);
        }

        wordSeq = wordSeq + Int2WordSymMap[wordId] + " ";
        wordSeqSym += $"{stateId} {stateId + 1} {wordId} {wordId} 0\n";
        stateId++;
      }

      wordSeqSym += $"{stateId} 0";

      var phoneSeq = GetPhoneSeq(Path.Join(LangDir, fstFile), wordSeqSym);
      // check that phone symbol sequence obeys word-boundary rules.
      // make sure all symbols were mapped to nonempty strings...

      var trans = new Dictionary<KeyValuePair<string, string>, int>();
      // Keys are (previous position, current position) and the value is 1 when the current phone
      // starts a new word. Word-boundary states may go to nonword, begin, singleton or end of
      // sequence; begin and internal lead only to internal or end. Example: phones a_B a_E b_S go
      // bos→begin (+1)→end→singleton (+1)→eos, which counts 2.
      foreach (var src in new[] { "bos", "nonword", "end", "singleton" }) {
        trans[new KeyValuePair<string, string>(src, "nonword")] = 0;
        trans[new KeyValuePair<string, string>(src, "begin")] = 1;
        trans[new KeyValuePair<string, string>(src, "singleton")] = 1;
        trans[new KeyValuePair<string, string>(src, "eos")] = 0;
      }

      trans[new KeyValuePair<string, string>("begin", "end")] = 0;
      trans[new KeyValuePair<string, string>("begin", "internal")] = 0;
      trans[new KeyValuePair<string, string>("internal", "internal")] = 0;
      trans[new KeyValuePair<string, string>("internal", "end")] = 0;
      var state = "bos";
      var count = 0;
      // The appended sentinel forces a final transition into eos, so a sequence stopping inside a
      // word fails. Disambiguation phones are passed over without moving the state.
      foreach (var phoneId in (phoneSeq + " <<eos>>").Split(' ')) {
        string pinfo = null;
        if (disambigPhoneSet.Contains(phoneId)) {
          continue;
        }

        if ("<<eos>>".Equals(phoneId)) {
          pinfo = "eos";
        } else {
          phoneToBoundaryKind.TryGetValue(phoneId, out pinfo);
        }

        if (pinfo == null) {
          SetError($"--> ERROR: phone {phoneId} is not specified in {wordBoundaryPath}");
          break;
        }

        int foundValue;
        if (!trans.TryGetValue(new KeyValuePair<string, string>(state, pinfo), out foundValue)) {
          SetError(
              $"--> ERROR: transition from state {state} to {pinfo} indicates error in word_boundary.int or L.fst");
          break;
        }

        count += foundValue;
        state = pinfo;
      }

      // HasError also reflects every earlier check, so any prior error anywhere skips this count
      // comparison.
      if (!HasError) {
        if (count != randNum) {
          var phoneSeqSyms = "";
          try {
            // The symbol conversion only makes the error message readable; if it fails, the
            // message is logged with whatever text was built.
            phoneSeqSyms = string.Join(" ",
                phoneSeq
                    .Split(' ')
                    .ToList()
                    .ConvertAll(i => Int2PhoneSymMap[int.Parse(i)])
            );
          } catch (Exception) {
            BuildLMLogger.Warn("--> WARNING: Convert phoneseq to phoneseq_syms failed.");
          }

          SetError($"--> ERROR: number of reconstructed words {count} does not match real number of words {randNum}; indicates problem in {fstFile} or word_boundary.int.  phoneseq = {phoneSeqSyms}, wordseq = {wordSeq}");
        } else {
          BuildLMLogger.Info($"--> resulting phone sequence from {fstFile} corresponds to the word sequence\n" +
                             $"--> {fstFile} is OK");
        }
      }
    }
  }

  /// <summary>
  /// oov.txt and oov.int are compared through the word map, with no coverage or duplicate test.
  /// </summary>
  private void CheckOOV() {
    CheckTxtInt(Path.Join(LangDir, "oov"), WordSym2IntMap, false);
  }

  private void CheckLFst() {
    CheckOlabelSorted(Path.Join(LangDir, "L.fst"));
  }

  private void CheckLDisambig() {
    CheckOlabelSorted(Path.Join(LangDir, "L_disambig.fst"));
  }

  /// <summary>
  /// Checked only when the file exists. The fstinfo text must contain "output label sorted"
  /// followed somewhere by "y". If the tool fails, the text stays empty and the file is also
  /// reported as not sorted.
  /// </summary>
  private void CheckOlabelSorted(string path) {
    if (File.Exists(path)) {
      var extRunner = new ExtRunner();
      var stdOut = "";
      try {
        var fstInfoOut = new List<string>();
        extRunner.Run(FstinfoExecPath, new[] { path }, (_, e) => {
          if (e.Data != null) {
            fstInfoOut.Add(e.Data);
          }
        }).Wait();
        stdOut = string.Join('\n', fstInfoOut);
      } catch (Exception) {
        SetError($"--> ERROR: fstinfo failed on {path}");
      }

      if (Regex.IsMatch(stdOut, "output label sorted.*y")) {
        BuildLMLogger.Info($"--> {path} is olabel sorted");
      } else {
        SetError($"--> ERROR: {path} is not olabel sorted");
      }
    }
  }

  /// <summary>
  /// Runs only when G.fst exists. It requires an input-label-sorted report from fstinfo, a non-zero
  /// state count, a successful fstdeterminizestar run and a passing CheckGProperties.
  /// </summary>
  private void CheckGFst() {
    var gFstFileName = Path.Join(LangDir, "G.fst");

    if (File.Exists(gFstFileName)) {
      var extRunner = new ExtRunner();
      var fstInfoStdOut = "";
      try {
        var fstInfoOut = new List<string>();
        extRunner.Run(FstinfoExecPath, new[] { gFstFileName }, (_, e) => {
          if (e.Data != null) {
            fstInfoOut.Add(e.Data);
          }
        }).Wait();
        fstInfoStdOut = string.Join('\n', fstInfoOut);
      } catch (Exception) {
        SetError($"--> ERROR: fstinfo failed on {gFstFileName}");
      }

      if (Regex.IsMatch(fstInfoStdOut, "input label sorted\\s+y")) {
        BuildLMLogger.Info($"--> {gFstFileName} is ilabel sorted");
      } else {
        SetError($"--> ERROR: {gFstFileName} is not ilabel sorted");
      }

      // If fstinfo output has no state count at all, this test is skipped rather than failed.
      var statesMatch = Regex.Match(fstInfoStdOut, "# of states\\s+(\\d+)");
      if (statesMatch.Success) {
        int foundValue;
        if (!int.TryParse(statesMatch.Groups[1].Value, out foundValue) || foundValue == 0) {
          SetError($"--> ERROR: {gFstFileName} is empty");
        } else {
          BuildLMLogger.Info($"-- > {gFstFileName} has {foundValue}_states states");
        }
      }

      try {
        // Determinizability is judged only by the run completing without an exception; the tool
        // output is discarded.
        extRunner.Run(FstdeterminizestarExecPath, new[] { gFstFileName }, (_, e) => { }).Wait();
        BuildLMLogger.Info($"-- > {gFstFileName} is determinizable");
      } catch (Exception) {
        SetError($"--> ERROR: fail to determinize {gFstFileName}");
      }

      var checkGProperties = new CheckGProperties(LangDir);
      if (!checkGProperties.Execute()) {
        SetError("--> ERROR: failure running CheckGProperties.Execute()");
        return;
      }

      BuildLMLogger.Info("--> heckGProperties.Execute() succeeded.");
    }
  }

  /// <summary>
  /// Composes G.fst and L_disambig.fst with fsttablecompose, determinizes the result and reads
  /// fstinfo's combined stdout and stderr. Like CheckGFst, it is skipped when G.fst does not
  /// exist. The temporary files are removed either way.
  /// </summary>
  private void CheckDeterminizability() {
    if (!File.Exists(Path.Join(LangDir, "G.fst"))) {
      return;
    }

    BuildLMLogger.Info("--> Testing determinizability of L_disambig . G");
    var extRunner = new ExtRunner();

    // Create temporary file names
    var composedFstPath = Path.GetRandomFileName();
    var determinizedFstPath = Path.GetRandomFileName();

    var fstinfoOut = new List<string>();

    try {
      var fsttablecomposeCmdArg = new[] {
        Path.Join(LangDir, "G.fst"),
        Path.Join(LangDir, "L_disambig.fst"),
        composedFstPath
      };
      extRunner.Run(FsttablecomposeExecPath, fsttablecomposeCmdArg).Wait();

      var fstdeterminizestarCmdArg = new[] { composedFstPath, determinizedFstPath };
      extRunner.Run(FstdeterminizestarExecPath, fstdeterminizestarCmdArg).Wait();

      var fstInfoCmdArg = new[] { determinizedFstPath };
      extRunner.Run(
          FstinfoExecPath,
          fstInfoCmdArg,
          (sender, e) => {
            if (e.Data != null) {
              fstinfoOut.Add(e.Data);
            }
          },
          (sender, e) => {
            if (e.Data != null) {
              fstinfoOut.Add(e.Data);
            }
          }
      ).Wait();
    } catch (Exception) {
      SetError("--> ERROR: fail to determinize L_disambig. G.  Output is:\n" + string.Join(' ', fstinfoOut));
      return;
    } finally {
      File.Delete(composedFstPath);
      File.Delete(determinizedFstPath);
    }

    // Passes when the state count starts with a non-zero digit. For example, "# of states 1234"
    // passes, while "# of states 0" or missing output fails.
    if (Regex.IsMatch(string.Join(' ', fstinfoOut), "# of states\\s*[1-9]")) {
      BuildLMLogger.Info("--> L_disambig . G is determinizable");
    } else {
      SetError("--> ERROR: fail to determinize L_disambig. G.  Output is:\n" + string.Join(' ', fstinfoOut));
    }
  }
}
