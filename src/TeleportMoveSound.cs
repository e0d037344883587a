/*
 * Plays a clip whenever the tracked transform moves at least a threshold distance between two
 * frames, treating such a jump as a teleport, with a cooldown against repeats. Defaults to this
 * object's transform and AudioSource when they are unassigned.
 */
using UnityEngine;

public class TeleportMoveSound : MonoBehaviour
{
    [Header("Track this transform (the one that teleports)")]
    public Transform rigToTrack;

    [Header("Audio")]
    public AudioSource audioSource;
    public AudioClip teleportClip;

    [Header("Detect Settings")]
    public float distanceThreshold = 0.6f;  // ugrás
    public float cooldown = 0.15f;          // ne szóljon többször

    private Vector3 lastPos;
    private float lastPlayTime;

    private void Awake()
    {
        if (!rigToTrack) rigToTrack = transform;
        if (!audioSource) audioSource = GetComponent<AudioSource>();

        lastPos = rigToTrack.position;
    }

    private void LateUpdate()
    {
        if (!rigToTrack) return;

        Vector3 pos = rigToTrack.position;

        // With the 0.6 threshold, a 0.5 move in one frame is ignored, while a 2-unit jump plays
        // the clip unless it comes within 0.15 s of the last play.
        if (Vector3.Distance(pos, lastPos) >= distanceThreshold &&
            Time.time - lastPlayTime >= cooldown)
        {
            lastPlayTime = Time.time;

            if (audioSource && teleportClip)
                audioSource.PlayOneShot(teleportClip);
        }

        // Updated every frame, so each check compares only consecutive frames and slow movement
        // never adds up to a trigger.
        lastPos = pos;
    }
}
