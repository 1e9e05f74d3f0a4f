/*
 * Plays the game's UI, building, research and road or rail placement sounds. Most go through
 * SoundManager at the sound effects volume; PlayOneShot2D uses an AudioSource on the camera
 * instead. Every frame it also sets the global listener volume from the master option, muting it
 * when the window is unfocused unless background audio is on. Network placement sounds need two
 * calls in order: PrePlayConnectivityNetworkClip records the path's tiers, connectivity and
 * one-way directions before the edit. PlayConnectivityNetworkClip then compares the edited path
 * against that record to choose a sound, and clears it.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Audio;

namespace ProjectAutomata
{
    public class AudioManager : ManagerBehaviour<AudioManager>
    {
        /// <summary>
        /// Indexed by tech tree tier, so element 0 is the sound for tier 0; the array length sets
        /// which tiers PlayTechTreeUnlockClip accepts.
        /// </summary>
        public AudioClip[] _techTreeTierUnlockClips;
        public AudioClip interfaceTapClip;
        public AudioEvent startResearchEvent;
        public AudioEvent rotateBuildingEvent;
        public AudioEvent placeDirtRoadEvent;
        public AudioEvent placeRoadBridgeEvent;
        public AudioEvent placeRoadTunnelEvent;
        public AudioEvent placeRailBridgeEvent;
        public AudioEvent placeRailTunnelEvent;
        public AudioEvent placeRoadEvent;
        public AudioEvent placeRailEvent;
        public AudioEvent demolishBuildingEvent;
        public AudioEvent defaultPlacementEvent;
        public AudioEvent changedOneWayRoadAEvent;
        public AudioEvent changedOneWayRoadBEvent;

        /// <summary>
        /// Camera-attached source used only by PlayOneShot2D; no volume option is passed to it, so
        /// only the listener-wide master volume scales it.
        /// </summary>
        private AudioSource _bus2D;
        /// <summary>
        /// Filled by PrePlayConnectivityNetworkClip in path order: the direction of each one-way
        /// tile, or -1 for a tile that was not one-way.
        /// </summary>
        private List<int> lastPathOneWayValue = new List<int>();
        /// <summary>
        /// Tier and connectivity byte of each path tile before the edit, in path order;
        /// PlayConnectivityNetworkClip reads them by the same index and then clears them.
        /// </summary>
        private List<byte> lastPathRoadTiers = new List<byte>();
        private List<byte> lastPathRoadConnections = new List<byte>();

        private void Awake()
        {
            // Reuses an existing AudioSource on the main camera and adds one only if none exists,
            // so Camera.main must exist when Awake runs.
            _bus2D = Camera.main.GetOrAddComponent<AudioSource>();
        }

        void Update()
        {
            this.ManageGlobalSoundVolume();
        }

        private void ManageGlobalSoundVolume() {
		    // The multiplier is 0 only when the window lacks focus and the background-audio option
		    // isn't ON; for example master 0.8 gives 0.8 when focused and 0 when unfocused with
		    // that option off.
		    AudioListener.volume = GameOptions.soundMasterVolume * ((!Application.isFocused && GameOptions.nonFocusedAudio != OnOffSetting.ON) ? 0 : 1);
	    }

        /// <summary>
        /// Play a 2D audioclip that is not affected by the audio manager mixer channels.
        /// Should only really be used as a UI event.
        /// </summary>
        /// <param name="clip"></param>
        public void PlayOneShot2D(AudioClip clip) {
		    // A null clip is ignored without a log rather than passed to the AudioSource.
		    if (clip == null) {
			    return;
		    }
		    this._bus2D.PlayOneShot(clip);
		}

        /// <summary>
        ///     It plays a Building's placement audioclip.
        /// </summary>
        /// <param name="building"></param>
        public void PlayBuildingPlacementClip(Building building) {
            AudioEvent audioClip = building.placementAudioEvent;

            // A building with no placement event of its own falls back to defaultPlacementEvent.
            if (!audioClip) {
                audioClip = defaultPlacementEvent;
            }

            SoundManager.Instance.PlayOneShot(audioClip, null, GameOptions.soundEffectsValue);
        }

        /// <summary>
        ///     It plays a Building's rotation audioclip.
        /// </summary>
        public void PlayBuildingRotateClip()
        {
            SoundManager.Instance.PlayOneShot(this.rotateBuildingEvent, null, GameOptions.soundEffectsValue);
        }

        /// <summary>
        ///     Plays the building demolish event.
        /// </summary>
        public void PlayBuildingDemolishClip()
        {
            SoundManager.Instance.PlayOneShot(this.demolishBuildingEvent, null, GameOptions.soundEffectsValue);
        }

        /// <summary>
        /// Plays the event for starting tech tree researching.
        /// </summary>
        public void PlayeTechTreeStartResearchClip() {
            SoundManager.Instance.PlayOneShot(startResearchEvent, null, GameOptions.soundEffectsValue);
        }

        /// <summary>
        /// Plays the tech tree unlock clip for the tier index.
        /// </summary>
        /// <param name="unlock"></param>
        public void PlayTechTreeUnlockClip(TechTreeUnlock unlock) {

            // Guards the array index: with three clips, tiers 0 to 2 play a sound, while tier 3 or
            // a negative tier only logs an error naming the unlock.
            if (unlock.tier >= 0 && unlock.tier < _techTreeTierUnlockClips.Length)
            {
                SoundManager.Instance.PlayOneShot(_techTreeTierUnlockClips[unlock.tier], null, GameOptions.soundEffectsValue);
            }
            else
            {
                Debug.LogError("Could not find audio clip for " + unlock.unlockName);
            }
        }

        /// <summary>
        /// It plays a path linking sound .
        /// </summary>
        public void PrePlayConnectivityNetworkClip(ConnectivityNetwork network, List<int> path, int tier, bool oneWay = false) {
            // Either module may be absent; without a tier module the tier list stays empty, and
            // without a one-way module the direction list is not rebuilt.
            TierModule tierMod = network.realityLayer.GetModule<TierModule>();
            OneWayTraversabilityModule oneWaySystem = network.realityLayer.GetModule<OneWayTraversabilityModule>();

            lastPathRoadTiers.Clear();
            lastPathRoadConnections.Clear();

            foreach (int ind in path) {
                if (tierMod != null) {
                    lastPathRoadTiers.Add(tierMod.GetTier(ind));
                }

                lastPathRoadConnections.Add(network.realityLayer.GetConnectivity(ind));                
            }

            // The direction list is rebuilt only for one-way edits, so PlayConnectivityNetworkClip
            // needs the same oneWay flag to read the list written by this call.
            if (oneWay && oneWaySystem) {
                lastPathOneWayValue.Clear();

                foreach (int ind in path) {
                    lastPathOneWayValue.Add(oneWaySystem.IsOneWayTile(ind) ? oneWaySystem.GetOneWayDirection(ind) : -1);
                }
            }
        }

        

        /// <summary>
        /// Chooses and plays the sound for an edited road or rail path. It reads the lists filled
        /// by PrePlayConnectivityNetworkClip by path position, so the path must keep the same
        /// length and order it had when that call was made.
        /// </summary>
        public void PlayConnectivityNetworkClip(ConnectivityNetwork network, List<int> path, int tier, bool oneWay = false) {

            TunnelBridgeModule tunnelBridgeModule = network.realityLayer.GetComponent<TunnelBridgeModule>();
            OneWayTraversabilityModule oneWaySystem = network.realityLayer.GetModule<OneWayTraversabilityModule>();


            bool hasTunnelOrBridge = false;
            bool hasTunnel = false;

            if (tunnelBridgeModule != null) {
                // Scans from the last tile down to index 1, so the first tile is never checked. On
                // each tile a bridge is tested before a tunnel, and the first tile with either
                // decides; a bridge near the end therefore beats a tunnel nearer the start.
                for (int i = path.Count - 1; i > 0; i--) {
                    int id = path[i];

                    if (tunnelBridgeModule.HasBridge(id)) {
                        hasTunnelOrBridge = true;
                        break;
                    }
                    if (tunnelBridgeModule.HasTunnel(id)) {
                        hasTunnel = true;
                        break;
                    }
                }
            }

            switch (network.networkName) {
                case "Road":
                    // 0 = no change
                    // 1 = more in one way
                    // 2 = more in another way

                    int changedOneWayPath = 0;
                    bool changedLine = false;

                    // Stops at the first direction difference: a tile stored as 2 that now reads 3
                    // gives a diff of 1 and the A event, while reading 1 gives -1 and the B event.
                    if (oneWay && oneWaySystem) {
                        for (int i = 0; i < path.Count; i++) {
                            // A tile that was not one-way before counts as a changed line, and
                            // that takes precedence over any direction change.
                            if (lastPathOneWayValue[i] == -1) {
                                changedLine = true;
                                break;
                            }

                            if (oneWaySystem.IsOneWayTile(path[i])) {
                                int diff = oneWaySystem.GetOneWayDirection(path[i]) - lastPathOneWayValue[i];

                                if (diff > 0) {
                                    changedOneWayPath = 1;
                                    break;
                                }
                                if (diff < 0) {
                                    changedOneWayPath = 2;
                                    break;
                                }
                            }

                            
                        }
                        lastPathOneWayValue.Clear();
                    }


                    // The line counts as changed if any tile's connectivity differs from the
                    // recorded value, or if any recorded tier differs from the tier being placed.
                    for (int i = 0; i < path.Count; i++) {
                        byte connection = network.realityLayer.GetConnectivity(path[i]);
                        if (connection != lastPathRoadConnections[i] || lastPathRoadTiers[i] != tier) {
                            changedLine = true;
                            break;
                        }
                    }


                    lastPathRoadConnections.Clear();
                    lastPathRoadTiers.Clear();

                    // Line changes win over one-way changes. Among line changes a bridge beats a
                    // tunnel; otherwise tier 0 plays placeRoadEvent, tier 1 plays
                    // placeDirtRoadEvent, and any other tier plays nothing.
                    if (changedLine) {

                        if (hasTunnelOrBridge) {
                            SoundManager.Instance.PlayOneShot(placeRoadBridgeEvent, null, GameOptions.soundEffectsValue);
                        } else if (hasTunnel) {
                            SoundManager.Instance.PlayOneShot(placeRoadTunnelEvent, null, GameOptions.soundEffectsValue);
                        } else if (tier == 0) {
                            SoundManager.Instance.PlayOneShot(placeRoadEvent, null, GameOptions.soundEffectsValue);
                        } else if (tier == 1) {
                            SoundManager.Instance.PlayOneShot(placeDirtRoadEvent, null, GameOptions.soundEffectsValue);
                        }
                    } else if (changedOneWayPath == 1) {
                        SoundManager.Instance.PlayOneShot(changedOneWayRoadAEvent, null, GameOptions.soundEffectsValue);
                    } else if (changedOneWayPath == 2) {
                        SoundManager.Instance.PlayOneShot(changedOneWayRoadBEvent, null, GameOptions.soundEffectsValue);
                    }   
                    break;

                // Rail uses no recorded state; each call plays the bridge, tunnel or plain rail
                // sound based only on the scan above.
                case "Rail":
                    if (hasTunnelOrBridge) {
                        SoundManager.Instance.PlayOneShot(placeRailBridgeEvent, null, GameOptions.soundEffectsValue);
                    } else if (hasTunnel) {
                        SoundManager.Instance.PlayOneShot(placeRailTunnelEvent, null, GameOptions.soundEffectsValue);
                    } else {
                        SoundManager.Instance.PlayOneShot(placeRailEvent, null, GameOptions.soundEffectsValue);
                    }                
                    break;

                default:
                    // Only networks named exactly Road or Rail have sounds here; any other name
                    // logs an error.
                    Debug.LogError("No clip found for network " + network.networkName);
                    break;
            }
        }

        /// <summary>
        /// Bridge/Tunnel placing sound.
        /// </summary>
        public void PlayWormholeClip(WormholeType wormholeType, ConnectivityNetwork network) {

            switch (wormholeType) {
                case WormholeType.BRIDGE:
                    // Matches a substring of the object's name rather than networkName, checking
                    // Road before Rail. A name containing neither plays nothing, as does any
                    // wormhole type other than bridge or tunnel.
                    if (network.name.Contains("Road")) {
                        SoundManager.Instance.PlayOneShot(placeRoadBridgeEvent, null, GameOptions.soundEffectsValue);
                    } else if (network.name.Contains("Rail")) {
                        SoundManager.Instance.PlayOneShot(placeRailBridgeEvent, null, GameOptions.soundEffectsValue);
                    }            
                    break;

                case WormholeType.TUNNEL:
                    if (network.name.Contains("Road")) {
                        SoundManager.Instance.PlayOneShot(placeRoadTunnelEvent, null, GameOptions.soundEffectsValue);
                    } else if (network.name.Contains("Rail")) {
                        SoundManager.Instance.PlayOneShot(placeRailTunnelEvent, null, GameOptions.soundEffectsValue);
                    }   
                    break;

            }
        }


    }
}
