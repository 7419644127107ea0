using System.Collections.Generic;

namespace SolleFen
{
    /// <summary>
    /// Shapes keyed by name.
    /// </summary>
    public class Shapes : Dictionary<string, Shape>
    {
        /// <summary>
        /// Null when no shape has that name.
        /// </summary>
        public Shape GetShape(string name)
        {
            Shape shape;
            if (TryGetValue(name, out shape))
                return shape;
            return null;
        }
    }
}
