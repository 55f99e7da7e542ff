using DG.Tweening;
using UnityEngine;

/// <summary>
/// A splash mark left on a floor: pops in, then fades out after 2.5 seconds.
/// </summary>
public class SplashyAnim : MonoBehaviour
{
    private Transform _transform;
    private Material mat;

    private Color color;
    // Use this for initialization
    void Awake()
    {
        _transform = transform;
        mat = GetComponent<MeshRenderer>().material;
    }

    private void Start()
    {
        _transform.localScale = Vector3.zero;
    }

    public void Play(Vector3 pos, Color _color, Transform parent)
    {
        // Cancelling first means a reused mark restarts its 2.5 s timer, and drops a fade already
        // begun, instead of fading early from an older call.
        CancelInvoke();
        mat.DOKill();
        Invoke("Unvisible",2.5f);
        
        _transform.localScale = Vector3.zero;
        _transform.position = pos;
        color = _color;

        mat.color = color;
        // Grows to 1.75/15, about 0.117, in 0.1 s before it is parented, so the target scale is in
        // local terms once under the floor.
        _transform.DOScale(Vector3.one * 1.75f / 15f, 0.1f);
        _transform.parent = parent;
    }

    void Unvisible()
    {
        // Fades alpha to 0 over one second and unparents, so a floor being destroyed later does
        // not take the mark with it.
        mat.DOColor(new Color(color.r, color.g, color.b, 0f), 1f);
        _transform.parent = null;
    }

}
