/*
 * Carries a noise value together with its gradient so that arithmetic on samples keeps the
 * derivative correct. Adding a constant leaves the gradient unchanged, scaling scales it,
 * subtracting from a constant negates it, and multiplying two samples applies the product rule.
 */
using UnityEngine;

namespace ProjectAutomata{
public struct NoiseSample {
	public float value;
	public Vector3 derivative;

	public static NoiseSample operator +(NoiseSample a, float b) {
		a.value += b;
		return a;
	}

	public static NoiseSample operator +(float a, NoiseSample b) {
		b.value += a;
		return b;
	}

	public static NoiseSample operator +(NoiseSample a, NoiseSample b) {
		a.value += b.value;
		a.derivative += b.derivative;
		return a;
	}

	public static NoiseSample operator -(NoiseSample a, float b) {
		a.value -= b;
		return a;
	}

	public static NoiseSample operator -(float a, NoiseSample b) {
		b.value = a - b.value;
		b.derivative = -b.derivative;
		return b;
	}

	public static NoiseSample operator -(NoiseSample a, NoiseSample b) {
		a.value -= b.value;
		a.derivative -= b.derivative;
		return a;
	}

	public static NoiseSample operator *(NoiseSample a, float b) {
		a.value *= b;
		a.derivative *= b;
		return a;
	}

	public static NoiseSample operator *(float a, NoiseSample b) {
		b.value *= a;
		b.derivative *= a;
		return b;
	}

	public static NoiseSample operator *(NoiseSample a, NoiseSample b) {
		// The derivative is computed from a.value before that value is overwritten. For example,
		// value 2 with gradient (1,0,0) times value 3 with gradient (0,1,0) gives value 6 and
		// gradient (3,2,0).
		a.derivative = a.derivative * b.value + b.derivative * a.value;
		a.value *= b.value;
		return a;
	}
}
}
