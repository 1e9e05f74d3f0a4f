namespace ProjectAutomata
{
    /// <summary>
    /// None turns sharpening off; each other value n takes the camera's intensity n-1.
    /// </summary>
    public enum SharpenAmount
    {
        None,
        Low,
        Medium,
        High
    }

    public static class SharpenOptions
    {
        public const SharpenAmount SharpenNoneIntensity = SharpenAmount.None;
    }
}
