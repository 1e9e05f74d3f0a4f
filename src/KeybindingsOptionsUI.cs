/*
 * Builds the key-binding options screen: one row per non-debug input button that has a category,
 * grouped under category views sorted by uiOrder. Rebinding runs through a shared Keybinder. A
 * row's request comes in through StartBinding, the keybinder polls in Update, and OnBind checks
 * for other buttons using the key before calling the row's callback, asking for confirmation on a
 * clash. Apply and SetDefault push changes to InputManager and save them, each behind a
 * confirmation dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata
{
    public class KeybindingsOptionsUI : OptionsUI, IKeybinder
    {
        public KeyBindingCategoryView categoryPrefab;
        public Transform categoriesParent;
        public KeybindingsLocalizations localizations;
        public GeneralLocalizations generalLocalizations;
        public EasyDialog easyDialog;
        public GameObject keyBindingPopup;

        /// <summary>
        /// Category views created by Bootstrap; Clear returns them to the same source they came
        /// from and empties the list.
        /// </summary>
        private List<KeyBindingCategoryView> categories = new List<KeyBindingCategoryView>();
        public Keybinder keybinder = new Keybinder();
        /// <summary>
        /// Callback of the row currently binding; each StartBinding overwrites it, so only one
        /// binding runs at a time.
        /// </summary>
        private Action<Key> onBindAction;

        private IEnumerable<InputButton> GetButtons()
        {
            return FilterButtons(GameData.instance.GetAssets<InputButton>(null));
        }

        private IEnumerable<InputButton> FilterButtons(IEnumerable<InputButton> buttons)
        {
            // Buttons without a category or flagged debugButton never get a row and are ignored as
            // conflicts.
            return buttons.Where(b => b.category && !b.debugButton);
        }

        protected override void OnDisable()
        {
            SyncLogicToUI();
            base.OnDisable();
        }

        public override void Awake()
        {
            base.Awake();
            // The popup is shown and hidden by the keybinder's events, so it also closes when
            // binding ends through Escape.
            keybinder.OnStartListeningEvent += OnStartListening;
            keybinder.OnStopListeningEvent += OnEndListening;
        }

        protected override void Clear()
        {
            base.Clear();
            
            foreach (var category in categories)
            {
                // Checks sources in the same order Bootstrap uses: local pool, then global
                // PrefabPool, else destroy.
                if (pool)
                    pool.ReturnInstance(category.gameObject, categoryPrefab.gameObject);
                else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance)
                    ManagerBehaviour<PrefabPool>.instance.ReturnInstance(category.gameObject, categoryPrefab.gameObject);
                else
                    Destroy(category.gameObject);
                    
            }
            // Emptying the list keeps Bootstrap from reusing views that were just returned.
            categories.Clear();
        }

        public override void Bootstrap()
        {
            Dictionary<ButtonCategory, List<KeybindingOptionUI>> options = new Dictionary<ButtonCategory, List<KeybindingOptionUI>>();
            foreach (var button in GetButtons())
            {
                var option = Create<KeybindingOptionUI>(OptionType.Keybinding);
                // A category view is created on the first button of its category and reused for
                // the rest.
                var category = categories.FirstOrDefault(c => c.category == button.category);
                if (category == null)
                {
                    if (pool)
                        category = pool.RequestInstance(categoryPrefab.gameObject).GetComponent<KeyBindingCategoryView>();
                    else if (useGlobalPool && ManagerBehaviour<PrefabPool>.instance)
                        category = ManagerBehaviour<PrefabPool>.instance.RequestInstance(categoryPrefab.gameObject).GetComponent<KeyBindingCategoryView>();
                    else
                        category = Instantiate(categoryPrefab.gameObject).GetComponent<KeyBindingCategoryView>();
                    category.transform.SetParent(categoriesParent, false);
                    category.category = button.category;
                    category.name.text = button.category.categoryName;
                    category.gameObject.SetActive(true);
                    categories.Add(category);
                }
                // Routing the row through this class rather than the bare Keybinder adds the
                // conflict check in OnBind.
                option.keybinder = this;
                // The getter reads slots 0 and 1 of the button; the setter writes back whatever
                // array the row passes.
                option.Initialize(() => new[]
                {
                    InputManager.instance.GetKey(button, 0),
                    InputManager.instance.GetKey(button, 1)
                }, k =>
                {
                    SetKeys(button, (Key[]) k);
                }, button.displayName);
                option.inputButton = button;
                option.transform.SetParent(category.transform);
                this.options.Add(option);
                options.GetSafe(button.category, null).Add(option);
                descriptions.Add(option, new KeybindingOptionDescriptionModel(button.displayName, button.description));
            }

            // Sort uses KeyBindingCategoryView.CompareTo, so the sibling order set next follows
            // category uiOrder.
            categories.Sort();
            for (var index = 0; index < categories.Count; index++)
                categories[index].transform.SetSiblingIndex(index);

            foreach (var category in options)
            {
                int i = 0;
                foreach (var option in category.Value.OrderBy(o => o.inputButton.uiOrder))
                {
                    // Indices start at 1, keeping each option after the view's first child;
                    // options with uiOrder 5, 2 and 9 get sibling indices 2, 1 and 3.
                    option.transform.SetSiblingIndex(i + 1);
                    i++;
                }
            }
        }

        private void SetKeys(InputButton button, Key[] heys)
        {
            // Slots holding KeyCode.None are dropped, so a button with one key passes a single
            // key.
            InputManager.instance.SetKeys(button, heys.Where(ke => ke.keyCode != KeyCode.None));
        }

        public void Apply()
        {
            easyDialog.Open(localizations.keybindingAppyTitle, localizations.keybindingAppyMessage,
                localizations.keybindingAppyOption, generalLocalizations.ui.cancel, () =>
                {
                    // SyncUIToLogic also saves overrides to disk through the override below;
                    // SyncLogicToUI then shows what InputManager holds.
                    SyncUIToLogic();
                    SyncLogicToUI();
                });
        }

        public void SetDefault()
        {
            easyDialog.Open(localizations.resetToDefaultTitle, localizations.resetToDefaultMessage,
                localizations.resetToDefaultOption, generalLocalizations.ui.cancel, () =>
                {
                    // Reset, refresh and save run in this order so the saved file matches the
                    // defaults shown.
                    InputManager.instance.SetDefaultKeys();
                    SyncLogicToUI();
                    InputManager.instance.SaveOverridesToDisk();
                });
        }

        private void Update()
        {
            // Keybinder is not a component, so its polling runs from this Update and stops while
            // this object is inactive.
            keybinder.Update();
        }

        private void OnStartListening()
        {
            keyBindingPopup.SetActive(true);
        }

        private void OnEndListening()
        {
            keyBindingPopup.SetActive(false);
        }

        public override void SyncUIToLogic()
        {
            base.SyncUIToLogic();
            InputManager.instance.SaveOverridesToDisk(); //Save keybindings
        }

        private void OnBind(Key key, InputButton button)
        {
            // Other buttons already using the key, minus the one being rebound, so re-entering a
            // button's own key is no clash.
            var allKeysConflicting = FilterButtons(InputManager.instance.IsAssigned(key).Where(k => !k.debugButton)).ToList();
            allKeysConflicting.Remove(button);
            
            if (allKeysConflicting.Count > 0)
            {
                // Only the first clashing button is named; confirming binds the key anyway, and
                // cancelling never calls the row's callback.
                easyDialog.Open(localizations.duplicateKeyTitle,
                    string.Format(localizations.duplicateKeyMessage, string.Format("<b>{0}</b>", allKeysConflicting.First().displayName)),
                    localizations.duplicateKeyOption, generalLocalizations.ui.cancel, () =>
                    {
                        if (onBindAction != null)
                            onBindAction(key);
                    });
            }
            else
            {
                if (onBindAction != null)
                    onBindAction(key);
            }
        }

        public void StartBinding(Action<Key> onBind, InputButton button = null)
        {
            this.onBindAction = onBind;
            // The wrapper carries the button into OnBind, since the keybinder's callback only
            // receives the key.
            keybinder.StartBinding(k => { OnBind(k, button); }, button);
        }

        public bool IsListening()
        {
            return keybinder.IsListening();
        }

        public void Cancel()
        {
            keybinder.Cancel();
        }

        public class KeybindingOptionDescriptionModel : OptionDescriptionModel
        {
            public KeybindingOptionDescriptionModel(string headline, string description) : base(headline, description)
            {
            }
        }
    }
}
