/*
 * Loads an assembly file and creates an instance of a named class from it, returned as type T.
 */
using System.Reflection;

namespace Jp.Co.Telleza.RDService.RDCommon
{
    public static class AssemblyLoader
    {
        public static T GetClass<T>(string classPath, string assemblyPath)
        {
            RDLogger.Debug("Loading Assembly. [assemblyName={0}]", assemblyPath);
            Assembly assembly = Assembly.LoadFrom(assemblyPath);

            RDLogger.Debug("Create Class. [classPath={0}]", classPath);
            // When classPath names no type in the assembly, CreateInstance yields null, so the
            // caller gets null rather than an exception.
            return (T)assembly.CreateInstance(classPath);
        }
    }
}
