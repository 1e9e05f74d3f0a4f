/*
 * Holds the world settings, difficulty settings and new-game option selections that are written to
 * the savegame, and returns an option's typed value by id. Selections are stored as id and index
 * pairs. On the first lookup they are resolved against the game data into a cached dictionary that
 * maps each id to its option asset and selected index.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS0618 

namespace ProjectAutomata
{
    [SavegameManagerObject(queue = int.MinValue)]
    public class GameParametersManager : ManagerBehaviour<GameParametersManager>
    {
        [SavegameSerialized]
        public WorldParameters world;

        [SavegameSerialized]
        public DifficultyParameters difficulty;

        [SavegameSerialized]
        public List<KeyValuePair<string, int>> optionSelections;

        private Dictionary<string, KeyValuePair<NewGameOption, int>> _optionSelectionDictionary;

        public T GetParameterValue<T>(string id)
        {
            // With no saved selections, every id yields the type's default value.
            if(optionSelections == null)
            {
                return default(T);
            }

            // The cache is built only once; later changes to optionSelections are not seen while
            // it is set.
            if(_optionSelectionDictionary == null)
            {
                CacheOptionSelections();
            }

            if(_optionSelectionDictionary.TryGetValue(id, out var value))
            {
                var option = value.Key as INewGameOption<T>;

                if(option != null)
                {
                    // The option converts the stored selection index into its typed value.
                    return option.GetValue(value.Value);
                }
                else
                {
                    Debug.LogError($"Option with id: '{id}' is of type: '{value.Key.GetType().FullName}' and cannot get value of type: '{typeof(T).FullName}'");
                }
            }

            return default(T);
        }

        private void CacheOptionSelections()
        {
            _optionSelectionDictionary = new Dictionary<string, KeyValuePair<NewGameOption, int>>();

            // A repeated id makes Dictionary.Add throw. An id missing from the game data is logged
            // and skipped, so its lookups return the default value.
            foreach(var entry in optionSelections)
            {
                var option = GameData.instance.GetAsset<NewGameOption>(entry.Key);

                if(option != null)
                {
                    _optionSelectionDictionary.Add(entry.Key, new KeyValuePair<NewGameOption, int>(option, entry.Value));
                }
                else
                {
                    Debug.Log($"Could not find option with id: '{entry.Key}' in game database.");
                }
            }
        }
    }
}
