/*
 * Runs the help popups. When the world is ready it loads the help conditions that the help option
 * allows, subscribes those not yet dismissed, and shows a condition's HelpInfo when the condition
 * matches. Showing an info closes the one already showing, and closing dismisses it for this save
 * and queues its conditions to be unsubscribed in the next Update rather than inside the event
 * callback. Dismissals across saves are PlayerPrefs keys built from the GUID; dismissals for one
 * save go into the savegame by asset name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ProjectAutomata {

	[SavegameManagerObject]
	public class HelpManager : ManagerBehaviour<HelpManager>, IWorldReadyListener {

		[GameDataObjectProperty( typeof( HelpCategory ) )]
		public HelpCategory criticalCategory;

		[GameDataObjectProperty( typeof( HelpInfo ) )]
		public HelpInfo aiControlledBuilding;

		/// <summary>
		/// The info on screen, or null when none is showing.
		/// </summary>
		public HelpInfo activeInfo { get; private set; }
		public HelpInfo lastInfo { get; private set; }

		public readonly Dictionary<string, object> arguments = new Dictionary<string, object>();

		/// <summary>
		/// Starts at the enum default, so the first applied options only rebuild conditions if the
		/// help type differs from that default.
		/// </summary>
		private HelpType lastHelpTypeOption;

		private readonly List<HelpCondition> allConditions = new List<HelpCondition>();
		/// <summary>
		/// Subset of allConditions that is currently subscribed; DismissLocal removes entries from
		/// it.
		/// </summary>
		private readonly List<HelpCondition> active = new List<HelpCondition>();

		[SavegameSerialized]
		private HelpInfoHashSet dismissed = new HelpInfoHashSet();

		public event Action<HelpInfo, Dictionary<string, object>> onInfoShownEvent;
		public event Action onInfoHideEvent;

		public float LastHelpUnscaledTime { get; private set; }

		/// <summary>
		/// Subscribes to option changes before the early returns, so changing the help option later
		/// can still start help when these checks skip Initialize now.
		/// </summary>
		public void OnWorldBecameReady( bool isLoadedFromSavegame ) {
			GameOptions.GameOptionsApplied += OnGameOptionsApplied;

			if ( GameOptions.helpType == HelpType.None ) return;
			if ( !ManagerBehaviour<GameParametersManager>.instance.difficulty.spawnHelp ) return;
			
			Initialize();
		}

		/// <summary>
		/// Critical loads only conditions in criticalCategory; any other type loads every
		/// HelpCondition asset. active is appended to, not cleared, so it must be empty on entry or
		/// conditions get subscribed twice.
		/// </summary>
		private void Initialize() {
			allConditions.Clear();
			if ( GameOptions.helpType == HelpType.Critical ) GameData.instance.GetAssets( criticalCategory, allConditions );
			else GameData.instance.GetAssets( allConditions );
			active.AddRange( allConditions.Where( CanShow ) );

			foreach ( HelpCondition c in active ) {
				c.SubscribeToEvents( EventDispatcher.instance );
			}
		}

		private readonly Queue<HelpCondition> UnsubscribeQueue = new Queue<HelpCondition>();

		private void UnsubscribeAll() {
			if ( !ManagerBehaviour<EventDispatcher>.instance ) return;
			foreach ( HelpCondition c in active ) {
				c.UnsubscribeFromEvents( EventDispatcher.instance );
			}
		}

		/// <summary>
		/// Acts only when the help type actually changed: drops every subscription, then rebuilds
		/// unless the new type is None. The difficulty's spawnHelp flag is not checked here.
		/// </summary>
		private void OnGameOptionsApplied() {
			if ( lastHelpTypeOption != GameOptions.helpType) {
				lastHelpTypeOption = GameOptions.helpType;
				UnsubscribeAll();
				active.Clear();

				if( GameOptions.helpType == HelpType.None) return;
				Initialize();
			}
		}

		public bool CanShow( HelpCondition condition ) => CanShow( condition.info );

		/// <summary>
		/// Used both to filter conditions in Initialize and before each TryShow: it rejects while a
		/// tutorial runs, when the info is dismissed in this save, or when its PlayerPrefs key
		/// exists.
		/// </summary>
		public bool CanShow( HelpInfo info ) {
			if ( ManagerBehaviour<TutorialManager>.instance.isTutorialActive ) {
				return false;
			}

			if ( dismissed.Contains( info ) ) {
				return false;
			}
			
			if ( PlayerPrefs.HasKey( GetInfoKey( info ) ) ) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// For example, an info whose guid is g gets the key Dismissed_g.
		/// </summary>
		public string GetInfoKey( HelpInfo info ) {
			return $"Dismissed_{info.guid}";
		}

		public override void OnDestroy() {
			base.OnDestroy();
			UnsubscribeAll();
			GameOptions.GameOptionsApplied -= OnGameOptionsApplied;
		}

		/// <summary>
		/// Ticks every frame while any condition is active, which is what drives TimePassCondition;
		/// then it unsubscribes whatever DismissLocal queued.
		/// </summary>
		private void Update() {
			if ( active.Count > 0 ) {
				EventDispatcher.instance.DispatchEvent( default( HelpTickEvent ) );
			}

			while( UnsubscribeQueue.Count > 0 ) {
				HelpCondition condition = UnsubscribeQueue.Dequeue();
				if( ManagerBehaviour<EventDispatcher>.instance ) {
					condition.UnsubscribeFromEvents( EventDispatcher.instance );
				}
			}
		}

		public bool TryShow( HelpInfo info, Dictionary<string, object> arguments = null ) {
			if ( activeInfo == info ) return false;
			if( !CanShow( info ) ) return false;
			
			Show( info, arguments );

			return true;
		}

		/// <summary>
		/// Unlike TryShow, this skips CanShow, so it can reopen dismissed entries. Listeners get
		/// the caller's dictionary, which may be null, not the copy kept in arguments.
		/// </summary>
		public void Show( HelpInfo info, Dictionary<string, object> arguments = null ) {
			if ( activeInfo == info ) return;
			if ( activeInfo != null ) CloseInfo();
			activeInfo = info;

			this.arguments.Clear();
			if( arguments != null ) {
				foreach( var pair in arguments ) {
					this.arguments.Add( pair.Key, pair.Value );
				}
			}

			onInfoShownEvent?.Invoke( info, arguments );

			LastHelpUnscaledTime = Time.unscaledTime;
		}

		/// <summary>
		/// Closing counts as a dismissal for this save, so the same info will not trigger again in
		/// it.
		/// </summary>
		public void CloseInfo() {
			if ( activeInfo ) {
				DismissLocal( activeInfo );
				lastInfo = activeInfo;
				activeInfo = null;
				onInfoHideEvent?.Invoke();
			}
		}

		/// <summary>
		/// Only the first dismissal, when Add returns true, touches active: matching conditions are
		/// queued before RemoveAll drops them.
		/// </summary>
		public void DismissLocal( HelpInfo helpInfo ) {
			if ( dismissed.Add( helpInfo ) ) {
				foreach ( HelpCondition condition in active ) {
					if ( condition.info == helpInfo ) UnsubscribeQueue.Enqueue( condition );
				}
				
				active.RemoveAll( c => c.info == helpInfo );
			}
		}

		/// <summary>
		/// Sets the flag that CanShow checks in every save. Conditions stay subscribed unless the
		/// info was showing, but CanShow then blocks them.
		/// </summary>
		public void DismissGlobal( HelpInfo helpInfo ) {
			if ( !helpInfo ) return;
			
			PlayerPrefs.SetInt( GetInfoKey( helpInfo ), 1 );

			if ( activeInfo == helpInfo ) CloseInfo();
		}

		/// <summary>
		/// Clears both dismissal records only for infos of loaded conditions, so with Critical help
		/// only critical entries reset. Conditions already removed from active are not resubscribed
		/// until the next Initialize.
		/// </summary>
		public void ResetAll() {
			foreach ( HelpCondition condition in allConditions ) {
				string key = GetInfoKey( condition.info );
				if ( PlayerPrefs.HasKey( key ) ) PlayerPrefs.DeleteKey( key );
				dismissed.Remove( condition.info );
			}
		}

		[SavegameSpecialSerialized]
		public class HelpInfoHashSet : SavegameHashSet<HelpInfo> {
			public override void SerializeElement( BinaryWriter writer, HelpInfo element ) {
				writer.Write( element.name );
			}

			public override bool DeserializeElement( BinaryReader reader, out HelpInfo helpInfo ) {
				return GameData.instance.TryGetAsset( reader.ReadString(), out helpInfo );
			}
		}
	}
}
