namespace ProjectAutomata
{
    // if the Final tally is to be accumulated or averaged
    public enum AnalysisItemOverallProcessingType
    {
        /// <summary>
        /// ACCUMULATED is 0, so it is the default value.
        /// </summary>
        ACCUMULATED,
        AVERAGED,
    }
}
