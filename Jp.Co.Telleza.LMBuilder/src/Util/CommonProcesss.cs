/*
 * Gzip helpers usable as build steps, plus progress reporting. DecodeNGram decompresses an n-gram
 * file to a plain file and EncodeNGram compresses one; both create or truncate the destination.
 * Progress only logs at Info level, so progress reaches a caller only through a registered logger.
 */
using System;
using System.IO.Compression;

namespace Jp.Co.Telleza.LMBuilder.Util {
    public class DecodeNGram : IStepFunc
    {
        private string SrcNgramPath { get; }
        private string DstNgramPath { get; }

        public DecodeNGram(
            string srcNgramPath,
            string dstNgramPath) {
            SrcNgramPath = srcNgramPath;
            DstNgramPath = dstNgramPath;
        }

        public void Exec() {
            // The source must be gzip data; GZipStream throws InvalidDataException when reading a
            // non-gzip file.
            using (GZipStream srcStream = new GZipStream(System.IO.File.OpenRead(SrcNgramPath),
                       CompressionMode.Decompress)) {
                using (var decFileStream = new System.IO.FileStream(DstNgramPath, System.IO.FileMode.Create)) {
                    srcStream.CopyTo(decFileStream);
                }
            }
        }
    }

    public class EncodeNGram : IStepFunc
    {
        private string SrcNgramPath { get; }
        private string DstNgramPath { get; }

        public EncodeNGram(
            string srcNgramPath,
            string dstNgramPath) {
            SrcNgramPath = srcNgramPath;
            DstNgramPath = dstNgramPath;
        }

        public void Exec() {
            using (var srcFileStream = new System.IO.FileStream(SrcNgramPath, System.IO.FileMode.Open)) {
                using (var dstFileStream = new System.IO.FileStream(DstNgramPath, System.IO.FileMode.Create)) {
                    // The gzip stream is disposed before the file stream, which flushes the gzip
                    // trailer into the file.
                    using (GZipStream dstStream = new GZipStream(dstFileStream, CompressionMode.Compress)) {
                        srcFileStream.CopyTo(dstStream);
                    }
                }
            }
        }
    }

    public class Progress {
        public static void Toward(int value) {
            Util.BuildLMLogger.Info($"Progress:{value}");
        }
    }
}
