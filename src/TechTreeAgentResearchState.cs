/*
 * Tracks one agent's research: a queue of tech tree unlocks with one active unlock, a saved map of
 * fractional progress per unlock, a pool of unlock points and a chosen efficiency level. Tick runs
 * per frame and adds to the unsaved progress for the current day and records the highest daily
 * cost seen. The day-end handler hooked up in Initialize then commits that progress and pays the
 * cost. When progress reaches 1, the unlock is granted, its progress entry is dropped and the
 * queue is popped. Initialize must run before Tick, the day-end handler or any call that reaches
 * _agent.
 */
using System;
using System.Collections.Generic;
using System.IO;

using BehaviorDesigner.Runtime;
using BehaviorDesigner.Runtime.Tasks;

using UnityEngine;

using Action = System.Action;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class TechTreeAgentResearchState
	{
		[SavegameSpecialSerialized]
		public class ResearchProgress : SavegameDictionary<TechTreeUnlock, float>
		{
			/// <summary>
			/// Writes the unlock by its asset name and then the progress float, which is the order
			/// DeserializeKeyValue reads them back in.
			/// </summary>
			protected override void SerializeKeyValue(BinaryWriter writer, KeyValuePair<TechTreeUnlock, float> kvp)
			{
				writer.Write(kvp.Key.name);
				writer.Write(kvp.Value);
			}

			/// <summary>
			/// The float is read whether or not the asset lookup succeeds, so the stream stays in
			/// step, and the return value reports only whether the unlock was found.
			/// </summary>
			protected override bool DeserializeKeyValue(BinaryReader reader, out KeyValuePair<TechTreeUnlock, float> kvp)
			{
				bool found = GameData.instance.TryGetAsset(reader, out TechTreeUnlock unlock);
				kvp = new KeyValuePair<TechTreeUnlock, float>(unlock, reader.ReadSingle());
				return found;
			}
		}

		private TechTreeAgent _agent;
		
		/// <summary>
		/// Starting unlock points, copied into _unlockPoints by Initialize only for a new game. A
		/// loaded game keeps its saved count.
		/// </summary>
		[SerializeField]
		private int _freeUnlocks = 3;
		public int freeUnlocks
		{ 
			get { return _freeUnlocks; }
			set { _freeUnlocks = value; }
		}

		/// <summary>
		/// Highest tier that ResearchUnlock will grant with points instead of queueing.
		/// CanUnlockWithPoints checks against the same bound.
		/// </summary>
		[SerializeField]
		private int _maxTierUnlockableWithPoints = 1;

		[SavegameSerialized]
		private readonly ResearchQueue _queue = new ResearchQueue();

		public List<TechTreeUnlock> queue
		{
			get { return _queue.unlocks; }
		}

		[SavegameSerialized]
		private readonly ResearchExpensesHandler _expenses = new ResearchExpensesHandler();

		public TechTreeUnlock activeUnlock
		{
			get { return _queue.activeUnlock; }
		}

		/// <summary>
		/// Days left, computed from saved progress only and ignoring _dailyProgress. With progress
		/// 0.25 and a research time of 8 days, this is 0.75 * 8 = 6.
		/// </summary>
		public float remainingTime
		{
			get
			{
				if (activeUnlock == null)
					return 0;

				return (1f - _researchProgress[activeUnlock]) * GetResearchTime(activeUnlock);
			}
		}

		public float currentResearchCost
		{
			get { return _expenses.currentResearchCost; }
		}

		/// <summary>
		/// Daily cost times remaining days, so 100 per day over 6 days gives 600.
		/// </summary>
		public float remainingCost
		{
			get
			{
				if (activeUnlock == null)
					return 0;
				
				return GetResearchDailyCost(activeUnlock) * remainingTime;
			}
		}
		
		[SavegameSerialized]
		private int _unlockPoints;
		public int unlockPoints
		{
			get { return _unlockPoints; }
		}

		[SavegameSerialized]
		private int _efficiencyIndex = 2;

		public int efficiencyIndex
		{
			get { return _efficiencyIndex; }
			set { _efficiencyIndex = value; }
		}

		/// <summary>
		/// Added to 1 in GetResearchTime, so a value of 0.5 divides the research time by 1.5.
		/// </summary>
		public float speedModifier { get; set; }

		public float efficiency
		{
			get { return config.GetEfficiency(_efficiencyIndex); }
		}

		private TechTreeManagerConfig config
		{
			get { return TechTreeManager.instance.config; }
		}

		private IPlayer player
		{
			get { return  _agent?.actor as IPlayer; }
		}

		/// <summary>
		/// Tick and AdvanceResearch do nothing until this is true. It is false when the actor is
		/// not an IPlayer.
		/// </summary>
		private bool hqBuilt
		{
			get { return player?.hqBuilt == true; }
		}
		
		[SavegameSerialized]
		private ResearchProgress _researchProgress = new ResearchProgress();

		public float researchProgress
		{
			get { return activeUnlock == null ? 0.0f : _researchProgress[activeUnlock]; }
		}

		/// <summary>
		/// Adds progress that has not yet been committed for the day, so UI bars move smoothly
		/// between day ends.
		/// </summary>
		public float smoothResearchProgress
		{
			get { return activeUnlock == null ? 0.0f : researchProgress + _dailyProgress; }
		}

		private float _dailyProgress;

		public event Action onQueueChangeEvent = delegate { };

		/// <summary>
		/// Throws if agent is null. It subscribes to the queue's active-unlock change and to day
		/// end, and nothing here unsubscribes.
		/// </summary>
		public void Initialize(TechTreeAgent agent, bool loadedFromSavegame)
		{
			if (agent == null)
				throw new ArgumentNullException("agent");
			
			_agent = agent;
			
			if (loadedFromSavegame == false)
				_unlockPoints = _freeUnlocks;
			
			_queue.activeUnlockChanged += OnActiveUnlockChanged;
			TimeManager.instance.onDayEnd += OnDayEnd;
		}

		/// <summary>
		/// Progress is committed before the cost is paid, so a day on which research completes
		/// still pays that day's cost, because CompleteResearch leaves _costToday alone.
		/// </summary>
		private void OnDayEnd(GameDate gd)
		{
			AdvanceResearch();
			PayResearchCost();
		}

		/// <summary>
		/// Highest daily cost seen by Tick since the last payment. It is cleared once paid, and
		/// days without activity leave it at zero, so nothing is paid.
		/// </summary>
		private float _costToday;

		private void PayResearchCost()
		{
			if (Mathf.Approximately(_costToday, 0) == true)
				return;
			
			_expenses.PayDailyCost(_agent.actor.money, config, _costToday);
			_costToday = 0f;
		}

		/// <summary>
		/// With allOrNothing, points drop only if the balance covers the amount. Without it, the
		/// balance is reduced and clamped at 0. Either way the return value says whether the
		/// balance was enough, so 2 points with amount 3 and allOrNothing false leaves 0 points and
		/// returns false.
		/// </summary>
		public bool SpendUnlockPoints(int amount, bool allOrNothing = true)
		{
			bool success = _unlockPoints >= amount;
		
			if (allOrNothing == false || _unlockPoints >= amount)
				_unlockPoints = Mathf.Max(_unlockPoints - amount, 0);

			return success;
		}

		public float SetEfficiency(int efficiencyIndex)
		{
			_efficiencyIndex = efficiencyIndex;
			return efficiency;
		}

		/// <summary>
		/// An index is allowed when the config names no unlock for it, or when the agent already
		/// has that unlock.
		/// </summary>
		public bool CanSetEfficiencyIndex(int efficiencyIndex)
		{
			TechTreeUnlock efficiencyUnlock = config.GetEfficiencyUnlock(efficiencyIndex);
			return efficiencyUnlock == null || _agent.IsUnlocked(efficiencyUnlock);
		}
		
		/// <summary>
		/// Throws on null. Teasers, demo-locked, already unlocked and already queued unlocks are
		/// rejected.
		/// </summary>
		public bool CanResearchUnlock(TechTreeUnlock unlock)
		{
			if (unlock == null)
				throw new ArgumentNullException("unlock");
			
			return unlock.isTeaser == false &&
			       _agent.LockedByDemoMode(unlock) == false &&
				   _agent.IsUnlocked(unlock) == false &&
				   IsEnqueuedForResearch(unlock) == false;
		}

		/// <summary>
		/// Gathers the unlock and its missing prerequisites. minTier ends up as the largest tier
		/// among them, so every entry must be within the point tier limit, and there must be at
		/// least one point per entry. An empty set returns false.
		/// </summary>
		public bool CanUnlockWithPoints(TechTreeUnlock unlock)
		{
			if (unlock.isTeaser == true)
				return false;
			
			List<TechTreeUnlock> unlocksToEnqueue = ListPool<TechTreeUnlock>.Get();
			GetUnlocksToEnqueue(unlock, unlocksToEnqueue);

			int minTier = int.MinValue;
			foreach (TechTreeUnlock techTreeUnlock in unlocksToEnqueue)
				minTier = Mathf.Max(minTier, techTreeUnlock.tier);

			bool result = IsTierUnlockableWithPoints(minTier) &&
			       unlocksToEnqueue.Count > 0 &&
			       unlocksToEnqueue.Count <= unlockPoints;
			
			ListPool<TechTreeUnlock>.Return(unlocksToEnqueue);

			return result;
		}

		private bool IsTierUnlockableWithPoints(int tier)
		{
			return tier <= _maxTierUnlockableWithPoints;
		}

		/// <summary>
		/// Prerequisites come first in the gathered list, so unlocks granted with points and the
		/// queue order both follow dependencies.
		/// </summary>
		public void ResearchUnlock(TechTreeUnlock unlock)
		{
			if (unlock == null)
				throw new ArgumentNullException("unlock");

			if (CanResearchUnlock(unlock) == false)
			{
				Debug.LogError(string.Format("Attempted to research unlock '{0}' that can't be researched.", unlock.unlockName));
				return;
			}

			List<TechTreeUnlock> unlocksToEnqueue = ListPool<TechTreeUnlock>.Get();

			GetUnlocksToEnqueue(unlock, unlocksToEnqueue);

			bool audioPlayed = false;
			for (int i = 0; i < unlocksToEnqueue.Count; i++)
			{
				TechTreeUnlock techTreeUnlock = unlocksToEnqueue[i];
				
				// An entry within the tier limit is unlocked at once while points remain, instead
				// of being queued. For the local player, the unlock clip plays at most once per
				// call.
				if (IsTierUnlockableWithPoints(techTreeUnlock.tier) && unlockPoints > 0)
				{
					if (ReferenceEquals(_agent.actor, Player.localPlayer))
					{
						if (audioPlayed == false)
						{
							AudioManager.instance.PlayTechTreeUnlockClip(techTreeUnlock);
							audioPlayed = true;
						}
						
						// The event carries the originally requested unlock, not the prerequisite
						// being handled.
						EventDispatcher.instance.DispatchEvent(new LocalPlayerResearchStartEvent(unlock, true));
					}
					
					_agent.UnlockSpendingPoints(techTreeUnlock);
					continue;
				}

				// -1 because active unlock isn't part of the queue:
				if (_queue.count - 1 >= config.maxEnqueuedUnlocks)
					break;
				
				// Reached only while the queue limit allows it. Once the limit is hit the loop
				// breaks, and the rest of the list is neither queued nor unlocked. This includes
				// the requested unlock, which is always last.
				_queue.Add(techTreeUnlock);
				onQueueChangeEvent.Invoke();
				
				if (ReferenceEquals(_agent.actor, Player.localPlayer))
				{
					EventDispatcher.instance.DispatchEvent(new LocalPlayerResearchStartEvent(unlock, false));
				}
			}

			// The start-research clip plays only when nothing was unlocked with points in this
			// call.
			if (ReferenceEquals(_agent.actor, Player.localPlayer) && 
			    audioPlayed == false && 
			    unlocksToEnqueue.Count > 0)
			{
				AudioManager.instance.PlayeTechTreeStartResearchClip();
			}

			ListPool<TechTreeUnlock>.Return(unlocksToEnqueue);
		}

		/// <summary>
		/// Cancelling the active unlock discards the day's uncommitted progress and refunds its
		/// expenses to the local player's money agent. The saved progress entry is kept, so
		/// queueing it again resumes from that point.
		/// </summary>
		public void CancelResearch(TechTreeUnlock unlock)
		{
			if (activeUnlock == unlock)
			{
				_dailyProgress = 0.0f;
				_expenses.RefundCurrentResearchExpenses(1f, Player.localPlayer.Get<IMoneyAgent>(), config);
			}
			
			_queue.Remove(unlock);
			onQueueChangeEvent.Invoke();
		}

		public bool HasResearchProgress(TechTreeUnlock unlock)
		{
			return unlock != null && _researchProgress.ContainsKey(unlock);
		}

		public float GetResearchProgress(TechTreeUnlock unlock)
		{
			float result;
			if (unlock == null || _researchProgress.TryGetValue(unlock, out result) == false)
				return 0.0f;
			return result;
		}
		
		public bool IsEnqueuedForResearch(TechTreeUnlock unlock)
		{
			return _queue.Contains(unlock);
		}

		/// <summary>
		/// Returns days, and infinity at zero efficiency. The formula result is divided by (1 +
		/// speedModifier) times the actor's modifier. A formula value of 10 with speedModifier 0.25
		/// and actor modifier 1 gives 8.
		/// </summary>
		public float GetResearchTime(TechTreeUnlock unlock)
		{
			if (Mathf.Approximately(efficiency, 0f))
				return Mathf.Infinity;
			
			TechTreeUnlockFormulaArguments arguments = new TechTreeUnlockFormulaArguments(unlock, efficiency);
			float modifier = (1f + speedModifier) * _agent.actor.modifiers.GetResearchSpeedModifier();
			return (float)unlock.researchTime.Evaluate<TechTreeUnlockFormulaArguments>(arguments) / modifier;
		}
		
		public float GetResearchDailyCost(TechTreeUnlock unlock)
		{
			if (unlock == null || Mathf.Approximately(efficiency, 0f))
				return 0;
			
			TechTreeUnlockFormulaArguments arguments = new TechTreeUnlockFormulaArguments(unlock, efficiency);
		
			return (float)unlock.researchCost.Evaluate<TechTreeUnlockFormulaArguments>(arguments);
		}

		/// <summary>
		/// Estimated total cost, using efficiency argument 1 and only speedModifier. With a daily
		/// cost of 50 and time 10 / 1.25 = 8, the result is 400.
		/// </summary>
		public float GetResearchCost(TechTreeUnlock unlock)
		{
			TechTreeUnlockFormulaArguments zeroEfficiencyArgs = new TechTreeUnlockFormulaArguments(unlock, 1);

			float finCost = (float)unlock.researchCost.Evaluate<TechTreeUnlockFormulaArguments>(zeroEfficiencyArgs);
			float finTime = (float)unlock.researchTime.Evaluate<TechTreeUnlockFormulaArguments>(zeroEfficiencyArgs) / (1 + speedModifier);
			return finCost * finTime;
		}

		/// <summary>
		/// Each frame adds deltaTime over the duration in seconds. At 60 seconds per day and 5
		/// days, that is 300 seconds, so a 0.5 second frame adds about 0.00167. Completion can
		/// happen mid-day once saved plus daily progress reaches 1.
		/// </summary>
		public void Tick() 
		{
			if (hqBuilt == false || activeUnlock == null)
				return;
			
			float secondsPerDay = TimeManager.instance.secondsPerDay;
			float researchDuration = secondsPerDay * GetResearchTime(activeUnlock);
			float progressIncrement = Time.deltaTime / researchDuration;
			
			_dailyProgress += progressIncrement;
			_costToday = Mathf.Max(_costToday, GetResearchDailyCost(activeUnlock));

			float smoothProgress = _researchProgress[activeUnlock] + _dailyProgress;
			if (Mathf.Approximately(smoothProgress, 1f) == true || smoothProgress > 1.0f)
				AdvanceResearch();
		}

		/// <summary>
		/// Depth-first, with prerequisites appended before the unlock itself. An unlock that is
		/// demo-locked, unlocked or queued is skipped together with all of its own prerequisites.
		/// </summary>
		private void GetUnlocksToEnqueue(TechTreeUnlock unlock, List<TechTreeUnlock> unlocksToEnqueue)
		{
			if (_agent.LockedByDemoMode(unlock) ||
			    _agent.IsUnlocked(unlock) ||
			    IsEnqueuedForResearch(unlock))
			{
				return;
			}
			
			foreach (TechTreeUnlock requiredUnlock in unlock.requiredUnlocks)
			{
				GetUnlocksToEnqueue(requiredUnlock, unlocksToEnqueue);
			}
			unlocksToEnqueue.Add(unlock);
		}
		
		/// <summary>
		/// Commits the day's progress capped at 1 and resets the daily value. The infinite value
		/// set by CompleteResearch(unlock) is also capped to 1 here.
		/// </summary>
		private void AdvanceResearch()
		{
			if (hqBuilt == false || activeUnlock == null)
				return;
			
			float progressValue = _researchProgress[activeUnlock];
			float increasedProgress = Mathf.Min(progressValue + _dailyProgress, 1.0f);
			
			_researchProgress[activeUnlock] = increasedProgress;
			_dailyProgress = 0.0f;

			if (Mathf.Approximately(increasedProgress, 1f))
				CompleteResearch();
		}

		/// <summary>
		/// Notifications read activeUnlock before the queue is popped. Popping first would make
		/// them, and Unlock, refer to the next item.
		/// </summary>
		private void CompleteResearch()
		{
			if (ReferenceEquals(_agent.actor, Player.localPlayer))
			{
				AudioManager.instance.PlayTechTreeUnlockClip(activeUnlock);
				NotificationManager.instance.AddNotification(config.researchCompletedNotification, null, activeUnlock);

				if ((bool)AnalyticsManager.instance)
				{
					AnalyticsManager.instance.ResearchUnlocked(activeUnlock);
				}
			}

			_expenses.ResetCurrentResearchCost();
			
			_agent.Unlock(activeUnlock);
			_researchProgress.Remove(activeUnlock);
			_queue.Pop(false);
			onQueueChangeEvent();
		}

		/// <summary>
		/// Resets the expense tally and gives a newly active unlock a progress entry, so later
		/// indexer reads such as remainingTime find a value.
		/// </summary>
		private void OnActiveUnlockChanged(TechTreeUnlock unlock)
		{
			_expenses.ResetCurrentResearchCost();
			
			if (unlock == null)
				return;

			if (_researchProgress.ContainsKey(unlock) == false)
				_researchProgress[unlock] = 0.0f;
		}

		/// <summary>
		/// Does nothing if toMove requires anything at or after target, or if anything up to and
		/// including target requires toMove. It edits the queue's list directly.
		/// </summary>
		public void MoveInFrontOf(TechTreeUnlock toMove, TechTreeUnlock target)
		{
			if (target == null || toMove == null)
				return;
			
			int targetIt = queue.IndexOf(target);
			
			for (int i = targetIt; i < queue.Count; i++)
			{
				if (toMove.requiredUnlocks.ArrayContains(queue[i]))
					return;
			}
			
			for (int i = 0; i <= targetIt; i++)
			{
				if (queue[i].requiredUnlocks.ArrayContains(toMove))
					return;
			}

			queue.Remove(toMove);
			queue.Insert(queue.IndexOf(target), toMove);
			onQueueChangeEvent();
		}

		/// <summary>
		/// The active unlock is forced through the normal completion path. Any other unlock is
		/// granted directly and removed from the queue.
		/// </summary>
		public void CompleteResearch(TechTreeUnlock unlock)
		{
			if (unlock == activeUnlock)
			{
				_dailyProgress = Mathf.Infinity;
				AdvanceResearch();
			}
			else
			{
				_agent.Unlock(unlock);
				_queue.Remove(unlock, false);
			}
		}
	}
}
