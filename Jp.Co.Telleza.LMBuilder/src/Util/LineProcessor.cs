/*
 * Streams the lines of several input files, in order, through one callback that writes to a single
 * output file. Optional hooks run before the first line and after the last.
 */
using System.IO;

namespace Jp.Co.Telleza.LMBuilder.Util {
    public class LineProcessor {
        public static void Run(
            string[] inputFiles,
            string outputPath,
            System.Action<TextWriter> beginFunc,
            System.Func<string, TextWriter, bool> lineFunc,
            System.Action<TextWriter> endFunc = null) {
            // FileMode.Create truncates an existing output file.
            using (TextWriter output = new StreamWriter(new FileStream(outputPath, FileMode.Create))) {
                beginFunc?.Invoke(output);
                if (lineFunc != null) {
                    foreach (var filePath in inputFiles) {
                        using (TextReader inputTextReader =
                               new StreamReader(new FileStream(filePath, FileMode.Open, FileAccess.Read))) {
                            string line;
                            while ((line = inputTextReader.ReadLine()) != null) {
                                // Each line is trimmed before the callback sees it. Returning
                                // false ends the run at once: later lines and files are skipped
                                // and endFunc is not called, though the writer is still disposed.
                                bool isContinue = lineFunc(line.Trim(), output);
                                if (!isContinue) {
                                    return;
                                }
                            }
                        }
                    }
                }

                endFunc?.Invoke(output);
            }
        }
    }
}
