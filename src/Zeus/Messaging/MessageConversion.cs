using FlatBuffers;

namespace Zeus.Messaging
{
    /// <summary>
    /// Converts between the simulation's values and their wire form. The GridVector struct is
    /// written inline, so Convert must be called inside the open table, right before its Add call.
    /// </summary>
    public static class MessageConversion
    {
        public static Offset<GridVector> Convert(FlatBufferBuilder builder, Zeus.Simulation.GridVector vector)
        {
            return GridVector.CreateGridVector(builder, vector.x, vector.y);
        }

        public static Zeus.Simulation.GridVector Convert(GridVector vector)
        {
            return new Zeus.Simulation.GridVector(vector.X, vector.Y);
        }

        /// <summary>
        /// GameOverResult lists the same values as GameOverState, in the same order.
        /// </summary>
        public static GameOverResult Convert(Zeus.Simulation.ZeusSimulation.GameOverState state)
        {
            return (GameOverResult)state;
        }

        public static Zeus.Simulation.ZeusSimulation.GameOverState Convert(GameOverResult result)
        {
            return (Zeus.Simulation.ZeusSimulation.GameOverState)result;
        }
    }
}
