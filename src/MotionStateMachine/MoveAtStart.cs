namespace Valdano.DradaRio.BendMotionController.MotionStateMachine
{
    /// <summary>
    /// Class that defines the move at start state.
    /// </summary>
    public class MoveAtStart : MoveStateBase 
    {
        /// <summary>
        /// Handles the specified move state.
        /// </summary>
        /// <param name="moveState">State of the move.</param>
        public override void Handle(MoveState moveState)
        {
            // Start lasts for one NextState call; the following call moves into the running state.
            moveState.StateBase = new MoveIsRunning();
        }
    }
}
