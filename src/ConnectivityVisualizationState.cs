/*
 * Serializable value pairing two 64-bit state words with a flag for drawing the main part,
 * compared field by field.
 */
using System;

namespace ProjectAutomata
{
  [Serializable]
  public struct ConnectivityVisualizationState : IEquatable<ConnectivityVisualizationState>
  {
    public ulong mainState;
    public ulong additionalState;
    public bool drawMain;

    public ConnectivityVisualizationState(ulong main, ulong additional, bool drawMain)
    {
      this.mainState = main;
      this.additionalState = additional;
      this.drawMain = drawMain;
    }

    public bool Equals(ConnectivityVisualizationState other) => this.mainState == other.mainState && (long) this.additionalState == (long) other.additionalState && this.drawMain == other.drawMain;

    public override string ToString() => string.Format("main: {0}, additional:{1}, drawMain: {2}", (object) this.mainState, (object) this.additionalState, (object) this.drawMain);

    /// <summary>
    /// A bare ulong becomes the main state with additional state 0; drawMain is true only for
    /// non-zero values, so 0 gives false.
    /// </summary>
    public static explicit operator ConnectivityVisualizationState(ulong state) => new ConnectivityVisualizationState(state, 0UL, (long) state != 0L);
  }
}
