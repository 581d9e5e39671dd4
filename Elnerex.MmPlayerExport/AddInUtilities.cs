using System.Reflection;
using System.IO;

namespace Elnerex
{
    /// <summary>
    /// Utility methods that are generally useful for all sample projects.
    /// </summary>
    public static class AddInUtilities
    {
        /// <summary>
        /// Gets this assembly's title.
        /// </summary>
        /// <returns>The value of the AssemblyTitle attribute.</returns>
        public static string AssemblyTitle
        {
            get 
            { 
                // The assembly must carry an AssemblyTitle attribute; with none, indexing element
                // 0 throws.
                object[] attributes = typeof(AddInUtilities).Assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), true);
                AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                return titleAttribute.Title;
            }
        }

        /// <summary>
        /// Resolves the path to an image file packaged with a sample's plugin.
        /// </summary>
        /// <param name="fileName">The name of the image file.</param>
        /// <returns>The resolved full path to the image file.</returns>
        public static string ImagePath(string fileName)
        {
            string assemblyLocation = Assembly.GetExecutingAssembly().Location;
            string pluginPath = Path.GetDirectoryName(assemblyLocation);
            // Files are always looked up in the sys subfolder next to the assembly, e.g. "<plugin
            // folder>\sys\ExportToPlayerIcon16x16.ico".
            string path = Path.Combine(pluginPath, "sys");
            path = Path.Combine(path, fileName);
            return path;
        }
    }
}
