namespace Zeus.Simulation.Collision
{
    /// <summary>
    /// Just an enum to store the shape of a collider
    /// </summary>
    public enum ColliderShapeType
    {
        /// <summary>
        /// The shape a collider uses when collisions are resolved.
        /// </summary>
        Circle,
        Ellipse,
        Rectangle
    }
}
