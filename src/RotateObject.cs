using UnityEngine;

public class RotateObject : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
    }

    // Update is called once per frame
    void Update()
    {
        // Turns at 15 degrees per second around world up, whatever the frame rate.
        transform.Rotate(Vector3.up * Time.deltaTime * 15f, Space.World);
    }
}
