namespace Valdano.DradaRio.BendMotionController.MotionStateMachine
{
    /// <summary>
    /// Class that defines the move at end state.
    /// </summary>
    public class MoveAtEnd : MoveStateBase 
    {
        /// <summary>
        /// Handles the specified move state.
        /// </summary>
        /// <param name="moveState">State of the move.</param>
        public override void Handle(MoveState moveState)
        {
            // Finishing a move wraps back to the start state, so the cycle can repeat.
            moveState.StateBase = new MoveAtStart();
        }
    }
}
