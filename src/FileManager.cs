/*
 * Reads, writes, lists and deletes files in Unity's persistent data directory, with each filename
 * taken relative to Application.persistentDataPath. The load methods return null, logging the
 * error, when a file is missing or cannot be read. The save methods first write a uniquely named
 * temp file beside the target, then swap it in with File.Replace or File.Move. If any step throws,
 * the temp file is removed and the exception goes to the caller. Both save overloads follow this
 * same temp, replace-or-move, cleanup sequence.
 */
using UnityEngine;
using System.IO;
using System;

namespace MELLAFEN
{
    public class FileManager : SingletonMonoBehaviour<FileManager>
    {
        /// <summary>
        /// A missing file is ignored, so callers can remove a file without checking for it first.
        /// </summary>
        public void RemoveFile(string filename)
        {
            var path = Path.Combine(Application.persistentDataPath, filename);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        public bool IsFileExist(string filename)
        {
            var path = Path.Combine(Application.persistentDataPath, filename);
            return File.Exists(path);
        }

        /// <summary>
        /// Returns full paths that include the directory prefix, not bare names. Only the top level
        /// of the directory is searched.
        /// </summary>
        public string[] GetFiles(string searchPattern)
        {
            return Directory.GetFiles(Application.persistentDataPath, searchPattern);
        }

        /// <summary>
        /// Returns null both when the file is absent and when reading throws, so callers cannot
        /// tell the two apart; only the read error is logged.
        /// </summary>
        public string LoadTextFile(string filename)
        {
            var path = Path.Combine(Application.persistentDataPath, filename);
            if (!File.Exists(path))
                return null;

            try
            {
                return File.ReadAllText(path);
            }
            catch (Exception e)
            {
                Debug.LogError("Failed read file " + e.Message);
                return null;
            }
        }

        public byte[] LoadFile(string filename)
        {
            var path = Path.Combine(Application.persistentDataPath, filename);
            if (!File.Exists(path))
                return null;

            try
            {
                // The whole stream is read in one call, and the using block closes the file even
                // when the read throws.
                using (var reader = new BinaryReader(File.Open(path, FileMode.Open)))
                {
                    return reader.ReadBytes((int)reader.BaseStream.Length);
                }

            }
            catch (Exception e)
            {
                Debug.LogError("Failed read file " + e.Message);
                return null;
            }
        }

        public void SaveFile(string filename, byte[] data)
        {
            // Atomic save: write to a temp file in the same directory then atomically replace
            var persistentPath = Application.persistentDataPath;
            var target = Path.Combine(persistentPath, filename);
            // A fresh GUID makes each call's temp name distinct, e.g. "save.dat.temp.<guid>" next
            // to "save.dat".
            var tempName = $"{filename}.temp.{Guid.NewGuid()}";
            var temp = Path.Combine(persistentPath, tempName);

            try
            {
                // CreateNew throws rather than overwrite an existing file of that name, and
                // FileShare.None keeps other handles off the temp file until it is complete.
                using (var fs = new FileStream(temp, FileMode.CreateNew, FileAccess.Write, FileShare.None))
                using (var writer = new BinaryWriter(fs))
                {
                    writer.Write(data);
                    writer.Flush();
                    // Ensure data is flushed to disk
                    fs.Flush(true);
                }

                // Replace atomically if target exists, otherwise move
                if (File.Exists(target))
                {
                    // The previous target content moves to target.bak during the swap and is
                    // deleted afterwards, so only the new file remains.
                    var backup = target + ".bak";
                    // File.Replace available in .NET Framework / Unity
                    File.Replace(temp, target, backup, ignoreMetadataErrors: true);
                    // Try remove backup (best effort)
                    if (File.Exists(backup))
                    {
                        File.Delete(backup);
                    }
                }
                else
                {
                    // When there is no existing target a plain move is enough; temp and target
                    // share a directory, so this is a rename.
                    File.Move(temp, target);
                }
            }
            catch (IOException ioEx)
            {
                // cleanup temp
                if (File.Exists(temp))
                {
                    // Cleanup errors are swallowed so that the original exception is the one
                    // rethrown.
                    try { File.Delete(temp); } catch { }
                }
                throw ioEx;
            }
            catch (Exception ex)
            {
                if (File.Exists(temp))
                {
                    try { File.Delete(temp); } catch { }
                }
                throw ex;
            }
        }

        public void SaveFile(string filename, string data)
        {
            // Atomic save for text: write to temp and replace
            var persistentPath = Application.persistentDataPath;
            var target = Path.Combine(persistentPath, filename);
            var tempName = $"{filename}.temp.{Guid.NewGuid()}";
            var temp = Path.Combine(persistentPath, tempName);

            try
            {
                // Create overwrites any leftover file with this temp name. Encoding.UTF8 makes the
                // StreamWriter write a byte-order mark, which File.ReadAllText in LoadTextFile
                // recognises.
                using (var fs = new FileStream(temp, FileMode.Create, FileAccess.Write, FileShare.None))
                using (var sw = new StreamWriter(fs, System.Text.Encoding.UTF8))
                {
                    sw.Write(data);
                    sw.Flush();
                }

                if (File.Exists(target))
                {
                    var backup = target + ".bak";
                    File.Replace(temp, target, backup, ignoreMetadataErrors: true);
                    if (File.Exists(backup)) File.Delete(backup);
                }
                else
                {
                    File.Move(temp, target);
                }
            }
            catch (IOException ioEx)
            {
                if (File.Exists(temp))
                {
                    try { File.Delete(temp); } catch { }
                }
                throw ioEx;
            }
            catch (Exception ex)
            {
                if (File.Exists(temp))
                {
                    try { File.Delete(temp); } catch { }
                }
                throw ex;
            }
        }
    }
}
