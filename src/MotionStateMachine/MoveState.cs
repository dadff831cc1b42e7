namespace Valdano.DradaRio.BendMotionController.MotionStateMachine
{
    /// <summary>
    /// Class that defines the current and next states of the move command
    /// </summary>
    public class MoveState
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MoveState"/> class.
        /// </summary>
        /// <param name="aStateBase">The state base.</param>
        public MoveState(MoveStateBase aStateBase)
        {
            // A null state makes NextState throw; the constructor does not check it.
            this.StateBase = aStateBase;
        }

        /// <summary>
        /// Gets or sets the state base.
        /// </summary>
        /// <value>
        /// The state base.
        /// </value>
        public MoveStateBase StateBase { get; set; }

        /// <summary>
        /// Nexts the state.
        /// </summary>
        /// <returns>The new state.</returns>
        public MoveStateBase NextState()
        {
            // Handle swaps StateBase on this object, so the return reads the new state.
            this.StateBase.Handle(this);
            return this.StateBase;
        }

        /// <summary>
        /// Sets the state to move at end.
        /// </summary>
        /// <returns>The new state.</returns>
        public MoveStateBase SetToMoveAtEnd()
        {
            // Forces the end state from any state; running never leaves otherwise.
            StateBase = new MoveAtEnd();
            return StateBase;
        }
    }
}
