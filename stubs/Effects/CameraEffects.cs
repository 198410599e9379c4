// Stand-ins for four camera image effects (SSAO Pro, and the standard image effects TiltShiftHdr,
// ColorCorrectionCurves and AntialiasingAsPostEffect): plain behaviours whose enabled state the
// video options set; nothing is rendered.
using UnityEngine;

public class SSAOPro : MonoBehaviour
{
}

public class TiltShiftHdr : MonoBehaviour
{
}

public class ColorCorrectionCurves : MonoBehaviour
{
}

public class AntialiasingAsPostEffect : MonoBehaviour
{
}
