/*
 * Collects one call's recognized words in a pending list, lets the numeral, masking and
 * replacement passes rewrite that list in place, feeds it to the quality metrics, and then commits
 * it into a numbered dictionary that becomes the saved lattice, the search keywords and the CSV
 * transcript. SetLattice fills the pending list and stamps each word with the current segment
 * count. ArabicConversion, ArabicMasking, WordReplace, GetDisplayLatticeData and UpdateAnalysis
 * all read or edit that pending list, so they only see a batch before ApplyLattice copies it out
 * and clears it. Edits are located by character positions counted with 、 and 。 left out, and the
 * two ChangeLattice overloads map those positions back onto the raw chunks. UpdateAnalysis keeps a
 * time-ordered list of start and end events across calls, and it recomputes the metrics only on
 * calls for channel index 1, which it measures against channel index 0.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using VRRS100.Info;
using static VRRS100.Info.InfoIndex;
using VRRS100.Json;
using VRRS100.Logic.Sys;

namespace VRRS100.Logic.Transcribe
{
    /// <summary>
    /// 文字起こし処理管理クラス
    /// </summary>
    public class TranscribeProc
    {
        #region インスタンス
        /// <summary>受信データ格納リスト</summary>
        private List<LatticeWords> _latticeUnConvert;
        /// <summary>受信データ格納リスト</summary>
        private Dictionary<int, LatticeWords> _latticeData;
        /// <summary>NGワード入力データ格納リスト</summary>
        private OrderedDictionary _ngWord;
        /// <summary>必須ワード入力データ格納リスト(キー:文言/値:入力回数)</summary>
        private OrderedDictionary _requiredWord;
        /// <summary>音声解析用データ</summary>
        private InfoAnalysis _analysis;
        /// <summary>発話回数</summary>
        private long _segment;
        /// <summary>文字起こし文字数</summary>
        private double[] _totalTextLength;
        /// <summary>発話時刻格納リスト</summary>
        private List<TranscribeTimeData> _transcribeTimes;
        /// <summary>相槌入力数</summary>
        private int _aizuchiCount;
        /// <summary>文字起こし設定情報</summary>
        private TranscribeSetting _trSetting;

        #region 補佐クラス
        /// <summary>変換処理クラス</summary>
        private TextConvert _convert;
        /// <summary>補佐クラス管理</summary>
        private Function _func;
        #endregion
        #endregion
        #region 定数
        /// <summary>テキスト保存用データ（未再生）</summary>
        private const string TEXT_SAVE_DATA_NO_PLAY = "未再生";
        /// <summary>テキスト保存用データ（再生済）</summary>
        private const string TEXT_SAVE_DATA_PLAY = "再生済";
        /// <summary>テキスト保存用データ（発信）</summary>
        private const string TEXT_SAVE_DATA_CALLING = "発信";
        /// <summary>テキスト保存用データ（着信）</summary>
        private const string TEXT_SAVE_DATA_CALLED = "着信";
        /// <summary>テキスト保存用データ（不明）</summary>
        private const string TEXT_SAVE_DATA_UNKNOWN = "不明";

        /// <summary>テキスト保存フォーマットヘッダー（CSVフォーマット描写データインデックス）</summary>
        private static readonly string[] TEXT_SAVE_HEADRE_INDEX = new string[]
        {
            "再生","録音開始日時","録音終了日時","録音時間","自番号","内線番号","内線名","コールリーズン",
            "通話結果","相手番号","お客様番号","お客様名","メモ",
            "発話品質スコア","発話率","話速（文字/分）","かぶり回数（回/分）","あいづち回数（回/分）","NGワード数（解析時）","必須ワード数（解析時）","テキスト保存ファイル"
        };
        /// <summary>テキスト保存フォーマットヘッダー（CSVフォーマット描写データテキスト）</summary>
        private static readonly string[] TEXT_SAVE_HEADRE_TEXT = new string[]
        {
            "発話時刻","発話者","発話"
        };
        /// <summary>発話品質スコア変換テーブル</summary>
        public static readonly float[,] TABLE_WORD_CONFIDENCE = new float[,]
        {
            { 5.0f, 0.99f } ,{ 4.9f, 0.98f } ,{ 4.8f, 0.97f } ,{ 4.7f, 0.96f } ,{ 4.6f, 0.95f } ,
            { 4.5f, 0.94f } ,{ 4.4f, 0.93f } ,{ 4.3f, 0.92f } ,{ 4.2f, 0.91f } ,{ 4.1f, 0.90f } ,
            { 4.0f, 0.88f } ,{ 3.9f, 0.86f } ,{ 3.8f, 0.84f } ,{ 3.7f, 0.82f } ,{ 3.6f, 0.80f } ,
            { 3.5f, 0.78f } ,{ 3.4f, 0.76f } ,{ 3.3f, 0.74f } ,{ 3.2f, 0.72f } ,{ 3.1f, 0.70f } ,
            { 3.0f, 0.67f } ,{ 2.9f, 0.64f } ,{ 2.8f, 0.61f } ,{ 2.7f, 0.58f } ,{ 2.6f, 0.55f } ,
            { 2.5f, 0.52f } ,{ 2.4f, 0.49f } ,{ 2.3f, 0.46f } ,{ 2.2f, 0.43f } ,{ 2.1f, 0.40f } ,
            { 2.0f, 0.37f } ,{ 1.9f, 0.34f } ,{ 1.8f, 0.31f } ,{ 1.7f, 0.28f } ,{ 1.6f, 0.25f } ,
            { 1.5f, 0.22f } ,{ 1.4f, 0.19f } ,{ 1.3f, 0.16f } ,{ 1.2f, 0.13f } ,{ 1.1f, 0.10f } 
        };
        /// <summary>テキスト保存用データ（アラビア数字置換用）</summary>
        private static readonly int[] TABLE_TANNI_DATA = new int[]
        {
            1000,100,10
        };
        /// <summary>チェック特定文言登録可能リスト</summary>
        private const int MAX_SPECIFIC_WORD_LIST = 10;
        /// <summary>漢数字変換対象文字テーブル</summary>
        private const string TABLE_KANJI = "〇一二三四五六七八九";
        /// <summary>全角数字変換対象文字テーブル</summary>
        private const string TABLE_SUUJI = "０１２３４５６７８９";
        /// <summary>半角数字変換対象文字テーブル</summary>
        private const string TABLE_SUUJI_HALF = "0123456789";
        /// <summary>全角単位変換対象文字テーブル</summary>
        private const string TABLE_TANNI = "千百十";
        #endregion
        #region プロパティ
        /// <summary>録音開始時間</summary>
        public float RecordingStartTime { get; set; }
        #endregion

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="stereo">ステレオ判定（true:ステレオ / false:モノラル）</param>
        /// <param name="maxCh">最大チャンネル数</param>
        /// <param name="trSetting">文字起こし設定情報</param>
        public TranscribeProc(bool stereo, int maxCh, TranscribeSetting trSetting)
        {
            // Every list and counter starts empty, and _totalTextLength gets one slot per channel.
            // Any ch passed to UpdateAnalysis must therefore be below maxCh, and
            // CalcOperatorPercentage reads slots 0 and 1, so analysis needs at least two slots.
            _latticeUnConvert = new List<LatticeWords>();
            _latticeData = new Dictionary<int, LatticeWords>();
            _ngWord = new OrderedDictionary();
            _requiredWord = new OrderedDictionary();
            _analysis = new InfoAnalysis();
            // The stereo flag is only handed to InfoAnalysis.Init here. GetTranscriptionResult
            // decides between stereo and mono from the index's recording method instead.
            _analysis.Init(stereo);
            // _segment is copied into each word by SetLattice, so all words added between two
            // IncrementSegment calls share one segment number.
            _segment = 0;
            _totalTextLength = new double[maxCh];
            for (int i = 0; i < maxCh; i++)
            {
                _totalTextLength[i] = 0;
            }
            // _transcribeTimes collects start and end events over every UpdateAnalysis call and is
            // never cleared in this class, so the timing metrics always cover the whole call so
            // far.
            _transcribeTimes = new List<TranscribeTimeData>();
            // _aizuchiCount is a running total that is passed by ref to CalcAizuchiCount, which
            // only ever adds to it.
            _aizuchiCount = 0;
            _trSetting = trSetting;

            //補佐クラス
            _convert = new TextConvert();
            _func = new Function();

            // Zero means SetLattice keeps recognizer times as they are, apart from truncating them
            // to hundredths.
            RecordingStartTime = 0;
        }

        /// <summary>
        /// コンストラクタ（変換処理実行用）
        /// </summary>
        public TranscribeProc()
        {
            //補佐クラス
            _convert = new TextConvert();
            // This constructor creates only the helper objects. The lattice lists, dictionaries,
            // analysis object and counters stay null and _trSetting keeps its default, so it only
            // suits calls that touch none of them.
            _func = new Function();
        }

        #region メソッド
        /// <summary>
        /// 受信データ取得処理
        /// </summary>
        /// <param name="index">インデックスファイルJson格納用オブジェクト</param>
        public void GetTranscriptionResult(ref InfoIndex index)
        {
            //インデックスファイルにLatticeデータ設定
            JsonLattice lattice = new JsonLattice();
            // The lattice JSON carries an empty LatticeInfo plus the committed dictionary. Only
            // words already moved in by ApplyLattice appear in it, and anything still pending is
            // left out.
            lattice.Info = new LatticeInfo();
            lattice.LatticeWords = _latticeData;
            index.Lattice = _func.JsonConvertSerialize(lattice, true);
            //インデックスファイルにKeyWordsデータ設定
            if (index.RecordingMethod == TypeRecordingMethod.G711_uLaw_8K_8Bit_Ste ||
                index.RecordingMethod == TypeRecordingMethod.PCM_8K_16Bit_Ste ||
                index.RecordingMethod == TypeRecordingMethod.PCM_16K_16Bit_Ste)//ステレオデータ
            {
                // Stereo recordings get one keyword string per channel. Index 0 collects words
                // stored with Ch 1 and index 1 collects those with Ch 2, because ApplyLattice
                // stores each channel as its index plus one.
                index.Keywords1 = GetKeywords(lattice, 0);
                index.Keywords2 = GetKeywords(lattice, 1);
            }
            else//モノラルデータ
            {
                // A mono recording has one channel, so the same string is copied into both keyword
                // fields and a search on either field finds it.
                index.Keywords1 = GetKeywords(lattice, 0);
                index.Keywords2 = index.Keywords1;
            }

            //音声解析データ設定
            if (_analysis.WordConfidence >= 0)
            {
                // A non-negative average confidence is turned into a score using
                // TABLE_WORD_CONFIDENCE. Each row of that table pairs a score falling from 5.0 to
                // 1.1 with a confidence falling from 0.99 to 0.10. The value -1, which
                // UpdateAnalysis sets when channel 1 had no text, is stored unchanged as the
                // no-data marker.
                index.Analysis.WordConfidence = _func.ConvertWordConfidence(TABLE_WORD_CONFIDENCE, _analysis.WordConfidence, 1f);
            }
            else
            {
                index.Analysis.WordConfidence = _analysis.WordConfidence;
            }
            // The other metrics are copied as they stand, -1 included. They reflect only the
            // UpdateAnalysis calls made before this one.
            index.Analysis.OperatorPercentage = _analysis.OperatorPercentage;
            index.Analysis.SpeakingSpeed = _analysis.SpeakingSpeed;
            index.Analysis.CoveringCount = _analysis.CoveringCount;
            index.Analysis.AizuchiCount = _analysis.AizuchiCount;
            index.Analysis.NGWordsCount = _analysis.NGWordsCount;
            index.Analysis.RequiredWordsCount = _analysis.RequiredWordsCount;
        }

        #region 発話の更新処理
        /// <summary>
        /// 発話回数を更新する
        /// </summary>
        public void IncrementSegment()
        {
            // This only counts. Words added by SetLattice after this call carry the new value in
            // LatticeWords.Segment.
            _segment++;
        }
        #endregion

        #region ラティスの更新処理
        /// <summary>
        /// ラティスを仮登録する
        /// </summary>
        /// <param name="ch">チャネル番号</param>
        /// <param name="start">発話開始時間</param>
        /// <param name="end">発話終了時間</param>
        /// <param name="words">発話単語</param>
        /// <param name="confidence">単語confidence</param>
        public void SetLattice(long ch, float start, float end, string words, float confidence)
        {
            // Adds one recognized word to the pending list. Nothing reaches the committed lattice
            // until ApplyLattice runs.
            LatticeWords latticeData = new LatticeWords();
            latticeData.Ch = ch;
            latticeData.Start = start;
            // Times are offset by RecordingStartTime and then truncated, not rounded, to
            // hundredths. For example, a start of 1.237 with RecordingStartTime 10 becomes 11.23.
            latticeData.Start = (float)(Math.Truncate((latticeData.Start + RecordingStartTime) * 100) / 100);
            latticeData.End = end;
            latticeData.End = (float)(Math.Truncate((latticeData.End + RecordingStartTime) * 100) / 100);
            latticeData.Words = words;
            latticeData.Segment = _segment;
            // A confidence at or above the configured StandardScore marks the word Standard, and
            // anything below marks it Low. Every edit pass later forces Standard onto any chunk it
            // rewrites, whatever its original confidence.
            if (confidence >= VR_RS100.ConfigData.Data.RubyDictation.StandardScore)
            {
                latticeData.Score = (int)TypeLatticeScore.Standard;
            }
            else
            {
                latticeData.Score = (int)TypeLatticeScore.Low;
            }
            _latticeUnConvert.Add(latticeData);
        }

        /// <summary>
        /// ラティスを本登録する
        /// </summary>
        public void ApplyLattice()
        {
            // Commits the pending words. Each non-empty chunk is copied into _latticeData under
            // the next 1-based key, so with 5 words already committed the next one gets key 6, and
            // keys follow arrival order.
            try
            {
                LatticeWords latticeData;
                for (int i = 0; i < _latticeUnConvert.Count; i++)
                {
                    // Chunks emptied by ChangeLattice, or received with no text, are dropped here.
                    // They never reach the saved lattice, the keywords or the transcript.
                    if (_latticeUnConvert[i].Words != null && _latticeUnConvert[i].Words.Length > 0)
                    {
                        latticeData = new LatticeWords();
                        // The channel is stored as index plus one. GetKeywords compares against ch
                        // + 1 and the transcript prints this 1-based value, while the pending list
                        // and the timeline events keep the raw index.
                        latticeData.Ch = _latticeUnConvert[i].Ch + 1;
                        latticeData.Start = _latticeUnConvert[i].Start;
                        latticeData.End = _latticeUnConvert[i].End;
                        latticeData.Words = _latticeUnConvert[i].Words;
                        latticeData.Segment = _latticeUnConvert[i].Segment;
                        latticeData.Score = _latticeUnConvert[i].Score;
                        // Keys are Count + 1 at insertion time. They stay unique because this
                        // class only ever adds to _latticeData and never removes from it.
                        _latticeData.Add(_latticeData.Count + 1, latticeData);
                    }
                }
            }
            catch (Exception err)
            {
                // A failure is logged and stops the copy partway through. Words copied before the
                // failure stay committed.
                Log.WriteLog(string.Format("音声認識処理失敗。テキスト変換失敗。{0}", err.Message), Log.TypeNLog.Error);
            }
            // The pending list is cleared even after a failure. Any words of this batch not yet
            // copied are discarded, and the next batch starts from an empty list.
            _latticeUnConvert.Clear();
        }
        #endregion

        #region 補佐クラス
        /// <summary>
        /// 検索テキスト取得処理
        /// </summary>
        /// <param name="lattice">ラティスオブジェクト</param>
        /// <param name="ch">チャンネル番号</param>
        /// <returns>検索テキスト</returns>
        public string GetKeywords(JsonLattice lattice, long ch)
        {
            StringBuilder text;
            string keyWords;
            try
            {
                // Joins the committed words whose stored 1-based channel equals ch + 1, in the
                // dictionary's enumeration order, with no separator between words.
                text = new StringBuilder();
                foreach (KeyValuePair<int, LatticeWords> latticeData in lattice.LatticeWords)
                {
                    if (ch + 1 == latticeData.Value.Ch)
                    {
                        text.Append(latticeData.Value.Words);
                    }
                }

                // Punctuation is stripped and the text is normalized with Lower_Wide_Katakana.
                // This is the same form UpdateAnalysis uses when it searches for NG and required
                // words.
                keyWords = _convert.CutPunctuation(text.ToString());
                keyWords = _convert.ConvertUnificationWords(keyWords, TextConvert.TypeWordMatchType.Lower_Wide_Katakana);
            }
            catch (Exception err)
            {
                Log.WriteLog(string.Format("音声認識処理失敗。検索テキスト変換失敗。{0}", err.Message), Log.TypeNLog.Error);
                // Any error gives an empty keyword string instead of propagating to the caller.
                keyWords = string.Empty;
            }
            return keyWords;
        }

        /// <summary>
        /// 発話時刻用構造体データ格納処理
        /// </summary>
        /// <param name="ch">Ch番号</param>
        /// <param name="start">開始・終了</param>
        /// <param name="time">発話時刻</param>
        /// <param name="word">発話</param>
        /// <returns>発話時刻データ</returns>
        private TranscribeTimeData AddTranscribeTimeData(long ch, bool start, float time, string word)
        {
            // Builds one timeline event. UpdateAnalysis passes the word only with start events and
            // null with end events, and CalcCoveringCount reads Word only from start events.
            TranscribeTimeData timeData = new TranscribeTimeData();
            timeData.Ch = ch;
            timeData.StartOrEnd = start;
            timeData.Time = time;
            timeData.Word = word;
            return timeData;
        }

        /// <summary>
        /// 受信単語リスト返信処理
        /// </summary>
        /// <returns>受信単語リスト</returns>
        public List<string> GetLatticeWords()
        {
            // Returns the raw pending words in arrival order, punctuation included, as they stand
            // before any commit. Entries can be null if a null word was added.
            List<string> words = new List<string>();
            for (int i = 0; i < _latticeUnConvert.Count; i++)
            {
                words.Add(_latticeUnConvert[i].Words);
            }
            return words;
        }

        /// <summary>
        /// 画面表示用テキスト用受信データリスト返信処理
        /// </summary>
        /// <returns>画面表示用テキスト用受信データリスト</returns>
        public List<LatticeWords> GetDisplayLatticeData()
        {
            // Builds display copies of the pending words without changing the originals, so later
            // edit passes and ApplyLattice still see the full text.
            List<LatticeWords> data = new List<LatticeWords>();
            LatticeWords latticeData;
            bool cut;
            for (int i = 0; i < _latticeUnConvert.Count; i++)
            {
                cut = false;
                // Filler removal applies only when the filler list is non-empty and the display
                // setting is on. A chunk is removed only when the whole chunk equals a filler
                // entry, so a filler inside a longer chunk stays.
                if (_trSetting.RemoveFiller != null && _trSetting.RemoveFiller.Length != 0 &&
                    VR_RS100.SettingData.TextDisplayRemoveFiller)
                {
                    for (int j = 0; j < _trSetting.RemoveFiller.Length; j++)
                    {
                        if (_latticeUnConvert[i].Words == _trSetting.RemoveFiller[j])
                        {
                            cut = true;
                            break;
                        }
                    }
                }
                if (!cut)
                {
                    latticeData = new LatticeWords();
                    // Ch keeps the raw channel index here, unlike the 1-based value that
                    // ApplyLattice stores.
                    latticeData.Ch = _latticeUnConvert[i].Ch;
                    latticeData.Start = _latticeUnConvert[i].Start;
                    latticeData.End = _latticeUnConvert[i].End;
                    latticeData.Score = _latticeUnConvert[i].Score;
                    latticeData.Segment = _latticeUnConvert[i].Segment;
                    // When the add-punctuation display setting is off, each word passes through
                    // CutPunctuation before it is shown. The pending chunk itself is not changed.
                    if (VR_RS100.SettingData.TextDisplayAddPunctuation)
                    {
                        latticeData.Words = _latticeUnConvert[i].Words;
                    }
                    else
                    {
                        latticeData.Words = _convert.CutPunctuation(_latticeUnConvert[i].Words);
                    }
                    data.Add(latticeData);
                }
            }
            return data;
        }

        /// <summary>
        /// フィラー・相槌判定処理
        /// </summary>
        /// <param name="text">単語</param>
        /// <param name="list">複数単語からなる相槌一覧データ</param>
        /// <returns>判定結果</returns>
        public bool IsRemoveFillerData(string text, List<string> list)
        {
            // Returns true when text equals a filler entry, a check made only while the display
            // filler setting is on, or when text appears in list. The list is checked whatever
            // that setting is, and a null or empty list is skipped.
            if (_trSetting.RemoveFiller != null && _trSetting.RemoveFiller.Length != 0 &&
                VR_RS100.SettingData.TextDisplayRemoveFiller)
            {
                for (int i = 0; i < _trSetting.RemoveFiller.Length; i++)
                {
                    if (text == _trSetting.RemoveFiller[i])
                    {
                        return true;
                    }
                }
            }
            if (list != null && list.Count > 0 && list.IndexOf(text) >= 0)
            {
                return true;
            }
            return false;
        }

        #region アラビア数字変換処理
        /// <summary>
        /// アラビア数字変換処理(アラビア数字変換設定が「標準」「強制」)
        /// </summary>
        /// <returns>処理結果</returns>
        public bool ArabicConversion()
        {
            //処理結果
            bool ret = false;
            //文言一致判定
            bool cutCheck;
            //アラビア数字判定
            bool adopted = false;
            //変換対象変数
            string trgText;
            //除外ワード
            string exclusion;
            //マスク変数
            string mask;
            //アラビア数字変換後文字列
            string data;
            //変換対象文字列
            char[] trgChars;
            //等しい文字の位置
            int matchPos;
            //テーブル位置
            int tablePos;
            //アラビア数字
            List<int> arabia = new List<int>();
            //単位付き日本語数字値
            long num, tanniNum;
            //漢数字最大登録数
            int wordVal;
            //置換開始位置
            int changeStart;

            //初期化
            matchPos = -1;
            // wordVal counts the characters of the number being built. tanniNum holds its value
            // once a unit (千, 百 or 十) has been seen, and arabia holds bare digits not yet folded
            // into tanniNum. changeStart is where the next number begins in the stripped text, as
            // ChangeLattice sees it after earlier replacements have changed the lengths.
            tablePos = 0;
            num = 0;
            tanniNum = 0;
            changeStart = 0;
            wordVal = 0;

            //ストップウォッチ
            Stopwatch sw = null;
            try
            {
                //アラビア数字変換設定確認
                if (_trSetting.ArabicType == TypeArabicNumeralConversion.Off)
                {
                    // With conversion set to Off, the pending words are left untouched and the
                    // method returns false.
                    return ret;
                }

                //ストップウォッチ スタート
                sw = new Stopwatch();
                sw.Start();

                //受信したテキストを１つにする
                StringBuilder text = new StringBuilder();
                // All pending chunks are joined so that a number split across chunks is read as
                // one number. ChangeLattice later maps the positions found here back onto the
                // individual chunks.
                for (int i = 0; i < _latticeUnConvert.Count; i++)
                {
                    text.Append(_latticeUnConvert[i].Words);
                }
                //半角→全角、半角カナ→全角カナ、小文字→大文字、句読点除外処理
                trgText = _convert.ConvertUnificationWords(text.ToString(), TextConvert.TypeWordMatchType.Lower_Wide);
                trgText = _convert.CutPunctuation(trgText);

                //マスク
                mask = string.Empty.PadLeft(trgText.Length, ' ');

                //除外ワード処理
                if (_trSetting.ArabicType == TypeArabicNumeralConversion.Standard &&
                    _trSetting.ArabiaExclusion != null)
                {
                    // Only in Standard mode, every non-overlapping occurrence of each exclusion
                    // word is copied into a space-filled mask of the same length. Masked
                    // characters are never read as digits or units, so a number inside an excluded
                    // word is left as kanji. Force mode ignores the exclusion list.
                    for (int i = 0; i < _trSetting.ArabiaExclusion.Length; i++)
                    {
                        exclusion = _trSetting.ArabiaExclusion[i];
                        matchPos = 0;
                        while ((matchPos = trgText.IndexOf(exclusion, matchPos)) >= 0)
                        {
                            trgChars = mask.ToCharArray();
                            exclusion.CopyTo(0, trgChars, matchPos, exclusion.Length);
                            mask = new string(trgChars);
                            matchPos += exclusion.Length;
                        }
                    }
                }

                //置換ループ
                for (int i = 0; i < trgText.Length; i++)
                {
                    //スルーフラグ
                    cutCheck = true;
                    // cutCheck true means the number ends at this character and is flushed further
                    // down. adopted true lets that flush replace the kanji even in Standard mode.
                    adopted = false;
                    //アラビア数字判定フラグ初期化条件
                    if (wordVal == 0)
                    {
                        // The digit buffer and unit value are reset only when no number is in
                        // progress. This is how one number spans several loop iterations.
                        arabia.Clear();
                        tablePos = 0;
                        num = 0;
                        tanniNum = 0;
                    }
                    //置換対象文字
                    if (mask[i] != ' ')//スルー文言条件
                    {
                        // A masked character counts as adopted and falls through to the flush. A
                        // number pending just before an excluded word is therefore converted at
                        // that point.
                        adopted = true;
                    }
                    else if (ArabicCheck(trgText[i], ref arabia))//テーブル条件
                    {
                        // A second bare digit after a unit ends the previous number. Tracing 十二三:
                        // 十 gives tanniNum 10, then 二 and 三 leave arabia as [2,3]. So 12 plus a
                        // space replaces two characters, changeStart grows by 3, and 三 starts a
                        // new number with wordVal 1.
                        if (tanniNum > 0 && arabia.Count > 1)
                        {
                            tanniNum += arabia[0];
                            // The trailing space keeps the flushed value apart from the digits
                            // that follow it. The space is counted in changeStart like the digits
                            // are.
                            data = SetArabicStringData(tanniNum.ToString()) + " ";
                            ret = ChangeLattice(changeStart, wordVal, data);
                            //前チャンクの文言位置＋単語放置文字数を加算する
                            changeStart += data.Length;
                            arabia.RemoveAt(0);
                            tanniNum = 0;
                            wordVal = 0;
                        }
                        //漢数字カウント
                        wordVal++;
                        //最後の単語以外の場合
                        if (i != trgText.Length - 1)
                        {
                            //置換を保留
                            cutCheck = false;
                        }
                        // Digits count as adopted. Except on the last character of the text, where
                        // the number is flushed at once, the flush is held until a character that
                        // is not part of the number arrives.
                        adopted = true;
                    }
                    else if (mask[i] == ' ')//単位条件
                    {
                        //単位位置確認
                        tablePos = TABLE_TANNI.IndexOf(trgText[i]);
                        //単位位置確認条件
                        if (tablePos >= 0)
                        {
                            // The unit's multiplier comes from TABLE_TANNI_DATA at the same index
                            // as in TABLE_TANNI, so 千 is 1000, 百 is 100 and 十 is 10.
                            if (tanniNum == 0)
                            {
                                if (arabia.Count == 0)
                                {
                                    // A unit with no digit before it starts the number at the
                                    // unit's own value, so 百 alone is 100.
                                    wordVal++;
                                    tanniNum = TABLE_TANNI_DATA[tablePos];
                                }
                                else if (arabia.Count == 1 && arabia[0] == 1 &&
                                    tablePos == 0)
                                {
                                    // In 一千 the 一 is taken into the unit, and the result is 1000.
                                    wordVal++;
                                    tanniNum = TABLE_TANNI_DATA[tablePos];
                                    arabia.Clear();
                                }
                                else if (arabia.Count == 1 && arabia[0] == 1)
                                {
                                    // A 一 before 百 or 十 is not merged with the unit. For 一百, a 1
                                    // plus a space is flushed for the 一, and then a new number of
                                    // 100 begins that spans only the unit character (wordVal 1).
                                    tanniNum += arabia[0];
                                    data = SetArabicStringData(tanniNum.ToString()) + " ";
                                    ret = ChangeLattice(changeStart, wordVal, data);
                                    //前チャンクの文言位置＋単語放置文字数を加算する
                                    changeStart += data.Length;
                                    arabia.Clear();
                                    tanniNum = TABLE_TANNI_DATA[tablePos];
                                    wordVal = 1;
                                }
                                else if (arabia.Count == 1 && arabia[0] > 1)
                                {
                                    // A single digit above one multiplies the unit, so 三百 gives
                                    // tanniNum 300 and clears the digit buffer.
                                    wordVal++;
                                    tanniNum = arabia[0] * TABLE_TANNI_DATA[tablePos];
                                    arabia.Clear();
                                }
                            }
                            else
                            {
                                // When a value has already been built, the new term num is either
                                // the unit alone or the pending digit times the unit.
                                if (arabia.Count == 0)
                                {
                                    num = TABLE_TANNI_DATA[tablePos];
                                }
                                else
                                {
                                    num = arabia[0] * TABLE_TANNI_DATA[tablePos];
                                }
                                // A term with fewer decimal digits than the running value is added
                                // to it, so 千二百 gives 1000 + 200 = 1200. A term of equal or
                                // greater length, as in 百三百, flushes the 100 and starts a new
                                // number at 300.
                                if (tanniNum.ToString().Length > num.ToString().Length)
                                {
                                    wordVal++;
                                    tanniNum += num;
                                    arabia.Clear();
                                }
                                else
                                {
                                    data = SetArabicStringData(tanniNum.ToString()) + " ";
                                    // Only wordVal minus the pending digits is replaced, because
                                    // those pending digits now belong to the next number. After
                                    // the flush, wordVal becomes the number of digits plus one, to
                                    // cover the unit.
                                    ret = ChangeLattice(changeStart, wordVal - arabia.Count, data);
                                    //前チャンクの文言位置＋単語放置文字数を加算する
                                    changeStart += data.Length;
                                    tanniNum = num;
                                    wordVal = arabia.Count + 1;
                                    arabia.Clear();
                                }
                            }
                            //最後の単語以外の場合
                            if (i != trgText.Length - 1)
                            {
                                //置換を保留
                                cutCheck = false;
                            }
                            // Units count as adopted and, like digits, hold the flush unless this
                            // is the last character.
                            adopted = true;
                        }
                    }
                    // The number ends here. Its digits are built, then the code decides whether to
                    // replace the original characters. changeStart then moves past the number: by
                    // the new length if it was replaced or by the original length if not, plus one
                    // for the current character. For 三個 left unconverted, changeStart goes from 0
                    // to 2.
                    if (cutCheck)
                    {
                        data = null;
                        // A unit-based value absorbs one trailing digit, so 二十三 gives 20 + 3 = 23.
                        // Without a unit the digits are joined as written, so 二〇二 gives 202.
                        if (tanniNum > 0)
                        {
                            if (arabia.Count == 1)
                            {
                                tanniNum += arabia[0];
                                arabia.Clear();
                            }
                            data = SetArabicStringData(tanniNum.ToString());
                        }
                        else if (wordVal > 0)
                        {
                            data = SetArabicStringData(string.Join("", arabia));
                        }
                        if (data != null && data.Length > 0)
                        {
                            // Replacement happens in any of these cases: Force mode; the number
                            // was adopted (it ended on its own digit, unit or masked character);
                            // the character that ended it is listed in ArabiaData; or that
                            // character lies outside U+4E00 to U+9FCF. So in Standard mode 三個
                            // stays kanji unless 個 is listed, while 三つ is converted because つ is
                            // kana.
                            if (_trSetting.ArabicType == TypeArabicNumeralConversion.Force ||
                                adopted ||
                                (_trSetting.ArabiaData != null && _trSetting.ArabiaData.IndexOf(trgText[i]) >= 0) ||
                                trgText[i] < 0x4E00 || 0x9FCF < trgText[i])
                            {
                                // Exactly two bare digits in ascending sequence are read as a pair
                                // and joined with a comma before normalization. For example, 二三
                                // becomes 2,3 and 〇一 becomes 0,1.
                                if (arabia.Count == 2 && arabia[0] >= 0 && arabia[1] >= 0 && arabia[1] - arabia[0] == 1)
                                {
                                    //引数がデータの先頭と２つ目で連続する値の場合
                                    data = SetArabicStringData(string.Join(",", arabia));
                                    ret = ChangeLattice(changeStart, wordVal, data);
                                    //前チャンクの文言位置＋単語放置文字数を加算する
                                    changeStart += data.Length;
                                }
                                else
                                {
                                    ret = ChangeLattice(changeStart, wordVal, data);
                                    //前チャンクの文言位置＋単語放置文字数を加算する
                                    changeStart += data.Length;
                                }
                            }
                            else
                            {
                                //前チャンクの文言位置＋単語放置文字数を加算する
                                changeStart += wordVal;
                            }
                        }
                        //前チャンクの文言位置＋漢数字最大文字数を加算する
                        changeStart++;

                        //初期化処理
                        tanniNum = 0;
                        wordVal = 0;
                    }
                }
                sw.Stop();
            }
            catch (Exception err)
            {
                // Errors are logged and reported as false. Replacements already written into the
                // pending chunks remain.
                Log.WriteLog(string.Format("音声認識処理失敗。アラビア数字変換失敗。{0}", err.Message), Log.TypeNLog.Error);
                ret = false;
            }
            // The result is that of the most recent ChangeLattice call, and false when no
            // replacement was made.
            return ret;
        }

        /// <summary>
        /// アラビア数字マスキング処理(アラビア数字マスキング設定がtrue)
        /// </summary>
        public void ArabicMasking()
        {
            // When enabled, every full-width and half-width digit in each pending chunk becomes a
            // full-width asterisk, one for one, so text lengths and positions do not change.
            // Digits written by ArabicConversion are masked only if it has already run on this
            // batch.
            if (_trSetting.ArabicMasking)
            {
                try
                {
                    char[] zenkan;
                    for (int ch = 0; ch < _latticeUnConvert.Count; ch++)
                    {
                        zenkan = _latticeUnConvert[ch].Words.ToCharArray();
                        for (int i = 0; i < zenkan.Length; i++)
                        {
                            if (TABLE_SUUJI.IndexOf(zenkan[i]) >= 0 ||
                                TABLE_SUUJI_HALF.IndexOf(zenkan[i]) >= 0)
                            {
                                //数字位置のデータを＊に変更する
                                zenkan[i] = '＊';
                            }
                        }
                        // The masked text replaces the chunk's words in place, and the chunk keeps
                        // its times and score.
                        _latticeUnConvert[ch].Words = new string(zenkan);
                    }
                }
                catch (Exception err)
                {
                    Log.WriteLog(string.Format("音声認識処理失敗。アラビア数字マスキング失敗。{0}", err.Message), Log.TypeNLog.Error);
                }
            }
        }

        /// <summary>
        /// アラビア数字変換文字列設定
        /// </summary>
        /// <param name="value">文字列</param>
        /// <returns>アラビア数字変換文字列</returns>
        private string SetArabicStringData(string value)
        {
            // Passes the digits through the same Lower_Wide normalization used on the search text,
            // so inserted numbers follow its width handling.
            return _convert.ConvertUnificationWords(value.ToString(), TextConvert.TypeWordMatchType.Lower_Wide);
        }

        /// <summary>
        /// 文字チェック
        /// </summary>
        /// <param name="word">文字</param>
        /// <param name="arabic">漢数字変換対象</param>
        /// <returns>判定結果</returns>
        private bool ArabicCheck(char word, ref List<int> arabic)
        {
            int pos;

            // For kanji digits the position in TABLE_KANJI equals the digit's value. The same
            // holds for TABLE_SUUJI with full-width digits, and 零 and ○ also count as 0.
            // Half-width digits and units return false and leave the list unchanged.
            pos = TABLE_KANJI.IndexOf(word);
            if (pos >= 0)
            {
                arabic.Add(pos);
                return true;
            }
            pos = TABLE_SUUJI.IndexOf(word);
            if (pos >= 0)
            {
                arabic.Add(pos);
                return true;
            }
            if (word == '零' || word == '○')
            {
                arabic.Add(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// ラティス再生成処理
        /// </summary>
        /// <param name="start">文言位置</param>
        /// <param name="cut">文言削除文字数</param>
        /// <param name="data">置換データ</param>
        /// <returns>処理結果</returns>
        private bool ChangeLattice(int start, int cut, string data)
        {
            //処理結果
            bool ret = false;
            //入力データ数
            int len = 0;
            //前チャンク
            int oldPosCh = -1;
            int addPosCh = -1;
            string oldWords;
            // Replaces cut characters, starting at the stripped-text position start, with data.
            // Positions count every character except 、 and 。 across all pending chunks. Removal
            // may run on into the chunks that follow, and data is always inserted into the chunk
            // where the number began.
            for (int i = 0; i < _latticeUnConvert.Count; i++)
            {
                // oldWords is used only for its length, to skip whole chunks that end before
                // start. Its stripped length has to match the per-character skipping of 、 and 。
                // below for the counts to line up.
                oldWords = _convert.CutPunctuation(_latticeUnConvert[i].Words);

                // Chunks after the starting one lose characters from their front until cut reaches
                // zero. Punctuation met on the way is deleted without being counted.
                if (oldPosCh >= 0)//処理対象がチャンク後のデータの場合
                {
                    while (_latticeUnConvert[i].Words.Length > 0)
                    {
                        if (_latticeUnConvert[i].Words[0] == '、' || _latticeUnConvert[i].Words[0] == '。')
                        {
                            //句読点を削除
                            _latticeUnConvert[i].Words = _latticeUnConvert[i].Words.Remove(0, 1);
                            continue;
                        }
                        //文言から１文字づつ削除
                        cut--;
                        //文言を削除
                        _latticeUnConvert[i].Words = _latticeUnConvert[i].Words.Remove(0, 1);
                        //指定文言が削除しきったかどうか
                        if (cut == 0)
                        {
                            break;
                        }
                    }
                    // If the chunk was used up before cut reached zero, its end time moves to the
                    // starting chunk, so the inserted number spans the whole range. The emptied
                    // chunk stays in the list, and ApplyLattice drops it later.
                    if (cut != 0)
                    {
                        _latticeUnConvert[oldPosCh].End = _latticeUnConvert[i].End;
                    }
                    // Any chunk touched here is marked Standard, whatever its recognizer
                    // confidence was.
                    _latticeUnConvert[i].Score = (int)TypeLatticeScore.Standard;
                }
                else if (start < len + oldWords.Length)//処理対象がチャンク内の場合
                {
                    oldPosCh = i;
                    for (int j = 0; j < _latticeUnConvert[i].Words.Length; j++)
                    {
                        if (_latticeUnConvert[i].Words[j] == '、' || _latticeUnConvert[i].Words[j] == '。')
                        {
                            //句読点は数えない
                            continue;
                        }
                        // The running count is compared before it is incremented, so addPosCh
                        // becomes the raw index of the character at position start. Example:
                        // earlier chunks hold 2 characters and this chunk is 、三十. Then start 3
                        // gives addPosCh 2, which is 十.
                        if (start == len)
                        {
                            addPosCh = j;
                            break;
                        }
                        len++;
                    }

                    // If start was not reached, the loop stops without changing anything, and the
                    // method returns false.
                    if (addPosCh < 0)
                    {
                        break;
                    }

                    // Removal in the starting chunk begins at addPosCh. Punctuation inside the
                    // number's span is deleted but not counted toward cut.
                    while (addPosCh < _latticeUnConvert[i].Words.Length)
                    {
                        if (_latticeUnConvert[i].Words[addPosCh] == '、' || _latticeUnConvert[i].Words[addPosCh] == '。')
                        {
                            //句読点を削除
                            _latticeUnConvert[i].Words = _latticeUnConvert[i].Words.Remove(addPosCh, 1);
                            continue;
                        }
                        //文言から１文字づつ削除
                        cut--;
                        //文言を削除
                        _latticeUnConvert[i].Words = _latticeUnConvert[i].Words.Remove(addPosCh, 1);
                        //指定文言が削除しきったかどうか
                        if (cut == 0)
                        {
                            break;
                        }
                    }
                    _latticeUnConvert[i].Score = (int)TypeLatticeScore.Standard;
                }
                else
                {
                    // A chunk that lies wholly before start only adds its stripped length to the
                    // running count.
                    len += oldWords.Length;
                }
                if (cut == 0)
                {
                    break;
                }
            }
            // data is inserted after all removals, at the raw index found in the starting chunk.
            // That index is still valid because the removals began at it and never touched earlier
            // characters.
            if (oldPosCh >= 0 && addPosCh >= 0)
            {
                //指定文言の位置に置換データを入力
                _latticeUnConvert[oldPosCh].Words = _latticeUnConvert[oldPosCh].Words.Insert(addPosCh, data);
                _latticeUnConvert[oldPosCh].Score = (int)TypeLatticeScore.Standard;
                ret = true;
            }
            return ret;
        }

        /// <summary>
        /// ラティス再生成処理
        /// </summary>
        /// <param name="listReplaces">ラティス置換リスト</param>
        public void ChangeLattice(Dictionary<int, WordReplaceLatticeData> listReplaces)
        {
            //現在位置
            int pos = 0;
            //縮む数
            int shrink = 0;
            //チャンク
            for (int ch = 0; ch < _latticeUnConvert.Count; ch++)
            {
                //指定文言の最初の位置検索
                int i = 0;
                // pos counts the characters of the original pending text, with 、 and 。 left out,
                // which matches the positions WordReplace found. Punctuation is stepped over
                // without counting, so punctuation inside a matched span survives.
                while (i < _latticeUnConvert[ch].Words.Length)
                {
                    if (_latticeUnConvert[ch].Words[i] == '、' || _latticeUnConvert[ch].Words[i] == '。')
                    {
                        //句読点は数えない
                        i++;
                        continue;
                    }
                    // A match starting here inserts its replacement before the matched characters,
                    // and then Len counted characters are removed, continuing into later chunks if
                    // needed. A new match is ignored while an earlier one is still being removed.
                    // Example: chunks こんに and ちは with a 5-character match at 0 replaced by X give
                    // X and an empty chunk.
                    if (listReplaces.ContainsKey(pos) && shrink == 0)
                    {
                        //指定文言が一致
                        shrink = listReplaces[pos].Len;
                        //文言一致個所に置換文言を挿入する
                        _latticeUnConvert[ch].Words = _latticeUnConvert[ch].Words.Insert(i, listReplaces[pos].Word);
                        // The inserted characters are skipped without advancing pos, so they are
                        // neither matched nor removed.
                        i += listReplaces[pos].Word.Length;
                        _latticeUnConvert[ch].Score = (int)TypeLatticeScore.Standard;
                    }
                    if (shrink > 0)
                    {
                        //文言一致個所の単語を１つ削除する
                        _latticeUnConvert[ch].Words = _latticeUnConvert[ch].Words.Remove(i, 1);
                        shrink--;
                        _latticeUnConvert[ch].Score = (int)TypeLatticeScore.Standard;
                    }
                    else
                    {
                        i++;
                    }
                    // pos advances once per counted character, whether that character was kept or
                    // removed.
                    pos++;
                }
            }

            //不要になったチャンクを時間連結し直す
            for (int i = 0; i < _latticeUnConvert.Count - 1; i++)
            {
                // A chunk left empty, or holding only 、 or 。, is folded into the chunk before it.
                // Any punctuation is appended, and the earlier chunk takes over its end time, so
                // the previous chunk's time span grows over the removed text. The first chunk is
                // never folded, even when it is empty.
                if (_latticeUnConvert[i + 1].Words == null || _latticeUnConvert[i + 1].Words.Length == 0)
                {
                    //前のチャンクに終了時刻を引き継ぐ
                    _latticeUnConvert[i].End = _latticeUnConvert[i + 1].End;
                    _latticeUnConvert.RemoveAt(i + 1);
                }
                else if (_latticeUnConvert[i + 1].Words == "、")
                {
                    _latticeUnConvert[i].Words += "、";
                    _latticeUnConvert[i].End = _latticeUnConvert[i + 1].End;
                    _latticeUnConvert.RemoveAt(i + 1);
                }
                else if (_latticeUnConvert[i + 1].Words == "。")
                {
                    _latticeUnConvert[i].Words += "。";
                    _latticeUnConvert[i].End = _latticeUnConvert[i + 1].End;
                    _latticeUnConvert.RemoveAt(i + 1);
                }
            }
        }

        /// <summary>
        /// 単語一括置換処理
        /// </summary>
        /// <param name="matchType">文字一致タイプ</param>
        /// <returns>処理結果</returns>
        public bool WordReplace(TextConvert.TypeWordMatchType matchType)
        {
            //処理結果
            bool ret = false;

            try
            {
                // Each row of WordReplace holds the replacement in column 0 and the words to find
                // in columns 1 onward. A row is read only up to its first null or empty cell, and
                // an empty table returns false.
                if (_trSetting.WordReplace == null || _trSetting.WordReplace.GetLength(0) == 0)
                {
                    return false;
                }

                //受信したテキストを１つにする
                StringBuilder text = new StringBuilder();
                // Chunks are joined and punctuation is removed before normalization. ChangeLattice
                // applies the positions found here to the raw chunks by counting the same
                // punctuation-free characters, so the matchType normalization has to keep one
                // character per character for positions to line up.
                for (int i = 0; i < _latticeUnConvert.Count; i++)
                {
                    text.Append(_latticeUnConvert[i].Words);
                }
                string trgText;
                //句読点除外処理
                trgText = _convert.CutPunctuation(text.ToString());
                //変換
                trgText = _convert.ConvertUnificationWords(trgText, matchType);

                //マスク
                string mask = string.Empty.PadLeft(trgText.Length, ' ');

                //ラティス置換リスト
                Dictionary<int, WordReplaceLatticeData> listReplaces = new Dictionary<int, WordReplaceLatticeData>();
                //ラティス置換リスト要素
                WordReplaceLatticeData latticeReplace;

                string wordOld;
                //マスク変数
                char[] wordMask;
                //見つかった位置
                int hitPos;
                for (int i = 0; i < _trSetting.WordReplace.GetLength(0); i++)
                {
                    for (int j = 1; j < _trSetting.WordReplace.GetLength(1); j++)
                    {
                        wordOld = _trSetting.WordReplace[i, j];
                        if (wordOld == null || wordOld.Length == 0)
                        {
                            break;
                        }
                        hitPos = 0;
                        // Each non-overlapping occurrence of a variant is considered. It is used
                        // only if none of its characters are already claimed in the mask, so
                        // earlier rows and earlier variants win. For example, with rows (A, abc)
                        // and then (B, bc), the bc inside abc is left alone.
                        while ((hitPos = trgText.IndexOf(wordOld, hitPos)) >= 0)
                        {
                            if (mask.Substring(hitPos, wordOld.Length) == string.Empty.PadLeft(wordOld.Length, ' '))
                            {
                                //置換する文言が見つかった場合データをラティス置換リストに入力
                                latticeReplace = new WordReplaceLatticeData();
                                latticeReplace.Len = wordOld.Length;
                                latticeReplace.Word = _trSetting.WordReplace[i, 0];
                                if (!listReplaces.ContainsKey(hitPos))
                                {
                                    listReplaces.Add(hitPos, latticeReplace);
                                }

                                // The matched characters are written into the mask so that later
                                // searches skip them.
                                wordMask = mask.ToCharArray();
                                wordOld.CopyTo(0, wordMask, hitPos, wordOld.Length);
                                mask = new string(wordMask);
                            }
                            hitPos += wordOld.Length;
                        }
                    }
                }
                // All collected replacements are applied in one pass over the chunks, ordered by
                // position.
                ChangeLattice(listReplaces);
            }
            catch (Exception err)
            {
                Log.WriteLog(string.Format("音声認識処理失敗。単語一括置換失敗。{0}", err.Message), Log.TypeNLog.Error);
                ret = false;
            }
            return ret;
        }
        #endregion
        #region 音声解析
        /// <summary>
        /// 音声解析用生データ取得処理
        /// </summary>
        /// <param name="ch">Ch番号</param>
        /// <param name="confidence">単語の信頼度</param>
        /// <param name="final">最後の音声解析用判定</param>
        public void UpdateAnalysis(long ch, float confidence, bool final)
        {
            //発話の受信データを纏める
            StringBuilder text = new StringBuilder();
            string trgText;
            float start;
            //何文字入力されたか
            string words = null;
            //現在位置
            int pos;
            //発話時刻挿入開始位置
            int timePos;
            //発話時刻入力判定
            bool check;
            //NGワード一覧格納用リスト
            List<string> gotNGWord = null;
            //必須ワード一覧格納用リスト
            List<string> gotRequiredWord = null;

            // start ends up as the start time of the first non-empty pending chunk. It stays -1
            // when every chunk is empty, and in that case the timeline gets nothing from this
            // batch.
            start = -1;
            try
            {
                for (int i = 0; i < _latticeUnConvert.Count; i++)
                {
                    if (_latticeUnConvert[i].Words != null && _latticeUnConvert[i].Words.Length > 0)
                    {
                        text.Append(_latticeUnConvert[i].Words);
                        if (start < 0)
                        {
                            start = _latticeUnConvert[i].Start;
                        }
                    }
                }
                words = text.ToString();

                // The first batch seeds the timeline with two events per non-empty chunk, in chunk
                // order: a start event carrying the word and an end event.
                if (_transcribeTimes.Count == 0)
                {
                    for (int i = 0; i < _latticeUnConvert.Count; i++)
                    {
                        if (_latticeUnConvert[i].Words != null && _latticeUnConvert[i].Words.Length > 0)
                        {
                            _transcribeTimes.Add(AddTranscribeTimeData(_latticeUnConvert[i].Ch, true, _latticeUnConvert[i].Start, _latticeUnConvert[i].Words));
                            _transcribeTimes.Add(AddTranscribeTimeData(_latticeUnConvert[i].Ch, false, _latticeUnConvert[i].End, null));
                        }
                    }
                }
                else if (start >= 0)
                {
                    // Later batches first find the first event later than the batch start. Each
                    // chunk's start and end events are then inserted before the first later event
                    // from that point on, or appended. Example: events at 0 and 5 plus a chunk
                    // from 3 to 4 give 0, 3, 4, 5. Ties go after existing events.
                    timePos = 0;
                    for (; timePos < _transcribeTimes.Count; timePos++)
                    {
                        if (_transcribeTimes[timePos].Time > start)
                        {
                            break;
                        }
                    }
                    for (int i = 0; i < _latticeUnConvert.Count; i++)
                    {
                        if (_latticeUnConvert[i].Words != null && _latticeUnConvert[i].Words.Length > 0)
                        {
                            check = false;
                            for (int j = timePos; j < _transcribeTimes.Count; j++)
                            {
                                if (_latticeUnConvert[i].Start < _transcribeTimes[j].Time)
                                {
                                    _transcribeTimes.Insert(j, AddTranscribeTimeData(_latticeUnConvert[i].Ch, true, _latticeUnConvert[i].Start, _latticeUnConvert[i].Words));
                                    check = true;
                                    break;
                                }
                            }
                            if (!check)
                            {
                                _transcribeTimes.Add(AddTranscribeTimeData(_latticeUnConvert[i].Ch, true, _latticeUnConvert[i].Start, _latticeUnConvert[i].Words));
                            }

                            check = false;
                            for (int j = timePos; j < _transcribeTimes.Count; j++)
                            {
                                if (_latticeUnConvert[i].End < _transcribeTimes[j].Time)
                                {
                                    _transcribeTimes.Insert(j, AddTranscribeTimeData(_latticeUnConvert[i].Ch, false, _latticeUnConvert[i].End, null));
                                    check = true;
                                    break;
                                }
                            }
                            if (!check)
                            {
                                _transcribeTimes.Add(AddTranscribeTimeData(_latticeUnConvert[i].Ch, false, _latticeUnConvert[i].End, null));
                            }
                        }
                    }
                }

                //句読点を除去
                trgText = _convert.CutPunctuation(words);
                //文言変換（大文字/全角/大文字）
                trgText = _convert.ConvertUnificationWords(trgText, TextConvert.TypeWordMatchType.Lower_Wide);
                //受信文言+カタカナ変換
                _totalTextLength[ch] += _convert.ConvertKatakana(trgText).Length;
                // This channel's character total has already grown by the batch length after
                // punctuation removal, Lower_Wide normalization and katakana conversion. The
                // metrics below are recomputed only on channel-1 calls, so a channel-0 batch shows
                // up at the next channel-1 call.
                if (ch == 1)
                {
                    if (final)
                    {
                        // The final call replaces the average with the given confidence instead of
                        // blending it in.
                        _analysis.WordConfidence = confidence;
                    }
                    else
                    {
                        // Calls that are not final blend the new confidence into the average with
                        // CalcWordConfidence.
                        _analysis.WordConfidence = CalcWordConfidence(_analysis.WordConfidence, confidence);
                    }
                    _analysis.OperatorPercentage = CalcOperatorPercentage(_totalTextLength);
                    if (_transcribeTimes.Count > 0)
                    {
                        // Speaking speed uses only channel 1's character total, measured against
                        // channel 1's timed speech.
                        _analysis.SpeakingSpeed = CalcSpeakingSpeed(_transcribeTimes, _totalTextLength[1]);
                    }
                    if (_transcribeTimes.Count > 0)
                    {
                        _analysis.CoveringCount = CalcCoveringCount(_transcribeTimes, _trSetting.RemoveFiller);
                    }
                    // Backchannels are counted only when the timeline has events, a filler list is
                    // set and this batch has text. The time of the last event serves as the call
                    // length in seconds.
                    if (_transcribeTimes != null && _transcribeTimes.Count > 0 &&
                        _trSetting.RemoveFiller != null && _trSetting.RemoveFiller.Length != 0 &&
                        words != null && words.Length > 0)
                    {
                        _analysis.AizuchiCount = CalcAizuchiCount(ref _aizuchiCount, _latticeUnConvert, _transcribeTimes[_transcribeTimes.Count - 1].Time, _trSetting.RemoveFiller);
                    }
                }
                if (words != null && words.Length > 0)
                {
                    // NG words are searched on both channels, so _ngWord tallies hits from either
                    // side. Only channel 1's hits are added to NGWordsCount.
                    long Count = CheckSpecificWord(_trSetting.CheckNGWord, _trSetting.NGWord, _convert.ConvertUnificationWords(words, TextConvert.TypeWordMatchType.Lower_Wide_Katakana), ref _ngWord);
                    if (ch == 1)
                    {
                        _analysis.NGWordsCount += Count;
                    }
                }
                if (_ngWord.Count > 0)
                {
                    gotNGWord = new List<string>();
                    // Builds label(count) strings for the last ten labels in the dictionary.
                    // CheckSpecificWord re-adds a label on every hit, so these are the ten most
                    // recently hit labels.
                    pos = _ngWord.Count;
                    foreach (System.Collections.DictionaryEntry item in _ngWord)
                    {
                        if (pos <= MAX_SPECIFIC_WORD_LIST)
                        {
                            gotNGWord.Add(string.Format("{0}({1})", item.Key.ToString(), item.Value));
                        }
                        pos--;
                    }
                }

                if (words != null && words.Length > 0)
                {
                    // Required words follow the same rule: both channels are tallied in
                    // _requiredWord, and only channel 1's hits are added to the count.
                    long Count = CheckSpecificWord(_trSetting.CheckRequiredWord, _trSetting.RequiredWord, _convert.ConvertUnificationWords(words, TextConvert.TypeWordMatchType.Lower_Wide_Katakana), ref _requiredWord);
                    if (ch == 1)
                    {
                        _analysis.RequiredWordsCount += Count;
                    }
                }
                if (_requiredWord.Count > 0)
                {
                    gotRequiredWord = new List<string>();
                    // This list also keeps the last ten labels, which are the ten most recently
                    // hit.
                    pos = _requiredWord.Count;
                    foreach (System.Collections.DictionaryEntry item in _requiredWord)
                    {
                        if (pos <= MAX_SPECIFIC_WORD_LIST)
                        {
                            gotRequiredWord.Add(string.Format("{0}({1})", item.Key.ToString(), item.Value));
                        }
                        pos--;
                    }
                }

                // At the final channel-1 call, if channel 1 had no text, every metric is set to
                // -1, and GetTranscriptionResult passes that on as no data. Otherwise any metric
                // still negative is raised to 0, while WordConfidence keeps its value.
                if (final && ch == 1)
                {
                    if (_totalTextLength[ch] == 0)
                    {
                        _analysis.WordConfidence = -1;
                        _analysis.OperatorPercentage = -1;
                        _analysis.SpeakingSpeed = -1;
                        _analysis.CoveringCount = -1;
                        _analysis.AizuchiCount = -1;
                        _analysis.NGWordsCount = -1;
                        _analysis.RequiredWordsCount = -1;
                    }
                    else
                    {
                        if (_analysis.OperatorPercentage < 0)
                        {
                            _analysis.OperatorPercentage = 0;
                        }
                        if (_analysis.SpeakingSpeed < 0)
                        {
                            _analysis.SpeakingSpeed = 0;
                        }
                        if (_analysis.CoveringCount < 0)
                        {
                            _analysis.CoveringCount = 0;
                        }
                        if (_analysis.AizuchiCount < 0)
                        {
                            _analysis.AizuchiCount = 0;
                        }
                        if (_analysis.NGWordsCount < 0)
                        {
                            _analysis.NGWordsCount = 0;
                        }
                        if (_analysis.RequiredWordsCount < 0)
                        {
                            _analysis.RequiredWordsCount = 0;
                        }
                    }
                }
            }
            catch (Exception err)
            {
                // Errors are only logged. Metrics and timeline events updated before the failure
                // are kept.
                Log.WriteLog(string.Format("音声認識処理失敗。解析失敗。{0}", err.Message), Log.TypeNLog.Error);
            }
        }
        #region 平均信頼度取得処理
        /// <summary>
        /// 平均信頼度取得処理
        /// </summary>
        /// <param name="nowValue">現在の平均信頼度</param>
        /// <param name="addValue">受信文言の信頼度</param>
        /// <returns>平均信頼度</returns>
        private float CalcWordConfidence(float nowValue, float addValue)
        {
            float ret;
            // A negative current average means there is no value yet, so the new value is taken as
            // is. Otherwise the two are averaged, giving each new value half the weight: 0.8 then
            // 0.6 gives 0.7, and a further 0.9 gives 0.8.
            if (_analysis.WordConfidence < 0)
            {
                ret = addValue;
            }
            else
            {
                ret = (nowValue + addValue) / 2.0f;
            }
            return ret;
        }
        #endregion

        #region オペレーター発話率取得処理
        /// <summary>
        /// オペレーター発話率取得処理
        /// </summary>
        /// <param name="totalTextLen">総発話文字数</param>
        /// <returns>オペレーター発話率</returns>
        private float CalcOperatorPercentage(double[] totalTextLen)
        {
            float ret;
            // Returns channel 1's share of the two-channel character total, in percent. For
            // example, 100 characters on channel 1 and 300 on channel 0 give 25. The result is -1
            // when neither channel has text.
            if (totalTextLen[0] + totalTextLen[1] > 0)
            {
                ret = (float)(totalTextLen[1] / (totalTextLen[1] + totalTextLen[0]) * 100);
            }
            else
            {
                ret = -1;
            }
            return ret;
        }
        #endregion

        #region 話速取得処理
        /// <summary>
        /// 話速取得処理
        /// </summary>
        /// <param name="timeDatas">発話文言時刻リスト</param>
        /// <param name="operatorTextLen">受信文言</param>
        /// <returns>話速</returns>
        private float CalcSpeakingSpeed(List<TranscribeTimeData> timeDatas, double operatorTextLen)
        {
            float start, end, total, ret;
            start = end = -1;
            total = 0;
            // Sums channel 1's speaking time. A channel-1 start event opens an interval and its
            // end event closes it. An event from the other channel while an interval is open
            // closes it early at that event's time. So a channel-1 start at 10 s followed by a
            // channel-0 start at 12 s adds 2 s, and the later channel-1 end adds nothing.
            for (int i = 0; i < timeDatas.Count; i++)
            {
                if (timeDatas[i].Ch == 1)
                {
                    if (timeDatas[i].StartOrEnd)
                    {
                        start = timeDatas[i].Time;
                    }
                    else
                    {
                        end = timeDatas[i].Time;
                        if (start >= 0 && end >= 0)
                        {
                            total += (end - start);
                        }
                        // Both markers are reset after every channel-1 end event. An end with no
                        // open start adds nothing.
                        start = end = -1;
                    }
                }
                else
                {
                    if (start >= 0)
                    {
                        end = timeDatas[i].Time;
                        if (start >= 0 && end >= 0)
                        {
                            total += (end - start);
                        }
                        start = end = -1;
                    }
                }
            }

            // Converts to characters per minute over the summed time, so 150 characters over 60 s
            // give 150. Less than 1 s of speech or fewer than one character gives -1.
            if (total >= 1 && operatorTextLen >= 1)
            {
                ret = (float)(operatorTextLen * 60 / total);
            }
            else
            {
                ret = -1;
            }
            return ret;
        }
        #endregion

        #region かぶり回数取得処理
        /// <summary>
        /// かぶり回数取得処理
        /// </summary>
        /// <param name="timeDatas">発話文言時刻リスト</param>
        /// <param name="removeFiller">フィラー一覧</param>
        /// <returns>かぶり回数</returns>
        private float CalcCoveringCount(List<TranscribeTimeData> timeDatas, string[] removeFiller)
        {
            float ret, coverCount, per;
            float recordedTime = -1;
            bool gotOperatorRelated = false;
            StringBuilder sb = new StringBuilder();
            string word;
            coverCount = 0;
            // Collects channel-1 words that start while the other channel is speaking, meaning
            // between that channel's start and end events. When the other channel ends, the
            // collected text counts as an overlap unless, with punctuation removed, it equals a
            // filler entry exactly.
            for (int i = 0; i < timeDatas.Count; i++)
            {
                if (timeDatas[i].Ch == 1)
                {
                    if (timeDatas[i].StartOrEnd)
                    {
                        if (gotOperatorRelated)
                        {
                            sb.Append(timeDatas[i].Word);
                        }
                    }
                    else
                    {
                        continue;
                    }
                }
                else
                {
                    if (timeDatas[i].StartOrEnd)
                    {
                        //相手が単語を発した場合、その単語の後のオペレーター発話に対して処理なすようにする
                        gotOperatorRelated = true;
                    }
                    else
                    {
                        gotOperatorRelated = false;
                        if (sb.Length > 0)
                        {
                            word = _convert.CutPunctuation(sb.ToString());
                            for (int j = 0; removeFiller != null && j < removeFiller.Length; j++)
                            {
                                if (word == removeFiller[j])
                                {
                                    sb.Clear();
                                    break;
                                }
                            }
                            if (sb.Length > 0)
                            {
                                // The first overlap only records its time. A later overlap is
                                // counted when it ends less than 1 s after the one recorded before
                                // it. Overlaps ending at 30.0, 30.6 and 45.0 therefore count one.
                                if (recordedTime >= 0)
                                {
                                    if (timeDatas[i].Time - recordedTime < 1)
                                    {
                                        coverCount++;
                                    }
                                }
                                recordedTime = timeDatas[i].Time;
                                sb.Clear();
                            }
                        }
                    }
                }
            }
            // The count is scaled to a per-minute rate by 60 divided by the last event time,
            // capped at 1. Calls under a minute report the raw count, and 3 overlaps over 120 s
            // give 1.5.
            if (coverCount >= 1 &&
                timeDatas.Count > 0 && timeDatas[timeDatas.Count - 1].Time >= 1)
            {
                per = (60 / timeDatas[timeDatas.Count - 1].Time);
                if (per >= 1)
                {
                    per = 1;
                }
                ret = coverCount * per;
            }
            else
            {
                ret = 0;
            }
            return ret;
        }
        #endregion

        #region 相槌回数取得処理
        /// <summary>
        /// 相槌回数取得処理
        /// </summary>
        /// <param name="aizuchiCount">相槌回数</param>
        /// <param name="latticeWords">相槌入力数</param>
        /// <param name="minute">データ時間(分)</param>
        /// <param name="removeFiller">フィラー一覧</param>
        /// <returns>相槌回数</returns>
        private float CalcAizuchiCount(ref int aizuchiCount, List<LatticeWords> latticeWords, float minute, string[] removeFiller)
        {
            float ret;
            if (removeFiller != null && removeFiller.Length != 0)
            {
                // Adds to the running total each pending chunk that equals a filler entry exactly.
                // A filler listed twice counts its matches twice. The total is never reset, so
                // each batch adds on top of the earlier ones.
                for (int i = 0; i < removeFiller.Length; i++)
                {
                    for (int j = 0; j < latticeWords.Count; j++)
                    {
                        if (removeFiller[i] == latticeWords[j].Words)
                        {
                            aizuchiCount++;
                        }
                    }
                }
            }

            // minute receives the last event's time in seconds. The total is scaled by 60 divided
            // by that time, capped at 1, so 8 backchannels over 240 s give 2. A call shorter than
            // 1 s gives 0.
            if (aizuchiCount > 0 && minute >= 1)
            {
                minute = 60 / minute;
                if (minute >= 1)
                {
                    minute = 1;
                }
                ret = aizuchiCount * minute;
            }
            else
            {
                ret = 0;
            }

            return ret;
        }
        #endregion

        #region 特定文言チェック処理
        /// <summary>
        /// 特定文言チェック処理
        /// </summary>
        /// <param name="checkword">チェックする文言データ</param>
        /// <param name="word">代置文言</param>
        /// <param name="words">文字出力データ</param>
        /// <param name="dict">文言格納用データ</param>
        private long CheckSpecificWord(string[] checkword, string[] word, string words, ref OrderedDictionary dict)
        {
            long Count = 0;
            // checkword holds the strings to search for, and word holds the label counted for
            // each, paired by index. Null arrays or arrays of unequal length give 0 and record
            // nothing.
            if (checkword == null || checkword.Length == 0 ||
                word == null || checkword.Length != word.Length)
            {
                return Count;
            }

            int pos, num;
            for (int i = 0; i < checkword.Length; i++)
            {
                pos = 0;
                // Counts non-overlapping occurrences of each search string, so aa in aaa is found
                // once.
                while ((pos = words.IndexOf(checkword[i], pos)) >= 0)
                {
                    Count++;
                    pos += checkword[i].Length;
                    // A hit removes the label and re-adds it with its count plus one. This moves
                    // it to the end of the ordered dictionary, so the order follows the most
                    // recent hit.
                    if (dict.Contains(word[i]))
                    {
                        num = int.Parse(dict[word[i]].ToString());
                        num++;
                        dict.Remove(word[i]);
                        dict.Add(word[i], num);
                    }
                    else
                    {
                        dict.Add(word[i], 1);
                    }
                }
            }
            return Count;
        }
        #endregion
        #endregion

        #region テキスト自動保存処理
        /// <summary>
        /// テキスト自動保存処理
        /// </summary>
        /// <param name="index">インデックスファイルJson読込済オブジェクト</param>
        /// <param name="temp">一時ファイル処理ディレクトリ</param>
        /// <returns>処理結果</returns>
        public bool AutomaticTextSaving(InfoIndex index, string temp)
        {
            //処理結果
            bool ret = true;

            //テキスト保存エンコード
            Encoding encode;

            //分割データ格納用インデックスファイルデータ
            StringBuilder indexWrite = new StringBuilder();
            //文言書き込みデータ格納用変数
            StringBuilder writeText = new StringBuilder();

            //録音開始日時
            DateTime start = new DateTime();
            //録音終了日時
            DateTime end = new DateTime();
            //通話時間
            TimeSpan timeSpan;

            //通話データ追記ファイル
            string origin;

            //自動テキスト保存設定
            if (_trSetting.TextSaving == InfoSetting.TypeAutomaticTextSaving.Off)
            {
                // When text saving is Off, this counts as success and nothing is written.
                return true;
            }

            try
            {
                if (index == null || temp == null)
                {
                    return false;
                }

                // Both recording times must parse. If either fails, ret stays false and all file
                // writing below is skipped.
                if (ret)
                {
                    //録音開始日時文字列→日時変換
                    ret = _func.GetStringTimeToDateTime(index.RecStartDateTime.ToString(), ref start);
                }
                if (ret)
                {
                    //録音終了日時文字列→日時変換
                    ret = _func.GetStringTimeToDateTime(index.RecEndDateTime.ToString(), ref end);
                }

                // The summary path is built from the folder before temp is reassigned below. Both
                // paths use the recording's file name with a new extension.
                origin = string.Format("{0}\\{1}", temp, Path.ChangeExtension(index.FileName, ".org"));

                //一時ファイル
                temp = string.Format("{0}\\{1}", temp, Path.ChangeExtension(index.FileName, ".tmp"));
                // Shift_JIS is loaded by name, and UTF-8 is written with or without a byte order
                // mark as configured. An unknown format is logged and skips all writing.
                switch (_trSetting.TextSaveFormat)
                {
                    case TypeTextSaveFormat.Shift_Jis:
                        encode = Encoding.GetEncoding("Shift_JIS");
                        break;
                    case TypeTextSaveFormat.Utf8:
                        encode = new UTF8Encoding(false);
                        break;
                    case TypeTextSaveFormat.Utf8_Bom:
                        encode = new UTF8Encoding(true);
                        break;
                    default:
                        Log.WriteLog("音声認識処理失敗。自動テキスト保存失敗。保存フォーマット異常。", Log.TypeNLog.Error);
                        encode = null;
                        ret = false;
                        break;
                }

                if (ret)
                {
                    //書き込み先ディレクトリを作成する
                    _func.CreateDirectory(temp);

                    //開く
                    using (FileStream fs = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                    using (StreamWriter writer = new StreamWriter(fs, encode))
                    {
                        //ヘッダー情報
                        writeText.Clear();
                        // FileMode.Create overwrites any leftover temp file. The layout is the
                        // index header row, one call data row, the transcript header row, and then
                        // the transcript rows.
                        for (int j = 0; j < TEXT_SAVE_HEADRE_INDEX.Length; j++)
                        {
                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_HEADRE_INDEX[j], _trSetting.TextSaveMarks);
                            if (j < TEXT_SAVE_HEADRE_INDEX.Length - 1)
                            {
                                writeText.Append(",");
                            }
                        }
                        writer.WriteLine(writeText.ToString());

                        //入力データ追加
                        writeText.Clear();
                        if (index.PlayFlag == TypePlayFlag.NoPlay)
                        {
                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_DATA_NO_PLAY, _trSetting.TextSaveMarks);
                        }
                        else
                        {
                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_DATA_PLAY, _trSetting.TextSaveMarks);
                        }
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, start.ToString("yyyy/MM/dd HH:mm:ss"), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, end.ToString("yyyy/MM/dd HH:mm:ss"), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        // The duration is end minus start, written as hours:mm:ss from the
                        // TimeSpan's Hours, Minutes and Seconds.
                        timeSpan = end - start;
                        AppendDataQuotationMarks(ref writeText, string.Format("{0}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes, timeSpan.Seconds), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.Address, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.DeviceId, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.DeviceName, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        // The stored call reason code is written as the text the settings map it
                        // to.
                        AppendDataQuotationMarks(ref writeText, VR_RS100.SettingData.GetCallReasonValue(index.CallReason), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        // The direction prints 発信 or 着信, and any other value prints 不明.
                        if (index.CallingCalled == TypeCallingCalled.Calling)
                        {
                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_DATA_CALLING, _trSetting.TextSaveMarks);
                        }
                        else if (index.CallingCalled == InfoIndex.TypeCallingCalled.Called)
                        {
                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_DATA_CALLED, _trSetting.TextSaveMarks);
                        }
                        else
                        {

                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_DATA_UNKNOWN, _trSetting.TextSaveMarks);
                        }
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.PartyAddress, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.CustomerId, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.CustomerName, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.Memo, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        // The score goes through ToString("F1") and float.Parse. It is rounded to
                        // one decimal and printed without trailing zeros, so 4.0 prints as 4, and
                        // -1 prints as -1.
                        AppendDataQuotationMarks(ref writeText, float.Parse(index.Analysis.WordConfidence.ToString("F1")).ToString(), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        // Talk ratio and speed are truncated toward zero, so 42.9 prints as 42.
                        // The overlap and backchannel rates keep two decimals through the same
                        // format-and-parse step.
                        AppendDataQuotationMarks(ref writeText, Math.Truncate(index.Analysis.OperatorPercentage), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, Math.Truncate(index.Analysis.SpeakingSpeed), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, float.Parse(index.Analysis.CoveringCount.ToString("F2")).ToString(), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, float.Parse(index.Analysis.AizuchiCount.ToString("F2")).ToString(), _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.Analysis.NGWordsCount, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, index.Analysis.RequiredWordsCount, _trSetting.TextSaveMarks);
                        writeText.Append(",");
                        AppendDataQuotationMarks(ref writeText, Path.ChangeExtension(index.FileName, ".txt"), _trSetting.TextSaveMarks);
                        writer.WriteLine(writeText.ToString());

                        //データ書き込み処理
                        if (origin != null)
                        {
                            // The same data row is appended in UTF-8 to the .org summary file in
                            // the folder, whatever encoding the transcript file uses.
                            WriteSaveData(origin, writeText.ToString(), Encoding.UTF8);
                        }

                        //ヘッダー情報入力
                        writeText.Clear();
                        for (int j = 0; j < TEXT_SAVE_HEADRE_TEXT.Length; j++)
                        {
                            AppendDataQuotationMarks(ref writeText, TEXT_SAVE_HEADRE_TEXT[j], _trSetting.TextSaveMarks);
                            if (j < TEXT_SAVE_HEADRE_TEXT.Length - 1)
                            {
                                writeText.Append(",");
                            }
                        }
                        writer.WriteLine(writeText.ToString());

                        //文言入力
                        if (_latticeData != null)
                        {
                            writeText.Clear();
                            StringBuilder mojiretsu = new StringBuilder();
                            bool cut;
                            long ch = -1;
                            int pos = 0;
                            foreach (KeyValuePair<int, LatticeWords> latticeData in _latticeData)
                            {
                                cut = false;
                                // With save-time filler removal on, a word equal to a filler entry
                                // is skipped entirely. A skipped word never starts a new row, so
                                // two same-channel runs separated only by a removed filler merge
                                // into one row.
                                if (_trSetting.RemoveFiller != null && _trSetting.RemoveFiller.Length != 0 &&
                                    _trSetting.TextSaveRemoveFiller)
                                {
                                    for (int i = 0; i < _trSetting.RemoveFiller.Length; i++)
                                    {
                                        if (latticeData.Value.Words == _trSetting.RemoveFiller[i])
                                        {
                                            cut = true;
                                            break;
                                        }
                                    }
                                }
                                if (!cut)
                                {
                                    // pos counts written words. The first one only opens a row and
                                    // prints nothing yet.
                                    if (pos == 0)
                                    {
                                        AppendDataQuotationMarks(ref writeText, latticeData.Value.Start, _trSetting.TextSaveMarks);
                                        writeText.Append(",");
                                        AppendDataQuotationMarks(ref writeText, latticeData.Value.Ch, _trSetting.TextSaveMarks);
                                        writeText.Append(",");
                                        mojiretsu.Append(latticeData.Value.Words);
                                        ch = latticeData.Value.Ch;
                                    }
                                    else if (ch != latticeData.Value.Ch)
                                    {
                                        //テキストを書き込む
                                        SavingText(writer, _trSetting.TextSaveAddPunctuation, mojiretsu, writeText, _trSetting.TextSaveMarks);
                                        writeText.Clear();
                                        mojiretsu.Clear();
                                        AppendDataQuotationMarks(ref writeText, latticeData.Value.Start, _trSetting.TextSaveMarks);
                                        writeText.Append(",");
                                        AppendDataQuotationMarks(ref writeText, latticeData.Value.Ch, _trSetting.TextSaveMarks);
                                        writeText.Append(",");
                                        mojiretsu.Append(latticeData.Value.Words);
                                        ch = latticeData.Value.Ch;
                                    }
                                    else
                                    {
                                        //テキストを作成する
                                        mojiretsu.Append(latticeData.Value.Words);
                                    }
                                    pos++;
                                }
                            }
                            //テキストを書き込む
                            SavingText(writer, _trSetting.TextSaveAddPunctuation, mojiretsu, writeText, _trSetting.TextSaveMarks);
                        }
                    }
                    // Once the writer is closed, the .tmp file replaces any existing .txt of the
                    // same name. If the rename fails, a warning is logged and the temp file is
                    // deleted.
                    string path = Path.ChangeExtension(temp, ".txt");

                    //上書きになる
                    if (_func.FileExists(path))
                    {
                        _func.DeleteFile(path, false, true);
                    }
                    if (!_func.RenameFile(temp, path))
                    {
                        Log.WriteLog(string.Format("音声認識処理失敗。自動テキスト保存失敗。一時ファイルリネーム失敗。{0}", temp), Log.TypeNLog.Warn);
                        _func.DeleteFile(temp, false, true);
                    }
                }
            }
            catch (Exception err)
            {
                Log.WriteLog(string.Format("音声認識処理失敗。自動テキスト保存失敗。{0}", err.Message), Log.TypeNLog.Error);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// テキスト保存ファイル書き込み処理
        /// </summary>
        /// <param name="path">テキスト保存ファイルパス</param>
        /// <param name="saveData">テキスト保存データ</param>
        /// <param name="encoding">テキスト保存エンコード</param>
        public bool WriteSaveData(string path, string saveData, Encoding encoding)
        {
            try
            {
                _func.CreateDirectory(path);
                // The file is opened in append mode and shared for reading. The header row is
                // written only when the file was empty, so repeated calls build one table with a
                // single header.
                using (FileStream fs = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.Read))
                {
                    // The length is read before anything is written, because writing would change
                    // it.
                    long length = fs.Length;
                    using (StreamWriter writer = new StreamWriter(fs, encoding))
                    {
                        if (length == 0)
                        {
                            StringBuilder sb = new StringBuilder();
                            for (int i = 0; i < TEXT_SAVE_HEADRE_INDEX.Length; i++)
                            {
                                AppendDataQuotationMarks(ref sb, TEXT_SAVE_HEADRE_INDEX[i], _trSetting.TextSaveMarks);
                                if (i < TEXT_SAVE_HEADRE_INDEX.Length - 1)
                                {
                                    sb.Append(",");
                                }
                            }
                            writer.WriteLine(sb.ToString());
                        }
                        // The data row is written exactly as the caller built it, so its quoting
                        // matches the header's.
                        writer.WriteLine(saveData);
                    }
                }
            }
            catch (Exception err)
            {
                Log.WriteLog(string.Format("音声認識処理失敗。自動テキスト保存失敗。通話データ書き込み失敗。{0}", err.Message), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 囲い文字追加処理
        /// </summary>
        /// <param name="data">テキスト</param>
        /// <param name="addData">追加文言</param>
        /// <param name="marks">囲い文字</param>
        private void AppendDataQuotationMarks(ref StringBuilder data, object addData, TypeTextSaveQuotationMarks marks)
        {
            //囲い文字
            if (marks == TypeTextSaveQuotationMarks.DoubleQuotation)
            {
                // With DoubleQuotation the value is wrapped in quotes; otherwise it is appended as
                // is. Numbers and other objects go through StringBuilder.Append(object), which
                // uses their ToString, so numeric columns print in the current culture's format.
                data.Append("\"");
                data.Append(addData);
                data.Append("\"");
            }
            else
            {
                data.Append(addData);
            }

        }
        /// <summary>
        /// テキスト保存処理
        /// </summary>
        /// <param name="writer">テキスト保存ファイルライター</param>
        /// <param name="addPunctuation">句読点有無</param>
        /// <param name="text">文言1</param>
        /// <param name="data">文言2</param>
        /// <param name="marks">囲い文字</param>
        private void SavingText(StreamWriter writer, bool addPunctuation, StringBuilder text, StringBuilder data, TypeTextSaveQuotationMarks marks)
        {
            // An empty run writes nothing, not even the time and channel prefix already held in
            // data.
            if (text.Length == 0)
            {
                return;
            }

            // With punctuation kept, the joined words are written as they are; otherwise
            // CutPunctuation removes it first. data already holds the row prefix, and the caller
            // clears both builders before starting the next row.
            if (addPunctuation)
            {
                AppendDataQuotationMarks(ref data, text.ToString(), marks);
            }
            else
            {
                AppendDataQuotationMarks(ref data, _convert.CutPunctuation(text.ToString()), marks);
            }

            writer.WriteLine(data.ToString());
        }
        #endregion
        #endregion

        #endregion

        #region 定義クラス
        /// <summary>
        /// 文字起こしの設定を管理する構造体
        /// </summary>
        public struct TranscribeSetting
        {
            /// <summary>フィラー</summary>
            public string[] RemoveFiller;
            /// <summary>NGワード</summary>
            public string[] NGWord;
            /// <summary>必ず入れるべきワード</summary>
            public string[] RequiredWord;
            /// <summary>NGワードチェック用文言</summary>
            public string[] CheckNGWord;
            /// <summary>必ず入れるべきワードチェック用文言</summary>
            public string[] CheckRequiredWord;
            /// <summary>アラビア数字変換設定</summary>
            public TypeArabicNumeralConversion ArabicType;
            /// <summary>アラビア数字マスキング</summary>
            public bool ArabicMasking;
            /// <summary>アラビア数字変換対象データ</summary>
            public string ArabiaData;
            /// <summary>アラビア数字変換除外データ</summary>
            public string[] ArabiaExclusion;
            /// <summary>単語一括置換</summary>
            public string[,] WordReplace;
            /// <summary>テキスト自動保存処理</summary>
            public InfoSetting.TypeAutomaticTextSaving TextSaving;
            /// <summary>テキスト保存コード</summary>
            public TypeTextSaveFormat TextSaveFormat;
            /// <summary>テキストの囲い文字</summary>
            public TypeTextSaveQuotationMarks TextSaveMarks;
            /// <summary>テキスト保存フィラー消去</summary>
            public bool TextSaveRemoveFiller;
            /// <summary>テキスト保存句読点追加</summary>
            public bool TextSaveAddPunctuation;
        }

        /// <summary>
        /// ラティスに入れるべき信頼度の基準クラス
        /// </summary>
        public enum TypeLatticeScore : long
        {
            /// <summary>
            /// 基準値より低い
            /// </summary>
            Low = 0,
            /// <summary>
            /// 基準値以上
            /// </summary>
            Standard = 1
        }
        /// <summary>
        /// アラビア数字置換の状態を示すクラス
        /// </summary>
        public enum TypeArabicNumeralConversion : long
        {
            /// <summary>
            /// しない
            /// </summary>
            Off = 0,
            /// <summary>
            /// 標準
            /// </summary>
            Standard = 1,
            /// <summary>
            /// 強制
            /// </summary>
            Force = 2
        }
        /// <summary>
        /// 発話時刻用データの定義クラス
        /// </summary>
        public struct TranscribeTimeData
        {
            /// <summary>Ch番号</summary>
            public long Ch;
            /// <summary>開始時刻の場合=true / 終了時刻の場合=false</summary>
            public bool StartOrEnd;
            /// <summary>発話時刻</summary>
            public float Time;
            /// <summary>発話文言</summary>
            public string Word;
        }
        /// <summary>
        /// 単語置換ラティスデータ定義クラス
        /// </summary>
        public struct WordReplaceLatticeData
        {
            /// <summary>指定文言の長さ</summary>
            public int Len;
            /// <summary>代置対象</summary>
            public string Word;
        }
        /// <summary>
        /// テキスト保存コードの状態を示すクラス
        /// </summary>
        public enum TypeTextSaveFormat : long
        {
            /// <summary>Shift_Jis</summary>
            Shift_Jis = 0,
            /// <summary>Utf-8</summary>
            Utf8 = 1,
            /// <summary>Utf-8 Bom付き</summary>
            Utf8_Bom = 2
        }
        /// <summary>
        /// テキストの囲い文字の状態を示すクラス
        /// </summary>
        public enum TypeTextSaveQuotationMarks : long
        {
            /// <summary>なし</summary>
            Off = 0,
            /// <summary>あり</summary>
            DoubleQuotation = 1
        }
        #endregion
    }
}
