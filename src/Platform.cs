/*
 * Holds a shop platform's price, blue-ball setting and hole circles, and collects the lights
 * beneath it on Awake, inactive ones included, for the shop display.
 */
using UnityEngine;

public class Platform : MonoBehaviour
{
    public int price;

    [HideInInspector]
    public Light[] lightsInShop;

    public GameObject lightsAndColliders;

    public bool spawnBlueBalls;

    public Holes[] holes;    

    [System.Serializable]
    public struct Holes
    {
        public Vector3 center;
        public float radius;
    }

    protected void Awake()
    {
        lightsInShop = GetComponentsInChildren<Light>(true);
    }
}
