/*
 * Two file-system helpers. DeleteDirectory empties and removes a tree depth-first, resetting file
 * attributes first so read-only files can be deleted. CopyFilesRecursively mirrors a source tree
 * into a target path and overwrites files that already exist.
 */
using System.IO;

namespace MELLAFEN
{
    public static class FileHelper
    {
        public static void DeleteDirectory(string target_dir)
        {
            string[] files = Directory.GetFiles(target_dir);
            string[] dirs = Directory.GetDirectories(target_dir);

            foreach (string file in files)
            {
                File.SetAttributes(file, FileAttributes.Normal);
                File.Delete(file);
            }

            foreach (string dir in dirs)
            {
                DeleteDirectory(dir);
            }

            Directory.Delete(target_dir, false);
        }

        public static void CopyFilesRecursively(string sourcePath, string targetPath)
        {
            //create all directories from the source directory in the target
            foreach (string dirPath in Directory.GetDirectories(sourcePath, "*", SearchOption.AllDirectories))
            {
                // Each target path is made by replacing the source path text, so with source C:\a
                // and target C:\b, C:\a\x\y becomes C:\b\x\y. All directories are created before
                // any file is copied, so every copy finds its folder.
                Directory.CreateDirectory(dirPath.Replace(sourcePath, targetPath));
            }

            // copy all files from the source in the target directory
            foreach (string newPath in Directory.GetFiles(sourcePath, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(newPath, newPath.Replace(sourcePath, targetPath), true);
            }
        }
    }
}
