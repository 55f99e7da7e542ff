using UnityEngine;

/// <summary>
/// Follows the ball downward only; the camera never moves back up when the ball bounces.
/// </summary>
public class CameraController : MonoBehaviour
{
    public GameObject player;
    private Vector3 offset;
    // Use this for initialization
    void Start()
    {
        // The offset is measured once at start, so the ball and camera must already be placed in
        // their starting layout.
        offset = transform.localPosition - player.transform.localPosition;
    }

    // Update is called once per frame
    void LateUpdate()
    {
        // Only moves when the ball has dropped more than 1.5 units below the kept offset; x stays
        // at 0 and z at -10.
        if (player.transform.localPosition.y + offset.y + 1.5f < transform.localPosition.y)
            transform.localPosition = new Vector3(0, player.transform.localPosition.y + offset.y + 1.5f, -10f);
    }
}
