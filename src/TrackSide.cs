/// <summary>
/// Names the two track sides, with Left as zero and Right as one.
/// </summary>
public enum TrackSide { Left, Right }
