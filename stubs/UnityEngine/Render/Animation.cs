// Stand-in for UnityEngine's Animator, legacy Animation and ParticleSystem: they keep states and play flags; nothing moves or is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class AnimationClip : Object { }

	public sealed class AnimationState : Object
	{
		public AnimationClip clip { get; internal set; }
		public float normalizedTime { get; set; }
	}

	public sealed class Animation : Behaviour
	{
		readonly Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();
		public AnimationClip clip { get; set; }
		public AnimationState this[string name]
		{
			get
			{
				if (!states.TryGetValue(name, out AnimationState s) && clip != null && clip.name == name)
					states[name] = s = new AnimationState { clip = clip, name = name };
				return s;
			}
		}
	}

	public struct AnimatorStateInfo
	{
		internal int hash;
		public int shortNameHash => hash;
	}

	public sealed class Animator : Behaviour
	{
		readonly Dictionary<int, AnimatorStateInfo> layers = new Dictionary<int, AnimatorStateInfo>();
		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => layers.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default;
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
		{
			// Applied at once, not on the next update as in Unity; layer -1 means 0 and
			// normalizedTime is ignored.
			layers[layer < 0 ? 0 : layer] = new AnimatorStateInfo { hash = stateNameHash };
		}
		/// <summary>
		/// Hashes with Shader.PropertyToID, unlike Unity's Animator.StringToHash, so hashes made
		/// the engine's way will not match.
		/// </summary>
		public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(Shader.PropertyToID(stateName), layer, normalizedTime);
	}

	public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

	public sealed class ParticleSystem : Component
	{
		public struct Burst
		{
			public float time { get; set; }
			public short count { get; set; }
			public Burst(float time, int count) { this.time = time; this.count = (short)count; }
		}

		// Module handles: like the engine's, each reads and writes the values kept on its particle system.
		public struct EmissionModule
		{
			internal ParticleSystem ps;
			public void SetBurst(int index, Burst burst)
			{
				while (ps.bursts.Count <= index) ps.bursts.Add(default);
				ps.bursts[index] = burst;
			}
		}
		public struct ShapeModule
		{
			internal ParticleSystem ps;
			public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
		}

		bool emitting = true, playing = true;
		Vector3 shapeScale = Vector3.one;
		List<Burst> bursts = new List<Burst>();
		public EmissionModule emission => new EmissionModule { ps = this };
		public ShapeModule shape => new ShapeModule { ps = this };
		public bool enableEmission { get => emitting; set => emitting = value; }
		public bool isEmitting => playing && emitting;
		/// <summary>
		/// False right after Stop, where Unity stays alive while emitted particles remain.
		/// </summary>
		public bool IsAlive(bool withChildren) => playing;
		public void Play() => Play(true);
		public void Play(bool withChildren) { playing = true; if (withChildren) foreach (ParticleSystem c in GetComponentsInChildren<ParticleSystem>()) c.playing = true; }
		public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
		{
			playing = false;
			if (withChildren) foreach (ParticleSystem c in GetComponentsInChildren<ParticleSystem>()) c.playing = false;
		}
	}
}
