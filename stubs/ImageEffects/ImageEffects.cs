// Stand-in for the camera image effects DepthOfField34 and SSAOEffect: nothing is rendered, so
// they are behaviours that are only enabled and disabled.
using UnityEngine;

public class DepthOfField34 : MonoBehaviour
{
}

public class SSAOEffect : MonoBehaviour
{
}
