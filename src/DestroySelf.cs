using UnityEngine;

/// <summary>
/// Used for short-lived local effects; Delay must be set before Start runs to take effect.
/// </summary>
public class DestroySelf : MonoBehaviour
{
    public float Delay = 3f;

    // Start is called before the first frame update
    void Start()
    {
        Destroy(gameObject, Delay);
    }
}
