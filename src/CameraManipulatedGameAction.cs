using UnityEngine;

namespace ProjectAutomata
{
    /// <summary>
    /// Records a camera move, rotation or zoom; rotation and zoom carry their sign in direction.x.
    /// </summary>
    public class CameraManipulatedGameAction
    {
        public CameraManipulatedGameAction(CameraManipulationType manipulation, float amount)
            : this(manipulation, new Vector3(amount, 0f, 0f), false)
        {
        }

        public CameraManipulatedGameAction(CameraManipulationType manipulation, Vector3 direction, bool keyboard)
        {
            this.manipulation = manipulation;
            this.direction = direction;
            this.keyboard = keyboard;
        }

        public CameraManipulationType manipulation { get; set; }
        public Vector3 direction { get; set; }
        public bool keyboard { get; set; }
    }
}
