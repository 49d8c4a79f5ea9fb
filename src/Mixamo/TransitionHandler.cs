/*
 * Mixamo animation settings: clamp or loop wrapping, which position axes and which single rotation
 * axis to extract as root motion.
 */
namespace Mixamo
{
    public enum MixamoWrapMode
    {
        ClampForever,
        Loop
    }

    public enum RootMotionExtractionType
    {
        None,
        Z,
        X,
        Y,
        XY,
        YZ,
        XZ,
        XYZ
    }
    public enum RootMotionRotExtractionType
    {
        None,
        X,
        Y,
        Z
    }
    /// <summary>
    /// Implementers list key controls and decide whether a guarded source-to-destination transition
    /// is allowed.
    /// </summary>
    public interface TransitionHandler
    {
        string[] KeyControls();
        bool CanTransitionTo(string guard, string source, string destination);
    }
}
