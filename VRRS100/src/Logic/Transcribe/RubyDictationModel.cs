/*
 * Manages custom language models on a dictation engine reached over HTTP, and mirrors them in a
 * local SQLite settings database. One instance caches base models and user models loaded by
 * GetDatabaseModel, and sorts user rows into usable, being-created and being-deleted lists by
 * their selection state. A creation run calls InitCreateModel to queue rows in a creating state,
 * then CreateModelWordFile to write the dictionary word file. It then polls CreateModelProcessing,
 * which starts, tracks and installs the model at the head of the queue, marking superseded models
 * for deletion. DeleteModel later uninstalls and deletes those marked models, and the Error flag
 * collects failures across all of these steps.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using static VRRS100.Info.InfoSetting;
using VRRS100.Json;
using VRRS100.Logic.Database;
using VRRS100.Logic.Sys;

namespace VRRS100.Logic.Transcribe
{
    /// <summary>
    /// Holds the cached model lists between calls. Methods that read _baseLM, _userLM, _createingLM
    /// or _deleteingLM therefore depend on GetDatabaseModel having run first; before that the lists
    /// are empty.
    /// </summary>
    public class RubyDictationModel
    {
        /// <summary>
        /// Write-only password passed to every ConnectionOpen on the settings database. It must be
        /// set before any database method runs, or those methods open the database with a null
        /// password.
        /// </summary>
        public string DatabasePassword { set { _dbPassword = value; } }
        /// <summary>
        /// Sticky failure flag, set by most failures below. Only the constructor, InitCreateModel
        /// and CreateModelWordFile reset it to false, so callers read it after a whole run rather
        /// than after one call.
        /// </summary>
        public bool Error { get; private set; } = false;

        /// <summary>
        /// 言語モデル作成中か
        /// </summary>
        public bool IsCreateingModel
        {
            get
            {
                // True while the creation queue has entries. CreateModelProcessing removes the
                // head entry once it is finished or has failed, so this turns false when every
                // queued model has been handled.
                if (_createingLM == null || _createingLM.Count == 0)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 文字起こし辞書タイプ：法人名
        /// 文字起こし辞書追加優先度：高
        /// </summary>
        public const string RUBY_DICTATION_DOMAIN_CORPORATE = "法人名";
        /// <summary>
        /// 文字起こし辞書タイプ：製品名型名
        /// 文字起こし辞書追加優先度：高
        /// </summary>
        public const string RUBY_DICTATION_DOMAIN_PRODUCT_MODEL = "製品名型名";
        /// <summary>
        /// 文字起こし辞書タイプ：人名地名
        /// 文字起こし辞書追加優先度：高
        /// </summary>
        public const string RUBY_DICTATION_DOMAIN_PERSON_PLACE = "人名地名";
        /// <summary>
        /// 文字起こし辞書タイプ：略称
        /// 文字起こし辞書追加優先度：高
        /// </summary>
        public const string RUBY_DICTATION_DOMAIN_ETC = "略称";
        /// <summary>
        /// Ruby文字起こし標準モデル：Draviria
        /// </summary>
        public const string DRAVIRIA_DEFAULT_MODEL = "ja_telleza_draviria";
        /// <summary>
        /// Ruby文字起こしコンテナー名
        /// </summary>
        public const string RUBY_DICTATION_CONTAINER_NAME = "Draviria";

        /// <summary>
        /// Ruby文字起こし 言語モデル作成
        /// </summary>
        private const string MODEL_URI_CREATE = "{0}RubyDictationBuildLM/{1}";
        /// <summary>
        /// Ruby文字起こし 作成状態取得
        /// </summary>
        private const string MODEL_URI_GET_STATUS = "{0}RubyDictationBuildLM/{1}/{2}/Status";
        /// <summary>
        /// Ruby文字起こし 作成済み言語モデル一覧取得
        /// </summary>
        private const string MODEL_URI_GET_LIST = "{0}RubyDictationBuildLM/{1}";
        /// <summary>
        /// Ruby文字起こし 言語モデル削除
        /// </summary>
        private const string MODEL_URI_DELETE = "{0}RubyDictationBuildLM/{1}/{2}";
        /// <summary>
        /// Ruby文字起こし モデルインストール
        /// </summary>
        private const string MODEL_URI_INSTALL = "{0}RubyDictationBuildLM/{1}/{2}";
        /// <summary>
        /// Ruby文字起こし インストール済み言語モデル一覧取得
        /// </summary>
        private const string MODEL_URI_GET_INSTALL_LIST = "{0}RubyDictationBuildLM/{1}/Installed";
        /// <summary>
        /// Ruby文字起こし  言語モデルアンインストール
        /// </summary>
        private const string MODEL_URI_UNINSTALL = "{0}RubyDictationBuildLM/{1}/{2}/Installed";
        /// <summary>
        /// 言語モデル格納先フォルダ
        /// </summary>
        private const string MODEL_PATH_USER = "\\GalmeRel\\BuildLMService\\Draviria\\asrmodel";

        /// <summary>
        /// Base language model rows; user rows refer to them through BaseModel, which holds a base
        /// row's Id.
        /// </summary>
        private List<TableBaseLanguageModel> _baseLM;
        /// <summary>
        /// User rows whose ModelSelect is neither a creating state nor Deleteing. These are the
        /// BaseLM-type copies of base models plus the built UserLM models that are in use.
        /// </summary>
        private List<TableUserLanguageModel> _userLM;
        /// <summary>
        /// Creation queue of rows in None_Creating or Select_Creating, filled by GetDatabaseModel;
        /// only its first entry is worked on by CreateModelProcessing.
        /// </summary>
        private List<TableUserLanguageModel> _createingLM;
        /// <summary>
        /// Rows marked Deleteing, filled by GetDatabaseModel and consumed by DeleteModel.
        /// </summary>
        private List<TableUserLanguageModel> _deleteingLM;
        /// <summary>
        /// Last build progress written to the log, kept so that a progress line is logged only when
        /// the value changes between polls.
        /// </summary>
        private long _percentage;
        /// <summary>
        /// Path of the word file written by CreateModelWordFile and uploaded by BeforeCreateModel.
        /// InitCreateModel resets it to null, so the word file must be created after
        /// InitCreateModel and before the first poll that starts a build.
        /// </summary>
        private string _wordPath;
        private string _dbPassword;

        /// <summary>
        /// Starts with empty lists, so IsCreateingModel is false and GetUserModelList returns an
        /// empty array until GetDatabaseModel loads the database.
        /// </summary>
        public RubyDictationModel()
        { 
            _baseLM = new List<TableBaseLanguageModel>();
            _userLM = new List<TableUserLanguageModel>();
            _createingLM = new List<TableUserLanguageModel>();
            _deleteingLM = new List<TableUserLanguageModel>();
            _percentage = 0;
            _wordPath = null;
            _dbPassword = null;
            Error = false;
        }

        /// <summary>
        /// 言語モデル作成
        /// </summary>
        /// <param name="baseModel">ベースのモデル名</param>
        /// <param name="model">新しいモデル名</param>
        /// <param name="path">辞書ファイルのパス</param>
        /// <returns></returns>
        public bool ModelCreate(string baseModel, string model, string path)
        {
            // The result stays true unless the engine answers Forbidden or InternalServerError, or
            // an exception is thrown; every other status code leaves it true.
            bool result = true;
            try
            {
                // The configured URL is joined to the path with no separator, so it has to end
                // with a slash. The same URI with GET returns the list of created models (see
                // ModelGetList).
                string uri = string.Format(MODEL_URI_CREATE, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME);

                // Sends a multipart form with parts named BaseLanguageModel, NewLanguageModel and
                // Dictionary; these names are the field names the build endpoint receives.
                MultipartFormDataContent content = new MultipartFormDataContent();
                StringContent sc = new StringContent(baseModel);
                sc.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "BaseLanguageModel" };
                content.Add(sc);
                sc = new StringContent(model);
                sc.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "NewLanguageModel" };
                content.Add(sc);
                // The file stays open for the whole post because StreamContent reads from it while
                // sending, so the request must finish inside this using block. A null or missing
                // path throws here, and the catch below turns that into false.
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read))
                {
                    StreamContent fc;
                    fc = new StreamContent(fs);
                    fc.Headers.ContentDisposition = new System.Net.Http.Headers.ContentDispositionHeaderValue("form-data") { Name = "Dictionary", FileName = Path.GetFileName(path) };
                    fc.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("text/plain");
                    content.Add(fc);

                    HttpClient hc = new HttpClient();
                    // Blocks on the asynchronous post. A transport failure surfaces from Wait as
                    // an AggregateException, whose message the catch below logs.
                    var result1 = hc.PostAsync(uri, content);
                    result1.Wait();

                    switch (result1.Result.StatusCode)
                    {
                        // The log text for Forbidden says a standard language model was specified.
                        case HttpStatusCode.Forbidden:
                            result = false;
                            Log.WriteLog("言語モデル作成失敗。標準言語モデルを指定。", Log.TypeNLog.Warn);
                            break;
                        case HttpStatusCode.InternalServerError:
                            result = false;
                            Log.WriteLog("言語モデル作成失敗。内部エラー。", Log.TypeNLog.Warn);
                            break;
                        case HttpStatusCode.OK:
                            break;
                        default:
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("言語モデル作成失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// 言語モデル作成状態取得
        /// </summary>
        /// <param name="model">モデル名</param>
        /// <param name="status">作成状況</param>
        /// <returns></returns>
        public bool ModelGetStatus(string model, ref RubyResponse_Model_Status status)
        {
            // Fills the caller's status object from the JSON body. It returns false when the
            // request throws or the body does not deserialize; HttpWebRequest reports error status
            // codes by throwing WebException, which is caught below.
            bool result = true;
            Function func = new Function();
            try
            {
                string uri = string.Format(MODEL_URI_GET_STATUS, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME, model);
                // Plain GET with an empty body. The model name is put into the path as given, with
                // no escaping.
                var webRequest = WebRequest.Create(uri);
                webRequest.Method = "GET";
                webRequest.ContentLength = 0;
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                string response;
                using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    response = reader.ReadToEnd();
                }
                // Deserializes straight into the caller's object, so on false its fields may be
                // partly set or left as they were.
                if (!func.JsonConvertDeserialize(response, ref status))
                {
                    result = false;
                    Log.WriteLog("言語モデル作成状態取得失敗。データ異常。", Log.TypeNLog.Warn);
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("言語モデル作成状態取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// 作成済み言語モデル一覧取得
        /// </summary>
        /// <param name="list">一覧文字列</param>
        /// <returns></returns>
        public bool ModelGetList(ref string list)
        {
            // Returns the raw JSON text of created models; GetCreateModelList does the parsing.
            // The URI is the same as for ModelCreate, and the HTTP verb tells the two apart.
            bool result = true;
            try
            {
                string uri = string.Format(MODEL_URI_GET_LIST, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME);
                var webRequest = WebRequest.Create(uri);
                webRequest.Method = "GET";
                webRequest.ContentLength = 0;
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    list = reader.ReadToEnd();
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("作成済み言語モデル一覧取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// 言語モデル削除
        /// </summary>
        /// <param name="model">モデル名</param>
        /// <returns></returns>
        public bool ModelDelete(string model)
        {
            // Removes a built model from the engine with DELETE on the model's own path.
            // ModelUnInstall uses a different path ending in Installed, so the two calls are not
            // interchangeable.
            bool result = true;
            try
            {
                string uri = string.Format(MODEL_URI_DELETE, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME, model);
                var webRequest = WebRequest.Create(uri);
                webRequest.Method = "DELETE";
                webRequest.ContentLength = 0;

                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                switch (httpWebResponse.StatusCode)
                {
                    case HttpStatusCode.Forbidden:
                        result = false;
                        Log.WriteLog("言語モデル削除失敗。標準言語モデルを指定。", Log.TypeNLog.Warn);
                        break;
                    case HttpStatusCode.InternalServerError:
                        result = false;
                        Log.WriteLog("言語モデル削除失敗。内部エラー。", Log.TypeNLog.Warn);
                        break;
                    case HttpStatusCode.OK:
                        break;
                    default:
                        break;
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("言語モデル削除失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// モデルインストール
        /// </summary>
        /// <param name="model">モデル名</param>
        /// <returns></returns>
        public bool ModelInstall(string model)
        {
            // Installs a built model with PUT on the same path that ModelDelete sends DELETE to.
            // Unlike ModelCreate and ModelDelete, a Forbidden status is not counted as a failure
            // here.
            bool result = true;
            try
            {
                string uri = string.Format(MODEL_URI_INSTALL, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME, model);
                var webRequest = WebRequest.Create(uri);
                webRequest.Method = "PUT";
                webRequest.ContentLength = 0;

                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                switch (httpWebResponse.StatusCode)
                {
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.InternalServerError:
                        result = false;
                        Log.WriteLog("言語モデルインストール失敗。内部エラー。", Log.TypeNLog.Warn);
                        break;
                    default:
                        break;
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("言語モデルインストール失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// インストール済み言語モデル一覧取得
        /// </summary>
        /// <param name="list">一覧文字列</param>
        /// <returns></returns>
        public bool ModelGetInstallList(ref string list)
        {
            // Returns the raw JSON text of installed models, which GetInstallModelList parses.
            bool result = true;
            try
            {
                string uri = string.Format(MODEL_URI_GET_INSTALL_LIST, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME);
                var webRequest = WebRequest.Create(uri);
                webRequest.Method = "GET";
                webRequest.ContentLength = 0;
                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                using (StreamReader reader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.UTF8))
                {
                    list = reader.ReadToEnd();
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("インストール済み言語モデル一覧取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// 言語モデルアンインストール
        /// </summary>
        /// <param name="model">モデル名</param>
        /// <returns></returns>
        public bool ModelUnInstall(string model)
        {
            // Uninstalls a model with DELETE on its Installed subpath, leaving the built model on
            // the engine for ModelDelete.
            bool result = true;
            try
            {
                string uri = string.Format(MODEL_URI_UNINSTALL, VR_RS100.ConfigData.Data.NetWork.UrlRubyDictationModel, RUBY_DICTATION_CONTAINER_NAME, model);
                var webRequest = WebRequest.Create(uri);
                webRequest.Method = "DELETE";
                webRequest.ContentLength = 0;

                HttpWebResponse httpWebResponse = (HttpWebResponse)webRequest.GetResponse();
                switch (httpWebResponse.StatusCode)
                {
                    case HttpStatusCode.OK:
                        break;
                    case HttpStatusCode.InternalServerError:
                        result = false;
                        Log.WriteLog("言語モデルアンインストール失敗。内部エラー。", Log.TypeNLog.Warn);
                        break;
                    default:
                        break;
                }
                httpWebResponse.Close();
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("言語モデルアンインストール失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// 作成済み言語モデル一覧取得
        /// </summary>
        /// <param name="list">一覧</param>
        /// <returns></returns>
        private bool GetCreateModelList(ref List<string> list)
        {
            // Appends created model names to the caller's list without clearing it first. The body
            // must be a JSON array of objects with string values, and objects without a "name" key
            // are skipped; for example [{"name":"a"},{"id":"x"}] adds only "a". Every failure sets
            // Error.
            bool result = true;
            string response = null;
            List<Dictionary<string, string>> jsonModel = new List<Dictionary<string, string>>();
            Function func = new Function();
            if (!ModelGetList(ref response))
            {
                Log.WriteLog("言語モデル。作成リスト取得失敗。", Log.TypeNLog.Error);
                Error = true;
                result = false;
            }
            if (result)
            {
                // Returns false when the body is not an array of string-valued objects; then the
                // list is left unchanged.
                result = func.JsonConvertDeserialize(response, ref jsonModel);
                if (result)
                {
                    try
                    {
                        for (int i = 0; i < jsonModel.Count; i++)
                        {
                            if (jsonModel[i].ContainsKey("name"))
                            {
                                list.Add(jsonModel[i]["name"]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(string.Format("言語モデル。作成リスト取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
                        Error = true;
                        result = false;
                    }
                }
                else
                {
                    Log.WriteLog("言語モデル。作成リスト取得失敗。データ異常。", Log.TypeNLog.Error);
                    Error = true;
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// インストール済み言語モデル一覧取得
        /// </summary>
        /// <param name="list">一覧</param>
        /// <returns></returns>
        private bool GetInstallModelList(ref List<string> list)
        {
            // Same parsing as GetCreateModelList, applied to the list of installed models: names
            // are appended, objects without "name" are skipped, and failures set Error.
            bool result = true;
            string response = null;
            List<Dictionary<string, string>> jsonModel = new List<Dictionary<string, string>>();
            Function func = new Function();
            if (!ModelGetInstallList(ref response))
            {
                Log.WriteLog("言語モデル。インストールリスト取得失敗。", Log.TypeNLog.Error);
                Error = true;
                result = false;
            }
            if (result)
            {
                result = func.JsonConvertDeserialize(response, ref jsonModel);
                if (result)
                {
                    try
                    {
                        for (int i = 0; i < jsonModel.Count; i++)
                        {
                            if (jsonModel[i].ContainsKey("name"))
                            {
                                list.Add(jsonModel[i]["name"]);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.WriteLog(string.Format("言語モデル。インストールリスト取得失敗。{0}", ex.Message), Log.TypeNLog.Error);
                        Error = true;
                        result = false;
                    }
                }
                else
                {
                    Log.WriteLog("言語モデル。インストールリスト取得失敗。データ異常。", Log.TypeNLog.Error);
                    Error = true;
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// DBから言語モデル情報取得
        /// </summary>
        /// <returns>結果</returns>
        public bool GetDatabaseModel()
        {
            // Reads base and user rows, then sorts the user rows into three lists. The cached
            // lists are replaced only when the open and both selects succeed; otherwise the old
            // caches stay and Error is set.
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode eret = SQLiteDB.TypeSqliteErrorCode.Success;
            List<TableBaseLanguageModel> baseLM = new List<TableBaseLanguageModel>();
            List<TableUserLanguageModel> userLM = new List<TableUserLanguageModel>();
            List<TableUserLanguageModel> userLM_u = new List<TableUserLanguageModel>();
            List<TableUserLanguageModel> userLM_c = new List<TableUserLanguageModel>();
            List<TableUserLanguageModel> userLM_d = new List<TableUserLanguageModel>();
            // Opens the settings database file by a relative name with the password set through
            // DatabasePassword.
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = db.SelectBaseLanguageModel(ref baseLM);
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    eret = db.SelectUserLanguageModel(ref userLM, true);
                }
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // Sorting example: a row in None_Creating or Select_Creating goes to the
                    // creation queue, a row in Deleteing goes to the deletion list, and a row in
                    // None or Select goes to _userLM.
                    for (int i = 0; i < userLM.Count; i++)
                    {
                        if (userLM[i].ModelSelect == (long)TypeLM_ModelSelect.None_Creating || userLM[i].ModelSelect == (long)TypeLM_ModelSelect.Select_Creating)
                        {
                            userLM_c.Add(userLM[i]);
                        }
                        else if (userLM[i].ModelSelect == (long)TypeLM_ModelSelect.Deleteing)
                        {
                            userLM_d.Add(userLM[i]);
                        }
                        else
                        {
                            userLM_u.Add(userLM[i]);
                        }
                    }
                }
                // The connection is closed even when a select failed; eret still carries that
                // error to the check below.
                db.ConnectionClose();
            }
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                _baseLM = baseLM;
                _userLM = userLM_u;
                _createingLM = userLM_c;
                _deleteingLM = userLM_d;
            }
            else
            {
                Log.WriteLog("言語モデル。設定取得失敗。", Log.TypeNLog.Error);
                Error = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 言語モデル設定取得
        /// </summary>
        /// <param name="select">選択インデックス</param>
        /// <param name="selectModelName">選択モデル</param>
        /// <returns></returns>
        public List<SettingModel> GetSettingModel(out long select, out string selectModelName)
        {
            // select stays -1 when no selected model and no default base model is found. Note that
            // it receives a BaseModel id, not a list index.
            select = -1;
            selectModelName = null;
            List<long> ids = new List<long>();
            List<TableUserLanguageModel> lms = new List<TableUserLanguageModel>();
            List<SettingModel> models = new List<SettingModel>();
            // Returns null when the database load fails, which callers can tell apart from an
            // empty list.
            if (!GetDatabaseModel())
            {
                return null;
            }
            // Collects distinct base ids in first-seen order. If several rows are Select, the last
            // one decides select and selectModelName.
            for (int i = 0; i < _userLM.Count; i++)
            {
                if (ids.IndexOf(_userLM[i].BaseModel) < 0)
                {
                    ids.Add(_userLM[i].BaseModel);
                }
                if (_userLM[i].ModelSelect == (long)TypeLM_ModelSelect.Select)
                {
                    select = _userLM[i].BaseModel;
                    selectModelName = _userLM[i].ModelName;
                }
            }
            // With nothing selected, falls back to the Id of the base row named by the default
            // base model constant; if that row is absent, select stays -1.
            if (select < 0)
            {
                for (int i = 0; i < _baseLM.Count; i++)
                {
                    if (_baseLM[i].ModelName == DRAVIRIA_DEFAULT_MODEL)
                    {
                        select = _baseLM[i].Id;
                        break;
                    }
                }
            }
            for (int i = 0; i < ids.Count; i++)
            {
                // Regroups _userLM by base id so that each base contributes at most one entry to
                // the result.
                lms.Clear();
                for (int j = 0; j < _userLM.Count; j++)
                {
                    if (ids[i] == _userLM[j].BaseModel)
                    {
                        lms.Add(_userLM[j]);
                    }
                }
                // One row for a base means only its BaseLM copy or only one built model exists,
                // and that row is shown.
                if (lms.Count == 1)
                {
                    SettingModel sm = new SettingModel();
                    sm.Id = lms[0].BaseModel;
                    sm.Name = lms[0].ModelName;
                    sm.DisplayName = lms[0].DisplayName;
                    models.Add(sm);
                }
                else if (lms.Count == 2)
                {
                    // With two rows, the built UserLM row wins over the BaseLM copy. For rows
                    // [BaseLM copy, UserLM built], the test on index 0 fails and index 1 is used.
                    if (lms[0].ModelType == (long)TypeLM_ModelType.UserLM)
                    {
                        SettingModel sm = new SettingModel();
                        sm.Id = lms[0].BaseModel;
                        sm.Name = lms[0].ModelName;
                        sm.DisplayName = lms[0].DisplayName;
                        models.Add(sm);
                    }
                    else
                    {
                        SettingModel sm = new SettingModel();
                        sm.Id = lms[1].BaseModel;
                        sm.Name = lms[1].ModelName;
                        sm.DisplayName = lms[1].DisplayName;
                        models.Add(sm);
                    }
                }
                else if (lms.Count > 3)
                {
                    // With more than three rows, the first BaseLM row is shown, and the selection
                    // output is reset to 0 with no model name.
                    for (int j = 0; j < lms.Count; j++)
                    {
                        if (lms[j].ModelType == (long)TypeLM_ModelType.BaseLM)
                        {
                            SettingModel sm = new SettingModel();
                            sm.Id = lms[j].BaseModel;
                            sm.Name = lms[j].ModelName;
                            sm.DisplayName = lms[j].DisplayName;
                            models.Add(sm);
                            break;
                        }
                    }
                    select = 0;
                    selectModelName = null;
                }
            }
            return models;
        }

        /// <summary>
        /// ユーザーモデル一覧取得
        /// </summary>
        /// <returns></returns>
        public JsonWebAPIRubyDictationModel[] GetUserModelList()
        {
            // Works only from the cached lists, so GetDatabaseModel must have run. A BaseLM row is
            // its own base; a UserLM row takes the name of the base row whose Id equals its
            // BaseModel, and ModelBase stays unset if none matches.
            List<JsonWebAPIRubyDictationModel> list = new List<JsonWebAPIRubyDictationModel>();
            for (int i = 0; i < _userLM.Count; i++)
            {
                JsonWebAPIRubyDictationModel wm = new JsonWebAPIRubyDictationModel();
                wm.Model = _userLM[i].ModelName;
                wm.DisplayName = _userLM[i].DisplayName;
                if (_userLM[i].ModelType == (long)TypeLM_ModelType.BaseLM)
                {
                    wm.ModelBase = _userLM[i].ModelName;
                }
                else
                {
                    for (int j = 0; j < _baseLM.Count; j++)
                    {
                        if (_userLM[i].BaseModel == _baseLM[j].Id)
                        {
                            wm.ModelBase = _baseLM[j].ModelName;
                            break;
                        }
                    }
                }
                list.Add(wm);
            }
            return list.ToArray();
        }

        /// <summary>
        /// DB更新（標準モデル追加）
        /// </summary>
        /// <param name="modelName">モデル名</param>
        /// <param name="displayName">表示名</param>
        /// <returns>結果</returns>
        public bool DatabaseInsertBaseModel(string modelName, string displayName)
        {
            // The new Id is one above the largest existing Id; for ids 1, 2 and 5 it is 6, and for
            // an empty table it is 1.
            long id = 0;
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode eret = SQLiteDB.TypeSqliteErrorCode.Success;
            List<TableBaseLanguageModel> baseList = new List<TableBaseLanguageModel>();
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = db.SelectBaseLanguageModel(ref baseList);
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    for (int i = 0; i < baseList.Count; i++)
                    {
                        if (baseList[i].Id > id)
                        {
                            id = baseList[i].Id;
                        }
                    }
                    TableBaseLanguageModel model = new TableBaseLanguageModel();
                    model.Id = id + 1;
                    model.ModelName = modelName;
                    model.DisplayName = displayName;
                    // The counter starts at 1, and InitCreateModel derives suffixes for new model
                    // names from it.
                    model.UserModelNumber = 1;
                    // The insert runs in its own transaction and is rolled back if it fails, so a
                    // failed insert leaves no partial row.
                    eret = db.BeginTransaction();
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        eret = db.InsertBaseLanguageModel(model);
                        if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            eret = db.CommitTransaction();
                        }
                        else
                        {
                            db.RollbackTransaction();
                        }
                    }
                }
                db.ConnectionClose();
            }
            // On success only the cache gains a BaseLM-type user row, with BaseModel left at its
            // default; no user row is written to the database. SettingCopyBaseModel writes that
            // row later.
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                TableUserLanguageModel userModel = new TableUserLanguageModel();
                userModel.ModelName = modelName;
                userModel.DisplayName = displayName;
                userModel.ModelType = (long)TypeLM_ModelType.BaseLM;
                _userLM.Add(userModel);
            }
            else
            {
                Log.WriteLog(string.Format("言語モデル追加失敗。データベース追加失敗。{0}", modelName), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DB更新（標準モデル削除）
        /// </summary>
        /// <param name="modelName">モデル名</param>
        /// <returns>結果</returns>
        public bool DatabaseDeleteBaseModel(string modelName)
        {
            // Deletes the base row by name, then drops the first cached user row with that name.
            // _baseLM is not touched.
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode eret = SQLiteDB.TypeSqliteErrorCode.Success;
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = db.BeginTransaction();
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    eret = db.DeleteBaseLanguageModel(modelName);
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        eret = db.CommitTransaction();
                    }
                    else
                    {
                        db.RollbackTransaction();
                    }
                }
                db.ConnectionClose();
            }
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                for (int i = 0; i < _userLM.Count; i++)
                {
                    if (_userLM[i].ModelName == modelName)
                    {
                        _userLM.RemoveAt(i);
                        break;
                    }
                }
            }
            else
            {
                Log.WriteLog(string.Format("言語モデル削除失敗。データベース削除失敗。{0}", modelName), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DB更新（ユーザー言語モデル追加）
        /// </summary>
        /// <param name="model">言語モデル情報</param>
        /// <returns>結果</returns>
        public bool DatabaseInsertUserModel(TableBaseLanguageModel model)
        {
            // Writes a BaseLM-type user row that refers to the base row's Id and copies its names,
            // with selection None. The caches are not updated; callers reload them.
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode eret = SQLiteDB.TypeSqliteErrorCode.Success;
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = db.BeginTransaction();
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    eret = db.InsertUserLanguageModel(TypeLM_ModelType.BaseLM, model.Id, model.ModelName, model.DisplayName, TypeLM_ModelSelect.None);
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        eret = db.CommitTransaction();
                    }
                    else
                    {
                        db.RollbackTransaction();
                    }
                }
                db.ConnectionClose();
            }
            if (eret != SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Log.WriteLog(string.Format("言語モデル追加失敗。データベース追加失敗。{0}", model.ModelName), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// DB更新（ユーザー言語モデル削除）
        /// </summary>
        /// <param name="modelName">モデル名</param>
        /// <returns>結果</returns>
        public bool DatabaseDeleteUserModel(string modelName)
        {
            // Deletes the user row by model name. The cached lists are not updated, so callers
            // remove the entry from their own list or reload.
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode eret = SQLiteDB.TypeSqliteErrorCode.Success;
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = db.BeginTransaction();
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    eret = db.DeleteUserLanguageModel(modelName);
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        eret = db.CommitTransaction();
                    }
                    else
                    {
                        db.RollbackTransaction();
                    }
                }
                db.ConnectionClose();
            }
            if (eret != SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Log.WriteLog(string.Format("言語モデル削除失敗。データベース削除失敗。{0}", modelName), Log.TypeNLog.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// ベース言語モデルコピー
        /// </summary>
        /// <returns>結果</returns>
        public bool SettingCopyBaseModel()
        {
            // Makes sure every base model has a BaseLM-type user row. result turns false if any
            // insert fails, but later bases are still tried.
            bool result = true;
            bool exist;
            bool newM = false;
            for (int i = 0; i < _baseLM.Count; i++)
            {
                exist = false;
                for (int j = 0; j < _userLM.Count; j++)
                {
                    // A match needs both the base id and the BaseLM type; a built UserLM model of
                    // the same base does not count as a copy.
                    if (_baseLM[i].Id == _userLM[j].BaseModel && _userLM[j].ModelType == (long)TypeLM_ModelType.BaseLM)
                    {
                        exist = true;
                        break;
                    }
                }
                if (!exist)
                {
                    if (!DatabaseInsertUserModel(_baseLM[i]))
                    {
                        Log.WriteLog(string.Format("ユーザー言語モデル。ベースコピー失敗。{0}", _baseLM[i].ModelName), Log.TypeNLog.Error);
                        result = false;
                    }
                    // Set even when the insert failed, so the caches are reloaded after any
                    // attempt.
                    newM = true;
                    Log.WriteLog(string.Format("ユーザー言語モデル。ベースコピー。{0}", _baseLM[i].ModelName), Log.TypeNLog.Info);
                }
            }
            if (newM)
            {
                if (!GetDatabaseModel())
                {
                    return false;
                }
            }
            return result;
        }

        /// <summary>
        /// ユーザー言語モデル全部インストール
        /// </summary>
        /// <returns></returns>
        public bool UserModelAllInstall()
        {
            // The return value reflects only the two list fetches. A failed install or a model
            // missing from the created list sets Error but leaves the result true.
            bool result;
            List<string> createModelList = new List<string>();
            List<string> installModelList = new List<string>();
            result = GetCreateModelList(ref createModelList);
            if (result)
            {
                result = GetInstallModelList(ref installModelList);
            }
            if (result)
            {
                for (int i = 0; i < _userLM.Count; i++)
                {
                    // Only models the engine reports as created and not yet installed get
                    // installed; installed ones are skipped without a call.
                    if (createModelList.IndexOf(_userLM[i].ModelName) >= 0)
                    {
                        if (installModelList.IndexOf(_userLM[i].ModelName) < 0)
                        {
                            if (ModelInstall(_userLM[i].ModelName))
                            {
                                Log.WriteLog(string.Format("ユーザー言語モデル。インストール。{0}", _userLM[i].ModelName), Log.TypeNLog.Info);
                            }
                            else
                            {
                                Log.WriteLog(string.Format("ユーザー言語モデル。インストール失敗。{0}", _userLM[i].ModelName), Log.TypeNLog.Error);
                                Error = true;
                            }
                        }
                    }
                    else
                    {
                        Log.WriteLog(string.Format("ユーザー言語モデル。モデル未作成。{0}", _userLM[i].ModelName), Log.TypeNLog.Error);
                        Error = true;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 言語モデル作成処理中
        /// </summary>
        /// <returns>結果</returns>
        public bool CreateModelProcessing()
        {
            // One polling step. It returns true only when the queue is empty, after
            // FinishCreateModel has run, and false when the caller should poll again. Each call
            // moves at most the head model forward, and with an empty queue every call runs
            // FinishCreateModel again.
            if (!IsCreateingModel)
            {
                FinishCreateModel();
                return true;
            }
            // Only the head entry is checked, so models are built one at a time in queue order.
            TableUserLanguageModel cm = _createingLM[0];
            RubyResponse_Model_Status ms = new RubyResponse_Model_Status();
            if (ModelGetStatus(cm.ModelName, ref ms))
            {
                // When Available is true the model is treated as finished whatever Status says;
                // otherwise the Status string picks the action.
                if (!ms.Available)
                {
                    if (ms.Status == "available")
                    {
                        // Installs the model and updates the database, then dequeues it whether or
                        // not AfterCreateModel succeeded.
                        AfterCreateModel(cm);
                        _createingLM.RemoveAt(0);
                    }
                    else if (ms.Status == "building")
                    {
                        // Logs only on change: polls that return 40, 40 and then 55 write two
                        // lines.
                        if (_percentage != ms.progress)
                        {
                            _percentage = ms.progress;
                            Log.WriteLog(string.Format("言語モデル作成。作成中．．．{0}：{1}%", cm.ModelName, _percentage), Log.TypeNLog.Info);
                        }
                    }
                    else if (ms.Status == "error")
                    {
                        Error = true;
                        // A build that reports an error has its database row deleted and leaves
                        // the queue, so it is not retried.
                        DatabaseDeleteUserModel(cm.ModelName);
                        _createingLM.RemoveAt(0);
                        Log.WriteLog(string.Format("言語モデル作成失敗。作成失敗応答。{0}", cm.ModelName), Log.TypeNLog.Error);
                    }
                    else if (ms.Status == "not available")
                    {
                        // The engine does not have the model yet, so its build is started. On
                        // success the entry stays at the head and the next poll sees it building;
                        // if the start fails it is dequeued.
                        if (!BeforeCreateModel(cm))
                        {
                            _createingLM.RemoveAt(0);
                        }
                    }
                    else
                    {
                        // Any other status string dequeues the model and sets Error, but leaves
                        // its database row unchanged.
                        Log.WriteLog(string.Format("言語モデル作成失敗。不明なエラー。{0}", cm.ModelName), Log.TypeNLog.Error);
                        Error = true;
                        _createingLM.RemoveAt(0);
                    }
                }
                else
                {
                    AfterCreateModel(cm);
                    _createingLM.RemoveAt(0);
                }
            }
            else
            {
                // A failed status request is treated like a failed build: the row is deleted and
                // the entry dequeued.
                Error = true;
                DatabaseDeleteUserModel(cm.ModelName);
                _createingLM.RemoveAt(0);
                Log.WriteLog(string.Format("言語モデル作成失敗。状態取得失敗。{0}", cm.ModelName), Log.TypeNLog.Error);
            }
            return false;
        }

        /// <summary>
        /// モデル作成初期処理
        /// </summary>
        /// <returns>結果</returns>
        public bool InitCreateModel()
        {
            // Resets the state for one run, including _wordPath, so the word file has to be
            // written after this call. It uses the cached _baseLM and _userLM, so GetDatabaseModel
            // must have loaded them. It returns the inverse of Error.
            _percentage = 0;
            _wordPath = null;
            Error = false;
            SQLiteDB db = new SQLiteDB();
            SQLiteDB.TypeSqliteErrorCode eret = SQLiteDB.TypeSqliteErrorCode.Success;
            List<string> createModelList = new List<string>();
            List<string> installModelList = new List<string>();
            try
            {
                // The engine's created and installed lists are fetched first so that new model
                // names avoid names already in use there.
                bool result = GetCreateModelList(ref createModelList);
                if (result)
                {
                    result = GetInstallModelList(ref installModelList);
                }
                if (result)
                {
                    TypeLM_ModelSelect ms;
                    bool isSelectOther = false;
                    long un;
                    string newModel;
                    // Records whether any usable model is currently selected; this decides below
                    // whether the default base model takes the selection.
                    for (int i = 0; i < _userLM.Count; i++)
                    {
                        if (_userLM[i].ModelSelect == (long)TypeLM_ModelSelect.Select)
                        {
                            isSelectOther = true;
                            break;
                        }
                    }
                    // All base models are handled in one transaction, so the queued rows are
                    // committed or rolled back together.
                    eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        eret = db.BeginTransaction();
                        if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                        {
                            for (int i = 0; i < _baseLM.Count; i++)
                            {
                                newModel = null;
                                // With user dictionary words, a new name is the base name plus "_"
                                // and a number, starting at UserModelNumber + 1. The number grows
                                // until the name is unused on the engine and on disk. Example:
                                // base "m" with counter 3 and "m_4" already created gives "m_5",
                                // and 5 is stored.
                                if (VR_RS100.SettingData.AdditionalDictionaryExist)
                                {
                                    un = _baseLM[i].UserModelNumber + 1;
                                    for (; un < long.MaxValue; un++)
                                    {
                                        newModel = string.Format("{0}_{1}", _baseLM[i].ModelName, un);
                                        if (createModelList.IndexOf(newModel) < 0 && installModelList.IndexOf(newModel) < 0
                                            && !CheckModelExist(newModel))
                                        {
                                            break;
                                        }
                                    }
                                }
                                else
                                {
                                    // Without user dictionary words, no new model is made: the
                                    // base model's own row is flagged under its base name and the
                                    // counter stays the same.
                                    newModel = _baseLM[i].ModelName;
                                    un = _baseLM[i].UserModelNumber;
                                }
                                // Stores the counter so the next run starts numbering above the
                                // name just chosen.
                                eret = db.UpdateBaseLanguageModel(_baseLM[i].Id, un);
                                if (eret == SQLiteDB.TypeSqliteErrorCode.Success && newModel != null)
                                {
                                    // The queued row becomes Select_Creating when a row of the
                                    // same base is selected, or when nothing is selected and this
                                    // base is the default base model; otherwise it is
                                    // None_Creating.
                                    ms = TypeLM_ModelSelect.None_Creating;
                                    for (int j = 0; j < _userLM.Count; j++)
                                    {
                                        if (_baseLM[i].Id == _userLM[j].BaseModel)
                                        {
                                            if (_userLM[j].ModelSelect == (long)TypeLM_ModelSelect.Select)
                                            {
                                                ms = TypeLM_ModelSelect.Select_Creating;
                                            }
                                            else if (!isSelectOther && _baseLM[i].ModelName == DRAVIRIA_DEFAULT_MODEL)
                                            {
                                                ms = TypeLM_ModelSelect.Select_Creating;
                                            }
                                        }
                                    }
                                    if (VR_RS100.SettingData.AdditionalDictionaryExist)
                                    {
                                        // Adds a new UserLM row in a creating state;
                                        // GetDatabaseModel will put it in the creation queue.
                                        eret = db.InsertUserLanguageModel(TypeLM_ModelType.UserLM, _baseLM[i].Id, newModel, _baseLM[i].DisplayName, ms);
                                    }
                                    else
                                    {
                                        // Puts the existing row with the base model's name into a
                                        // creating state instead of adding a row.
                                        eret = db.UpdateUserLanguageModel(newModel, ms);
                                    }
                                }
                            }
                            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                            {
                                eret = db.CommitTransaction();
                            }
                            else
                            {
                                db.RollbackTransaction();
                            }
                        }
                        db.ConnectionClose();
                    }
                    if (eret != SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        Log.WriteLog("言語モデル作成失敗。イニシャル失敗。", Log.TypeNLog.Error);
                        Error = true;
                    }
                    // Reloads the caches so the rows just written move into _createingLM, which
                    // makes IsCreateingModel true. This reload also runs after a database failure.
                    if (!GetDatabaseModel())
                    {
                        Log.WriteLog("言語モデル作成失敗。再取得失敗。", Log.TypeNLog.Error);
                        Error = true;
                    }
                }
                else
                {
                    Log.WriteLog("言語モデル作成失敗。リスト取得失敗。", Log.TypeNLog.Error);
                    Error = true;
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("言語モデル作成失敗。イニシャル失敗。{0}", ex.Message), Log.TypeNLog.Error);
                Error = true;
            }
            return !Error;
        }

        /// <summary>
        /// 言語モデル作成終了
        /// </summary>
        public void FinishCreateModel()
        {
            // Calls GetSpeechRecognitionSettings on an open connection to refresh the settings
            // after creation. The completion line is logged even when this fails, with Error set
            // as well.
            SQLiteDB.TypeSqliteErrorCode eret;
            SQLiteDB db = new SQLiteDB();
            eret = SQLiteDB.TypeSqliteErrorCode.Success;
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = VR_RS100.SettingData.GetSpeechRecognitionSettings(db);
                db.ConnectionClose();
            }
            if (eret != SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Log.WriteLog("言語モデル作成失敗。完了処理失敗。", Log.TypeNLog.Error);
                Error = true;
            }
            Log.WriteLog("言語モデル作成。完了。", Log.TypeNLog.Info);
        }

        /// <summary>
        /// 言語モデル作成（作成前処理）
        /// </summary>
        /// <param name="model">モデル情報</param>
        /// <returns>Ture：継続　False：処理なし</returns>
        private bool BeforeCreateModel(TableUserLanguageModel model)
        {
            // Finds the base model name by the row's BaseModel id and uploads the word file to
            // start the build. It returns false when no base matches or the upload fails, and the
            // caller then dequeues the entry.
            string baseModel = null;
            bool result = true;
            for (int i = 0; i < _baseLM.Count; i++)
            {
                if (_baseLM[i].Id == model.BaseModel)
                {
                    baseModel = _baseLM[i].ModelName;
                    break;
                }
            }
            if (baseModel != null)
            {
                if (ModelCreate(baseModel, model.ModelName, _wordPath))
                {
                    Log.WriteLog(string.Format("言語モデル作成。作成開始。{0}", model.ModelName), Log.TypeNLog.Info);
                    // Progress is reset so the new model's first progress value is always logged.
                    _percentage = 0;
                }
                else
                {
                    Log.WriteLog(string.Format("言語モデル作成失敗。作成開始失敗。{0}", model.ModelName), Log.TypeNLog.Error);
                    result = false;
                    Error = true;
                }
            }
            else
            {
                Log.WriteLog(string.Format("言語モデル作成失敗。モデル名不明。{0}", model.ModelName), Log.TypeNLog.Error);
                result = false;
                Error = true;
            }
            return result;
        }

        /// <summary>
        /// 言語モデル作成（作成後処理）
        /// </summary>
        /// <param name="model">モデル情報</param>
        /// <returns>Ture：継続　Flase：失敗</returns>
        private bool AfterCreateModel(TableUserLanguageModel model)
        {
            // The model is installed first. If that fails the database is left unchanged and false
            // is returned, so the rows keep their current states.
            SQLiteDB.TypeSqliteErrorCode eret;
            SQLiteDB db = new SQLiteDB();
            eret = SQLiteDB.TypeSqliteErrorCode.Success;
            if (ModelInstall(model.ModelName))
            {
                Log.WriteLog(string.Format("言語モデル作成。モデルインストール。{0}", model.ModelName), Log.TypeNLog.Info);
            }
            else
            {
                Log.WriteLog(string.Format("言語モデル作成失敗。モデルインストール失敗。{0}", model.ModelName), Log.TypeNLog.Error);
                Error = true;
                return false;
            }
            eret = db.ConnectionOpen("setting_caltevex.db", _dbPassword);
            if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
            {
                eret = db.BeginTransaction();
                if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                {
                    // A model queued as Select_Creating becomes Select; any other becomes None.
                    if (model.ModelSelect == (long)TypeLM_ModelSelect.Select_Creating)
                    {
                        eret = db.UpdateUserLanguageModel(model.ModelName, TypeLM_ModelSelect.Select);
                    }
                    else
                    {
                        eret = db.UpdateUserLanguageModel(model.ModelName, TypeLM_ModelSelect.None);
                    }
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        // Every cached usable row of the same base is updated: the BaseLM copy is
                        // set to None and earlier built models are set to Deleteing. Example: base
                        // rows "m" (copy, Select) and "m_4" (built) with new "m_5" give "m_5"
                        // Select, "m" None and "m_4" Deleteing. The new model is in the queue, not
                        // in _userLM, so it is never marked here.
                        for (int i = 0; i < _userLM.Count; i++)
                        {
                            if (model.BaseModel == _userLM[i].BaseModel)
                            {
                                if (_userLM[i].ModelType == (long)TypeLM_ModelType.BaseLM)
                                {
                                    eret = db.UpdateUserLanguageModel(_userLM[i].ModelName, TypeLM_ModelSelect.None);
                                }
                                else
                                {
                                    eret = db.UpdateUserLanguageModel(_userLM[i].ModelName, TypeLM_ModelSelect.Deleteing);
                                }
                            }
                        }
                    }
                    if (eret == SQLiteDB.TypeSqliteErrorCode.Success)
                    {
                        eret = db.CommitTransaction();
                    }
                    else
                    {
                        db.RollbackTransaction();
                    }
                }
                db.ConnectionClose();
            }
            // The caches are not changed here; rows marked Deleteing only reach _deleteingLM after
            // the next GetDatabaseModel.
            if (eret != SQLiteDB.TypeSqliteErrorCode.Success)
            {
                Log.WriteLog(string.Format("言語モデル作成失敗。作成完了更新失敗。{0}", model.ModelName), Log.TypeNLog.Error);
                Error = true;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 言語モデル削除
        /// </summary>
        /// <returns></returns>
        public bool DeleteModel()
        {
            // Returns true at once when nothing is marked. Both engine lists are fetched before
            // any deletion, and if either fetch fails no model is touched.
            bool result = true;
            bool isTranscribeUse = false;
            if (_deleteingLM.Count == 0)
            {
                return true;
            }
            string deleteModel;
            List<string> createModelList = new List<string>();
            List<string> installModelList = new List<string>();
            if (!GetCreateModelList(ref createModelList))
            {
                Log.WriteLog("言語モデル削除失敗。モデルリスト取得失敗。", Log.TypeNLog.Error);
                result = false;
            }
            if (result)
            {
                if (!GetInstallModelList(ref installModelList))
                {
                    Log.WriteLog("言語モデル削除失敗。モデルインストールリスト取得失敗。", Log.TypeNLog.Error);
                    result = false;
                }
            }
            if (result)
            {
                for (int i = 0; i < _deleteingLM.Count; i++)
                {
                    deleteModel = _deleteingLM[i].ModelName;
                    // A model still used by a transcription is skipped and kept in the list for a
                    // later call.
                    if (TaskTranscribe.CheckTranscribeModel(deleteModel))
                    {
                        isTranscribeUse = true;
                    }
                    else
                    {
                        // Server-side removal runs only for models the engine reports as created:
                        // installed ones are uninstalled first, then deleted.
                        if (createModelList.IndexOf(deleteModel) >= 0)
                        {
                            if (installModelList.IndexOf(deleteModel) >= 0)
                            {
                                if (ModelUnInstall(deleteModel))
                                {
                                    Log.WriteLog(string.Format("言語モデル削除。モデルアンインストール。{0}", deleteModel), Log.TypeNLog.Info);
                                }
                                else
                                {
                                    Log.WriteLog(string.Format("言語モデル削除失敗。モデルアンインストール失敗。{0}", deleteModel), Log.TypeNLog.Error);
                                    result = false;
                                }
                            }
                            if (ModelDelete(deleteModel))
                            {
                                Log.WriteLog(string.Format("言語モデル削除。モデル削除。{0}", deleteModel), Log.TypeNLog.Info);
                            }
                            else
                            {
                                Log.WriteLog(string.Format("言語モデル削除失敗。モデル削除失敗。{0}", deleteModel), Log.TypeNLog.Error);
                                result = false;
                            }
                        }
                        // The database row is deleted for every model not in use, even when an
                        // engine call failed or the model never existed on the engine.
                        DatabaseDeleteUserModel(_deleteingLM[i].ModelName);
                    }
                }
            }
            // The list is cleared only when every step succeeded and nothing was skipped;
            // otherwise all entries stay, and already handled ones are tried again later.
            if (result && !isTranscribeUse)
            {
                _deleteingLM.Clear();
            }
            return result;
        }

        /// <summary>
        /// 言語モデル作成用単語ファイル作成
        /// </summary>
        /// <returns></returns>
        public bool CreateModelWordFile()
        {
            // Writes all user dictionary words into a new file under the voice folder's temp
            // directory, with a name stamped to the second. Two calls in the same second get the
            // same path, and the second call overwrites the first file.
            Function func = new Function();
            Error = false;
            try
            {
                _wordPath = string.Format("{0}\\{1}\\word_{2}", VR_RS100.ConfigData.Data.VoicePath, "temp", DateTime.Now.ToString("yyyyMMddHHmmss"));
                func.CreateDirectory(_wordPath);
                using (StreamWriter sw = new StreamWriter(_wordPath, false, Encoding.UTF8))
                {
                    // LF line endings are written no matter what the platform default is.
                    sw.NewLine = "\n";
                    // First names, last names and place names share the person and place domain,
                    // followed by product names and corporate names; the abbreviation domain
                    // constant is not used here.
                    CreateModelWordFileData(sw, VR_RS100.SettingData.AdditionalDictionary.FirstName, RUBY_DICTATION_DOMAIN_PERSON_PLACE);
                    CreateModelWordFileData(sw, VR_RS100.SettingData.AdditionalDictionary.LastName, RUBY_DICTATION_DOMAIN_PERSON_PLACE);
                    CreateModelWordFileData(sw, VR_RS100.SettingData.AdditionalDictionary.PlaceName, RUBY_DICTATION_DOMAIN_PERSON_PLACE);
                    CreateModelWordFileData(sw, VR_RS100.SettingData.AdditionalDictionary.ProductName, RUBY_DICTATION_DOMAIN_PRODUCT_MODEL);
                    CreateModelWordFileData(sw, VR_RS100.SettingData.AdditionalDictionary.CorporateName, RUBY_DICTATION_DOMAIN_CORPORATE);
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("言語モデル作成失敗。辞書ファイル作成失敗。{0}", ex.Message), Log.TypeNLog.Error);
                Error = true;
            }
            return !Error;
        }

        /// <summary>
        /// 言語モデル更新用単語ファイルデータ作成
        /// </summary>
        /// <param name="writer">ファイルストリーム</param>
        /// <param name="data">単語</param>
        /// <param name="domain">分野</param>
        private void CreateModelWordFileData(StreamWriter writer, SettingDictionaryItem[] data, string domain)
        {
            // Writes one line per item as word, reading and domain separated by single spaces. For
            // Word "A" and Reading "b" the line is "A b " followed by the domain. An empty array
            // writes nothing; a null array throws, and CreateModelWordFile catches it.
            StringBuilder str = new StringBuilder();
            for (int i = 0; i < data.Length; i++)
            {
                str.Clear();
                str.Append(data[i].Word);
                str.Append(" ");
                str.Append(data[i].Reading);
                str.Append(" ");
                str.Append(domain);
                writer.WriteLine(str);
            }
        }

        /// <summary>
        /// モデルがインストールされているかチェック
        /// </summary>
        /// <returns></returns>
        public bool CheckInstallModel(string modelName)
        {
            // A null name or the default base model counts as installed without asking the engine.
            // Any other name is installed only if the list fetch succeeds and contains it; a
            // failed fetch returns false and sets Error.
            List<string> installModelList = new List<string>();
            if (modelName == null || modelName == DRAVIRIA_DEFAULT_MODEL)
            {
                return true;
            }
            if (GetInstallModelList(ref installModelList))
            {
                if (installModelList.IndexOf(modelName) < 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// モデルファイルがあるかチェック
        /// </summary>
        /// <param name="modelName">モデル名</param>
        /// <returns></returns>
        private bool CheckModelExist(string modelName)
        {
            // Looks in the fixed model folder under the common application data folder. Any of a
            // folder named after the model, a .json file or a .status file counts as existing.
            // Errors are logged and reported as not existing.
            bool result = false;
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + MODEL_PATH_USER;
                if (Directory.Exists(path))
                {
                    if (Directory.Exists(path + "\\" + modelName)
                        || File.Exists(path + "\\" + modelName + ".json")
                        || File.Exists(path + "\\" + modelName + ".status"))
                    {
                        result = true;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.WriteLog(string.Format("言語モデルファイルの有無チェック失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }

        /// <summary>
        /// モデル作成途中ファイル削除
        /// </summary>
        /// <returns></returns>
        public bool DeleteModelCreateing()
        {
            // Deletes leftovers of unfinished builds from the local model folder. A missing folder
            // counts as success, and false means at least one status file could not be read or a
            // deletion failed.
            bool result = true;
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + MODEL_PATH_USER;
                string stas;
                int stat;
                DirectoryInfo dir = new DirectoryInfo(path);
                if (!dir.Exists)
                {
                    return result;
                }
                foreach (FileInfo file in dir.GetFiles("*.status"))
                {
                    using (StreamReader sw = new StreamReader(file.FullName, Encoding.UTF8))
                    {
                        stas = sw.ReadToEnd();
                    }
                    // int.TryParse accepts surrounding whitespace, so content such as "42"
                    // followed by a newline parses. Any content that is not an integer is logged,
                    // and the files are left in place.
                    if (int.TryParse(stas, out stat))
                    {
                        // Only values below 100 lead to deletion; files with 100 or more are kept.
                        if (stat < 100)
                        {
                            // Removes the extension to get the shared base path: "m_5.status"
                            // gives ".../m_5", and the folder, .json and .status with that base
                            // are removed. Reusing path is harmless because GetFiles has already
                            // listed the files.
                            path = file.FullName.Substring(0, file.FullName.Length - file.Extension.Length);
                            try
                            {
                                if (Directory.Exists(path))
                                {
                                    Directory.Delete(path, true);
                                }
                                if (File.Exists(path + ".json"))
                                {
                                    File.Delete(path + ".json");
                                }
                                if (File.Exists(path + ".status"))
                                {
                                    File.Delete(path + ".status");
                                }
                                Log.WriteLog(string.Format("言語モデル作成途中ファイル削除。{0}", file.Name), Log.TypeNLog.Info);
                            }
                            catch (Exception ex)
                            {
                                result = false;
                                Log.WriteLog(string.Format("言語モデル作成途中ファイル削除失敗。削除失敗。{0}。{1}", ex.Message, file.Name), Log.TypeNLog.Error);
                            }
                        }
                    }
                    else
                    {
                        result = false;
                        Log.WriteLog(string.Format("言語モデル作成途中ファイル削除失敗。作成中不明。{0}", file.Name), Log.TypeNLog.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                result = false;
                Log.WriteLog(string.Format("言語モデル作成途中ファイル削除失敗。{0}", ex.Message), Log.TypeNLog.Error);
            }
            return result;
        }
    }
}
