// Stand-in for UnityEngine's AnimationCurve/Keyframe and Gradient with its keys: curves evaluated for real (Hermite between keys, clamped outside).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	[Serializable]
	public struct Keyframe
	{
		public float time, value, inTangent, outTangent;

		public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
		public Keyframe(float time, float value, float inTangent, float outTangent)
		{
			this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		List<Keyframe> m_Keys = new List<Keyframe>();

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
		public AnimationCurve() { }

		public Keyframe[] keys
		{
			get => m_Keys.ToArray();
			set { m_Keys = new List<Keyframe>(value ?? new Keyframe[0]); m_Keys.Sort((a, b) => a.time.CompareTo(b.time)); }
		}
		public int length => m_Keys.Count;
		public Keyframe this[int index] => m_Keys[index];

		public int AddKey(float time, float value)
		{
			int i = AddKey(new Keyframe(time, value));
			if (i < 0) return i;
			// A new key gets a smooth tangent from its neighbours.
			Keyframe k = m_Keys[i];
			Keyframe a = m_Keys[Math.Max(0, i - 1)], b = m_Keys[Math.Min(m_Keys.Count - 1, i + 1)];
			k.inTangent = k.outTangent = b.time > a.time ? (b.value - a.value) / (b.time - a.time) : 0f;
			m_Keys[i] = k;
			return i;
		}
		public int AddKey(Keyframe key)
		{
			int i = 0;
			while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
			if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
			m_Keys.Insert(i, key);
			return i;
		}

		public float Evaluate(float time)
		{
			int n = m_Keys.Count;
			if (n == 0) return 0f;
			if (time <= m_Keys[0].time) return m_Keys[0].value;
			if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
			int i = 1;
			while (m_Keys[i].time < time) i++;
			Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
			float dt = k1.time - k0.time;
			if (dt <= 0f) return k1.value;
			if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
			float t = (time - k0.time) / dt, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * dt * k0.outTangent
				+ (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
		}

		public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			float s = timeStart == timeEnd ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, s), new Keyframe(timeEnd, valueEnd, s, 0f));
		}
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) =>
			new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		public static AnimationCurve Constant(float timeStart, float timeEnd, float value) =>
			new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
	}

	[Serializable]
	public struct GradientColorKey
	{
		public Color color;
		public float time;
		public GradientColorKey(Color col, float time) { color = col; this.time = time; }
	}

	[Serializable]
	public struct GradientAlphaKey
	{
		public float alpha, time;
		public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
	}

	public enum GradientMode { Blend, Fixed }

	[Serializable]
	public class Gradient
	{
		GradientColorKey[] m_Color = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
		GradientAlphaKey[] m_Alpha = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

		public GradientMode mode { get; set; }
		public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_Color.Clone(); set => SetKeys(value, m_Alpha); }
		public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_Alpha.Clone(); set => SetKeys(m_Color, value); }

		/// <summary>
		/// This takes any number of keys of each kind, while Unity's Gradient allows at most eight
		/// colour keys and eight alpha keys.
		/// </summary>
		public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
		{
			m_Color = (GradientColorKey[])colorKeys.Clone();
			m_Alpha = (GradientAlphaKey[])alphaKeys.Clone();
			Array.Sort(m_Color, (a, b) => a.time.CompareTo(b.time));
			Array.Sort(m_Alpha, (a, b) => a.time.CompareTo(b.time));
		}

		public Color Evaluate(float time)
		{
			Color c = Sample(m_Color.Length, i => m_Color[i].time, i => (Vector4)m_Color[i].color, time);
			c.a = Sample(m_Alpha.Length, i => m_Alpha[i].time, i => new Vector4(m_Alpha[i].alpha, 0f, 0f, 0f), time).x;
			return c;
		}
		Vector4 Sample(int n, Func<int, float> timeOf, Func<int, Vector4> valueOf, float t)
		{
			if (n == 0) return Vector4.one;
			if (t <= timeOf(0)) return valueOf(0);
			for (int i = 1; i < n; i++)
			{
				if (t > timeOf(i)) continue;
				if (mode == GradientMode.Fixed) return valueOf(i);
				float span = timeOf(i) - timeOf(i - 1);
				return Vector4.Lerp(valueOf(i - 1), valueOf(i), span > 0f ? (t - timeOf(i - 1)) / span : 1f);
			}
			return valueOf(n - 1);
		}
	}
}
