using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Builds a downhill track from random prefabs, placing each segment where the last one ended and
/// removing segments left behind the player.
/// </summary>
public class TrackManager : MonoBehaviour
{
    [Header("Track Settings")]
    public List<GameObject> trackPrefabs;
    public int segmentsOnScreen = 5;
    public float segmentLength = 20f;
    public float gapBetweenSegments = 0f; // No gap needed
    public float slopeAngleX = 10f; // X-axis rotation for downhill slope
    public float spawnBufferZ = 20f; // How far ahead of the player to spawn new segments
    [Header("References")]
    public Transform player;

    private Vector3 nextSpawnPosition = Vector3.zero;
    private List<GameObject> activeSegments = new List<GameObject>();

    void Start()
    {
                // With no prefabs nothing spawns at all, and SpawnSegment would fail on an empty
                // list.
                if (trackPrefabs == null || trackPrefabs.Count == 0)
        {
            Debug.LogWarning("Please assign track prefabs in the Inspector!");
            return;
        }

        // The track starts at this object's position, not at the world origin.
        nextSpawnPosition = transform.position;

        // Spawn initial segments
        for (int i = 0; i < segmentsOnScreen; i++)
        {
            SpawnSegment();
        }
    }

    void Update()
    {
        if (player == null) return;

        // Check if we need to spawn new segments
        if (player.position.z + spawnBufferZ > nextSpawnPosition.z)
        {
            SpawnSegment();
        }

        // Clean up segments that are far behind the player
        for (int i = activeSegments.Count - 1; i >= 0; i--)
        {
            // This treats the segment as running segmentLength along world Z from its pivot, which
            // ignores the small shortening caused by the slope.
            float segmentEndZ = activeSegments[i].transform.position.z + segmentLength;
            // A segment is removed only once its end is more than one segmentLength behind the
            // player.
            if (segmentEndZ < player.position.z - segmentLength)
            {
                Destroy(activeSegments[i]);
                activeSegments.RemoveAt(i);
            }
        }

        // Ensure we always have enough segments
        while (activeSegments.Count < segmentsOnScreen)
        {
            SpawnSegment();
        }
    }

    void SpawnSegment()
    {
        // Pick a random track prefab
        GameObject segmentPrefab = trackPrefabs[Random.Range(0, trackPrefabs.Count)];

        // Rotate segment downhill on X axis
        Quaternion segmentRotation = Quaternion.Euler(slopeAngleX, 0, 0);

        // Spawn the segment
        GameObject newSegment = Instantiate(segmentPrefab, nextSpawnPosition, segmentRotation);
        activeSegments.Add(newSegment);

        // Calculate slope height and next spawn position
        float angleRadians = slopeAngleX * Mathf.Deg2Rad;
        // Example: slope 10° and length 20 give a height step of sin 10° × 20 ≈ 3.47 and a depth
        // step of cos 10° × 20 ≈ 19.70. Abs keeps the height step positive, and cos gives the same
        // value for either sign.
        float heightStep = Mathf.Sin(Mathf.Abs(angleRadians)) * (segmentLength + gapBetweenSegments);
        float depthStep = Mathf.Cos(angleRadians) * (segmentLength + gapBetweenSegments);

        // Update next spawn position (descending in Y and forward in Z)
        nextSpawnPosition += new Vector3(0, -heightStep, depthStep);
    }
}
