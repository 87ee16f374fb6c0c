/*
 * Scores balls entering this trigger and ends the game on the wrong kind. The accepted type is the
 * serialized type when the current platform spawns blue balls, otherwise 1. A matching ball
 * scores, is pushed down and destroyed after 1.5 seconds; a mismatched one calls GameOver after
 * half a second.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WinChecker : MonoBehaviour
{
    [SerializeField]
    int type;


    private AudioSource audioSource;
    private int acceptedBallType = 0;

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
    }



    private void OnTriggerEnter(Collider col)
    {

        if (GameManager.instance.platforms[0][GameManager.instance.currentPlatform].spawnBlueBalls)
        {
            acceptedBallType = type;
        }
        else
        {
            acceptedBallType = 1;
        }

        BallController b = col.GetComponent<BallController>();

        if (b != null)
        {
            if (b.ballType != acceptedBallType)
            {
                StartCoroutine(GameOverCoroutine(b));
            }
            else
            {
                // inHole keeps a ball from scoring twice if it triggers again before it is
                // destroyed.
                if (!b.inHole)
                {
                    b.inHole = true;
                    GameManager.instance.AddScore(1);


                    // A missing playMusic key counts as 1, so the sound plays by default.
                    if (PlayerPrefs.GetInt("playMusic", 1) == 1)
                    {
                        audioSource.Play();
                    }




                    b.GetComponent<Rigidbody>().velocity = new Vector3(0, -b.fallBelowPlatformSpeed, 0);
                    Destroy(col.gameObject, 1.5f);
                }
            }
        }
        
    }


    IEnumerator GameOverCoroutine(BallController b)
    {
        yield return new WaitForSeconds(0.5f);
        b.GameOver();
    }

}
