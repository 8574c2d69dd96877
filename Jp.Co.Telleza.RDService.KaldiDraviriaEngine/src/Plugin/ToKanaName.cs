/*
 * Parses each JSON result, and on a "final" status rewrites name-tagged words to their
 * pronunciations, rebuilds every n-best and context text, and appends the first context's text to
 * that channel's buffer. On "complete" it puts the buffered text in the first context and empties
 * the buffer. Any failure returns the input unchanged.
 */
using Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Response;
using Jp.Co.Telleza.RDService.RDCommon;
using System;
using System.Collections.Generic;

namespace Jp.Co.Telleza.RDService.KaldiDraviriaEngine.Plugin
{
    public class ToKanaName : IResultPlugin
    {
        /// <summary>
        /// Only channels 0 and 1 are seeded, so any other channel throws and the caught path
        /// returns the original JSON.
        /// </summary>
        private Dictionary<int, string> Text { get; set; } = new Dictionary<int, string>();
        private static string KanaNamePos { get; } = "名詞-固有名詞-人名-名";
        private static string KanaFamilyPos { get; } = "名詞-固有名詞-人名-姓";
        public ToKanaName()
        {
            Text[0] = string.Empty;
            Text[1] = string.Empty;
        }

        public bool SetParam(string setting)
        {
            // Ignores the setting and always returns false.
            return false;
        }

        public string Apply(string json)
        {
            try
            {
                KaldiDraviriaResponse response = JsonIO.JsonToObject<KaldiDraviriaResponse>(json);
                if (response.Status == "final")
                {
                    response = Apply(response);
                    // The text is joined without a separator, so finals "ab" then "cd" buffer
                    // "abcd".
                    Text[response.Ch.Value] += response.Contexts[0].Text;
                }
                else if (response.Status == "complete")
                {
                    response.Contexts[0].Text = Text[response.Ch.Value];
                    Text[response.Ch.Value] = string.Empty;
                }
                return JsonIO.ObjectToJson(response);
            }
            catch
            {
                return json;
            }
        }

        private KaldiDraviriaResponse Apply(KaldiDraviriaResponse response)
        {
            foreach (AsrResponseContext context in response.Contexts)
            {
                foreach (AsrNBest nbest in context.NBest)
                {
                    string sentence = string.Empty;
                    foreach (AsrNBestWord word in nbest.Words)
                    {
                        if (word.Pos.Contains(KanaFamilyPos) || word.Pos.Contains(KanaNamePos)) word.Text = word.Pron;
                        sentence += word.Text;
                    }
                    nbest.Text = sentence;
                }
                // With no n-best entries, the context keeps its existing text.
                if (0 < context.NBest.Count) context.Text = context.NBest[0].Text;
            }
            return response;
        }
    }
}
