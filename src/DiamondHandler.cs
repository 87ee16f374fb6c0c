/*
 * A collectible diamond: when a Ball-tagged collider enters its trigger it spawns an effect, plays
 * a sound if music is on, adds one diamond to the round on GameManager and destroys itself.
 */
using UnityEngine;

public class DiamondHandler : MonoBehaviour
{
    [SerializeField] private ParticleSystem diamondEffect;
    [SerializeField] private AudioClip diamondSound;
    [SerializeField] private Transform mainCameraTransform;

    private void OnTriggerEnter(Collider col)
    {
        if (col.CompareTag("Ball"))
        {
            Instantiate(diamondEffect, new Vector3(transform.position.x - 0.5f, transform.position.y - 0.25f, transform.position.z), Quaternion.identity);
            if (PlayerPrefs.GetInt("playMusic", 1) == 1)
            {
                AudioSource.PlayClipAtPoint(diamondSound, mainCameraTransform.position);
            }
            GameManager.instance.AddDiamonds(1);
            // Clearing the shared retry counter lets DiamondSpawner place diamonds again after its
            // retries ran out.
            GameManager.instance.placeDiamondTries = 0;
            Destroy(gameObject);
        }
    }
}
