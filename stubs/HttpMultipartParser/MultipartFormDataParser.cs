// Stand-in for the NuGet package HttpMultipartParser (not served here): the members the VR-RS100
// REST API calls (MultipartFormDataParser.Parse, Files, Parameters and their parts). The boundary
// is taken from the body's first line, as the request's Content-Type is not handed in; the
// sections are read by Microsoft.AspNetCore.WebUtilities' MultipartReader.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.Net.Http.Headers;

namespace HttpMultipartParser
{
    /// <summary>
    /// The library's FilePart also carries the part's field name, file name and content type; this
    /// stub keeps only the section's bytes, so a caller can't tell one uploaded file from another
    /// except by order.
    /// </summary>
    public class FilePart
    {
        public FilePart(Stream data)
        {
            Data = data;
        }

        public Stream Data { get; }
    }

    public class ParameterPart
    {
        public ParameterPart(string name, string data)
        {
            Name = name;
            Data = data;
        }

        public string Name { get; }
        public string Data { get; }
    }

    public class MultipartFormDataParser
    {
        private readonly List<FilePart> _files = new List<FilePart>();
        private readonly List<ParameterPart> _parameters = new List<ParameterPart>();

        public IReadOnlyList<FilePart> Files => _files;
        public IReadOnlyList<ParameterPart> Parameters => _parameters;

        public static MultipartFormDataParser Parse(Stream stream)
        {
            var body = new MemoryStream();
            stream.CopyTo(body);
            body.Position = 0;

            var parser = new MultipartFormDataParser();
            var reader = new MultipartReader(ReadBoundary(body), body);
            MultipartSection section;
            while ((section = reader.ReadNextSectionAsync().GetAwaiter().GetResult()) != null)
            {
                if (!ContentDispositionHeaderValue.TryParse(section.ContentDisposition, out var disposition))
                {
                    continue;
                }
                if (disposition.IsFileDisposition())
                {
                    var data = new MemoryStream();
                    section.Body.CopyTo(data);
                    data.Position = 0;
                    parser._files.Add(new FilePart(data));
                }
                else
                {
                    string name = HeaderUtilities.RemoveQuotes(disposition.Name).ToString();
                    parser._parameters.Add(new ParameterPart(name, section.ReadAsStringAsync().GetAwaiter().GetResult()));
                }
            }
            return parser;
        }

        // The first line of a multipart body is "--" followed by the boundary.
        private static string ReadBoundary(MemoryStream body)
        {
            byte[] bytes = body.GetBuffer();
            int length = (int)body.Length;
            int end = 0;
            while (end < length && bytes[end] != '\r' && bytes[end] != '\n')
            {
                end++;
            }
            string line = Encoding.UTF8.GetString(bytes, 0, end).Trim();
            if (!line.StartsWith("--") || line.Length == 2)
            {
                throw new InvalidDataException("Multipart body does not start with a boundary.");
            }
            return line.Substring(2);
        }
    }
}
