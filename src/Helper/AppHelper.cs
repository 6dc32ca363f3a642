using Microsoft.Win32;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using TouchDesigner.ViewModels;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// Static helpers for application paths and project file locations.
    /// </summary>
    public class AppHelper
    {
        public static readonly string DefProjectName = "Panel-Projekt";

        ///<Summary>
        /// Gets the application startup path.
        /// </Summary>
        public static string GetAppPath()
        {
            return AppDomain.CurrentDomain.BaseDirectory;
        }


        /// <summary>
        /// Gets the application work path (Base or root directory of application).
        /// </summary>
        public static string GetAppWorkPath()
        {
            return GetAppPath();
        }

        /// <summary>
        /// Gets the current application work path.
        /// </summary>
        public static string GetWorkPath()
        {
            // Resolves "." against the process's current directory, which can differ from the base
            // directory returned by GetAppPath.
            return Path.GetFullPath(".");
        }

        /// <summary>
        /// Construct project file path from given parameters
        /// </summary>
        /// <param name="rootPath">Project file base dir path</param>
        /// <param name="fileName">Project name/file body</param>
        /// <param name="serialNo">Serial number in Zx, x is 1..4</param>
        /// <param name="appendFileNameSubPath">Append project file name to base path true/false</param>
        /// <returns>completed file path (base path + file name including extension)</returns>
        public static string BuildProjectFilePath(string rootPath, string fileName, int serialNo, bool appendFileNameSubPath)
        {
            string pth = null;

            // Only rootPath is checked; null or empty throws.
            if (string.IsNullOrEmpty(rootPath))
            {
                throw new ArgumentNullException("Unintialized path parameter");
            }

            pth = rootPath;
            if (appendFileNameSubPath)
            {
                pth = Path.Combine(pth, fileName);
            }

            // File name is fileName followed by serialNo and the extension. For example, root
            // "C:\P", name "Panel", serial 2 and append true give "C:\P\Panel\Panel2" plus
            // Globals.DocumentFileExt.
            pth = Path.Combine(pth, fileName + serialNo + Globals.DocumentFileExt);

            return pth;
        }

        // Copy specified file to panel project resource area
        /// <summary>
        /// Copy file to project path area.
        /// </summary>
        /// <param name="srcFilePath">Source file path</param>
        /// <param name="resourcePath">Target resource path</param>
        /// <returns>File path as string or null, if something was wrong.</returns>
        public static string CopyExternalImageFileToProject(string srcFilePath, string resourcePath)
        {
            string localResourcePath;
            string localFilePath = null;
            bool isException = false;

            // A null or empty source returns null without copying.
            if (!string.IsNullOrEmpty(srcFilePath))
            {
                // Only the file name is kept, so sources with the same name in different folders
                // land on the same target and overwrite each other.
                localResourcePath = Path.GetFileName(srcFilePath);
                localFilePath = Path.Combine(resourcePath, localResourcePath);
                // When the source already is the target path, nothing is copied and the path is
                // returned. The comparison is ordinal and case-sensitive.
                if (!srcFilePath.Equals(localFilePath))
                {
                    try
                    {
                        File.Copy(srcFilePath, localFilePath, true);
                    }
                    catch (Exception ex)
                    {
                        isException = true;
                        System.Console.Error.WriteLine("File copy failed src/dst: " + srcFilePath + " / " + localFilePath);
                        System.Console.Error.WriteLine("Exception cause: " + ex.Message);
                    }

                    // A failure is reported only as a null return, with the details written to
                    // stderr.
                    if (isException)
                    {
                        localFilePath = null;
                    }
                }
            }

            return localFilePath;
        }

        /// <summary>
        /// Combinde file name with path.
        /// </summary>
        /// <param name="file">Filename</param>
        /// <param name="path">Path to combine</param>
        public static string BuildFullFilePathWithPath(string file, string path)
        {
            string fullFile = null;

            // A null or empty file gives null. Any directory part of file is dropped, and an empty
            // path returns the bare name.
            if (!string.IsNullOrEmpty(file))
            {
                file = Path.GetFileName(file);
                if (string.IsNullOrEmpty(path))
                {
                    fullFile = file;
                }
                else
                {
                    fullFile = Path.Combine(path, file);
                }
            }

            return fullFile;
        }
    } // Class
} // Namespace
