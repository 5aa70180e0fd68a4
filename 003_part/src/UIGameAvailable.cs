/*
 * Ties an availability flag to a foreground object's active state; Foreground must be assigned
 * before the flag is set.
 */
using UnityEngine;

public class UIGameAvailable : MonoBehaviour
{
    public GameObject Foreground;

    protected bool _isAvailable;

    public bool IsAvailable
    {
        get { return _isAvailable; }
        set
        {
            _isAvailable = value;
            Foreground.SetActive(value);
        }
    }
}
