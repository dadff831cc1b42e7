namespace Valdano.DradaRio.BendMotionController.MotionStateMachine
{
    /// <summary>
    /// Class that defines the move state base.
    /// </summary>
    public abstract class MoveStateBase
    {
        #region Public Methods and Operators

        /// <summary>
        /// Handles the specified move state.
        /// </summary>
        /// <param name="moveState">State of the move.</param>
        public abstract void Handle(MoveState moveState);

        #endregion
    }
}
