/*
 * Prepares a simple world launch from a chosen world size and a seed field. It writes both to
 * PlayerPrefs as WorldSize and WorldSeed, shows a loading screen, and loads the game scene after
 * two frames. Play does nothing until SetWorldSize has run, which Start does with
 * initialWorldSize.
 */
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MainMenuActions : MonoBehaviour
{
  [Header( "Scene infos" )]
  public string gameSceneName;

  [Header( "UI" )]
  public InputField seedField;

  public int worldSize;
  public int initialWorldSize = 64;
  private bool canPlay;

  public GameObject loadingScreen, options;

  public void SetWorldSize( int size )
  {
    worldSize = size;
    canPlay = true;
  }

  public void RandomSeed()
  {
    Random.InitState( System.Environment.TickCount );
    // The int overload of Range excludes its upper bound, so int.MaxValue itself is never
    // produced.
    seedField.text = Random.Range( int.MinValue, int.MaxValue ).ToString();
  }

  public void Start()
  {
    SetWorldSize( initialWorldSize );
    options.SetActive( false );
  }

  public void Play()
  {
    if ( !canPlay )
    {
      return;
    }

    loadingScreen.SetActive( true );
    PlayerPrefs.SetInt( "WorldSize", worldSize );

    if ( string.IsNullOrEmpty( seedField.text ) )
    {
      RandomSeed();
    }

    int seedAsInt = -1;
    // Example: "42" is stored as 42, while "forest" is not a number and stores its string hash
    // instead.
    if ( !System.Int32.TryParse( seedField.text, out seedAsInt ) )
    {
      // If seed wasn't a number, store the hash code based on string
      seedAsInt = seedField.text.GetHashCode();
    }

    PlayerPrefs.SetInt( "WorldSeed", seedAsInt );
    StartCoroutine( PlayCoroutine() );
  }

  IEnumerator PlayCoroutine()
  {
    // Two end-of-frame waits give the loading screen activated in Play time to render before the
    // blocking load.
    yield return new WaitForEndOfFrame();


    yield return new WaitForEndOfFrame();

    SceneManager.LoadScene( gameSceneName );
  }


  public void Exit()
  {
    if ( !Application.isEditor )
    {
      System.Diagnostics.Process.GetCurrentProcess().Kill();
    }
  }

  public void OpenUrl( string url )
  {
    Application.OpenURL( url );
  }
}
