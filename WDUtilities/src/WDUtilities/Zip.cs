using System;
using System.IO;

namespace WDUtilities
{
    /// <summary>
    /// Unzips through the Windows shell's zip folder support rather than a managed zip library.
    /// </summary>
    public class Zip
    {

        [Flags]
        private enum FILEOP_FLAGS : ushort
        {
            /// <summary>
            /// Perform the operation on multiple destination files if a wildcard file name is specified.
            /// </summary>
            FOF_MULTIDESTFILES = 0x0001,
            
            /// <summary>
            /// Not used.
            /// </summary>
            FOF_CONFIRMMOUSE = 0x0002,
            
            /// <summary>
            /// Do not display a progress dialog box.
            /// </summary>
            FOF_SILENT = 0x0004,
            
            /// <summary>
            /// Give the file a new name if a file of the same name already exists.
            /// </summary>
            FOF_RENAMEONCOLLISION = 0x0008,
                     
            /// <summary>
            /// Respond in the affirmative for all prompts except those that have to do with operations on read-only NTFS files.
            /// </summary>
            FOF_NOCONFIRMATION = 0x0010,
                            
            /// <summary>
            /// Return a mapping handle for the files that were renamed.
            /// </summary>
            FOF_WANTMAPPINGHANDLE = 0x0020,
                                            
            /// <summary>
            /// Preserve undo information, if possible.
            /// </summary>
            FOF_ALLOWUNDO = 0x0040,
                                            
            /// <summary>
            /// Set this flag to perform operations on files only, not folders.
            /// </summary>
            FOF_FILESONLY = 0x0080,
                                            
            /// <summary>
            /// Show a progress dialog box but do not show file names.
            /// </summary>
            FOF_SIMPLEPROGRESS = 0x0100,
                                            
            /// <summary>
            /// Do not ask to confirm the creation of a new directory. 
            /// </summary>
            FOF_NOCONFIRMMKDIR = 0x0200,
                                            
            /// <summary>
            /// Do not display dialog boxes if an error occurs.
            /// </summary>
            FOF_NOERRORUI = 0x0400,
                                            
            /// <summary>
            /// Do not copy the security attributes of the file.
            /// </summary>
            FOF_NOCOPYSECURITYATTRIBS = 0x0800,
                                            
            /// <summary>
            /// Only operate in the local directory, do not recurse into subdirectories.
            /// </summary>
            FOF_NORECURSION = 0x1000,
                                            
            /// <summary>
            /// Do not copy connected files as a group, copy only the specified files.
            /// </summary>
            FOF_NO_CONNECTED_ELEMENTS = 0x2000,
                                            
            /// <summary>
            /// Show a warning if a file is permanently destroyed during a delete operation rather than recycled.
            /// </summary>
            FOF_WANTNUKEWARNING = 0x4000,

            /// <summary>
            /// Treat reparse points as objects, not as containers.
            /// </summary>
            FOF_NORECURSEREPARSE = 0x8000,
        }

        /// <summary>
        /// Returns false if the zip is missing, cannot be opened as a shell folder, or is empty;
        /// any existing destination folder is deleted first.
        /// </summary>
        public static bool ExtractFromZipFile(string zipFilePath, string destinationFolder, bool verify = false)
        {
            bool result = false;
            if (!File.Exists(zipFilePath))
            {
                return false;
            }

            //*** Delete the destination folder first because the CopyHere will prompt the user to overwrite...
            if (Directory.Exists(destinationFolder))
            {
                // Deletes everything under destinationFolder, including files unrelated to the
                // zip.
                Directory.Delete(destinationFolder, true);
            }

            Directory.CreateDirectory(destinationFolder);

            Shell32.Folder destDir = GetShell32NameSpace(destinationFolder);
            Shell32.Folder zFile = GetShell32NameSpace(zipFilePath);
            if (destDir == null || zFile == null)
            {
                return false;
            }

            Shell32.FolderItems items = zFile.Items();
            if (items == null)
            {
                return false;
            }

            if (items.Count > 0)
            {
                //***
                //*** Let windows handle the extraction.
                //*** Let's break down the value of 1556:
                //*** 4    Do not display a progress dialog box.
                //*** 16   Respond with "Yes to All" for any dialog box that is displayed.
                //*** 1024 Do not display a user interface if an error occurs.
                //*** 512  Do not confirm the creation of a new directory.
                //*** http://msdn.microsoft.com/en-us/library/bb787866(v=vs.85).aspx
                int flag = (int)(FILEOP_FLAGS.FOF_NOCONFIRMATION | FILEOP_FLAGS.FOF_NOERRORUI | FILEOP_FLAGS.FOF_NOCONFIRMMKDIR | FILEOP_FLAGS.FOF_SILENT);
                // CopyHere returns before the shell's copy finishes, so this waits, for up to a
                // minute, until every top-level entry of the zip stands in the destination.
                destDir.CopyHere(items, flag);
                for (int wait = 0; wait < 600 && destDir.Items().Count < items.Count; ++wait)
                {
                    System.Threading.Thread.Sleep(100);
                }



                //*** Check that each item of the .zip file exists in the destination folder
                if (verify)
                {
                    // Only the top-level entries of the zip are checked, not their contents.
                    foreach (Object obj in items)
                    {
                        Shell32.FolderItem item = (Shell32.FolderItem)obj;
                        string destination = Path.Combine(destinationFolder, item.Name);
                        if (item.IsFolder)
                        {
                            if (!Directory.Exists(destination))
                            {
                                return false;
                            }
                        }
                        else
                        {
                            if (!File.Exists(destination))
                            {
                                return false;
                            }
                        }
                    }
                }

                result = true;
            }

            return result;
        }

        /// <summary>
        /// Late-bound Shell.Application avoids tying the build to one version of the Shell32
        /// interop; NameSpace returns null for a path it cannot open.
        /// </summary>
        public static Shell32.Folder GetShell32NameSpace(object folder)
        {
            var type = Type.GetTypeFromProgID("Shell.Application");          // load shell application in type
            object instance = Activator.CreateInstance(type);                //activate the instance of shell application type                
            return (Shell32.Folder)type.InvokeMember("NameSpace", System.Reflection.BindingFlags.InvokeMethod, null, instance, new object[] { folder });
        }
    }
}
