namespace QuaviVio
{
    /// <summary>
    /// A view of a program, as the canvas is.
    /// </summary>
    public class ProgramView
    {
        protected Program _program;

        public ProgramView(Program program)
        {
            _program = program;
        }

        public Program ProgramInstance
        {
            get { return _program; }
        }
    }
}
