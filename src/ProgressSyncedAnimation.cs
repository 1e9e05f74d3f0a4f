/*
 * Moves animationTarget's local position between positionFrom and positionTo as production
 * progress advances, reshaped by positionCurve; subclasses supply the progress. It registers with
 * CustomUpdateManager on enable and does its work in CustomUpdate.
 */
using UnityEngine;
using UnityEngine.Profiling;

namespace ProjectAutomata
{
  public abstract class ProgressSyncedAnimation : MonoBehaviour, ICustomUpdateble
  {
    /// <summary>
    /// This has to be <a href="https://docs.unity3d.com/ScriptReference/Transform-localPosition.html">localPosition</a>. 
    /// Global position wouldn't work with the road based positioning.
    /// </summary>
    public Transform animationTarget;

    public Vector3 positionFrom;
    public Vector3 positionTo;

    protected abstract float GetProductionProgress();
    public AnimationCurve positionCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

    protected void OnEnable()
    {
      ManagerBehaviour<CustomUpdateManager>.instance.Register(this);
    }

    public virtual void CustomUpdate()
    {
      // With the default linear curve, progress 0.5 from (0, 0, 0) to (0, 2, 0) gives (0, 1, 0).
      var progress = this.GetProductionProgress();

      this.animationTarget.localPosition = Vector3.Lerp(this.positionFrom, this.positionTo,
        this.positionCurve.Evaluate(progress));
    }

    [ContextMenu("Initialize")]
    private void Initialize()
    {
      if (!this.animationTarget)
      {
        return;
      }

      // Sets both ends to the current position as a starting point for editing them.
      this.positionFrom = this.positionTo = this.animationTarget.localPosition;
    }

    GameObject ICustomUpdateble.gameObject
    {
      get { return this.gameObject; }
    }

    bool ICustomUpdateble.isActiveAndEnabled
    {
      get { return this.isActiveAndEnabled; }
    }
  }
}
