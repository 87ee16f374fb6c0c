/*
 * Declares a Platform subtype that adds nothing to the base.
 */
using UnityEngine;

public class PrimaryPlatform : Platform
{
    
}
