/*
 * Reads named request parameters (container, model, user and N-best count) from the HTTP request,
 * first from the headers and then from the query string when no header matches. Keys are compared
 * without regard to case, and the first matching key wins. GetNBestNum builds on GetHeaderValue
 * and turns the raw text into a count that always lies within the allowed range.
 */
using Jp.Co.Telleza.RDService.RDCommon;
using Microsoft.AspNetCore.Http;

namespace Jp.Co.Telleza.RDService.WebApi
{
    public class RequestParam
    {
        /// <summary>
        /// NBEST_MIN and NBEST_MAX form the inclusive range for the N-best count; any value outside
        /// it falls back to NBEST_MIN.
        /// </summary>
        private const int NBEST_MIN = 1;
        private const int NBEST_MAX = 20;

        /// <summary>
        /// Container Name取得ヘッダ
        /// </summary>
        public static string HeaderContainerName { get => "x-rd-container-name"; }

        /// <summary>
        /// モデルID取得ヘッダ
        /// </summary>
        public static string HeaderModelName { get => "x-rd-model-name"; }

        /// <summary>
        /// ユーザID取得ヘッダ
        /// </summary>
        public static string HeaderUserID { get => "x-rd-user-id"; }

        /// <summary>
        /// NBEST数取得ヘッダ
        /// </summary>
        public static string HeaderNbestNum { get => "x-rd-nbest-num"; }

        /// <summary>
        /// Scans every header key with a case-insensitive compare and returns the first match, so
        /// "X-RD-USER-ID" matches HeaderUserID. If no header matches, the query string is tried, so
        /// the result is null when neither source has the key.
        /// </summary>
        public static string GetHeaderValue(HttpContext context, string key)
        {
            IHeaderDictionary headers = context.Request.Headers;

            foreach (var hkey in headers.Keys)
            {
                if (string.Compare(hkey, key, true) == 0)
                {
                    string value = headers[hkey];
                    RDLogger.Debug("{0} return {2}. [Key={1}]", RDLogger.CallerInfo(), key, value);
                    return value;
                }
            }
            RDLogger.Debug("{0} value not found. [Key={1}]", RDLogger.CallerInfo(), key);
            // Callers can therefore pass a parameter as "?x-rd-model-name=..." when they cannot
            // set headers.
            return GetHeaderValueFromQueryString(context, key);
        }

        /// <summary>
        /// NBEST数取得
        /// </summary>
        public static int GetNBestNum(HttpContext context)
        {
            // Used when the parameter is absent or empty.
            int nBestNum = NBEST_MIN;
            string strNbestNum = GetHeaderValue(context, HeaderNbestNum);
            if (!string.IsNullOrEmpty(strNbestNum))
            {
                // A failed TryParse leaves nBestNum at 0, so both branches must reset it. For
                // example, "abc" becomes 1, "0" becomes 1, "25" becomes 1 because 25 > 20, and "5"
                // stays 5.
                if (int.TryParse(strNbestNum, out nBestNum))
                {
                    if(nBestNum < NBEST_MIN || NBEST_MAX < nBestNum)
                    {
                        nBestNum = NBEST_MIN;
                    }
                }
                else
                {
                    nBestNum = NBEST_MIN;
                }
            }
            return nBestNum;
        }

        /// <summary>
        /// Uses the same case-insensitive first-match scan as the header lookup, but over the query
        /// keys.
        /// </summary>
        private static string? GetHeaderValueFromQueryString(HttpContext context, string key)
        {
            IQueryCollection query = context.Request.Query;

            foreach (var queryKey in query.Keys)
            {
                if (string.Compare(queryKey, key, true) == 0)
                {
                    string value = query[queryKey];
                    RDLogger.Debug("{0} return {2}. [Key={1}]", RDLogger.CallerInfo(), key, value);
                    return value;
                }
            }
            RDLogger.Debug("{0} value not found. [Key={1}]", RDLogger.CallerInfo(), key);
            return null;
        }
    }
}
