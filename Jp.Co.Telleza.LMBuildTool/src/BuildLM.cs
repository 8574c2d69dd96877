/*
 * Builds a recognition model from the command line: Main checks the positional arguments, picks
 * the base model folder, reads the optional appsettings.json into a Param and hands everything to
 * GenerateModel. GenerateModel creates the log file inside the output model folder and registers
 * WriteLog with BuildLMLogger, so every logged message goes to both that file and the console. It
 * then runs three phases in order: grammar generation, building with BuildLM, and export with
 * ExportModel. Grammar generation merges dictionary words into the base model's files when there
 * is no utterance corpus, and otherwise merges n-grams and lexicon from the corpus. A finally
 * block always unregisters the logger and, unless disabled, deletes the work directory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Jp.Co.Telleza.LMBuilder;
using Jp.Co.Telleza.LMBuilder.Util;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Extensions.Configuration;
using System.Text;
using System.Text.RegularExpressions;

namespace Jp.Co.Telleza.LMBuildTool
{
  /// <summary>
  /// BuildLMのパラメータ設定
  /// </summary>
  class Param
  {
    /// <summary> workディレクトリを最後に削除するか </summary>
    public bool IsDeleteWorkDir { get; set; } = true;

    /// <summary> N-gramの次数（何文N-gramか） </summary>
    public static uint NgramOrder { get; set; } = 3;

    /// <summary> use_only_base_lmが指定されているか </summary>
    public static bool UseOnlyBaseLm { get; set; } = false;

    /// <summary> lm_target_textが指定されている場合、そのファイルパスを記録しておく </summary>
    public static string LmTargetTextPath { get; set; } = null;

    /// <summary>
    /// BuildLM設定ファイル読み込み処理
    /// </summary>
    /// <param name="filePath">設定ファイルパス</param>
    /// <returns></returns>
    public static Param ReadFromFile(string filePath)
    {
      // Any failure in reading or parsing is only logged as a warning, and the defaults are
      // returned, so a bad setting file never stops the build.
      try {
        Param ret = new Param();

        // 設定ファイル読み込み
        var value = new ConfigurationBuilder().AddJsonFile(filePath, true).Build().GetSection(ParamRootName)[ParamDeleteWorkDir];
        if (!string.IsNullOrEmpty(value)) {
          // 読み込んだ値をセット
          ret.IsDeleteWorkDir = bool.Parse(value);
        }

        return ret;
      } catch (Exception ex) {
        BuildLMLogger.Warn($"{filePath}の読み込み時に例外が発生しました。 [exception = {ex.Message}]");
      }

      // 何も設定がなければデフォルトで
      return new Param();
    }

    /// <summary>
    /// These name the JSON path read above, for example {"params":{"delete_workdir":false}}.
    /// </summary>
    private const string ParamRootName      = "params";
    private const string ParamDeleteWorkDir = "delete_workdir";
  }

  class Program
  {
    /// <summary>設定ファイル名</summary>
    public const string SettingFileName = "appsettings.json";

    /// <summary>共通データ格納パス</summary>
    private static string CommonDataDir => Path.Join(Directory.GetCurrentDirectory(), "data", "ja", "common");

    /// <summary>ベースモデルデータ格納パス</summary>
    private static string DefaultBaseModelDataDir => Path.Join(Directory.GetCurrentDirectory(), "data", "ja", "ja_telleza_draviria");

    /// <summary>
    /// These are positions in args, so ModelID is args[0] and the optional BaseModelDir is args[3].
    /// </summary>
    private enum Args : int
    {
      ModelID = 0,
      InputDir,
      OutputDir,
      BaseModelDir
    }

    /// <summary>モジュールライセンス及びバージョン情報を取得</summary>
    private static String GetProductInfo()
    {
      var info = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
      return $"{info.ProductName} {info.ProductVersion}\n{info.LegalCopyright}";
    }

    /// <summary>
    /// コンストラクタ
    /// </summary>
    public Program()
    {
      // 実行path直下にワークフォルダを作って、そこで処理。
      Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)!);
    }

    /// <summary>ログに出力（単一出力先指定のため続けて生成を行うとファイルが追記されるため同じインスタンス内で実行しない）</summary>
    private void AddLog(string text)
    {
      // Trimming strips surrounding whitespace and newlines, so each message becomes exactly one
      // line in the file and on the console.
      var msg = text.Trim();

      // The file is opened and closed on every call, and OutputLogPath must already have been set
      // by SetLog.
      File.AppendAllText(OutputLogPath, msg + Environment.NewLine);
      Console.WriteLine(msg);
    }

    /// <summary>ログ出力パス</summary>
    private string OutputLogPath { get; set; } = string.Empty;

    /// <summary> ログ文言出力パス設定 </summary>
    private void SetLog(string logPath)
    {
      // ログファイル名
      FileUtil.CreateDirIfNotExists(Path.GetDirectoryName(logPath)!);
      OutputLogPath = logPath;
      // File.Delete does nothing when the file is absent, so the first run works too.
      File.Delete(OutputLogPath); // 上書きするので事前に古い内容を削除する。
    }

    /// <summary>デリゲートに登録されたログログ加工処理</summary>
    private void WriteLog(LogLevel level, string message)
    {
      // The level is ignored, so warnings and errors are written exactly like info messages.
      AddLog(message);
    }

    /// <summary> 入力データを元に対象ドメイン用の言語モデルを生成する </summary>
    /// <param name="modelName"> 生成する言語モデル名（出力ディレクトリ名となる） </param>
    /// <param name="inputDir"> 入力ディレクトリ名 </param>
    /// <param name="outputDir"> 出力ディレクトリ名 </param>
    /// <param name="baseModelDir"> ベースとなるモデルディレクトリ名 </param>
    /// <param name="param"> パラメータ </param>
    /// <returns>true : 成功, false : 失敗</returns>
    private bool GenerateModel(String modelName, String inputDir, String outputDir, String baseModelDir, Param param)
    {
      // This is declared outside the try so that the finally block can see it, and it stays empty
      // if a failure comes before the work directory is created.
      var workPath = String.Empty;

      try {
        var amDir = Path.Join(baseModelDir, "am");
        var wordDomainText = Path.Join(CommonDataDir, "worddomain.txt");
        // ユーザー辞書ファイルが入力ディレクトリに存在していたら上書きする。
        var manualDictionary = Path.Join(inputDir, "dictionary.txt");
        // Optional inputs that are absent become null, and the later steps take null as "not
        // provided".
        if (!File.Exists(manualDictionary))
        {
          manualDictionary = null;
        }
        var baseLmARPA = Path.Join(baseModelDir, "lm", "lm.arpa.gz");
        if (!File.Exists(baseLmARPA))
        {
          baseLmARPA = null;
        }
        var baseLmLexicon = Path.Join(baseModelDir, "lm", "lexicon.txt");

        // 学習データファイル utterance.txt が入力ディレクトリに存在していたら流し込む
        string? utteranceText = Path.Join(inputDir, "utterance.txt");
        if (!File.Exists(utteranceText)) {
          utteranceText = null;
        }

        // 作業ディレクトリを作る
        workPath = FileUtil.CreateWorkingDirectory();

        // The log lives inside this folder, so SetLog creates the output model folder before any
        // building starts.
        string outputModelPath = Path.Join(outputDir, modelName);

        // ログ出力先設定
        SetLog(Path.Join(outputModelPath, LogFileName));

        // ログ出力処理追加
        BuildLMLogger.AddLogger(WriteLog);

        // 処理開始
        BuildLMLogger.Info("------------------------------------");
        BuildLMLogger.Info($"exec       : {GetProductInfo()}");
        BuildLMLogger.Info($"date       : {DateTime.Now.ToLongDateString()} {DateTime.Now.ToLongTimeString()}");
        BuildLMLogger.Info($"args       : {modelName} {inputDir} {outputDir} {baseModelDir}");
        BuildLMLogger.Info($"working dir: {workPath}");
        BuildLMLogger.Info("------------------------------------");

        // グラマ生成
        BuildLMLogger.Info("[1/3] グラマ生成 開始。");
        string dstLmARPA, dstLmLexicon;
        // File.Exists returns false for null, so a missing utterance.txt takes this branch.
        if (!File.Exists(utteranceText)) {
          // 共通語リストと学習データITファイルが入力ディレクトリ上に存在していない場合のみ、語彙マージを行う
          // （共通語リストとITファイルがないのに、グラマ生成の次のフェーズである言語モデルの生成を試みると、lm/~/ha.lm が存在しないため、
          // 言語モデルの生成に失敗してしまう。これを回避するため、2023/06/30 の修正で、共通語リストとITファイルが入力ディレクトリ上に存在していない場合は、
          // ベースモデルが持つ言語モデルを利用するように仕様変更を行った。）
          var merger  = new MergeUserWords(workPath, baseLmARPA, baseLmLexicon, manualDictionary, wordDomainText, workPath);
          // A false result from the merger ends the build with false, and the finally block still
          // cleans up.
          if (!merger.Execute()) {
            return false;
          }

          dstLmARPA    = merger.DstArpaPath;
          dstLmLexicon = merger.DstLexiconPath;
        } else {
          // OOV語彙マージ
          string? manualDict;
          if (File.Exists(manualDictionary)) {
            // コメントとヘッダ行、ユーザー辞書行の2つ目以降の項目には相対重みが入っているとERRをはいてしまう。
            // そのため、コメントとヘッダ行、ユーザー辞書行の2つ目以降は削除した状態を次工程に渡す。
            var manualDictOut = Path.Join(workPath, Path.GetFileName(manualDictionary));
            // The regex keeps lines whose first non-blank character (tab, space or full-width
            // space) is not '#'. Each kept line is split on whitespace, and lines with at least
            // two fields are cut down to them. Example: "東京 トーキョー 0.5" becomes "東京 トーキョー", while
            // "# header" and a single-word line are dropped.
            IEnumerable<string> manualDictLines = File.ReadLines(manualDictionary)
                .Where(l => Regex.IsMatch(l, @"^[\t 　]*[^#\t 　]"))
                .Select(l => l.Split((string[]?)null, StringSplitOptions.RemoveEmptyEntries))
                .Where(fields => fields.Length >= 2)
                .Select(fields => fields[0] + " " + fields[1] );
            File.WriteAllLines(manualDictOut, manualDictLines);
            manualDict = manualDictOut;
          } else {
            manualDict = null;
          }

          // Ngramファイルをマージ
          if (Param.UseOnlyBaseLm) {
            // The base-only mode needs the base lm.arpa.gz, so it stops here when that file was
            // not found.
            if (baseLmARPA == null) {
              BuildLMLogger.Error("Error: [base_lm_arpa_gz] variable is not set even though you specified [use_only_base_lm] option [true]");
              return false;
            }
            MergeNgram.ExecuteUseOnlyBaseLm(workPath, Param.NgramOrder, baseLmARPA);
          }
          else {
            MergeNgram.Execute(workPath, Param.NgramOrder, utteranceText, baseLmARPA, manualDict, Param.LmTargetTextPath);
          }

          // Progress goes 10 after the n-grams, 20 after the lexicon, 80 and 85 after building,
          // and 100 after export.
          Progress.Toward(10);

          // Lexiconファイルをマージ
          if (Param.UseOnlyBaseLm) {
            MergeLexicon.ExecuteUseOnlyBaseLm(workPath, baseLmLexicon);
          }
          else {
            var normalizedText = Path.Join(workPath, "normalized_text");
            MergeLexicon.Execute(workPath, baseLmLexicon, normalizedText!, manualDict);
          }

          // On this branch the merged results are expected under fixed names in the work
          // directory.
          dstLmARPA    = Path.Join(workPath, "lm.arpa");
          dstLmLexicon = Path.Join(workPath, "lexicon.txt");

          Progress.Toward(20);
        }

        BuildLMLogger.Info("[1/3] グラマ生成 完了。");

        // 言語モデル構築
        BuildLMLogger.Info("[2/3] 言語モデル構築 開始。");

        // BuildLM compiles the ARPA and lexicon together with the common and base model data; its
        // OutputWfstDir is read by the export step.
        var buildLM = new BuildLM(workPath, null);
        if (!buildLM.Build(CommonDataDir, baseModelDir, dstLmARPA, dstLmLexicon)) {
          return false;
        }

        BuildLMLogger.Info("[2/3] 言語モデル構築 完了。");

        Progress.Toward(80);
        Progress.Toward(85);

        // 言語モデル出力

        BuildLMLogger.Info("[3/3] 言語モデル出力 開始。");

        // The export combines the base model's am and conf folders with the built output and
        // writes it all into output/modelName.
        ExportModel.Export(modelName, amDir, Path.Join(baseModelDir, "conf"), workPath, buildLM.OutputWfstDir, outputModelPath);

        BuildLMLogger.Info("[3/3] 言語モデル出力 完了。");

        Progress.Toward(100);

        // 終了
        BuildLMLogger.Info("------------------------------------");
        BuildLMLogger.Info("Data preparation for ASR has successfully finished!!!");
        BuildLMLogger.Info($"in  : {inputDir}");
        BuildLMLogger.Info($"out : {outputDir}");
        BuildLMLogger.Info("------------------------------------");
      } catch (Exception ex) {
        // Exceptions from any phase are logged and turned into false, which Main reports as -2.
        BuildLMLogger.Error($"言語モデル生成に失敗しました。 [exception = {ex.Message}]");

        return false;
      } finally {
        // ログ出力処理削除
        BuildLMLogger.DeleteLogger(WriteLog);

        // 設定に従い作業ディレクトリを削除する。
        if (param.IsDeleteWorkDir) {
          // With delete_workdir set to false, the work directory is kept after the run.
          FileUtil.DeleteDirectoryIfExists(workPath);
        }
      }

      // This is reached only after all three phases have finished without error.
      return true;
    }

    const string LogFileName = "log.00_prepare_ASR";

    /// <summary>
    /// エントリポイント
    /// </summary>
    /// <param name="args">引数</param>
    /// <returns>0 : 成功, !0 : 失敗</returns>
    static int Main(string[] args)
    {
      try {
        // The constructor moves the current directory to the executable's folder, so relative
        // InputDir, OutputDir and BaseModelDir paths resolve from there and not from the shell's
        // directory.
        var prog = new Program();

        Console.OutputEncoding = Encoding.UTF8;

        // 3.2リリース用に引数を固定化（引数３はオプショナル）
        if (args.Length <= 2)
        {
          // With two or fewer arguments, usage is printed and -1 is returned.
          Console.WriteLine($"{ Assembly.GetExecutingAssembly().Location } [ModelID] [InputDir] [OutputDir] <[BaseModelDir]>");
          Console.WriteLine($"  File [utterance.txt] or [dictionary.txt] should be in [InputDir]/.");
          Console.WriteLine($"  Models for ASR are outputted to [OutputDir]/[ModelID]/.");

          return -1;
        }

        var modelName  = args[(int)Args.ModelID];
        var inputDir   = args[(int)Args.InputDir];
        var outputDir  = args[(int)Args.OutputDir];

        // 第四引数にベースモデルの絶対パスがセットされていない想定（ただし第二pathに固定化していくなら不要な処理）
        var baseModel = DefaultBaseModelDataDir;

        // A fourth argument replaces the default base model and is made absolute against the
        // executable's folder.
        if ((int)Args.BaseModelDir < args.Length)
        {
          baseModel = Path.GetFullPath(args[(int)Args.BaseModelDir]);
        }

        // Exit codes: 0 means success, -1 means bad arguments, -2 means the build failed, and -3
        // means an unexpected exception here.
        if (!prog.GenerateModel(modelName, inputDir, outputDir, baseModel, Param.ReadFromFile(SettingFileName))) {
          return -2;
        }

        return 0;
      } catch (Exception ex) {
        // This catches exceptions thrown outside GenerateModel, such as an argument or path error.
        BuildLMLogger.Error($"{Path.GetFileName(Assembly.GetExecutingAssembly().Location)}の実行中に例外が発生しました。 [exception = {ex.Message}]");

        return -3;
      }
    }
  }
}
