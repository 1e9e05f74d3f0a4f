/*
 * Builds and maintains a list of option rows, which move values between game logic and their
 * widgets through a model, in either direction. Subclasses add rows in Bootstrap through Create.
 * Rows come from a local prefab pool, the global PrefabPool or plain instantiation, and Clear
 * returns them by the same tests. With clearOnDisable the list is rebuilt on every enable and torn
 * down on disable. Otherwise it is built once in Awake and only resynced on enable. Hovering or
 * changing a row shows the description registered for it.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ProjectAutomata 
{
    public abstract class OptionsUI : MonoBehaviour 
    {
        /// <summary>
        /// Kinds of option row. Create uses the first entry in prefabs whose optionType matches.
        /// </summary>
        public enum OptionType 
        {
            Enum, Float, String, Percentage, DynamicPercentage, Int, Action, StringArea, Keybinding
        }

        [Serializable]
        public class OptionPrefab 
        {
            public OptionsUI.OptionType optionType;
            public OptionUI prefab;
        }

        public PrefabPoolInstance pool;
        public bool useGlobalPool;
        /// <summary>
        /// When true, rows are rebuilt in OnEnable and pooled or destroyed in OnDisable instead of
        /// living as long as the component.
        /// </summary>
        public bool clearOnDisable;

        [Header("Config")]
        public OptionsUI.OptionPrefab[] prefabs;
        public Transform optionParent;
        public OptionDescription descriptionController;
        /// <summary>
        /// Only rows in this list are synced and cleared. Create does not add to it, so Bootstrap
        /// has to add each row it creates.
        /// </summary>
        protected List<OptionUI> options = new List<OptionUI>();
        protected Dictionary<OptionUI, OptionDescriptionModel> descriptions = new Dictionary<OptionUI, OptionDescriptionModel>();

        public abstract void Bootstrap();

        protected TResult Create<TResult>(OptionsUI.OptionType optionType) where TResult : OptionUI 
        {
            for (int i = 0; i < this.prefabs.Length; i++) 
            {
                OptionsUI.OptionPrefab optionPrefab = this.prefabs[i];
                if (optionPrefab.optionType == optionType) 
                {
                    GameObject gameObject;
                    // Clear picks where to return rows by the same tests, so changing pool or
                    // useGlobalPool between Create and Clear sends rows somewhere other than where
                    // they came from.
                    if (this.pool) 
                    {
                        gameObject = pool.RequestInstance(optionPrefab.prefab.gameObject);
                    }
                    else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance) 
                    {
                        gameObject = ManagerBehaviour<PrefabPool>.instance.RequestInstance(optionPrefab.prefab.gameObject);
                    }
                    else 
                    {
                        gameObject = UnityEngine.Object.Instantiate<GameObject>(optionPrefab.prefab.gameObject);
                    }
                    // Passing false keeps the prefab's local layout values instead of preserving
                    // its world position under the new parent.
                    gameObject.transform.SetParent(this.optionParent, false);
                    OptionUI optionUI = gameObject.GetComponent<OptionUI>();
                    optionUI.master = this;
                    // The cast through object compiles for any TResult and throws
                    // InvalidCastException if the row's OptionUI is not a TResult.
                    return (TResult)((object)optionUI);
                }
            }
            // With no prefab for this type, the method logs an error and returns null instead of
            // throwing.
            Debug.LogError("Unable to instantitate option " + optionType);
            return default(TResult);
        }

        protected void RegisterDescription(OptionUI option, OptionDescriptionModel descModel) 
        {
            descriptions.SetSafe(option, descModel);
        }

        public virtual void Awake() 
        {
            // Persistent screens build here. Screens with clearOnDisable are built in OnEnable,
            // which Unity calls after Awake.
            if (!this.clearOnDisable) 
            {
                this.Rebuild();
            }
            this.HideDescription();
        }

        public void Rebuild() 
        {
            // Clearing first keeps old rows and descriptions from staying beside the new ones.
            // Syncing last makes the fresh rows show current logic values.
            this.Clear();
            this.Bootstrap();
            this.SyncLogicToUI();
        }

        protected virtual void Clear() 
        {
            this.descriptions.Clear();
            for (int i = 0; i < this.options.Count; i++) 
            {
                if (this.pool) 
                {
                    pool.ReturnInstance(this.options[i].gameObject);
                }
                else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance)
                {
                    ManagerBehaviour<PrefabPool>.instance?.ReturnInstance(this.options[i].gameObject);
                }
                else 
                {
                    Destroy(this.options[i].gameObject);
                }
            }
            this.options.Clear();
        }

        protected virtual void OnEnable() 
        {
            // A screen that clears on disable is rebuilt fresh from logic. Otherwise the existing
            // rows are refreshed from the current logic values.
            if (clearOnDisable) 
            {
                this.Rebuild();
            }
            else 
            {
                this.SyncLogicToUI();
            }
        }

        public virtual void SyncLogicToUI() 
        {
            for (int i = 0; i < this.options.Count; i++) 
            {
                OptionUI optionUI = this.options[i];
                // Each row syncs in its own try block, so a failing row is logged and the
                // remaining rows still update.
                try 
                {
                    // Logic is read into the model before the model is pushed to the widgets.
                    optionUI.UpdateModelFromLogic();
                    optionUI.UpdateUIFromModel();
                }
                catch (Exception ex) 
                {
                    Debug.LogError("Error synchronizing logic to ui on option " + optionUI.label.text);
                    Debug.LogException(ex);
                }
            }
        }

        public virtual void SyncUIToLogic() 
        {
            for (int i = 0; i < this.options.Count; i++) 
            {
                OptionUI optionUI = this.options[i];
                try 
                {
                    // This is the reverse direction: widget values go into the model, then the
                    // model goes into logic.
                    optionUI.UpdateModelFromUI();
                    optionUI.UpdateLogicFromModel();
                }
                catch (Exception ex) 
                {
                    Debug.LogError("Error synchronizing ui to logic on option " + optionUI.label.text);
                    Debug.LogException(ex);
                }
            }
        }

        public void OnHover(OptionUI option) 
        {
            if (descriptionController != null) 
            {
                OptionDescriptionModel descriptionModel;
                // A row with no registered description leaves descriptionModel null, and
                // ShowDescription receives null.
                descriptions.TryGetValue(option, out descriptionModel);
                descriptionController.ShowDescription(descriptionModel);
            }
        }

        public void OnChange(OptionUI option) 
        {
            if (descriptionController != null) 
            {
                OptionDescriptionModel descriptionModel;
                descriptions.TryGetValue(option, out descriptionModel);
                descriptionController.ShowDescription(descriptionModel);
            }
        }

        public void HideDescription() 
        {
            descriptionController.ShowDescription(null);
        }

        protected virtual void OnDisable() 
        {
            // This teardown pairs with the rebuild in OnEnable when clearOnDisable is set.
            if (this.clearOnDisable) 
            {
                this.Clear();
            }
        }
    }
}
