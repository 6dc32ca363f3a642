/*
 * Creates, opens and saves a Project document, builds the project's folder layout on disk, and
 * remembers the last folder used. OnSaveDocument works out the target folder, adding a subfolder
 * named after the project, and creates it along with the TouchDesigner output tree. It then backs
 * up any existing file unless an autosave is running, and hands the write to the base class.
 * Serialize, an override of the base, stores or loads the project field depending on the
 * serializer's mode. FileNewCount is shared by every instance and feeds default file names through
 * BuildProjectFilePath. The last-project folder setting is read by GetProjectRootPath and written
 * after each successful open or save.
 */
using System;
using System.IO;
using System.Collections.Generic;
using TouchDesigner.DocumentManagement;
using TouchDesigner.Models;
using TouchDesigner.Helper;
using TouchDesigner.ViewModels;

namespace TouchDesigner.TouchDocuments
{
    public class TouchProjectDocument : DocumentBase
    {
        /// <summary>
        /// When true, OnSaveDocument moves the file into a folder named after the project, unless
        /// the chosen folder's path already ends with that name.
        /// </summary>
        private static readonly bool AppendProjectSubPath = true;
        /// <summary>
        /// Static, so it is shared by all documents; only OnNewDocument increments it, and
        /// BuildProjectFilePath passes it on to AppHelper.BuildProjectFilePath.
        /// </summary>
        private static int fileNewCount = 0;
        private Project project;
        private string message;

        public static int FileNewCount
        {
            get
            {
                return fileNewCount;
            }
            private set
            {
                fileNewCount = value;
            }
        }

        public Project Project
        {
            get
            {
                return this.project;
            }
            protected set
            {
                project = value;
            }
        }

        /// <summary>
        /// Null while the document has no file path; for a file Work\Demo\Demo.x this is Work\Demo,
        /// and ProjectName below gives Demo.
        /// </summary>
        public string ProjectPath
        {
            get
            {
                string path = null;
                if (DocumentFilePath != null)
                {
                    path = Path.GetDirectoryName(DocumentFilePath);
                }
                return path;
            }
        }

        public string ProjectName
        {
            get
            {
                string name = null;
                if (DocumentFilePath != null)
                {
                    name = Path.GetFileNameWithoutExtension(DocumentFilePath);
                }
                return name;
            }
        }

        /// <summary>
        /// Falls back to the application path when the saved setting is empty or names a folder
        /// that does not exist.
        /// </summary>
        public static string GetProjectRootPath()
        {
            string projectFolderPath = TouchDesigner.Properties.Settings.Default.LastProjectPath;
            if (String.IsNullOrEmpty(projectFolderPath))
            {
                projectFolderPath = AppHelper.GetAppPath();
            }
            if (!Directory.Exists(projectFolderPath))
            {
                projectFolderPath = AppHelper.GetAppPath();
            }
            return projectFolderPath;
        }

        /// <summary>
        /// The root is tried in order: the given rootPath, then GetProjectRootPath, then
        /// AppHelper.GetWorkPath. project.PanelProjectName is read, so a project must already be
        /// set by OnNewDocument or OnOpenDocument.
        /// </summary>
        public string BuildProjectFilePath(string rootPath, bool appendProjectSubPath)
        {
            if (String.IsNullOrEmpty(rootPath))
            {
                rootPath = GetProjectRootPath();
            }
            if (String.IsNullOrEmpty(rootPath))
            {
                rootPath = AppHelper.GetWorkPath();
            }
            string filePath = AppHelper.BuildProjectFilePath(rootPath, project.PanelProjectName, FileNewCount, appendProjectSubPath);
            return filePath;
        }

