using System;
using System.Collections.Generic;
using System.IO;

namespace TouchDesigner.Helper
{
    /// <summary>
    /// Directory helper utilities.
    /// </summary>
    public class DirectoryHelper
    {
        /// <summary>
        /// Get information for specified files/path recursivly.
        /// </summary>
        /// <param name="sourceDirName">Base source directory which have to be exists.</param>
        /// <param name="recursive">Recursive operatin true/false</param>
        /// <param name="filter">String array with search patterns (extensions)</param>
        /// <param name="infoList">List with filename/path informations</param>
        /// <returns>List with fileinfo items.</returns>
        public static List<FileInfo> GetDirFileInfos(string sourceDirName, bool recursive, string[] filter, ref List<FileInfo> infoList)
        {
            string errText;

            List<FileInfo> localInfos = null;


            DirectoryInfo dirInfo = new DirectoryInfo(sourceDirName);

            // A list passed in is appended to and returned as the same instance; null starts a new
            // list.
            if (infoList != null)
            {
                localInfos = infoList;
            }
            else
            {
                localInfos = new List<FileInfo>();
            }

            // A missing directory is only logged to stderr and the list is returned unchanged,
            // unlike GetDirFileNames, which throws.
            if (!dirInfo.Exists)
            {
                errText = "Source directory does not exist or could not be found: " + sourceDirName;
                System.Console.Error.WriteLine(errText);
                return localInfos;
            }


            // Each non-empty pattern is searched separately, so a file matching two patterns, such
            // as "*.png" and "*.*", is added twice. A null or empty filter takes all files.
            if ((filter != null) && (filter.Length > 0))
            {
                foreach (var f in filter)
                {
                    if (!string.IsNullOrEmpty(f))
                    {
                        var fileInfos = dirInfo.GetFiles(f);
                        if (fileInfos != null)
                        {
                            foreach (var item in fileInfos)
                            {
                                localInfos.Add(item);
                            }
                        }
                    }
                }
            }
            else
            {
                FileInfo[] fileInfos = dirInfo.GetFiles();
                if (fileInfos != null)
                {
                    foreach (var item in fileInfos)
                    {
                        localInfos.Add(item);
                    }
                }
            }

            // Subdirectories share the same list through ref. A directory's files come before
            // those of its subdirectories, and the patterns apply at every level.
            if (recursive)
            {
                var devInfos = dirInfo.GetDirectories();
                foreach (var item in devInfos)
                {
                    GetDirFileInfos(item.FullName, recursive, filter, ref localInfos);
                }
            }

            return (localInfos);
        }

        /// <summary>
        /// Recursivly get Directory items.
        /// </summary>
        /// <param name="sourceDirName">Base source directory which have to be exists.</param>
        /// <param name="absolute">With flag = true include the absolute path in results</param>
        /// <param name="recursive">Recursive operatin true/false</param>
        /// <param name="namesList">List with directory names</param>
        /// <returns>List with directory names</returns>
        public static List<string> GetDirNames(string sourceDirName, bool absolute, bool recursive, ref List<string> namesList)
        {
            string errText;
            List<string> localList = null;

            DirectoryInfo dirInfo = new DirectoryInfo(sourceDirName);

            if (namesList != null)
            {
                localList = namesList;
            }
            else
            {
                localList = new List<string>();
            }

            if (!dirInfo.Exists)
            {
                errText = "Source directory does not exist or could not be found: " + sourceDirName;
                System.Console.Error.WriteLine(errText);
                return localList;
            }

            DirectoryInfo[] dirs = dirInfo.GetDirectories();

            // Without absolute, entries are bare names, so folders with equal names in different
            // branches cannot be told apart. All direct children are listed before any subtree.
            foreach (var item in dirs)
            {
                if (absolute)
                {
                    localList.Add(item.FullName);
                }
                else
                {
                    localList.Add(item.Name);
                }
            }

            if (recursive)
            {
                foreach (var item in dirs)
                {
                    GetDirNames(item.FullName, absolute, recursive, ref localList);
                }
            }

            return (localList);
        }

        /// <summary>
        /// Recursivly get file items.
        /// </summary>
        /// <param name="sourceDirName">Base source directory which have to be exists.</param>
        /// <param name="absolute">With flag = true include the absolute path in results</param>
        /// <param name="recursive">Recursive operatin true/false</param>
        /// <param name="namesList">List with file names</param>
        /// <returns>List with file names</returns>
        public static List<string> GetDirFileNames(string sourceDirName, bool absolute, bool recursive, ref List<string> namesList)
        {
            List<string> localList = null;

            DirectoryInfo dirInfo = new DirectoryInfo(sourceDirName);

            // Throws DirectoryNotFoundException for a missing directory, unlike GetDirFileInfos
            // and GetDirNames.
            if (!dirInfo.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            if (namesList != null)
            {
                localList = namesList;
            }
            else
            {
                localList = new List<string>();
            }

            FileInfo[] files = dirInfo.GetFiles();
            // items of current dir
            foreach (FileInfo file in files)
            {
                if (absolute)
                {
                    localList.Add(file.FullName);
                }
                else
                {
                    localList.Add(file.Name);
                }
            }

            if (recursive)
            {
                DirectoryInfo[] dirs = dirInfo.GetDirectories();
                foreach (DirectoryInfo subdir in dirs)
                {
                    GetDirFileNames(subdir.FullName, absolute, recursive, ref localList);
                }
            }

            return (localList);
        }


        /// <summary>
        /// Recursivly copy base directory.
        /// </summary>
        /// <param name="sourceDirName">Base source path which have to be exists.</param>
        /// <param name="destDirName">Destination dir which will be created, if not exist.</param>
        /// <param name="copySubDirs">Recursive sub dir flag true/false</param>
        public static void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);

            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException(
                    "Source directory does not exist or could not be found: "
                    + sourceDirName);
            }

            // The subdirectory list is taken before the destination is created. A destination
            // placed inside the source is then not copied into itself.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }

            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // Overwrite is off, so an existing target file throws IOException and stops the
                // copy. Files already copied stay in place.
                file.CopyTo(temppath, false);
            }

            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // copySubDirs is passed on, so the whole tree is copied when it is true.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }

    }  // Class
}  // namespace
