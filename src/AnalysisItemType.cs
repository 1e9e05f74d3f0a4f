namespace ProjectAutomata
{
    // the way the numbers are to be displayed
    public enum AnalysisItemType
    {
        /// <summary>
        /// AMOUNT is 0, so it is the default display form.
        /// </summary>
        AMOUNT,
        PERCENTAGE,
        CURRENCY,
    }
}
