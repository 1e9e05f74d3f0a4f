/*
 * Decides which passive pollution effects fire, once per in-game day. At day end it completes the
 * previous job, writes queued registrations and unregistrations into a per-tile effect map, and
 * calls ApplyEffect for the ids that job found. It then copies the pollution map and schedules a
 * parallel job that collects ids whose tile pollution meets their threshold. An effect is
 * therefore applied one day after the pollution that triggered it. Register and unregister calls
 * change only the id dictionaries and queues; the tile map changes at day end.
 */
using System.Collections.Generic;
using Unity.Collections;
using Unity.Jobs;
using UnityEngine;

namespace ProjectAutomata
{
    public class PassivePollutionEffectManager : ManagerBehaviour<PassivePollutionEffectManager>, IWorldReadyListener
    {
        /// <summary>
        /// The job reaches the result set and its lock through this static, because the job struct
        /// holds only native arrays.
        /// </summary>
        static PassivePollutionEffectManager localInstance;
        NativeArray<EffectsData> _effectData;

        JobHandle _jobHandle;
        NativeArray<Color32> _pollutionData;

        /// <summary>
        /// Incremented for each new effect and never reused, so an effect that unregisters and
        /// registers again gets a fresh id.
        /// </summary>
        private uint lastEffectIndex = 1;

        private Dictionary<uint, PassivePollutionEffect> _effects =
            new Dictionary<uint, PassivePollutionEffect>();

        private Dictionary<PassivePollutionEffect, uint> _effectsInverse =
            new Dictionary<PassivePollutionEffect, uint>();

        private HashSet<PassivePollutionEffect> _scheduledRegisters = new HashSet<PassivePollutionEffect>();
        private HashSet<PassivePollutionEffect> _scheduledUnregisters = new HashSet<PassivePollutionEffect>();

        private object _resultLock = new object();
        /// <summary>
        /// Worker threads fill this under _resultLock; the main thread reads it only after the job
        /// handle is completed.
        /// </summary>
        private HashSet<uint> _result = new HashSet<uint>();
        public bool initialized { get; private set; }

        public void OnWorldBecameReady(bool isLoadedFromSavegame)
        {
            localInstance = this;
            _effectData = new NativeArray<EffectsData>(ProjectAutomata.World.SizeIndex, Allocator.Persistent);
            _pollutionData = new NativeArray<Color32>(ProjectAutomata.World.SizeIndex, Allocator.Persistent,
                NativeArrayOptions.UninitializedMemory);
            var passivePollutionEffects = FindObjectsOfType<PassivePollutionEffect>();

            // Set before the loop because PassivePollutionEffect.RegisterEffect does nothing while
            // initialized is false.
            initialized = true;
            foreach (var passivePollutionEffect in passivePollutionEffects)
            {
                passivePollutionEffect.RegisterEffect();
            }

            ManagerBehaviour<TimeManager>.instance.onDayEnd += OnDayEnd;
        }

        private void OnDayEnd(GameDate gd)
        {
            // Completing first guarantees the job has stopped reading _effectData and
            // _pollutionData and has finished adding to _result before they are changed.
            _jobHandle.Complete();
            foreach (var s in _scheduledRegisters)
            {
                LocalRegisterEffect(s);
            }

            foreach (var u in _scheduledUnregisters)
            {
                // Clearing writes 0 to every tile of the effect, whichever effect the tile
                // currently holds.
                LocalUnregisterEffect(u);
            }

            foreach (var effect in _result)
            {
                // Ids removed since the job ran are no longer in _effects and are skipped.
                if (_effects.TryGetValue(effect, out var e))
                {
                    e.ApplyEffect();
                }
            }

            _scheduledRegisters.Clear();
            _scheduledUnregisters.Clear();
            _result.Clear();

            var pollutionData = ManagerBehaviour<PollutionManager>.instance.nativeData;
            // The job reads this copy, so pollution updates made while it runs cannot change its
            // input.
            pollutionData.CopyTo(_pollutionData);
            var findAffectedEffectsJob = new FindAffectedEffectsJob()
            {
                effects = _effectData,
                pollution = _pollutionData
            };

            // Each worker takes 64 tiles at a time, and ScheduleBatchedJobs starts the work
            // without waiting for the next sync point.
            _jobHandle = findAffectedEffectsJob.Schedule(_pollutionData.Length, 64);
            JobHandle.ScheduleBatchedJobs();
        }

        public void UnregisterEffect(uint index)
        {
            if (_effects.TryGetValue(index, out var passivePollutionEffect))
            {
                _effectsInverse.Remove(passivePollutionEffect);
                _effects.Remove(passivePollutionEffect.effectId);
                _scheduledUnregisters.Add(passivePollutionEffect);
                _scheduledRegisters.Remove(passivePollutionEffect);
            }
        }

        private void LocalUnregisterEffect(PassivePollutionEffect effect)
        {
            foreach (var affectedTile in effect.affectedTiles)
            {
                _effectData[affectedTile] = new EffectsData()
                {
                    index = 0,
                    threshold = 0
                };
            }
        }

        public uint RegisterEffect(PassivePollutionEffect effect)
        {
            // Register local index for the effects if not defined.
            if (!_effectsInverse.TryGetValue(effect, out var index))
            {
                // A known effect keeps its id and is not queued again. A new effect is queued for
                // the tile map, and any pending unregistration of it is cancelled.
                index = lastEffectIndex++;
                _effectsInverse[effect] = index;
                _scheduledRegisters.Add(effect);
                _scheduledUnregisters.Remove(effect);
            }

            _effects[index] = effect;
            return index;
        }

        public void LocalRegisterEffect(PassivePollutionEffect effect)
        {
            foreach (var affectedTile in effect.affectedTiles)
            {
                _effectData[affectedTile] = new EffectsData()
                {
                    index = effect.effectId,
                    threshold = effect.pollutionThreshold
                };
            }
        }

        public override void OnDestroy()
        {
            _jobHandle.Complete();
            if (_effectData.IsCreated)
            {
                _effectData.Dispose();
            }

            if (_pollutionData.IsCreated)
            {
                _pollutionData.Dispose();
            }

            base.OnDestroy();
        }

        struct EffectsData
        {
            public uint index; // 0 means there's no effect here, since we'll start counting from 1.
            public float threshold;
        }

        struct FindAffectedEffectsJob : IJobParallelFor
        {
            [ReadOnly] public NativeArray<EffectsData> effects;
            [ReadOnly] public NativeArray<Color32> pollution;

            public void Execute(int i)
            {
                var effect = effects[i];
                if (effect.index > 0)
                {
                    // Scales the red channel to 0..1, so a value of 128 gives about 0.502, which
                    // meets a threshold of 0.5.
                    var pollutionValue = pollution[i].r / 255f;
                    if (pollutionValue >= effect.threshold)
                    {
                        // Several workers can get here at once. The HashSet stores each id once,
                        // however many of its tiles qualify.
                        lock (localInstance._resultLock)
                        {
                            localInstance._result.Add(effect.index);
                        }
                    }
                }
            }
        }
    }
}