        /// <summary>
        /// Creates projectPath\TouchDesigner and one subfolder for each entry of
        /// Globals.dataTreePathes, leaving existing folders alone. A failure is logged with its
        /// path and rethrown, so the folders after it are not attempted.
        /// </summary>
        private void RestoreOutputDirectories(string projectPath)
        {
            string dataSubdirOutPath = Path.Combine(projectPath, "TouchDesigner");
            try
            {
                if (!Directory.Exists(dataSubdirOutPath))
                {
                    Directory.CreateDirectory(dataSubdirOutPath);
                }
            } catch (Exception)
            {
                System.Console.Error.WriteLine("Can't create directory: " + dataSubdirOutPath);
                throw;
            }
            string dirPath;
            foreach (string subPath in Globals.dataTreePathes)
            {
                dirPath = Path.Combine(dataSubdirOutPath, subPath);
                try
                {
                    if (!Directory.Exists(dirPath))
                    {
                        Directory.CreateDirectory(dirPath);
                    }
                }
                catch (Exception)
                {
                    System.Console.Error.WriteLine("Can't create directory: " + dirPath);
                    throw;
                }
            }
        }

        /// <summary>
        /// Only the folder part of filePath is stored, as LastProjectPath, which GetProjectRootPath
        /// reads back.
        /// </summary>
        internal void SaveLastProjectRootPath(string filePath)
        {
            string fileName = Path.GetFileNameWithoutExtension(filePath);
            string fileNameWithExtOnly = Path.GetFileName(filePath);
            string folderPath = Path.GetDirectoryName(filePath);
            TouchDesigner.Properties.Settings.Default.LastProjectPath = folderPath;
        }

        /// <summary>
        /// True only when the base reports a change and the project exists and is marked modified.
        /// </summary>
        public override bool IsChanged()
        {
            bool changed = (this.project != null && this.project.IsModified);
            return base.IsChanged() && changed;
        }

        /// <summary>
        /// The path and format are not used here; the count rises before the project is created, so
        /// the first new document sees a count of 1.
        /// </summary>
        public override bool OnNewDocument(string filePath, bool formatBinary = false)
        {
            FileNewCount++;
            this.project = new Project();
            this.project.Init();
            return true;
        }

        public override bool OnOpenDocument(string filePath, bool formatBinary = false)
        {
            this.project = new Project();
            if (this.project == null || String.IsNullOrEmpty(filePath))
            {
                return false;
            }
            // A new Project is in place before the base open runs, so nothing from a previously
            // loaded project is kept.
            bool fSucceeded = base.OnOpenDocument(filePath, formatBinary);
            if (fSucceeded)
            {
                string projectName = Path.GetFileNameWithoutExtension(filePath);
                // Opening Kitchen.x whose stored PanelProjectName is Hall renames the project to
                // Kitchen, so the name always follows the file name.
                if (!String.IsNullOrEmpty(projectName) && !this.project.PanelProjectName.Equals(projectName))
                {
                    this.project.PanelProjectName = projectName;
                }
                SaveLastProjectRootPath(filePath);
            }
            return fSucceeded;
        }


