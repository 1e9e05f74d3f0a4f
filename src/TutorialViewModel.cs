/*
 * Presents the current tutorial step to the UI: its description, the objectives visible in the
 * tutorial UI, the step counters and which navigation buttons show, with button actions forwarded
 * to the tutorial manager and main menu. Objective view models come from a fixed pool filled in
 * Awake. They are rebuilt lazily whenever the step read through the description or objectives
 * getters differs from the one last seen.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ProjectAutomata
{
  public class TutorialViewModel : MonoBehaviour
  {
    [SerializeField]
    private int _maxObjectives = 10;

    /// <summary>
    /// Step that the cached description and objective list were built for.
    /// </summary>
    private TutorialStep _stepLastFrame;
    private string _stepDescription;
    private readonly IList<TutorialObjectiveViewModel> _objectives = new List<TutorialObjectiveViewModel>();
    private readonly Queue<TutorialObjectiveViewModel> _pooledObjectives = new Queue<TutorialObjectiveViewModel>();

    public TutorialStep step => TutorialManager.instance.step;
    public string stepDescription
    {
      get
      {
        UpdateModelData();
        return _stepDescription;
      }
    }
    public bool hasVisibleObjectives => step.hasObjectives && Utils.Any(step.objectives, objective => objective.visibleInTutorialUI);
    public bool backButtonVisible => TutorialManager.instance.canGoBack && TutorialManager.instance.canObjectiveBeInterrupted;
    /// <summary>
    /// Back shows greyed out while going back is allowed but the objective can't be interrupted or
    /// the manager is waiting to advance.
    /// </summary>
    public bool backButtonVisibleButInactive => TutorialManager.instance.canGoBack && (!TutorialManager.instance.canObjectiveBeInterrupted || TutorialManager.instance.waitingToAdvance);
    /// <summary>
    /// Next shows on an old step, or on a step with no visible objectives that is not the end of
    /// the tutorial.
    /// </summary>
    public bool nextButtonVisible => TutorialManager.instance.isOldStep || (!hasVisibleObjectives && !tutorialCompleted);
    /// <summary>
    /// Offered only when a later tutorial exists: with three tutorials, indices 0 and 1 qualify and
    /// index 2 does not.
    /// </summary>
    public bool nextTutorialButtonVisible => tutorialCompleted && TutorialManager.instance.GetTutorialIndex() < MainMenu.instance.tutorials.Count - 1;
    public int stepNumber => TutorialManager.instance.stepNumber;
    public int stepCount => TutorialManager.instance.stepCount;
    public IList<TutorialObjectiveViewModel> objectives
    {
      get
      {
        UpdateModelData();
        return _objectives;
      }
    }

    private void UpdateModelData()
    {
      // Rebuilds only on a step change, so repeated reads for the same step reuse the same view
      // models and formatted text.
      if (_stepLastFrame == step) return;
      _stepLastFrame = step;
      // Every current view model goes back to the pool before refilling, so the total stays at
      // _maxObjectives.
      foreach (var objective in _objectives) _pooledObjectives.Enqueue(objective);
      _objectives.Clear();
      for (int i = 0; i < step.objectives.Length; i++)
      {
        var obj = step.objectives[i];
        if (!obj.visibleInTutorialUI) continue;
        TutorialObjectiveViewModel objectiveVM = _pooledObjectives.Dequeue();
        // Order is the index in the full objective array, hidden ones included: if objective 0 is
        // hidden and objective 1 is visible, the first view model gets Order 1.
        objectiveVM.Order = i;
        objectiveVM.objective = obj;
        objectiveVM.objectiveDescription = InputManager.instance.Format(obj.description);
        _objectives.Add(objectiveVM);
      }
      _stepDescription = InputManager.instance.Format(step.description);
    }
    public bool tutorialCompleted => TutorialManager.instance.tutorialCompleted;
    public bool canAdvance => TutorialManager.instance.CanAdvanceTutorial();
    public void Back()
    {
      TutorialManager.instance.GoBack();
    }
    public void Next()
    {
      TutorialManager.instance.AdvanceTutorial(false);
    }
    public void EndTutorial()
    {
      MainMenu.instance.ReturnToMainMenuImmediately();
    }
    public void NextTutorial()
    {
      TutorialManager.instance.NextTutorial();
    }

    private void Awake()
    {
      // Fills the pool once; UpdateModelData only recycles these instances and never creates more.
      for (int i = 0; i < _maxObjectives; i++) _pooledObjectives.Enqueue(new TutorialObjectiveViewModel());
    }
  }
}
