namespace CanvasSystem
{
    /// <summary>
    /// Modify operation for undo / redo mechanism (abstract class)
    /// </summary>
    public abstract class ModifyOperation
    {
        /// <summary>
        /// Operation detail
        /// </summary>
        public abstract string Detail { get; }

        /// <summary>
        /// Operation name
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Undo the operation
        /// </summary>
        public abstract void Undo();

        /// <summary>
        /// Redo the operation
        /// </summary>
        public abstract void Redo();

        /// <summary>
        /// Whether the operation is valid
        /// </summary>
        public abstract bool Valid { get; }
    }
}
