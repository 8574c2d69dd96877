/*
 * Small file-system helpers used by the build steps. They cover directory creation and recursive
 * copying, overwriting file copies, a fresh temporary working directory, path separator
 * normalization and quoting of paths for command lines.
 */
using System.IO;

namespace Jp.Co.Telleza.LMBuilder.Util {
    public class FileUtil {
        public static void CreateDirIfNotExists(string dir) {
            if (!Directory.Exists(dir)) {
                Directory.CreateDirectory(dir);
            }
        }
        public static void CopyFile(string srcPath, string dstPath) {
            File.Copy(srcPath, dstPath, true);
        }
        
        /// <summary>
        /// The directory gets a random name under the system temp path. Any existing directory of
        /// that name is removed first, so the result is always empty.
        /// </summary>
        public static string CreateWorkingDirectory() {
            var workingDir = Path.Join(Path.GetTempPath(), Path.GetRandomFileName());
            
            DeleteDirectoryIfExists(workingDir);
            CreateDirIfNotExists(workingDir);

            return workingDir;
        }
        
        public static void DeleteDirectoryIfExists(string workingDir) {
            if (Directory.Exists(workingDir)) {
                Directory.Delete(workingDir, true);
            }
        }
        
        /// <summary>
        /// Copies the files, then recurses into subdirectories. Existing destination files are
        /// overwritten, and destination files absent from the source are left in place.
        /// </summary>
        public static void CopyDirectory(string srcDir, string dstDir) {
            DirectoryInfo dir = new DirectoryInfo(srcDir);

            if (!dir.Exists) {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: " + srcDir);
            }

            DirectoryInfo[] dirs = dir.GetDirectories();

            CreateDirIfNotExists(dstDir);

            foreach (FileInfo file in dir.GetFiles()) {
                string dstFile = Path.Join(dstDir, file.Name);
                file.CopyTo(dstFile, true);
            }

            foreach (DirectoryInfo subdir in dirs) {
                string newDstDir = Path.Join(dstDir, subdir.Name);
                CopyDirectory(subdir.FullName, newDstDir);
            }
        }

        public static string Normalize(string path) {
            if (path == null) {
                return string.Empty;
            }

            // Both slash kinds become the platform separator, so "a/b\c" becomes "a\b\c" on
            // Windows. Null becomes an empty string.
            return path.Replace('/', Path.DirectorySeparatorChar).Replace('\\', Path.DirectorySeparatorChar);
        }

        public static string EnclosePathStr(string pathStr) {
            // A path already wrapped in double quotes is returned unchanged, so quoting twice is
            // harmless.
            if (pathStr.StartsWith("\"") && pathStr.EndsWith("\"")) {
                return pathStr;
            }
            return $"\"{pathStr}\"";
        }
    }
}
