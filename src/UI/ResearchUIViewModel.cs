/*
 * Feeds the research panel with live values from the local player's research state, using a shared
 * empty state when there is no tech tree or research state. It rebuilds view models for queued
 * unlocks whenever the queue changes. Drag and drop goes from StartDrag to Drop, which calls
 * MoveInFrontOf, and EndDrag clears the dragged unlock.
 */
using System.Collections.Generic;

using SVGImporter;

using UnityEngine;

namespace ProjectAutomata.UI
{
	public class ResearchUIViewModel : MonoBehaviour
	{
		/// <summary>
		/// Fallback so property reads need no null checks when the player has no research state.
		/// </summary>
		private static readonly TechTreeAgentResearchState EMPTY = new TechTreeAgentResearchState();

		public TechTreeAgentResearchState TechTreeAgentResearchState
		{
			get
			{
				var ttA = Player.localPlayer.techTree;
				return ttA == null || ttA.research == null ? EMPTY : ttA.research;
			}
		}

		public int unlockPoints
		{
			get { return TechTreeAgentResearchState.unlockPoints; }
		}

		public bool hasUnlockPoints
		{
			get { return unlockPoints > 0; }
		}
	
		public bool hasMoreThanOneUnlockPoint
		{
			get { return unlockPoints > 1; }
		}

		public int efficiency
		{
			get { return TechTreeAgentResearchState.efficiencyIndex; }
		}

		/// <summary>
		/// Compares the efficiency index, so this is true only at index 0.
		/// </summary>
		public bool isResearchStopped
		{
			get { return Mathf.Approximately(efficiency, 0f); }
		}

		/// <summary>
		/// Rounded up, so 2.1 days shows as 3.
		/// </summary>
		public int remainingTime
		{
			get { return Mathf.CeilToInt(TechTreeAgentResearchState.remainingTime); }
		}

		public bool needsMoreThanOneDay
		{
			get { return remainingTime > 1; }
		}

		public string remainingCost
		{
			get { return Currency.ToString(TechTreeAgentResearchState.remainingCost); }
		}

		public float researchProgress
		{
			get { return TechTreeAgentResearchState.smoothResearchProgress; }
		}

		public TechTreeUnlock activeUnlock
		{
			get { return TechTreeAgentResearchState.activeUnlock; }
		}

		public TechTreeUnlock dragged { get; set; }

		public bool isDragging
		{
			get { return (bool)dragged; }
		}

		public bool isResearchingAnything
		{
			get { return (bool)activeUnlock; }
		}

		private readonly List<TechTreeUnlockViewModel> _queuedUnlocks = new List<TechTreeUnlockViewModel>();
		public List<TechTreeUnlockViewModel> unlockQueue
		{
			get { return _queuedUnlocks; }
		}
		
		/// <summary>
		/// Builds the list once, then subscribes to whichever state the property returns at that
		/// moment.
		/// </summary>
		private void Awake()
		{
			OnQueueChange();
			TechTreeAgentResearchState.onQueueChangeEvent += OnQueueChange;
		}

		private void OnDisable()
		{
			dragged = null;
		}
		
		/// <summary>
		/// The first queue entry is skipped, and later entries each get a view model. With zero or
		/// one entries the list stays empty.
		/// </summary>
		private void OnQueueChange()
		{
			_queuedUnlocks.Clear();
			if (TechTreeAgentResearchState.queue.Count > 1)
			{
				for (int i = 1; i < TechTreeAgentResearchState.queue.Count; i++)
				{
					TechTreeUnlock unlock = TechTreeAgentResearchState.queue[i];
					_queuedUnlocks.Add(new TechTreeUnlockViewModel{unlock = unlock, researchUiViewModel = this});
				}
			}
		}
		
		public void SetEfficiency(int efficiency)
		{
			TechTreeAgentResearchState.SetEfficiency(efficiency);
		}
		
		public void CancelResearch(TechTreeUnlock unlock)
		{
			TechTreeAgentResearchState.CancelResearch(unlock);
		}

		public void StartDrag(TechTreeUnlock unlock)
		{
			dragged = unlock;
		}

		public void EndDrag(TechTreeUnlock unlock)
		{
			dragged = null;
		}

		/// <summary>
		/// MoveInFrontOf ignores nulls, so a drop with nothing dragged does nothing.
		/// </summary>
		public void Drop(TechTreeUnlock unlock)
		{
			TechTreeAgentResearchState.MoveInFrontOf(dragged, unlock);
		}
		
		/// <summary>
		/// Binding for one queued unlock. isDragged compares against the parent's dragged unlock.
		/// </summary>
		public class TechTreeUnlockViewModel
		{
			public TechTreeUnlock unlock { get; set; }
			
			public SVGAsset icon
			{
				get { return unlock.icon; }
			}

			public ResearchUIViewModel researchUiViewModel;

			public bool isDragged
			{
				get { return researchUiViewModel.dragged == unlock; }
			}
		}
	}
}
