/*
 * Drives one vehicle: Create instantiates it from a prefab, and UpdateVehicle then advances its
 * current Job each tick. UpdateVehicle also runs the IVehicleMainThreadUpdate components on the
 * same object. When the job's Update returns false, or the IMover reports isBroken, the job goes
 * back to its pool and the vehicle goes back to its JITVehicleFleet. ExecuteJob and CancelJob swap
 * jobs, and both stop the mover first. For savegames, OnSavegameDeserialize restores the transform
 * and sets savegameUpdateLock, which makes UpdateVehicle do nothing. AfterSavegameLoad must follow
 * to reload the job and clear that lock. Max speed comes from maxSpeed unless OverrideMaxSpeed has
 * set a value.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Runtime.CompilerServices;

namespace ProjectAutomata
{
	[RequireComponent(typeof(IMover)), SavegameEntityObject]
	public class Vehicle : MonoBehaviour, IActorOwned
	{
		[SavegameSerialized]	public ushort id;
        [SavegameSerialized] [SerializeField]   protected JITVehicleFleet _fleet;
        public event Action onVehicleAfterSavegameLoad;
        [SavegameSerialized] [SerializeField]   public VehicleQueue queue;

		[Header("Configuration")]
		public float maxSpeed = 1.5f;
		/// <summary>
		/// A value of -1 means no override is active, and GetMaxSpeed then falls back to maxSpeed.
		/// </summary>
		[SavegameSerialized]	protected float _maxSpeedOverride = -1;

		public float acceleration = 0.25f;

		public JITVehicleFleet fleet { get { return this._fleet; } set { this._fleet = value; } }
		public Job activeJob { get { return this._activeJob; } }

        public event Action<IActorOwned, IActor, IActor> onOwnerChanged;

        private IMover _mover;
        private PathfinderInstance _astar;
        [SavegameConstructorParams]
        protected object[] constructorParams;
        private LazyComponentRef<VehicleFadingVisualization> _fadingViz;

        public VehicleFadingVisualization fadingViz { get { return _fadingViz.Get(this); } }
        
        public IMover mover { get { if (this._mover == null) this._mover = this.GetComponent<IMover>(); return this._mover; } }
        public PathfinderInstance astar { get { if (this._astar == null) this._astar = this.networkManager.vehiclePathfinder; return this._astar; } }

        [SavegameSerialized] [SerializeField] protected Job _activeJob;
        
        [NonLocalizedField]
        public string networkName;
        private NetworkManager _networkManager;
        /// <summary>
        /// The comparison goes through UnityEngine.Object, so a NetworkManager that Unity has
        /// destroyed counts as null and is looked up again by networkName.
        /// </summary>
        public NetworkManager networkManager { get { if ((UnityEngine.Object)this._networkManager == (UnityEngine.Object)null) this._networkManager = World.Networks.GetNetwork(this.networkName); return this._networkManager; } }

        private IProductStorage _productStorage;
        public IProductStorage productStorage { get { if (_productStorage == null) _productStorage = GetComponent<IProductStorage>(); return _productStorage; } }

		[Header("Debugging"), SerializeField] bool writeJobDebug;
		[SerializeField, Multiline] string jobDebug;

        [SerializeField]    protected IActor owner;
        [SerializeField]    protected Vehicle _prefab;
        public Vehicle prefab { get { return _prefab; } }

		[SavegameSerialized] protected Vector3 _save_position;
		[SavegameSerialized] protected Quaternion _save_rotation;

		private bool savegameUpdateLock;
		private List<IVehicleMainThreadUpdate> _mainThreadUpdateList = new List<IVehicleMainThreadUpdate>();

		[SavegameEntityConstructor]
		public static Vehicle Create(Vehicle prefab, IActor owner)
		{
            // Create new instance
			Vehicle vehicle = Instantiate<Vehicle>(prefab);
			// The two entries follow the order of Create's parameters: first the prefab, then the
			// owner's GUID from GuidMapper.
			vehicle.constructorParams = new object[] {
				SavegamePrefabIdentifier.Create(prefab),
				GuidMapper.instance.GetGUIDForObject(owner),
			};
			vehicle.transform.parent = SceneFolders.GetFolder("VehicleFolder");

			vehicle._prefab = prefab;
			vehicle.owner = owner;

			var techUser = vehicle.GetComponent<TechTreeUser>();
			// The bool cast uses Unity's existence check, so a vehicle without a TechTreeUser is
			// simply not initialized.
			if ((bool)techUser) techUser.Initialize();
			return vehicle;
		}

		public virtual void Awake()
		{
			// The list is filled once here, so IVehicleMainThreadUpdate components added after
			// Awake are never updated.
			GetComponents<IVehicleMainThreadUpdate>(_mainThreadUpdateList);
		}

		public virtual void OnDestroy()
		{
            // CancelJob cancels the job and stops the mover before the fleet is touched.
            CancelJob();

            // The ContainsVehicle check keeps a vehicle that UpdateVehicle has already handed back
            // from being returned a second time.
            if (_fleet != null && _fleet.ContainsVehicle(this))
            {
                _fleet.ReturnVehicle(this);
            }

			if (VehicleManager.instance != null)
                VehicleManager.instance.VehicleWasDestroyed(this);
		}

		public virtual void UpdateVehicle()
		{
			// This stays true from OnSavegameDeserialize until AfterSavegameLoad, so neither the
			// job nor the main-thread updates run on half-loaded state.
			if (savegameUpdateLock) return;

			if (_activeJob != null)
			{
                // _activeJob will return false when it finished executing and can be purged.
                if (!_activeJob.Update() || mover.isBroken)
                {
                    // A broken mover is treated the same as a finished job: the job is pooled,
                    // cleared, and the vehicle goes back to its fleet.
                    if (mover.isBroken)
                    {
                        Debug.Log("Cleaned up broken vehicle");
                    }

                    _activeJob.ReturnToPool();
                    _activeJob = null;

                    _fleet.ReturnVehicle(this);
                }
            }

            if (writeJobDebug)
            {
                // This copies the job's debug text into the inspector field only while
                // writeJobDebug is set, and shows NULL when the vehicle is idle.
                jobDebug = (this._activeJob != null) ? this._activeJob.GenerateJobDebug() : "NULL";
            }

			// These updates run on every unlocked call, even when the vehicle has no job.
			for (int i = 0; i < _mainThreadUpdateList.Count; i++)
			{
				_mainThreadUpdateList[i].MainThreadUpdate();
			}
		}

		public void ExecuteJob(Job job)
		{
			if (job == null)
			{
				UnityEngine.Debug.LogError("Vehicle was asked to execute job which is null?");
				return;
			}

			// The old job is cancelled and the mover stopped before the new job initializes. A
			// null job leaves the current job running.
			CancelJob();

			job.Initialize(this);

			this._activeJob = job;
		}

		public void CancelJob()
		{
            if (_activeJob != null)
            {
                _activeJob.CancelJob();
                _activeJob = null;
            }

			// The mover is stopped even when there was no job to cancel.
			mover.Stop();
		}

		public void SetId(ushort id)
		{
			this.id = id;
		}
        
        #region Savegame Serialization

		public virtual void OnSavegameSerialize()
		{
			_save_position = this.transform.position;
			_save_rotation = this.transform.rotation;
		}

		public virtual void OnSavegameDeserialize()
		{
            transform.position = _save_position;
            transform.rotation = _save_rotation;

            // This blocks UpdateVehicle until AfterSavegameLoad releases it.
            savegameUpdateLock = true;

			VehicleManager.instance.Register(this);
		}

        #endregion

        #region ActorOwned interface

        public void ChangeOwner(IActor newOwner)
        {
            IActor lastOwner = this.owner;
            this.owner = newOwner;
            if (this.onOwnerChanged == null) return;
            this.onOwnerChanged((IActorOwned)this, lastOwner, newOwner);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public IActor GetOwner()
        {
            return this.owner;
        }
        #endregion

        public void ToggleRenderers(bool active)
        {
            // GetComponentsInChildren without includeInactive skips renderers on inactive child
            // objects.
            foreach (var renderer in GetComponentsInChildren<Renderer>())
            {
                renderer.enabled = active;
            }
        }

        public void AfterSavegameLoad()
        {
            try
            {
                if (_activeJob != null)
                    _activeJob.AfterSavegameLoad();

                if (onVehicleAfterSavegameLoad != null)
                    onVehicleAfterSavegameLoad();
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(string.Format("Vehicle exception in {0}:", "AfterSavegameLoad"));
                UnityEngine.Debug.LogException(e);
            }
            finally
            {
                // The lock is cleared in finally, so an exception from the job or a load handler
                // is logged but never leaves the vehicle frozen.
                savegameUpdateLock = false;
            }
        }


        public bool IsGoingHome()
        {
            return _activeJob != null && _activeJob.IsGoingHome();
        }

        public float GetMaxSpeed()
        {
            // The -1 sentinel is compared exactly. For example, OverrideMaxSpeed(0.5f) makes this
            // return 0.5, and OverrideMaxSpeed() restores maxSpeed. WaypointMover further scales
            // this value by the tile coefficient.
            if (_maxSpeedOverride == -1)
                return maxSpeed;
            return _maxSpeedOverride;
        }

        public void OverrideMaxSpeed(float speed = -1)
        {
            _maxSpeedOverride = speed;
        }
    }
}
