/*
 * Switches between menu content views with coroutines. The new view's background fades in on top,
 * the current view fades out while sliding up, and then the new view fades in while rising into
 * place. Durations use unscaled time, so transitions run while the game clock is paused. Rest
 * positions recorded in Awake are restored whenever a new switch starts, so an interrupted slide
 * leaves no offset.
 */
using System;
using System.Collections;
using UnityEngine;

public class MainMenuAnimationController : MonoBehaviour
{

  [System.Serializable]
  public class ContentViewEntry
  {
    public CanvasGroup canvasGroup;
    public RectTransform contentTransform;
    public CanvasGroup backgroundImage;
  }


  [Header( "UI References" )]
  public ContentViewEntry[] contentViews;
  public RectTransform menuObject;

  [Header( "Debug" )]
  public ContentViewEntry currentContentView;

  [Header( "Config" )]
  public float contentFadeInTime = 1f;
  public float contentFadeOutTime = 1f;
  public float contentMoveUpFadeIn = 5f;
  public float contentMoveUpFadeOut = 25f;

  public float backgroundCrossFadeTime = 1f;

  /// <summary>
  /// One anchored position per entry of contentViews, captured in Awake.
  /// </summary>
  private Vector2[] restAnchoredPositions;

  private void DisableAllContentViews()
  {
    foreach ( var view in contentViews )
    {
      view.canvasGroup.gameObject.SetActive( false );
    }
  }

  private void Awake()
  {
    // View 0 counts as already shown, so ShowContentView(0) does nothing until another view has
    // been opened.
    currentContentView = contentViews[ 0 ];

    restAnchoredPositions = new Vector2[ contentViews.Length ];
    for ( int i = 0; i < contentViews.Length; i++ )
    {
      restAnchoredPositions[ i ] = contentViews[ i ].contentTransform.anchoredPosition;
    }
  }

  public void ShowContentView( int index )
  {
    // Stopping every running fade and slide first, then resetting positions, lets a new request
    // cut in mid-transition.
    StopAllCoroutines();

    for ( int i = 0; i < contentViews.Length; i++ )
    {
      contentViews[ i ].contentTransform.anchoredPosition = restAnchoredPositions[ i ];
    }

    StartCoroutine( ChangeViewCoroutine( index ) );
  }

  IEnumerator PositionLerp( RectTransform rect, Vector3 from, Vector3 to, float time )
  {
    float t = 0.0f;
    float absTime = Mathf.Abs( time );
    while ( t < absTime )
    {
      // Interpolates the world position, not the anchored position, from 0 to 1 of the way over
      // absTime seconds.
      rect.transform.position = Vector3.Lerp( from, to, t / absTime );
      yield return new WaitForEndOfFrame();
      t += Time.unscaledDeltaTime;
    }

    // Snaps to the target because the loop's last step sets a fraction below 1.
    rect.transform.position = to;
  }

  IEnumerator BlendCanvasGroup( CanvasGroup group, float time )
  {
    float t = 0.0f;
    float absTime = Mathf.Abs( time );
    while ( t < absTime )
    {
      // The sign of time picks the direction: negative fades out, positive fades in. Example: with
      // time -1 and 0.25 s elapsed, alpha is 0.75.
      if ( time < 0.0f )
      {
        group.alpha = 1.0f - ( t / absTime );
      }
      else
      {
        group.alpha = t / absTime;
      }
      yield return new WaitForEndOfFrame();
      t += Time.unscaledDeltaTime;
    }

    // With time 0 the loop is skipped and alpha is set to 1.
    group.alpha = time < 0.0f ? 0.0f : 1.0f;
  }

  IEnumerator ChangeViewCoroutine( int toView, Func<IEnumerator> startAfter = null )
  {
    // If the view is the same, we do nothing
    if ( currentContentView == contentViews[ toView ] )
    {
      yield break;
    }

    // Use this for cross fading of the background images
    StartCoroutine( BlendCanvasGroup( contentViews[ toView ].backgroundImage, backgroundCrossFadeTime ) );
    // Moving the new background last among its siblings draws it over the old one while it fades
    // in.
    contentViews[ toView ].backgroundImage.transform.SetAsLastSibling();

    if ( currentContentView != null )
    {
      var posBk = currentContentView.contentTransform.position;
      StartCoroutine( BlendCanvasGroup( currentContentView.canvasGroup, -contentFadeOutTime ) );
      // Only the slide is awaited; the fade-out runs alongside it for contentFadeOutTime.
      yield return StartCoroutine( PositionLerp( currentContentView.contentTransform,
                         currentContentView.contentTransform.position + Vector3.zero,
                         currentContentView.contentTransform.position + Vector3.up * contentMoveUpFadeOut,
                         contentFadeOutTime ) );

      // Puts the old view back at its start point so it is at rest for its next appearance.
      currentContentView.contentTransform.transform.position = posBk;
    }

    DisableAllContentViews();

    currentContentView = contentViews[ toView ];
    currentContentView.canvasGroup.gameObject.SetActive( true );


    StartCoroutine( BlendCanvasGroup( currentContentView.canvasGroup, contentFadeInTime ) );
    // The new view starts contentMoveUpFadeIn units below its place and rises to it.
    yield return StartCoroutine( PositionLerp( currentContentView.contentTransform,
                        currentContentView.contentTransform.position - Vector3.up * contentMoveUpFadeIn,
                        currentContentView.contentTransform.position,
                        contentFadeInTime ) );

    if ( startAfter != null )
    {
      yield return StartCoroutine( startAfter() );
    }
  }

}
