/*
 * Checks the endless track scene. Segments of two kinds are laid in a line down a slope, and as
 * the skier advances new ones are added ahead and old ones removed behind.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TrackTests
{
    [Fact]
    public void SegmentsAreLaidAheadDownTheSlopeAndRemovedBehind()
    {
        Play.Load("Track");
        Vector3[] first = Play.Roots("SegmentA(Clone)").Concat(Play.Roots("SegmentB(Clone)"))
            .Select(s => s.transform.position).OrderBy(p => p.z).ToArray();
        Assert.Equal(5, first.Length);
        // The first five segments sit at equal steps, each offset by -3.473 in y and 19.696 in z
        // from the one before. This is the same drop that 20 units along a segment's forward gives
        // in the loop below.
        for (int i = 0; i < first.Length; i++)
        {
            Assert.Equal(-3.473f * i, first[i].y, 2);
            Assert.Equal(19.696f * i, first[i].z, 2);
        }

        // Each segment slopes down to where the next one starts.
        foreach (GameObject segment in Play.Roots("SegmentA(Clone)").Concat(Play.Roots("SegmentB(Clone)")))
        {
            Assert.Equal(-3.473f, (segment.transform.forward * 20).y, 2);
        }

        // After 4 s the skier is past z 70. Treating each segment as 20 long, one must start at
        // least 19 ahead, none may end more than 20 behind, and the segment at z 0 is gone.
        Play.Do("wait 4");
        float skier = GameObject.Find("Skier").transform.position.z;
        float[] later = Play.Roots("SegmentA(Clone)").Concat(Play.Roots("SegmentB(Clone)")).Select(s => s.transform.position.z).ToArray();
        Assert.True(skier > 70);
        Assert.Contains(later, z => z > skier + 19);
        Assert.DoesNotContain(later, z => z + 20 < skier - 20);
        Assert.DoesNotContain(0f, later);
    }
}
