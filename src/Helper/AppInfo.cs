/*
 * Reads the entry assembly's AssemblyProduct attribute and returns its Product text, or "Unknown"
 * when the attribute is absent.
 */
using System.Reflection;
using System.Linq;

namespace TouchDesigner.Helper
{
    public static class AppInfo
    {
        #region Metadatas

        public static string GetProductName()
        {
            var attribute = Assembly.GetEntryAssembly()
                                    .GetCustomAttributes(typeof(AssemblyProductAttribute))
                                    .OfType<AssemblyProductAttribute>().FirstOrDefault();
            return attribute?.Product ?? "Unknown";
        }
        #endregion

    }
}
