/*
 * An edit mode that picks up one of the local player's buildings under the cursor, either to start
 * placing a copy of it or, while a modifier button is held, to copy its settings onto other
 * buildings of the same prefab. Each frame UpdateInput records the hovered building, and _Update
 * tints either that building or the current settings source with replaceMaterial before acting on
 * clicks. The original shared materials are kept in sharedMaterialCache and put back by
 * UndoMaterialChanges on every tint refresh and when the mode is disabled. OnEnable has to run
 * before _Update, because it creates that cache and clears the settings source.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
    public class BuildEyedropperMode : EditMode
    {
        /// <summary>
        /// Singleton backing field; Awake sets it, and the getter falls back to a scene search when
        /// it is still null.
        /// </summary>
        private static BuildEyedropperMode _instance;
        public static BuildEyedropperMode instance
        {
            get
            {
                if (_instance == null)
                {
                    // Covers reads made before this object's Awake has run; the search may still
                    // return null.
                    _instance = FindObjectOfType<BuildEyedropperMode>();
                }

                return _instance;
            }
        }

        [GameDataObjectProperty(typeof(InputButton))] [SerializeField]
        private InputButton eyeDropperSettingsOnlyModeButton;

        [GameDataObjectProperty(typeof(AudioEvent))]
        public AudioEvent duplicateAudioClip;
        
        /// <summary>
        /// Refreshed on every UpdateInput; null when nothing is under the cursor or the building
        /// refuses duplication.
        /// </summary>
        private Building currentlyHoveredBuilding;
        /// <summary>
        /// Building whose settings are copied; while it is set, it rather than the hovered building
        /// is tinted, and it moves on to each building that receives settings.
        /// </summary>
        private Building settingsSource;

        /// <summary>
        /// Maps each tinted renderer to the shared material it had before tinting; only the first
        /// original per renderer is stored.
        /// </summary>
        private Dictionary<MeshRenderer, Material> sharedMaterialCache;
        public Material replaceMaterial;

        protected override void Awake()
        {
            base.Awake();
            _instance = this;
        }

        protected override void UpdateInput()
        {
            currentlyHoveredBuilding = ManagerBehaviour<BuildingManager>.instance.GetBuilding(MousePos.tileIndex);
            
            if (!currentlyHoveredBuilding)
                return;

            IBuildModeInfo buildModeInfo = currentlyHoveredBuilding.GetComponent<IBuildModeInfo>();

            // A building without an IBuildModeInfo component counts as duplicable.
            if (buildModeInfo != null && !buildModeInfo.CanBeDuplicated())
            {
                currentlyHoveredBuilding = null;
            }
        }

        protected override object GetGameAction()
        {
            return null;
        }

        protected override void _Update()
        {
            // Over nothing usable or over another player's building, the tint is removed only when
            // no settings source is held, so a chosen source stays highlighted.
            if (currentlyHoveredBuilding == null || currentlyHoveredBuilding.buildingOwner != Player.localPlayer)
            {
                if (settingsSource == null)
                {
                    UndoMaterialChanges();
                }

                return;
            }

            if (settingsSource == null)
            {
                VisualsUpdate(currentlyHoveredBuilding.gameObject);
            }
            else
            {
                VisualsUpdate(settingsSource.gameObject);
            }

            // Clicks over UI are ignored, so pressing a button does not also pick a building.
            if (!Utils.IsPointerOverUI())
            {
                if (InputManager.GetButton(eyeDropperSettingsOnlyModeButton))
                {
                    if (currentlyHoveredBuilding.buildingOwner != Player.localPlayer)
                    {
                        return;
                    }

                    if (Input.GetMouseButtonDown(0))
                    {
                        // The first click picks the source, and later clicks copy onto a different
                        // building of the same prefab, which then becomes the source: clicking A,
                        // then B, then C copies A to B, then B to C.
                        if (settingsSource == null)
                        {
                            settingsSource = currentlyHoveredBuilding;
                        }
                        else if (currentlyHoveredBuilding.prefab == settingsSource.prefab &&
                            !ReferenceEquals(currentlyHoveredBuilding, settingsSource))
                        {
                            CopyableSettingsUtil.CopySettings(settingsSource.gameObject,
                                currentlyHoveredBuilding.gameObject);
                            settingsSource = currentlyHoveredBuilding;
                        }
                    }
                }
                else if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1))
                {
                    if (currentlyHoveredBuilding != null)
                    {
                            var module = currentlyHoveredBuilding.GetComponent<Module>();
                            // A module is not duplicated when its owner already holds
                            // maxModuleCount modules.
                            if(module && module.moduleOwner.moduleCount >= module.moduleOwner.maxModuleCount){
                                return;
                            }
                            
                        // Kept as the source so that OnBuildingBuilt can copy its settings onto
                        // the new copy.
                        settingsSource = currentlyHoveredBuilding;
                        // For a module, the owner's object is passed along with the prefab; for
                        // any other building, null is passed.
                        BuildBuildingMode.instance.PrepareAndStart(currentlyHoveredBuilding.prefab, null,
                            OnBuildingBuilt, module?.moduleOwner.gameObject);
                        // The copy starts out facing the same direction as the original.
                        BuildBuildingMode.instance.rotation =
                            (Direction) Tile.GetDirection(settingsSource.transform.rotation);

                        if (duplicateAudioClip)
                        {
                            SoundManager.Instance.PlayOneShot(duplicateAudioClip, null, GameOptions.soundEffectsValue);
                        }

                        // Placement is handed to BuildBuildingMode; OnDisable then removes the
                        // tint.
                        StopMode();
                    }
                }
            }
        }

        public override void OnEnable()
        {
            base.OnEnable();
            settingsSource = null;
            sharedMaterialCache = new Dictionary<MeshRenderer, Material>();
        }

        public override void OnDisable()
        {
            base.OnDisable();
            UndoMaterialChanges();
        }

        /// <summary>
        /// Callback given to BuildBuildingMode.PrepareAndStart; the received building gets the
        /// source's settings and becomes the next source.
        /// </summary>
        private void OnBuildingBuilt(Building b)
        {
            if (settingsSource != null)
            {
                CopyableSettingsUtil.CopySettings(settingsSource.gameObject, b.gameObject);
                settingsSource = b;
            }
        }
        
        private void UndoMaterialChanges()
        {
            foreach (KeyValuePair<MeshRenderer, Material> kvp in sharedMaterialCache)
            {
                // Renderers destroyed since tinting compare equal to null in Unity and are
                // skipped.
                if (kvp.Key != null)
                {
                    kvp.Key.sharedMaterial = kvp.Value;
                }
            }
            sharedMaterialCache.Clear();
        }

        /// <summary>
        /// Undoing first leaves only go tinted; with undo false, earlier tints would remain.
        /// </summary>
        private void VisualsUpdate(GameObject go, bool undo = true)
        {
            if (undo)
            {
                UndoMaterialChanges();
            }

            MeshRenderer[] meshRenderers = go.GetComponentsInChildren<MeshRenderer>();

            foreach (MeshRenderer meshRenderer in meshRenderers)
            {
                // The tile highlight keeps its own material.
                if (meshRenderer.gameObject.name.Equals("Tilehighlight"))
                {
                    continue;
                }
                
                // Prevents caching replaceMaterial itself when a renderer is tinted again without
                // an undo, which would make UndoMaterialChanges restore the tint.
                if (!sharedMaterialCache.ContainsKey(meshRenderer))
                {
                    sharedMaterialCache.Add(meshRenderer, meshRenderer.sharedMaterial);
                }

                meshRenderer.sharedMaterial = replaceMaterial;
            }
        }
    }
}
