using System;
using Valdano.DradaRio.AppFW.ViewManagement;
using Valdano.DradaRio.BendProcessDataModel;
using Valdano.DradaRio.ProcessDataModel;
using Valdano.DradaRio.ValdanoTechnologyInfra.ProcessDataModel;

namespace Valdano.DradaRio.BendMotionController
{
    /// <summary>
    /// This contains the list of actions for rotate command.
    /// </summary>
    public class TcBendRotateTaskGeneratorFactory : TiRotateTaskGeneratorFactory
    {
        /// <summary>
        /// Create the rotate command generator
        /// </summary>
        /// <param name="selectedObject">The selected object based on which the command generator object will be created</param>
        /// <returns>The created command generator object</returns>
        public TiRotateTaskGenerator CreateRotateTaskGenerator(TcPDMObject selectedObject)
        {
            TiRotateTaskGenerator rotateTaskGenerator = null;
            // Exact runtime type comparison, not an is-check, so subclasses of these types get no
            // generator.
            if (selectedObject.GetType().Equals(typeof(TcToolAssembly)))
            {
                rotateTaskGenerator = new TcToolAssemblyRotateTaskGenerator();
           }
           else if (selectedObject.GetType().Equals(typeof(TcPart))
               || selectedObject.GetType().Equals(typeof(TcPartialBendState)))
           {
                // Parts and partial bend states share the same rotate generator.
                rotateTaskGenerator = new TcPartRotateTaskGenerator();
            }

           // Null when the selected object is any other type; callers must check.
           return rotateTaskGenerator;
        }

    }
}
