/*
 * Per-frame snapshot of one input: press and release edges, held state, and axis readings.
 */
namespace ProjectAutomata
{
    public struct ButtonState
    {
        public bool downThisFrame;
        public bool upThisFrame;
        public bool isDown;
        public float axis;
        public float axisRaw;
        public float buttonAxis;
        public float buttonAxisRaw;
    }
}