        public override bool OnSaveDocument(string filePath, bool saveAs)
        {
            if (this.project == null || String.IsNullOrEmpty(filePath))
            {
                return false;
            }
            // A save that is already running is reported as a success without writing a second
            // time.
            if (IsSaveInProgress)
            {
                return true;
            }

            string projectPath, fileNameWithExtOnly;

            string projectName = Path.GetFileNameWithoutExtension(filePath);
            fileNameWithExtOnly = Path.GetFileName(filePath);
            projectPath = Path.GetDirectoryName(filePath);

            // Saving to Work\Demo.x gives the folder Work, which does not end with Demo, so the
            // file becomes Work\Demo\Demo.x; saving to Work\Demo\Demo.x keeps the path.
            if (AppendProjectSubPath&&!projectPath.EndsWith(projectName))
            {
                projectPath = Path.Combine(projectPath, projectName);
                filePath = Path.Combine(projectPath, fileNameWithExtOnly);
            }
            try
            {
                // A failure here makes the save return false, while RestoreOutputDirectories below
                // throws instead.
                if (!Directory.Exists(projectPath))
                {
                    Directory.CreateDirectory(projectPath);
                }
            } catch ( Exception )
            {
                System.Console.Error.WriteLine("Can't create directory: " + projectPath);
                return false;
            }
            RestoreOutputDirectories(projectPath);

            string backupFilePath = null;
            // Autosaves skip the backup. The file is unlocked for the copy and locked again
            // afterwards, and the copy overwrites an earlier backup. A failure is only recorded in
            // message and logged, and the save goes on.
            if (!IsAutoSaveInProgress)
            {
                try
                {
                    if (File.Exists(filePath))
                    {
                        UnlockFile();
                        backupFilePath = Path.ChangeExtension(filePath, Globals.DocumentBackupFileExt);
                        File.Copy(filePath, backupFilePath, true);
                        LockFile(filePath);
                    }
                }
                catch (Exception ex)
                {
                    message = "Project file backup failed: " + ex.Message;
                    System.Console.Error.WriteLine(message);
                }
            }

            // filePath may be the adjusted path from above; the last folder is stored only when
            // the base save succeeds.
            bool fSucceeded = base.OnSaveDocument(filePath, saveAs);
            if (fSucceeded)
            {
                SaveLastProjectRootPath(filePath);
            }
            return fSucceeded;
        }

        /// <summary>
        /// In store mode the project's version fields are set to 1.2.9 before it is written; in any
        /// other mode the project field is replaced by reference with the loaded one.
        /// </summary>
        public override void Serialize(Serializer serializer)
        {
            if (serializer.WorkMode.Equals(Serializer.Mode.store))
            {
                Project.MajorVersion = 1;
                Project.MinorVersion = 2;
                Project.BuildVersion = 9;
                serializer.Serialize(project);
            }
            else
            {
                serializer.Deserialize(ref project);
            }
        }

        /// <summary>
        /// Copies the TouchDesigner subfolder from the old project folder to the new one; errors
        /// are only logged, so a failed copy does not fail the save-as.
        /// </summary>
        public void PostSaveAsDocument(string srcPrjPath, string dstPrjPath)
        {
            List<string> subDirectories = new List<string>();
            subDirectories.Add("TouchDesigner");
            try
            {
                CopyProjectSubdirectories(srcPrjPath, dstPrjPath, subDirectories);
            } catch (Exception ex)
            {
                System.Console.Error.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Throws ArgumentNullException on an empty path or an empty list. For each subfolder it
        /// ensures the destination project folder exists, then copies srcPrjPath\sub to
        /// dstPrjPath\sub.
        /// </summary>
        private void CopyProjectSubdirectories (string srcPrjPath, string dstPrjPath, List<string> subDirectories)
        {
            if(String.IsNullOrEmpty(srcPrjPath)||String.IsNullOrEmpty(dstPrjPath)||subDirectories.Count < 1)
            {
                throw new System.ArgumentNullException();
            }
            string srcPath, dstPath;
            foreach (string subDirectory in subDirectories)
            {
                srcPath = System.IO.Path.Combine(srcPrjPath, subDirectory);
                dstPath = System.IO.Path.Combine(dstPrjPath, subDirectory);
                try
                {
                    if (!Directory.Exists(dstPrjPath))
                    {
                        Directory.CreateDirectory(dstPrjPath);
                    }
                }
                catch (Exception)
                {
                    System.Console.Error.WriteLine("Can't create directory: " + dstPrjPath);
                    throw;
                }
                DirectoryHelper.DirectoryCopy(srcPath, dstPath, true);
            }
        }
    }

    /// <summary>
    /// Both overrides ignore the path and set a freshly initialized Project, without touching disk
    /// or FileNewCount.
    /// </summary>
    class MockTouchProjectDocument : TouchProjectDocument
    {
        public override bool OnNewDocument(string filePath, bool formatBinary = false)
        {
            this.Project = new Project().Init();
            return true;
        }
        public override bool OnOpenDocument(string filePath, bool formatBinary = false)
        {
            this.Project = new Project().Init();
            return true;
        }
    }
}
