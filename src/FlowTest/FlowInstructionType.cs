/*
 * Kinds of flow-test instructions: waiting, pressing UI buttons, choosing levels, zooming regions
 * and replacing levels.
 */
namespace FlowTest
{
    public enum FlowInstructionType
    {
        WaitSeconds,
        WaitObject,
        PressUIButton,
        SelectLevel,
        ZoomRegion,
        ReplaceLevels
    }
}
