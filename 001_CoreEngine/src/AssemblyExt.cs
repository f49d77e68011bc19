/*
 * Finds the folder of the running assembly by turning its CodeBase URI into an unescaped local
 * path, so escaped characters such as %20 become real ones.
 */
using System;
using System.IO;
using System.Reflection;

namespace CoreEngine
{
    public static class AssemblyExt
    {
        public static string AssemblyDirectory
        {
            get
            {
                string codeBase = Assembly.GetExecutingAssembly().CodeBase;
                var uri = new UriBuilder(codeBase);
                string path = Uri.UnescapeDataString(uri.Path);
                return Path.GetDirectoryName(path);
            }
        }
    }
}
