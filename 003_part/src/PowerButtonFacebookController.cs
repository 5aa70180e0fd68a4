/*
 * A component whose Start method is empty, so it has no runtime effect.
 */
using UnityEngine;

public class PowerButtonFacebookController : MonoBehaviour
{

    void Start()
    {
        
    }
}
