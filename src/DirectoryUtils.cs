/*
 * Deletes a directory tree depth-first. Each file's attributes are reset to Normal so read-only
 * files can be removed, then each emptied directory is removed with a non-recursive
 * Directory.Delete.
 */
using System.IO;

namespace MELLAFEN
{
    public static class DirectoryUtils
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
    }
}
