/*
 * Keeps music going: each physics step, if the source has stopped, it starts a randomly chosen
 * clip.
 */
using UnityEngine;

public class MusicPack : MonoBehaviour
{
    public AudioClip[] clips;
    public AudioSource player;

    private void FixedUpdate()
    {
        if (!player.isPlaying)
        {
            player.clip = clips[Random.Range(0, clips.Length)];
            player.Play();
        }
    }
}
