/*
 * Finds where an external tool is installed and provides path helpers. GetExtDir gets the install
 * folder from the registry on Windows, or from rpm's file list elsewhere. It then picks the tool's
 * file and returns that file's folder with normalized separators; ExecPath relies on it for both
 * tool directories. Normalize unifies separators, and CopyDirectory copies a directory tree
 * recursively.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

using Jp.Co.Telleza.BuildLMService.Model;

namespace Jp.Co.Telleza.BuildLMService.Util
{
    public static class FileUtil
    {
        // テスト用にデリゲートを差し込めるようにしている
        internal static Func<bool> IsWindows = OperatingSystem.IsWindows;

        public static string GetExtDir(string packageName, string fileName)
        {
            var path = String.Empty;
            if (IsWindows.Invoke())
            {
                // The registry key under HKLM SOFTWARE is named after the package, and its Path
                // value holds the install folder.
                var key_path = String.Format("SOFTWARE\\GalmeRel, Ltd.\\{0}", packageName);
                using RegistryKey? key = Registry.LocalMachine.OpenSubKey(key_path);
                if (key is not null)
                {
                    path = (String)key.GetValue("Path");
                    // The whole install tree is scanned, and the first file ending in fileName +
                    // ".exe" wins; for example, fileName BuildLM matches ...\bin\BuildLM.exe. When
                    // nothing matches, Find returns null.
                    var files = new List<string>(Directory.GetFiles(path, "*", SearchOption.AllDirectories));
                    path = files.Find(element => element.EndsWith(fileName + ".exe"));
                    LMServiceLogger.Debug(fileName + " path:" + path);
                    
                    key.Close();
                }
            }
            else
            {
                ExtRunner runner = new();
                // rpm -ql prints the package's files one per line. Each line ending in fileName or
                // fileName + ".sh" overwrites path, so the last match is kept. A non-zero rpm exit
                // throws from ExtRunner.Run.
                runner.Run("rpm", new string[] { "-ql", packageName }, (object sender, DataReceivedEventArgs args) => {
                    if (!string.IsNullOrEmpty(args.Data))
                    {
                        if (args.Data.EndsWith(fileName) || args.Data.EndsWith(fileName + ".sh"))
                        {
                            path = args.Data;
                            LMServiceLogger.Debug(fileName + " path:" + path);
                        }
                    }
                }, null);
            }
            // Only the folder of the found file is returned; a null path gives null from
            // Path.GetDirectoryName, and Normalize turns that into an empty string.
            return Normalize(Path.GetDirectoryName(path));
        }

        public static string Normalize(string path)
        {
            // Null becomes an empty string. Otherwise, on Windows "C:/tools\bin" becomes
            // "C:\tools\bin", and on Linux backslashes become slashes.
            if (path is null) return string.Empty;
            //スラッシュを置換 文字列を比較したい場合に必要
            return path.Replace('/', Path.DirectorySeparatorChar)
                       .Replace('\\', Path.DirectorySeparatorChar);
        }

        public static void CopyDirectory(string srcDir, string dstDir)
        {
            // Get the subdirectories for the specified directory.
            var dir = new DirectoryInfo(srcDir);

            // The source must exist; the destination is created when needed, and files already
            // there are overwritten.
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + srcDir);
            }

            // Subdirectories are listed before anything is written, then copied depth first after
            // the files at this level.
            DirectoryInfo[] dirs = dir.GetDirectories();

            // If the destination directory doesn't exist, create it.
            Directory.CreateDirectory(dstDir);

            // Get the files in the directory and copy them to the new location.
            var files = dir.GetFiles();
            foreach (var file in files)
            {
                var destPath = Path.Combine(dstDir, file.Name);
                file.CopyTo(destPath, true);
            }

            // Copy the subdirectories recursively.
            foreach (var subdir in dirs)
            {
                var destPath = Path.Combine(dstDir, subdir.Name);
                CopyDirectory(subdir.FullName, destPath);
            }
        }
    }
}
