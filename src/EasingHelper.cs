/*
 * Provides easing curves that map a time t to a progress fraction, and Ease uses the chosen curve
 * to interpolate between x and y. Every curve gives 0 at t = 0 and 1 at t = 1. The elastic curves
 * overshoot outside 0..1 in between.
 */
using UnityEngine;

namespace ProjectAutomata
{
	public static class EasingHelper
	{
		private const float HalfPi = Mathf.PI * 0.5f;
		
		public static float Ease (EaseType easeType, float x, float y, float t)
		{
			// Clamping pins times outside the 0..1 range to the endpoints.
			t = Mathf.Clamp01 (t);

			// For example, x = 10, y = 20 with QuadraticEaseIn at t = 0.5 gives 10 + 10 × 0.25 =
			// 12.5.
			return x + ((y - x) * EaseTime (easeType, t));
		}

		private static float EaseTime (EaseType easeType, float t)
		{
			switch (easeType)
			{
				// Any value without its own case, including unlisted enum values, falls back to
				// linear.
				default:
					return EasingHelper.LinearEase (t);
				case EaseType.QuadraticEaseIn:
					return EasingHelper.QuadraticEaseIn (t);
				case EaseType.QuadraticEaseOut:
					return EasingHelper.QuadraticEaseOut (t);
				case EaseType.QuadraticEaseInOut:
					return EasingHelper.QuadraticEaseInOut (t);
				case EaseType.QuarticEaseIn:
					return EasingHelper.QuarticEaseIn (t);
				case EaseType.QuarticEaseOut:
					return EasingHelper.QuarticEaseOut (t);
				case EaseType.QuarticEaseInOut:
					return EasingHelper.QuarticEaseInOut (t);
				case EaseType.ElasticEaseIn:
					return EasingHelper.ElasticEaseIn (t);
				case EaseType.ElasticEaseOut:
					return EasingHelper.ElasticEaseOut (t);
				case EaseType.ElasticEaseInOut:
					return EasingHelper.ElasticEaseInOut (t);
			}
		}

		public static float LinearEase (float t)
		{
			return t;
		}

		public static float QuadraticEaseIn (float t)
		{
			return t * t;
		}

		public static float QuadraticEaseOut (float t)
		{
			return -(t * (t - 2));
		}

		public static float QuadraticEaseInOut (float t)
		{
			// The two halves meet at 0.5 when t = 0.5. At t = 0.75 the second half gives -1.125 +
			// 3 - 1 = 0.875.
			return t < 0.5f ? 2 * t * t : (-2 * t * t) + (4 * t) - 1;
		}

		public static float QuarticEaseIn (float t)
		{
			return t * t * t * t;
		}

		public static float QuarticEaseOut (float t)
		{
			float f = t - 1;
			
			// This equals 1 - (1 - t)^4, so t = 0.5 gives 0.9375.
			return f * f * f * (1 - t) + 1;
		}

		public static float QuarticEaseInOut (float t)
		{
			if(t < 0.5f)
			{
				return 8 * t * t * t * t;
			}

			float f = t - 1;
			
			return -8 * f * f * f * f + 1;
		}

		public static float ElasticEaseIn (float t)
		{
			// At t = 1 this is sin(6.5π) × 2^0 = 1. The 2^(10(t-1)) factor shrinks the early
			// oscillation, to 2^-10 at t = 0.
			return Mathf.Sin (13 * HalfPi * t) * Mathf.Pow (2, 10 * (t - 1));
		}

		public static float ElasticEaseOut (float t)
		{
			// At t = 0 this is sin(-6.5π) + 1 = 0. At t = 1 the sine term is 0, giving 1.
			return Mathf.Sin (-13 * HalfPi * (t + 1)) * Mathf.Pow (2, -10 * t) + 1;
		}

		public static float ElasticEaseInOut (float t)
		{
			if(t < 0.5f)
			{
				return 0.5f * Mathf.Sin (13 * HalfPi * (2 * t)) * Mathf.Pow (2, 10 * ((2 * t) - 1));
			}
			
			// (2t - 1) + 1 is just 2t. The second half runs from 0.5 up to 1 at t = 1.
			return 0.5f * (Mathf.Sin (-13 * HalfPi * ((2 * t - 1) + 1)) * Mathf.Pow (2, -10 * (2 * t - 1)) + 2);
		}
	}
}
