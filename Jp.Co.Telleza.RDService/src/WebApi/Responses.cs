/*
 * Shapes the web API's JSON output. EncodedJsonStringOutputFormatter writes string results
 * verbatim and serializes anything else with System.Text.Json, so ErrorJsonResponse can pass
 * already-serialized JSON through unchanged. InvalidModelStateResponse turns model validation
 * failures into that error JSON, and the response classes are the data contracts the batch API
 * returns.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.Extensions.Primitives;
using Jp.Co.Telleza.RDService.RDCommon;
using Jp.Co.Telleza.RDService.RDCommon.Audio;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using NAudio.Wave;
using Microsoft.Net.Http.Headers;
using System.Linq;
using Jp.Co.Telleza.RDService.RDEngine.Buffer;
using Microsoft.AspNetCore.Mvc.Formatters;
using Microsoft.AspNetCore.Http;
using System.Text.Json;
using System.Runtime.Serialization;

namespace Jp.Co.Telleza.RDService.WebApi
{
    public class EncodedJsonStringOutputFormatter : TextOutputFormatter
    {
        public EncodedJsonStringOutputFormatter()
        {
            SupportedMediaTypes.Add(MediaTypeHeaderValue.Parse("application/json"));

            SupportedEncodings.Add(Encoding.UTF8);
        }

        public override async Task WriteResponseBodyAsync(OutputFormatterWriteContext context, Encoding selectedEncoding)
        {
            // A string is taken as finished JSON and written as it is, with no quoting or
            // escaping.
            if (context.Object is string json)
            {
                await context.HttpContext.Response.WriteAsync(json);
            }
            else
            {
                // Other objects go through a new System.Text.Json formatter with default options,
                // and System.Text.Json does not read DataMember names.
                await new SystemTextJsonOutputFormatter(new JsonSerializerOptions()).WriteResponseBodyAsync(context, selectedEncoding);
            }
        }
    }

    public static class InvalidModelStateResponse
    {
        /// <summary>
        /// Collects every model-state error under a fixed heading line, each as a tab-indented 'key
        /// : message' line. The first error that mentions a too-large request body returns 413 with
        /// only that message. Otherwise the result is 400 with all lines joined by newlines.
        /// </summary>
        public static IActionResult Create(ActionContext context)
        {
            var errors = new List<string> { "One or more model validation errors occurred." };
            foreach (var key in context.ModelState.Keys)
            {
                foreach (var error in context.ModelState[key].Errors)
                {
                    if (error.ErrorMessage.Contains("Request body too large."))
                    {
                        return ErrorJsonResponse(413, error.ErrorMessage);
                    }
                    errors.Add($"\t{key} : {error.ErrorMessage}");
                }
            }
            return ErrorJsonResponse(400, string.Join("\n", errors));
        }

        private static IActionResult ErrorJsonResponse(int statusCode, string message)
        {
            return new ObjectResult(JsonIO.ObjectToJson(new ApiErrorResponse() { ErrorMessage = message }))
            {
                StatusCode = statusCode
            };
        }
    }

    /// <summary>
    /// API response base
    /// </summary>
    [DataContract]
    public class ResponseBase
    {
        /// <summary>
        /// Every response reports 'ok' unless a subclass sets otherwise, as ApiErrorResponse does
        /// with 'error'.
        /// </summary>
        [DataMember(Name = "result", EmitDefaultValue = false)]
        public string Result { get; set; } = "ok";

        public string Desc { get; set; } = string.Empty;
    }

    /// <summary>
    /// JSON response for unsuccess requests
    /// </summary>
    [DataContract]
    public class ApiErrorResponse : ResponseBase
    {
        [DataMember(Name = "error")]
        public string? ErrorMessage { get; set; }

        public ApiErrorResponse()
        {
            Result = "error";
        }
    }

    [DataContract]
    public class RegisterApiResponse : ResponseBase
    {
        [DataMember(Name = "job")]
        public BatchAsrJobId Job { get; set; } = null!;
    }

    [DataContract]
    public class ResultApiResponse : ResponseBase
    {
        [DataMember(Name = "summary", EmitDefaultValue = false)]
        public BatchAsrJobSummary Summary { get; set; }

        [DataMember(Name = "done", EmitDefaultValue = false)]
        public List<BatchAsrResultDetail>? Done { get; set; }
    }

    [DataContract]
    public class SummaryApiResponse : ResponseBase
    {
        /// <summary>
        /// Set by the caller to the number of summaries in the list.
        /// </summary>
        [DataMember(Name = "num")]
        public int JobNum { get; set; }

        [DataMember(Name = "summary")]
        public List<BatchAsrJobSummary> Summarys { get; set; } = new();
    }

    [DataContract]
    public class UnregisterApiResponse : ResponseBase
    {
    }
}
