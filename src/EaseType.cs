/*
 * Byte-sized easing curve choice: linear, plus quadratic, quartic and elastic in, out and in-out
 * variants.
 */
namespace ProjectAutomata
{
    public enum EaseType : byte
    {
        Linear,
        QuadraticEaseIn,
        QuadraticEaseOut,
        QuadraticEaseInOut,
        QuarticEaseIn,
        QuarticEaseOut,
        QuarticEaseInOut,
        ElasticEaseOut,
        ElasticEaseIn,
        ElasticEaseInOut
	}
}
