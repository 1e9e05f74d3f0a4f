/*
 * Feeds the sibling Field's current progress to the synced animation; Awake looks up the Field
 * only if none is set.
 */
using UnityEngine;

namespace ProjectAutomata
{
  public class FieldProgressSyncedAnimation : ProgressSyncedAnimation
  {
    private Field _field;

    protected override float GetProductionProgress()
    {
      return _field.currentProgress;
    }

    private void Awake()
    {
      if (!_field)
      {
        _field = this.GetComponent<Field>();
      }
    }
  }
}
