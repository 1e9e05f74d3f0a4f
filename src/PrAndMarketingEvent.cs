/*
 * One concrete event instance. Randomize rolls its duration, targets and effect modifiers from the
 * definition. Apply and Revert run each effect against the target it names, and
 * GetFormattedDescription fills the definition's text template from those values. The description
 * is cached but not saved, so after a load it is rebuilt on first request. Targets and effects are
 * only added by Randomize, which appends, so calling it again adds a second set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ProjectAutomata
{
	[SavegameSpecialSerialized]
	public class PrAndMarketingEvent
	{
		[SavegameSerialized(isGameDataEntity = true)]
		private PrAndMarketingEventDefinition _definition;
		[SavegameSerialized]
		private int _duration;
		/// <summary>
		/// Not saved. It is built lazily from the current duration, target names and modifiers.
		/// </summary>
		private string _description;
		[SavegameSerialized]
		private List<PrAndMarketingEventTarget> _targets = new List<PrAndMarketingEventTarget>();
		[SavegameSerialized]
		private List<PrAndMarketingEventEffect> _effects = new List<PrAndMarketingEventEffect>();

		public PrAndMarketingEventDefinition definition => _definition;
		public int duration
		{
			get => _duration;
			set => _duration = value;
		}
		/// <summary>
		/// Each access wraps the live list in a new read-only view.
		/// </summary>
		public ReadOnlyList<PrAndMarketingEventTarget> targets => new ReadOnlyList<PrAndMarketingEventTarget>(_targets);
		public ReadOnlyList<PrAndMarketingEventEffect> effects => new ReadOnlyList<PrAndMarketingEventEffect>(_effects);

		public PrAndMarketingEvent()
		{
		}

		public PrAndMarketingEvent(PrAndMarketingEventDefinition definition)
		{
			this._definition = definition;
		}

		/// <summary>
		/// The first non-empty result is cached. Later calls return it even for a different
		/// settlement or after targets resolve differently.
		/// </summary>
		public string GetFormattedDescription(SettlementBase settlement)
		{
			if (string.IsNullOrEmpty(this._description))
			{
				this._description = this.BuildDescription(settlement);
			}
			return this._description;
		}

		private string BuildDescription(SettlementBase settlement)
		{
			// The pooled dictionary goes back to the pool only after formatting has produced the
			// final string.
			Dictionary<string, string> formatParameters = DictionaryPool<string, string>.Get();
			this.GetFormatParameters(settlement, formatParameters);
			string result = this.FormatDescription(this._definition.eventDescription, formatParameters);
			DictionaryPool<string, string>.Return(formatParameters);
			return result;
		}

		private void GetFormatParameters(SettlementBase settlement, Dictionary<string, string> formatParameters)
		{
			// Placeholder keys are "duration", each target id and each effect id. A later entry
			// with the same id overwrites an earlier one.
			formatParameters["duration"] = this._duration.ToString();
			foreach (PrAndMarketingEventTarget prAndMarketingEventTarget in this._targets)
			{
				formatParameters[prAndMarketingEventTarget.id] = prAndMarketingEventTarget.GetTargetObjectName(settlement);
			}
			foreach (PrAndMarketingEventEffect prAndMarketingEventEffect in this._effects)
			{
				// Shows the modifier as an unsigned whole percentage, e.g. -0.25 becomes -25, then
				// "25".
				formatParameters[prAndMarketingEventEffect.id] = Mathf.Abs(Mathf.RoundToInt(100f * prAndMarketingEventEffect.modifier)).ToString();
			}
		}

		/// <summary>
		/// Replaces each {key} with its value, scanning left to right. An empty or unknown key is
		/// left as written and scanning resumes after its closing brace. A "{" with no later "}"
		/// stops scanning. The index skips past each inserted value, so braces inside values are
		/// not expanded. Example: "{duration} x" with duration "3" gives "3 x".
		/// </summary>
		private string FormatDescription(string description, Dictionary<string, string> formatParameters)
		{
			int index = 0;
			while (true)
			{
				index = description.IndexOf("{", index);
				if (index < 0)
				{
					break;
				}
				int closeIndex = description.IndexOf("}", index + 1);
				if (closeIndex < 0)
				{
					break;
				}
				var key = description.Substring(index + 1, closeIndex - index - 1);

				string value;
				if (!string.IsNullOrEmpty(key) && formatParameters.TryGetValue(key, out value))
				{
					description = description.Remove(index, closeIndex - index + 1);
					description = description.Insert(index, value);
					index += value.Length;
				}
				else
				{
					index = closeIndex + 1;
				}
			}
			return description;
		}

		public void Randomize(SettlementBase settlement)
		{
			// Rolls the duration from the definition's range. The event source turns each unit
			// into 30 days.
			this._duration = this._definition.duration.RandomInRange(false);

			foreach (PrAndMarketingEventDefinition.PrAndMarketingEventTargetDefinition targetDefinition in this._definition.targets)
			{
				// Each target gets its own seed in [0, int.MaxValue). The seed is saved, so the
				// target object can be resolved again from it after a load. The object itself is
				// only resolved on first use.
				int seed = UnityEngine.Random.Range(0, int.MaxValue);
				PrAndMarketingEventTarget target = new PrAndMarketingEventTarget(targetDefinition.id, targetDefinition.type, seed);
				this._targets.Add(target);
			}

			foreach (PrAndMarketingEventDefinition.PrAndMarketingEventEffectDefinition effectDefinition in this._definition.effects)
			{
				// The definition states modifiers in percent. For example, 15 is stored as 0.15,
				// and the description shows it as "15".
				float modifier = 0.01f * effectDefinition.modifier.RandomInRange(false);
				PrAndMarketingEventEffect effect = new PrAndMarketingEventEffect(effectDefinition.id, effectDefinition.target, effectDefinition.type, modifier);
				this._effects.Add(effect);
			}
		}

		/// <summary>
		/// On first activation every effect is applied. When reloading from a save, only effects
		/// whose type sets applyOnLoad are applied again.
		/// </summary>
		public void Apply(SettlementBase settlement, IActor actor, bool isLoadedFromSavegame)
		{
			foreach (PrAndMarketingEventEffect prAndMarketingEventEffect in this._effects)
			{
				if (!isLoadedFromSavegame || prAndMarketingEventEffect.type.applyOnLoad)
				{
					PrAndMarketingEventTarget prAndMarketingEventTarget = this.FindTarget(prAndMarketingEventEffect.target);
					prAndMarketingEventEffect.Apply(settlement, actor, prAndMarketingEventTarget);
				}
			}
		}

		/// <summary>
		/// Reverts every effect, whether or not it was reapplied on load.
		/// </summary>
		public void Revert(SettlementBase settlement, IActor actor)
		{
			foreach (PrAndMarketingEventEffect prAndMarketingEventEffect in this._effects)
			{
				PrAndMarketingEventTarget prAndMarketingEventTarget = this.FindTarget(prAndMarketingEventEffect.target);
				prAndMarketingEventEffect.Revert(settlement, actor, prAndMarketingEventTarget);
			}
		}

		/// <summary>
		/// Returns null for an effect with no target id. Otherwise it returns the first target
		/// whose id matches ignoring case. It throws InvalidOperationException when the named
		/// target is missing, which stops Apply or Revert partway through the effects.
		/// </summary>
		private PrAndMarketingEventTarget FindTarget(string id)
		{
			if (string.IsNullOrEmpty(id))
			{
				return null;
			}
			foreach (PrAndMarketingEventTarget prAndMarketingEventTarget in this._targets)
			{
				if (string.Equals(prAndMarketingEventTarget.id, id, StringComparison.OrdinalIgnoreCase))
				{
					return prAndMarketingEventTarget;
				}
			}
			throw new InvalidOperationException();
		}
	}
}
