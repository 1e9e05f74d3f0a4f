/*
 * Finds, lists, writes and reads savegame files in a fixed folder under the user's application
 * data directory. The folder path is built lazily by Initialize, which each public entry reaches
 * first. Headers of all saves are read in parallel tasks and returned newest first. A save is
 * serialized on the caller's thread and its bytes are written on a thread-pool thread, with a
 * manual-reset event marking a write in flight so a later save waits for it.
 */
using System;
using System.Threading;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using UnityEngine;
using ProjectAutomata;

namespace ProjectAutomata
{
    /// <summary>
    /// Handles the seek algorithms and writing down savegames on the device
    /// </summary>
    public static class SavegameStorage
    {
        /// <summary>
        /// Signaled means no write is pending, and it starts signaled. SaveSavegame resets it, and
        /// the write callback sets it again.
        /// </summary>
        private static readonly ManualResetEvent _waitFileWrite = new ManualResetEvent(true);
        const string SAVEGAME_FILE_EXTENSION = ".sav";

        const string _savegamePath = "/RiseOfIndustry/";
        private static string savegamePath;

        /// <summary>
        /// Computes the folder path once and creates the directory if it is missing.
        /// </summary>
        private static void Initialize()
        {
            if (savegamePath == null)
                savegamePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + _savegamePath;

            if (!Directory.Exists(savegamePath))
            {
                Directory.CreateDirectory(savegamePath);
            }
        }

        public static string[] GetAllSavegamePaths()
        {
            Initialize();

            if (!Directory.Exists(savegamePath))
                return new string[0];

            var files = Directory.GetFiles(savegamePath);
            // The extension match is exact and case-sensitive, so a file ending in .SAV is not
            // listed.
            return files.Where(path => System.IO.Path.GetExtension(path) == SAVEGAME_FILE_EXTENSION).ToArray();
        }

        /// <summary>
        /// A failed deletion is logged for that file and does not stop the remaining ones.
        /// </summary>
        public static void PurgeAllSavegames()
        {
            foreach (var savegame in GetAllSavegamePaths())
            {
                try
                {
                    File.Delete(savegame);
                }
                catch(Exception e)
                {
                    Debug.LogError("Could not delete savegame: " + savegame);
                    Debug.LogException(e);
                }
            }
        }

        /// <summary>
        /// Each file gets its own started task, and a file whose header can't be read yields null
        /// and is dropped. The result pairs each path with its header, sorted by header timestamp,
        /// newest first.
        /// </summary>
        public static Task<List<Tuple<string, SavegameHeader>>> GetAllSavegames()
        {
            Initialize();

            string[] files = Directory.GetFileSystemEntries(savegamePath);
            string[] saves = files.Where(s =>
            {
                string extension = System.IO.Path.GetExtension(s);
                return extension.Equals(SAVEGAME_FILE_EXTENSION);
            }).ToArray();

            Task<Tuple<string, SavegameHeader>>[] loadTasks = new Task<Tuple<string, SavegameHeader>>[saves.Length];
            for (int i = 0; i < saves.Length; i++)
            {
                string save = saves[i];
                Task<Tuple<string, SavegameHeader>> loadTask = new Task<Tuple<string, SavegameHeader>>(() =>
                 {
                     try
                     {
                         return new Tuple<string, SavegameHeader>(save, SavegameHeader.Deserialize(File.ReadAllBytes(save)));
                     }
                     catch(Exception e)
                     {
                         Debug.LogError("Error while loading savegame headers on file " + save + " !");
                         Debug.LogException(e);
                     }
                     return null;
                 });
                loadTask.Start();

                loadTasks[i] = loadTask;
            }
            var whenAllTask = System.Threading.Tasks.Task.WhenAll(loadTasks);

            return whenAllTask.ContinueWith((resultsTask) =>
            {
                return resultsTask.Result.Where(r => r!=null).OrderByDescending(s => s.obj2.timestamp).ToList();
            });
        }

        /// <param name="name"></param>
        /// <returns>True if save with the specified name already exists.</returns>
        public static bool SavegameExists(string name)
        {
            Initialize();

            return File.Exists(GetSavegamePath(name));
        }

        public static string GetSavegamePath(string name)
        {
            Initialize();

            // The name goes through the illegal-character replacement before the extension is
            // added, so SavegameExists, SaveSavegame and LoadSavegame all map the same name to the
            // same file.
            return savegamePath + Utils.ReplaceIllegalNameCharacters(name) + SAVEGAME_FILE_EXTENSION;
        }

        public static bool isSaving
        {
            get
            {
                // A zero timeout makes this a non-blocking check: unsignaled means a write is
                // still running.
                return !_waitFileWrite.WaitOne(0);
            }
        }

        public static void WaitSavingCompleted()
        {
            _waitFileWrite.WaitOne();
        }

        public static void SaveSavegame(string name, Savegame savegame, SavegameHeader header)
        {
            // Blocks until the previous write ends, then marks a new write as pending.
            WaitSavingCompleted();
            _waitFileWrite.Reset();

            Initialize();

            // Serialization happens on the caller's thread; only the file write of the bytes
            // captured here runs in the background.
            byte[] stream = Savegame.Serialize(savegame, header);
            string path = GetSavegamePath(name);

            //Spawn a thread to write down the savegame, so it can run in the background while the game can proceed
            if (!ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    File.WriteAllBytes(path, stream);
                }
                finally
                {
                    // Set in finally so that waiters are released even when the write throws.
                    _waitFileWrite.Set();
                }
            }))
            {
                // If the work item couldn't be queued, nothing else would set the event, so it is
                // set here and no file is written.
                _waitFileWrite.Set();
            }
        }

        public static Savegame LoadSavegame(string name)
        {
            Initialize();

            // Reads and deserializes synchronously, and a missing file throws to the caller.
            return Savegame.Deserialize(File.ReadAllBytes(GetSavegamePath(name)));
        }
    }
}
