/*
 * Shows the logistic requests for one product as a list that can collapse to a count, and lets the
 * player reorder requests with a swap animation. While the list is expanded, Update rebuilds the
 * view-model list every frame from the local player's logistic network, sorted by priority. A move
 * command finds the neighbouring request, and PrepareAnimation freezes layout and list binding.
 * UpdateAnimation then tweens the two list elements past each other until FinishAnimation applies
 * the priority change, swaps the view models and sibling order, and turns layout back on. Only one
 * animation runs at a time, held in _animation.
 */
using System.Collections.Generic;
using UI.DataBindings;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Assertions;

namespace ProjectAutomata
{

public class RequestGroupViewModel : MonoBehaviour
{
    public LayoutGroup layout;
    public DataBindingListLeaf listLeaf;

    public ProductDefinition product { get; set; }
    public string productName => product?.productName;
    public SVGImporter.SVGAsset svgIcon => product?.svgIcon;

    public List<LogisticRequestViewModel> requests { get; } = new List<LogisticRequestViewModel>();

    public int requestCount { get; set; }
    public bool expanded { get; set; }

    /// <summary>
    /// Lets move commands find the neighbour's view model. Entries are overwritten as requests are
    /// bound and removed when trailing view models are dropped.
    /// </summary>
    private Dictionary<LogisticRequest, LogisticRequestViewModel> _modelToViewModel = new Dictionary<LogisticRequest, LogisticRequestViewModel>();

    // animation data
    private struct AnimationData
    {
        public LogisticRequestViewModel vmFrom;
        public LogisticRequestViewModel vmTo;
        public RectTransform rectFrom;
        public RectTransform rectTo;
        public int rectFromSiblingIndexBeforeAnimation;
        public Vector3 positionFrom;
        public Vector3 positionTo;
        public System.Action<LogisticRequestViewModel> onAnimationCompleted;
        /// <summary>
        /// Animation progress from 0 to 1, advanced by UpdateAnimation.
        /// </summary>
        public float t;
    }
    public float animationDuration = 0.5f;
    public float animationHorizontalPivot = -0.05f;
    public AnimationCurve animationCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
    /// <summary>
    /// Null when no animation runs; move commands are ignored while it has a value.
    /// </summary>
    private AnimationData? _animation;

    public void ToggleExpanded()
    {
        expanded = !expanded;
    }

    #region GameObject Lifetime Methods

    private void Update()
    {
        UpdateRequestViewModels();

        // if is in animation, continue or finish animation
        if (_animation.HasValue)
        {
            // UpdateAnimation returns false on the frame progress reaches 1, after it has already
            // placed both elements at their end positions, so FinishAnimation runs in that same
            // frame.
            if (!UpdateAnimation())
            {
                FinishAnimation();
            }
        }
    }

    #endregion // GameObject Lifetime Methods

    #region Async

    private void UpdateRequestViewModels()
    {
        List<LogisticRequest> requests = Player.localPlayer.logisticNetwork.GetRequests(product);

        // Goes backwards so RemoveAt does not shift entries still to be checked; Unity's bool
        // conversion is false for destroyed objects.
        for (int i = requests.Count - 1; i >= 0; --i)
        {
            // Note: Sometimes the logistic network holds references to destroyed requests.
            //       We remove the destroyed request instances here as a precaution.
            if (!requests[i])
            {
                requests.RemoveAt(i);
            }
        }

        // While collapsed, the view models are left as they are and only the count is refreshed.
        if (expanded)
        {
            // sort based on priority
            requests.Sort((LogisticRequest x, LogisticRequest y) => x.priority.CompareTo(y.priority));

            UpdateRequestViewModels(requests);
        }
        else
        {
            requestCount = requests.Count;
        }

        // The list goes back to ListPool here, so neither method may keep a reference to it past
        // this call.
        ListPool<LogisticRequest>.Return(requests);
    }

