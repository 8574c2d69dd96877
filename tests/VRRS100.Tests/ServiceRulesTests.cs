/*
 * Checks service rules in three areas. The first is how FileServer.CreateIndex turns a recording
 * file name into an index record. The second is InfoSetting's CSV import and export of dictionary
 * words, word replacements and users, along with its setting checks. The third is TextConvert's
 * katakana conversion. Settings are loaded by serializing a SettingVRRS100 tree to
 * settings_input.json and reading it back through InfoSetting.GetJsonFile, as the service does.
 * CreateIndex depends on the static VR_RS100.SettingData, which is why the settings are assigned
 * before the private method is invoked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using VRRS100;
using VRRS100.Info;
using VRRS100.Json;
using VRRS100.Logic.Server;
using VRRS100.Logic.Sys;
using VRRS100.Logic.Transcribe;
using Xunit;

namespace VRRS100.Tests
{
    /// <summary>
    /// xUnit creates a new instance for every test, so each test gets its own temp folder, made in
    /// the constructor and deleted in Dispose.
    /// </summary>
    public class ServiceRulesTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "vrrs100-tests-" + Guid.NewGuid().ToString("N"));

        public ServiceRulesTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>Loads a settings tree through InfoSetting.GetJsonFile, as the service reads settings_input.json.</summary>
        private InfoSetting LoadSettings(SettingVRRS100 tree)
        {
            string path = Path.Combine(_dir, "settings_input.json");
            File.WriteAllText(path, JsonConvert.SerializeObject(tree));
            InfoSetting setting = new InfoSetting();
            // A settings tree that GetJsonFile rejects fails the test here, not later on a null
            // setting.
            Assert.Equal(InfoSetting.TypeSettingErrorCode.Success, setting.GetJsonFile(path));
            return setting;
        }

        /// <summary>
        /// Returns CreateIndex's result and the filled index for a recording of the given name. The
        /// recording itself is a 44-byte file of zeros in the temp folder.
        /// </summary>
        private bool CreateIndex(string fileName, out InfoIndex index)
        {
            string path = Path.Combine(_dir, fileName);
            File.WriteAllBytes(path, new byte[44]);
            // CreateIndex reads the device name from the static VR_RS100.SettingData. Setting it
            // here is why the index's DeviceName is RS-1.
            VR_RS100.SettingData = LoadSettings(new SettingVRRS100
            {
                SystemSettings = new SettingSystemSettings { Network = new SettingSystemNetwork { ExtensionName = "RS-1" } }
            });
            index = new InfoIndex { FileServerPath = path };
            object[] args = { new Function(), index };
            MethodInfo create = typeof(FileServer).GetMethod("CreateIndex", BindingFlags.NonPublic | BindingFlags.Instance);
            bool ret = (bool)create.Invoke(new FileServer(), args);
            // Reflection writes a ref or out argument back into the args array, so the filled
            // index is read from there.
            index = (InfoIndex)args[1];
            return ret;
        }

        [Fact]
        public void RecordingFileNameBecomesIndexRecord()
        {
            // The leading + becomes * in Address and a in FileName. The party 0000000000 becomes
            // 非通知, and direction 1 gives Called. RecTime is in milliseconds: 09:30:00 to 09:35:30
            // is 330 s, or 330000. FileName is placed under a folder for the start date, 20240105.
            Assert.True(CreateIndex("+81312345678_0000000000_1001_1_20240105093000_20240105093530_zx2sme_01_0001_1.wav", out InfoIndex index));

            Assert.Equal("*81312345678", index.Address);
            Assert.Equal("非通知", index.PartyAddress);
            Assert.Equal("1001", index.DeviceId);
            Assert.Equal(InfoIndex.TypeCallingCalled.Called, index.CallingCalled);
            Assert.Equal(20240105093000, index.RecStartDateTime);
            Assert.Equal(330000, index.RecTime);
            Assert.Equal("RS-1", index.DeviceName);
            Assert.Equal(@"20240105\a81312345678_0000000000_1001_1_20240105093000_20240105093530_zx2sme_01_0001_1.wav", index.FileName);
            Assert.Equal(44, index.FileSize);
        }

        /// <summary>
        /// The first name lacks the last field. The second has month 13 in its start time.
        /// </summary>
        [Theory]
        [InlineData("0312345678_0312345679_1001_1_20240105093000_20240105093530_zx2sme_01_0001.wav")]
        [InlineData("0312345678_0312345679_1001_1_20241305093000_20240105093530_zx2sme_01_0001_1.wav")]
        public void RecordingFileNameWithWrongFieldsIsRejected(string fileName)
        {
            Assert.False(CreateIndex(fileName, out _));
        }

        [Fact]
        public void DictionaryCsvRoundTrip()
        {
            InfoSetting setting = new InfoSetting();
            // Each row is category, word, reading. Three rows fall in categories 0 and 1, and one
            // in category 4.
            string csv = "0,太郎,タロウ\r\n1,山田,ヤマダ\r\n1,勅使河原,テシガワラ\r\n4,東西商事,トウザイショウジ\r\n";
            string error = null;
            List<string> csvList = new List<string>();

            SettingAdditionalDictionary dictionary = setting.CsvToDataLanguageModelWord(csv, ref error, ref csvList);

            Assert.Null(error);
            // Each entry is the row's category and its index within that category. The two
            // category-1 rows therefore give 1,0 and 1,1.
            Assert.Equal(new[] { "0,0", "1,0", "1,1", "4,0" }, csvList);
            // No row fills PlaceName, and it comes back as an empty array rather than null.
            Assert.Empty(dictionary.PlaceName);
            // The checks return null when they find no problem.
            Assert.Null(setting.CheckDictionary(dictionary, csvList));
            InfoSetting loaded = LoadSettings(new SettingVRRS100
            {
                SpeechRecognitionSettings = new SettingSpeechRecognitionSettings { AdditionalDictionary = dictionary }
            });
            // Exporting gives back the imported CSV exactly, including the CRLF line ends and the
            // final line break.
            Assert.Equal(csv, loaded.GetCsvDataLanguageModelWord());
        }

        [Fact]
        public void WordReplaceCsvRoundTrip()
        {
            InfoSetting setting = new InfoSetting();
            // A row holds the replacement word followed by its search words.
            string csv = "東京都,とうきょうと,トウキョウト\r\n";
            string error = null;

            SettingWordReplace[] replace = setting.CsvToDataWordReplace(csv, ref error);

            Assert.Null(error);
            Assert.Null(setting.CheckWordReplace(replace));
            InfoSetting loaded = LoadSettings(new SettingVRRS100
            {
                SpeechRecognitionSettings = new SettingSpeechRecognitionSettings { WordReplace = replace }
            });
            Assert.Equal(csv, loaded.GetCsvDataWordReplace());
        }

        [Fact]
        public void UserCsvRoundTripKeepsEveryUser()
        {
            // Every nested object is set, because the CSV export reads all of them.
            SettingSecurityUser User(string id) => new SettingSecurityUser
            {
                UserId = id, UserName = id, Password = new SettingPassword { Value = "secret" }, Protection = 1,
                UserValidityPeriod = new SettingUserValidityPeriod(), PasswordExpirationDate = new SettingPasswordExpirationDate(),
                RecPlayOperationAuthority = new SettingRecPlayOperationAuthority(), OtherOperationAuthority = new SettingOtherOperationAuthority(),
                AllowUserPasswordChange = 1
            };
            InfoSetting loaded = LoadSettings(new SettingVRRS100
            {
                SecuritySettings = new SettingSecuritySettings { User = new[] { User("admin"), User("u1") } }
            });
            string csv = loaded.GetCsvDataUser();
            // The same row again with password type 1 (plain text).
            string plainRow = csv.Split(new[] { "\r\n" }, StringSplitOptions.None)[1].Replace("u1,u1,0,", "u2,u2,1,");
            string error = null;

            // The copied row needs its own CRLF, like the exported rows.
            SettingSecuritySettings imported = loaded.CsvToDataUser(csv + plainRow + "\r\n", ref error);

            Assert.Null(error);
            Assert.Equal(new[] { "admin", "u1", "u2" }, Array.ConvertAll(imported.User, u => u.UserId));
            // The plain-text row keeps its protection and password-change flags.
            Assert.Equal(1, imported.User[2].Protection);
            Assert.Equal(1, imported.User[2].AllowUserPasswordChange);
        }

        [Fact]
        public void SecurityCheckNamesTheUsersInvalidAuthorityFlag()
        {
            SettingSecurityUser user = new SettingSecurityUser
            {
                UserId = "u1", UserName = "u1", Protection = 1,
                UserValidityPeriod = new SettingUserValidityPeriod { StartDate = 20240101, EndDate = 20241231 }, PasswordExpirationDate = new SettingPasswordExpirationDate(),
                RecPlayOperationAuthority = new SettingRecPlayOperationAuthority { PlayFlag = 2 }, OtherOperationAuthority = new SettingOtherOperationAuthority()
            };
            SettingSecuritySettings settings = new SettingSecuritySettings { User = new[] { user } };

            // A flag value of 2 is rejected, and the message names the flag in parentheses.
            // PlayFlag is reset before AlarmClear is set, so the second message refers to
            // AlarmClear alone.
            Assert.Contains("(再生フラグ)", new InfoSetting().CheckSecuritySettings(settings));
            user.RecPlayOperationAuthority.PlayFlag = 0;
            user.OtherOperationAuthority.AlarmClear = 2;
            Assert.Contains("(アラーム解除)", new InfoSetting().CheckSecuritySettings(settings));
        }

        /// <summary>
        /// The bad rows are: one missing its reading, one with category 5, and one with a
        /// non-numeric category.
        /// </summary>
        [Theory]
        [InlineData("0,太郎\r\n")]
        [InlineData("5,太郎,タロウ\r\n")]
        [InlineData("x,太郎,タロウ\r\n")]
        public void DictionaryCsvWithBadRowIsRejected(string csv)
        {
            string error = null;
            List<string> csvList = new List<string>();

            // A bad row makes the import return null and set the error, not return a partial
            // dictionary.
            Assert.Null(new InfoSetting().CsvToDataLanguageModelWord(csv, ref error, ref csvList));
            Assert.NotNull(error);
        }

        [Fact]
        public void WordReplaceCsvWithMoreThanTenSearchWordsIsRejected()
        {
            string error = null;

            // The replacement A is followed by eleven search words, one more than the allowed ten.
            Assert.Null(new InfoSetting().CsvToDataWordReplace("A,1,2,3,4,5,6,7,8,9,10,11\r\n", ref error));
            Assert.NotNull(error);
        }

        [Fact]
        public void DictionaryCheckRejectsReadingOutsideKatakanaRepeatedAndBuiltInWords()
        {
            InfoSetting setting = new InfoSetting();
            SettingDictionaryItem[] none = new SettingDictionaryItem[0];
            // Only LastName gets items. The other lists are empty arrays, not null.
            Func<SettingDictionaryItem[], SettingAdditionalDictionary> lastNames = items => new SettingAdditionalDictionary
            {
                FirstName = none, LastName = items, PlaceName = none, ProductName = none, CorporateName = none
            };
            SettingDictionaryItem yamada = new SettingDictionaryItem { Word = "山田", Reading = "ヤマダ" };

            Assert.Null(setting.CheckDictionary(lastNames(new[] { yamada }), null));
            Assert.NotNull(setting.CheckDictionary(lastNames(new[] { new SettingDictionaryItem { Word = "山田", Reading = "やまだ" } }), null));
            Assert.NotNull(setting.CheckDictionary(lastNames(new[] { yamada, yamada }), null));
            // 佐藤 is rejected although its reading is katakana and it appears only once.
            Assert.NotNull(setting.CheckDictionary(lastNames(new[] { new SettingDictionaryItem { Word = "佐藤", Reading = "サトウ" } }), null));
            // A dictionary whose lists are all unset fails the check.
            Assert.NotNull(setting.CheckDictionary(new SettingAdditionalDictionary(), null));
        }

        [Fact]
        public void WordReplaceCheckRejectsSearchWordEqualToReplacementOrRepeated()
        {
            InfoSetting setting = new InfoSetting();

            // The three rejected cases are: a search word equal to the replacement, the same
            // search word twice, and an empty search word.
            Assert.NotNull(setting.CheckWordReplace(new[] { new SettingWordReplace { ReplaceWord = "東京", SearchWord = new[] { "東京" } } }));
            Assert.NotNull(setting.CheckWordReplace(new[] { new SettingWordReplace { ReplaceWord = "東京", SearchWord = new[] { "とうきょう", "とうきょう" } } }));
            Assert.NotNull(setting.CheckWordReplace(new[] { new SettingWordReplace { ReplaceWord = "東京", SearchWord = new[] { "" } } }));
        }

        [Fact]
        public void TextConvertReadsWordsAsKatakanaPronunciation()
        {
            // The expected output is the pronunciation form, with long-vowel marks. For example,
            // 東京 becomes トーキョー rather than トウキョウ, followed by ニ and イキマス.
            Assert.Equal("トーキョーニイキマス", new TextConvert().ConvertKatakana("東京に行きます"));
        }
    }
}
