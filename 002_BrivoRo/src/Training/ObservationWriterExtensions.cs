/*
 * Copies a three-dimensional float array into an ObservationWriter element by element through its
 * three-index indexer. The first dimension is the outermost loop and the channel is the innermost.
 */
using BrivoRo.MicroMLAgents.Sensors;

namespace Training
{
    public static class ObservationWriterExtensions
    {
        
        public static void Write3DArray(this ObservationWriter observationWriter, float[,,] whdObservation)
        {
            var myLengthWidth = whdObservation.GetLength(0);
            var myLengthHeight = whdObservation.GetLength(1);
            var myLengthChannel = whdObservation.GetLength(2);

            for (var xOffset = 0; xOffset < myLengthWidth; xOffset++)
            {
                for (var cOffset = 0; cOffset < myLengthHeight; cOffset++)
                {
                    for (var chOffset = 0; chOffset < myLengthChannel; chOffset++)
                    {
                        // Indices pass through unchanged, so the writer's own [x, y, channel]
                        // indexing decides where each value ends up.
                        observationWriter[xOffset,cOffset,chOffset] = whdObservation[xOffset, cOffset, chOffset];
                    }
                }
            }
        }
    }
}
