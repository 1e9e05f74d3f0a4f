/*
 * Destroys its GameObject once afterTime seconds of unscaled time have passed, so a zero timeScale
 * does not delay it.
 */
using UnityEngine;

public class DestroyAfterTime : MonoBehaviour
{
    public float afterTime;
    private float _elapsedTime;

    void Update()
    {
        _elapsedTime += Time.unscaledDeltaTime;

        if (_elapsedTime >= afterTime)
        {
            Destroy(gameObject);
        }
    }
}
