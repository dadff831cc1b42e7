namespace Valdano.DradaRio.BendMotionController.MotionStateMachine
{
    /// <summary>
    /// Class that defines that the move command is in progress.
    /// </summary>
    public class MoveIsRunning : MoveStateBase
    {
        /// <summary>
        /// Handles the action and next state.
        /// </summary>
        /// <param name="moveState">State of the move.</param>
        public override void Handle(MoveState moveState)
        {
            // Running never advances on its own; only SetToMoveAtEnd leaves it, so NextState stays
            // here.
            moveState.StateBase = this;
        }
    }
}