    /// <summary>
    /// Reuses view models by position. With three models and five view models, entries 4 and 3 are
    /// dropped and 0 to 2 are rebound; with five models and three view models, two new ones are
    /// added.
    /// </summary>
    private void UpdateRequestViewModels(List<LogisticRequest> models)
    {
        // update number of view models

        for (int i = requests.Count - 1; i >= models.Count; --i)
        {
            LogisticRequestViewModel viewModel = requests[i];
            // Handlers come off before the view model is dropped, so a dropped one can no longer
            // raise move commands.
            viewModel.moveDownRequested -= OnMoveRequestDown;
            viewModel.moveUpRequested -= OnMoveRequestUp;

            if (viewModel.request)
            {
                _modelToViewModel.Remove(viewModel.request);
            }
            
            requests.RemoveAt(i);
        }

        // initialize view models
        for (int i = 0; i < models.Count; ++i)
        {
            LogisticRequest model = models[i];

            LogisticRequestViewModel viewModel;
            if (i < requests.Count) {
                viewModel = requests[i];
            } else {
                // New view models subscribe to the move events once; reused ones keep the
                // subscription made when they were created.
                viewModel = new LogisticRequestViewModel();
                viewModel.moveUpRequested += OnMoveRequestUp;
                viewModel.moveDownRequested += OnMoveRequestDown;
                requests.Add(viewModel);
            }
            
            viewModel.endpoint = model.endpoint;
            viewModel.request = model;
            viewModel.context = LogisticRequestViewModelContext.LOGISTIC_ROUTES_PANEL;

            _modelToViewModel[model] = viewModel;
        }

    }
    #endregion // Async

    #region Commands

    private void OnMoveRequestUp(LogisticRequestViewModel viewModel)
    {
        // A move requested during an animation is ignored, not queued.
        if (_animation.HasValue) return;

        // If there is no predecessor, the request is already first and nothing moves.
        if (!Player.localPlayer.logisticNetwork.TryGetRequestPredecessor(viewModel.request, out LogisticRequest predecessor)) return;

        // The priority change waits for the completion callback, which FinishAnimation invokes
        // with the moved view model. The dictionary indexer throws if the predecessor has no view
        // model in the map.
        AnimateViewModel(viewModel, _modelToViewModel[predecessor],
            x => { Player.localPlayer.logisticNetwork.DecreaseRequestPriority(x.request); });
    }

    private void OnMoveRequestDown(LogisticRequestViewModel viewModel)
    {
        if (_animation.HasValue) return;

        if (!Player.localPlayer.logisticNetwork.TryGetRequestSuccessor(viewModel.request, out LogisticRequest predecessor)) return;

        // Same as moving up, but swaps with the successor and calls IncreaseRequestPriority once
        // the animation ends.
        AnimateViewModel(viewModel, _modelToViewModel[predecessor],
            x => { Player.localPlayer.logisticNetwork.IncreaseRequestPriority(x.request); });
    }

    #endregion // Commands

    #region Animation

    private void AnimateViewModel(LogisticRequestViewModel viewModel, LogisticRequestViewModel target,
                                  System.Action<LogisticRequestViewModel> onAnimationCompleted)
    {
        _animation = PrepareAnimation(viewModel, target, onAnimationCompleted);
    }

    private AnimationData PrepareAnimation(LogisticRequestViewModel vmFrom, LogisticRequestViewModel vmTo, System.Action<LogisticRequestViewModel> onAnimationCompleted)
    {
        var logisticRoutesPanelViewModel = GetComponentInParent<LogisticRoutesPanelViewModel>();
        // The parent layout, this group's layout and the list binding are all switched off so none
        // of them repositions the two elements mid-tween; FinishAnimation turns them back on.
        logisticRoutesPanelViewModel.SetRequestGroupsLayoutingEnabled(false);

        // disable updating when animating
        layout.enabled = false;
        listLeaf.enabled = false;

        var elementFrom = (DataBindingListElement)listLeaf.representations[vmFrom];
        var elementTo = (DataBindingListElement)listLeaf.representations[vmTo];
        var rectFrom = (RectTransform)elementFrom.transform;
        var rectTo = (RectTransform)elementTo.transform;

        int rectFromSiblingIndexBeforeAnimation = rectFrom.GetSiblingIndex();
        // The moving element becomes the last sibling so it draws over the others; its old index
        // is kept for ForceUiUpdateAfterAnimation.
        rectFrom.SetAsLastSibling();

        return new AnimationData
        {
            vmFrom = vmFrom,
            vmTo = vmTo,
            rectFrom = rectFrom,
            rectTo = rectTo,
            rectFromSiblingIndexBeforeAnimation = rectFromSiblingIndexBeforeAnimation,
            positionFrom = rectFrom.position,
            positionTo = rectTo.position,
            onAnimationCompleted = onAnimationCompleted
        };
    }

