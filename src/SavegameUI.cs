/*
 * Drives the savegame list screen: it lists stored savegames in the background, tracks one
 * selected entry, and loads, overwrites, creates or deletes savegames. OnEnable starts a task that
 * turns each (path, header) pair into a display entry. Update moves the finished array into
 * savegames and refreshes each entry's isSelected flag from selectedEntry. Before a load, the save
 * format's major version and the installed mods are checked, and any mismatch goes through a
 * confirmation dialog before the load is staged and the game starts. Every write or delete ends by
 * calling OnEnable again, which rebuilds the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using UnityEngine;

namespace ProjectAutomata
{
    public class SavegameUI : MonoBehaviour
    {
        /// <summary>
        /// One row of the list. ToString returns the file path, and Update rewrites isSelected
        /// every frame.
        /// </summary>
        public class SavegameUIEntry
        {
            [NonSerialized]
            public string path;

            public SavegameHeader header;

            public bool isSelected;

            public string timeString;

            public override string ToString()
            {
                return path;
            }
        }

        /// <summary>
        /// Stays empty until the loading task completes and Update copies its result in. It is not
        /// null once OnEnable has run.
        /// </summary>
        public SavegameUIEntry[] savegames;

        public SavegameUIEntry selectedEntry;

        public EasyDialog dialog;

        public MainMenuDialogConfig dialogs;

        /// <summary>
        /// Set while savegames are being listed; Update clears it once it has taken the result.
        /// </summary>
        public Task<SavegameUIEntry[]> loadingTask;

        public bool hasSelected => selectedEntry != null;

        public bool isLoading => loadingTask != null && !loadingTask.IsCompleted;

        public void OnEnable()
        {
            // Cleared first so that no stale rows show while the new listing runs.
            savegames = new SavegameUIEntry[0];
            // The projection runs in the task continuation, not on the main loop. It only builds
            // plain entries and formats dates.
            loadingTask = SavegameStorage.GetAllSavegames().ContinueWith((task) => task.Result.Select((s) => { 
                    // The header timestamp is added as seconds to DateTime.MinValue advanced by
                    // 1970 years.
                    DateTime dateTime = DateTime.MinValue.AddYears(1970).AddSeconds(s.obj2.timestamp);
                    DateTime localTime;
                    // If conversion to local time throws, the unconverted value is displayed
                    // instead.
                    try
                    {
                        localTime = dateTime.ToLocalTime();
                    }
                    catch
                    {
                        localTime = dateTime;
                    }
                    return new SavegameUIEntry { header = s.obj2, path = s.obj1, timeString = localTime.ToString("MMM dd, yyyy HH:mm") };
                }
            ).ToArray());
            // savegames was just emptied, so this clears the selection on every enable, even when
            // nothing was selected.
            if (!savegames.Contains(selectedEntry))
            {
                SetSavegameEntry(null);
            }
        }

        public void SetSavegameEntry(SavegameUIEntry entry)
        {
            selectedEntry = entry;
        }

        /// <summary>
        /// A second call with the already selected entry loads it; the first call only selects it.
        /// </summary>
        public void SetSavegameEntryAndLoadGameWhenAlreadySet(SavegameUIEntry entry)
        {
            if (selectedEntry == entry)
            {
                LoadGame(entry);
            }
            SetSavegameEntry(entry);
        }

        public void Update()
        {
            // All flags are cleared and then only the selection is marked, so at most one entry
            // shows as selected.
            SavegameUIEntry[] array = savegames;
            foreach (SavegameUIEntry entry in array)
            {
                entry.isSelected = false;
            }
            if (selectedEntry != null)
            {
                selectedEntry.isSelected = true;
            }
            // The swap comes after the flag pass, so new entries get their flags on the next
            // frame.
            if (loadingTask != null && loadingTask.IsCompleted)
            {
                savegames = loadingTask.Result;
                loadingTask = null;
            }
        }

        public void LoadLatestSavegame()
        {
            Task<List<Tuple<string, SavegameHeader>>> allSavegames = SavegameStorage.GetAllSavegames();
            // Wait gives up after 10 seconds, but reading Result below still blocks until the
            // listing finishes.
            allSavegames.Wait(TimeSpan.FromSeconds(10.0));
            // Picks the largest timestamp. With no savegames, FirstOrDefault yields null and
            // nothing loads.
            Tuple<string, SavegameHeader> tuple = allSavegames.Result.OrderByDescending((Tuple<string, SavegameHeader> t) => t.obj2.timestamp).FirstOrDefault();
            if (tuple == null)
            {
                return;
            }
            SavegameHeader header = tuple.obj2;
            string savegamePath = tuple.obj1;
            LoadGame(header, savegamePath);
        }

        public void LoadGame(SavegameUIEntry entry)
        {
            LoadGame(entry.header, entry.path);
        }

        public void LoadGame(SavegameHeader header, string savegamePath)
        {
            // Versions are compared by tens. With current 123 and saved 111, 12 > 11 and the
            // outdated dialog opens. A save at 125 gives 12 and loads normally, as does any newer
            // major.
            int currentMajor = Savegame.SaveformatVersion / 10;
            int savedMajor = header.saveFormatVersion / 10;
            if (currentMajor > savedMajor)
            {
                _LoadGameOutdated(savegamePath, dialogs.loadOutdatedSavegame, dialogs.loadOutdatedSavegame.body);
                return;
            }
            List<SavegameHeader.ModEntryInfo> missingMods = new List<SavegameHeader.ModEntryInfo>();
            List<SavegameHeader.ModEntryInfo> outdatedMods = new List<SavegameHeader.ModEntryInfo>();
            // Passes null for the loaded mods when there is no ModLoader instance. Missing mods
            // are checked before outdated ones, so only one dialog appears even if both lists are
            // filled.
            SavegameHelper.CheckMods(header, (ModLoader.instance != null) ? ModLoader.instance.loadedMods : null, missingMods, outdatedMods);
            if (missingMods.Count > 0)
            {
                string body = string.Format(dialogs.loadedSavegameMissingMods.body, ModListToString(missingMods));
                _LoadGameOutdated(savegamePath, dialogs.loadedSavegameMissingMods, body);
            }
            else if (outdatedMods.Count > 0)
            {
                string body = string.Format(dialogs.loadedSavegameOutdatedMods.body, ModListToString(outdatedMods));
                _LoadGameOutdated(savegamePath, dialogs.loadedSavegameOutdatedMods, body);
            }
            else
            {
                _LoadGame(savegamePath);
            }
        }

        /// <summary>
        /// Each mod is formatted as its name with its version string in parentheses, and the mods
        /// are joined by commas with no spaces.
        /// </summary>
        private string ModListToString(IEnumerable<SavegameHeader.ModEntryInfo> modList)
        {
            return string.Join(",", modList.Select(delegate (SavegameHeader.ModEntryInfo m)
            {
                return string.Format("{0} ({1})", m.name, m.versionString);
            }));
        }

        /// <summary>
        /// Option one loads despite the mismatch; option two closes the dialog and does nothing.
        /// </summary>
        private void _LoadGameOutdated(string savegamePath, MainMenuDialogConfig.DialogConfig dialog, string body)
        {
            this.dialog.Open(dialog.title, body, dialog.option1, dialog.option2, () =>
            {
                _LoadGame(savegamePath);
            }, () =>
            {
            });
        }

        /// <summary>
        /// Final step of every load path: it stages the savegame file as the world source, then
        /// asks the main menu to start the game.
        /// </summary>
        private void _LoadGame(string savegamePath)
        {
            Debug.Log((object)("Loading savegame " + savegamePath));
            WorldStartupParameters.Stage(new WorldStartupParameters.WorldSourceLoad(savegamePath));
            ManagerBehaviour<MainMenu>.instance.StartGame();
        }

        public void OverwriteGame(SavegameUIEntry entry)
        {
            Debug.Log((object)("Overriding savegame " + entry.path));
            // Only the in-memory entry's header gets the new timestamp. The file is written with a
            // fresh header from SavegameHeader.Create under the same name.
            entry.header.timestamp = Utils.GetTimestamp();
            SavegameStorage.SaveSavegame(entry.header.name, ManagerBehaviour<SavegameManager>.instance.CreateSavegame(), SavegameHeader.Create(entry.header.name));
            // Blocks until the save finishes, so the rescan in OnEnable runs after the write.
            SavegameStorage.WaitSavingCompleted();
            OnEnable();
        }

        public void CreateSavegame(string name)
        {
            // The name match is exact and case-sensitive against the listed entries. While a
            // rescan is running that list is empty, so nothing matches.
            SavegameUIEntry savegameUIEntry = savegames.FirstOrDefault((SavegameUIEntry s) => s.header.name == name);
            if (savegameUIEntry != null)
            {
                SetSavegameEntry(savegameUIEntry);
                // An existing name is not saved directly; it goes through the overwrite
                // confirmation for the entry just selected.
                InGameOverwriteSavegame();
                return;
            }
            Savegame savegame = ManagerBehaviour<SavegameManager>.instance.CreateSavegame();
            SavegameStorage.SaveSavegame(name, savegame, SavegameHeader.Create(name));
            SavegameStorage.WaitSavingCompleted();
            OnEnable();
        }

        public void DeleteSavegame(SavegameUIEntry entry)
        {
            // Removes only the file at the entry's path. The OnEnable that follows rebuilds the
            // list and clears the selection.
            File.Delete(entry.path);
            OnEnable();
        }

        public void PurgeSavegames()
        {
            MainMenuDialogConfig.DialogConfig deleteAllSavegames = dialogs.deleteAllSavegames;
            // Purging happens only when the first option is chosen.
            dialog.Open(deleteAllSavegames.title, deleteAllSavegames.body, deleteAllSavegames.option1, deleteAllSavegames.option2, () =>
            {
                SavegameStorage.PurgeAllSavegames();
                OnEnable();
            }, () =>
            {
            });
        }

        public void InGameLoadSavegame()
        {
            MainMenuDialogConfig.DialogConfig loadSavegameInGame = dialogs.loadSavegameInGame;
            dialog.Open(loadSavegameInGame.title, loadSavegameInGame.body, loadSavegameInGame.option1, loadSavegameInGame.option2, () =>
            {
                // selectedEntry is read when the dialog is confirmed, not when it opens.
                LoadGame(selectedEntry);
            }, () =>
            {
            });
        }

        public void InGameOverwriteSavegame()
        {
            MainMenuDialogConfig.DialogConfig overwriteSavegame = dialogs.overwriteSavegame;
            dialog.Open(overwriteSavegame.title, overwriteSavegame.body, overwriteSavegame.option1, overwriteSavegame.option2, () =>
            {
                // Overwrites whichever entry is selected at confirmation; CreateSavegame sets it
                // just before opening this dialog.
                OverwriteGame(selectedEntry);
            }, () =>
            {
            });
        }
    }
}
