using System.Collections.Generic;

namespace GARVATRO.RLV
{
    /// <summary>
    /// One entry of a video's mapping: the frame, the distance reached at it, and the distance per frame there.
    /// </summary>
    public struct FrameToDistance
    {
        public FrameToDistance(uint frameNumber, float distance, float distancePerFrame)
        {
            FrameNumber = frameNumber;
            Distance = distance;
            DistancePerFrame = distancePerFrame;
        }

        public uint FrameNumber { get; private set; }
        public float Distance { get; private set; }
        public float DistancePerFrame { get; private set; }
    }

    /// <summary>
    /// A text shown from a distance or a frame on (-1: that trigger is unused), per language code,
    /// with a command for the player.
    /// </summary>
    public class InformationBox
    {
        public InformationBox()
        {
            Distance = -1;
            Frame = -1;
            Text = new Dictionary<int, string>();
        }

        public float Distance { get; set; }
        public int Frame { get; set; }
        public int Command { get; set; }
        public Dictionary<int, string> Text { get; private set; }
    }

    /// <summary>
    /// A named part of the video's route, from one distance to another.
    /// </summary>
    public class SegmentInfo
    {
        public string Name { get; set; }
        public float StartDistance { get; set; }
        public float EndDistance { get; set; }
    }
}
