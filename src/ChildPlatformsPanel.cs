/*
 * A component whose Start and Update methods do nothing.
 */
using UnityEngine;

public class ChildPlatformsPanel : MonoBehaviour
{
    void Start()
    {
        
    }
    
    void Update()
    {
        
    }
}
