/*
 * Plays the game-over clip on each enable unless the playMusic preference is 0.
 */
using UnityEngine;

public class GameOverPlayer : MonoBehaviour
{
    [SerializeField] private AudioClip gameOverSfx;
    
    private void OnEnable()
    {
        if (PlayerPrefs.GetInt("playMusic", 1) == 1)
        {
            GetComponent<AudioSource>().PlayOneShot(gameOverSfx);
        }
    }
}
