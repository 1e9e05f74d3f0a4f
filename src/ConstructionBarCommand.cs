/*
 * Data asset for one construction bar command, holding its display text, icon, help, hotkey and
 * audio. Execute and the enabled, active and visible queries pass the asset to the static
 * ConstructionBar, which calls the delegates registered for it.
 */
using UnityEngine;

namespace ProjectAutomata
{
    [CreateAssetMenu(fileName = "New Command", menuName = "Rise of Industry/UI/Construction Bar/Command")]
    public class ConstructionBarCommand : ScriptableObject
    {
        /// <summary>
        /// Tooltip text built on first read; see CachedTooltip.
        /// </summary>
        [NonLocalizedField] private string _cachedTooltip;

        [NonLocalizedField]
        public string commandId = "new-command";
        public string commandName = "New Command";

        [GameDataObjectProperty(typeof(HelpInfo))]
        public HelpInfo help;
        public bool showHelpOnAllLocked;
        [TextArea]
        [SerializeField] private string _tooltip;
        [GameDataObjectProperty(typeof(InputButton))]
        public InputButton hotkeyButton;
        public SVGImporter.SVGAsset svgIcon;
        public Vector2 iconSize = new Vector2(50, 50);
        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent executeAudioClip;
        public bool executable = true;
        public int uiOrder;
        public ConstructionBarCommandBehaviour behaviour;

        /// <summary>
        /// Uses _tooltip, or commandName when it is empty, and appends the hotkey text in brackets
        /// when hotkeyButton is bound in InputManager. The result is kept while non-empty, so later
        /// rebinds are not shown; with both texts empty and no hotkey, it is rebuilt on each read.
        /// </summary>
        public string CachedTooltip
        {
            get
            {
                if (string.IsNullOrEmpty(_cachedTooltip))
                {
                    _cachedTooltip = !string.IsNullOrEmpty(_tooltip) ? _tooltip : commandName;

                    if (hotkeyButton && InputManager.HasKey(hotkeyButton))
                    {
                        _cachedTooltip += string.Format(" ({0})", InputManager.ToString(hotkeyButton));
                    }
                }

                return _cachedTooltip;
            }
        }

        /// <summary>
        /// A non-executable command does nothing, not even play its audio; otherwise
        /// ConstructionBar runs the execute delegate and then the execute sound plays.
        /// </summary>
        public void Execute(bool fromHotkey)
        {
            if (!executable)
            {
                return;
            }
            
            ConstructionBar.Execute(this, fromHotkey);

            if (executeAudioClip)
            {
                SoundManager.Instance.PlayOneShot(executeAudioClip, null, GameOptions.soundUiVolume, 0);
            }
        }

        /// <summary>
        /// A non-executable command always reports enabled and never active, whatever its
        /// registered delegates return.
        /// </summary>
        public bool IsEnabled()
        {
            return !executable || ConstructionBar.IsEnabled(this);
        }
        
        public bool IsActive()
        {
            return executable && ConstructionBar.IsActive(this);
        }
        
        public bool IsVisible()
        {
            return ConstructionBar.IsVisible(this);
        }
    }
}