    private bool UpdateAnimation()
    {
        var anim = _animation.Value;
        // Unscaled time keeps the animation running while game time is paused or scaled. At 60
        // frames per second and 0.5 s duration, t grows by about 0.033 a frame, so it lasts about
        // 30 frames.
        anim.t += Time.unscaledDeltaTime / animationDuration;
        anim.t = Mathf.Min(anim.t, 1f);

        var lerpCoeff = animationCurve.Evaluate(anim.t);
        anim.rectFrom.position = Vector3.Lerp(anim.positionFrom, anim.positionTo, lerpCoeff);
        // Both elements travel at once in opposite directions, so at the end they have traded
        // places.
        anim.rectTo.position = Vector3.Lerp(anim.positionTo, anim.positionFrom, lerpCoeff);

        var pivot = anim.rectFrom.pivot;
        // Swings the moving element sideways. With the defaults, at t = 0.5 the sine argument is
        // 0.5 × 0.5 × π / 0.5 = π/2, giving pivot x = -0.05; at t = 1 it is π, bringing the pivot
        // back to 0.
        pivot.x = animationHorizontalPivot * Mathf.Sin(anim.t * 0.5f * Mathf.PI / animationDuration);
        anim.rectFrom.pivot = pivot;

        // AnimationData is a struct, so the changed copy must be written back.
        _animation = anim;
        return anim.t < 1f;
    }

    private void FinishAnimation() {

        var anim = _animation.Value;
        // Runs the deferred priority change with the moved view model.
        anim.onAnimationCompleted?.Invoke(_animation.Value.vmFrom);

        // Must run while _animation still has its value, since it reads it; _animation is cleared
        // last.
        ForceUiUpdateAfterAnimation();

        var logisticRoutesPanelViewModel = GetComponentInParent<LogisticRoutesPanelViewModel>();
        logisticRoutesPanelViewModel.SetRequestGroupsLayoutingEnabled(true);

        // re-enable updating after animating
        layout.enabled = true;
        listLeaf.enabled = true;

        _animation = null;
    }

    private void ForceUiUpdateAfterAnimation()
    {
        var anim = _animation.Value;

        int index0 = requests.IndexOf(anim.vmFrom);
        int index1 = requests.IndexOf(anim.vmTo);

        // Swaps the two view models so the list matches the new order before the list binding is
        // re-enabled.
        requests[index0] = anim.vmTo;
        requests[index1] = anim.vmFrom;

        var rect0 = anim.rectFrom;
        var rect1 = anim.rectTo;

        // Puts the moving element back at its old index, then moves whichever of the two sits
        // lower to the other's index. Moving up from 3 to 2, the moving element goes to 2 and the
        // other shifts to 3. Moving down from 2 to 3, the other element goes to 2 and the moving
        // one shifts to 3.
        rect0.SetSiblingIndex(anim.rectFromSiblingIndexBeforeAnimation);
        int rect1Index = rect1.GetSiblingIndex();

        // force ui update
        if (anim.rectFromSiblingIndexBeforeAnimation > rect1Index)
        {
            rect0.SetSiblingIndex(rect1Index);
        }
        else
        {
            rect1.SetSiblingIndex(anim.rectFromSiblingIndexBeforeAnimation);
        }
    }

    #endregion // Animation
}
}
