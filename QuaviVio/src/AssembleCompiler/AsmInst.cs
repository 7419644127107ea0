using QuaviVio.SystemInfomation;

namespace QuaviVio.AssembleCompiler
{
    /// <summary>
    /// One line of assembly source at its address.
    /// </summary>
    public class AsmInst
    {
        protected ushort _address;
        protected string _lineSign;
        protected AsmInstructionObject _inst;

        /// <summary>
        /// Tabs count as spaces, as in the listing the compiler writes. InstObj stays null when
        /// the text is empty or matches no instruction of the robot.
        /// </summary>
        public AsmInst(ushort address, string lineSign, string text)
        {
            _address = address;
            _lineSign = lineSign;
            text = text.Replace('\t', ' ').Trim();
            if (text.Length == 0)
                return;
            try
            {
                _inst = new AsmInstructionObject(text);
            }
            catch
            {
                _inst = null;
            }
        }

        public AsmInstructionObject InstObj
        {
            get { return _inst; }
        }

        public ushort Address
        {
            get { return _address; }
        }

        public ushort NextAddress
        {
            get { return (ushort)(_address + (_inst == null ? 0 : _inst.CodeLen)); }
        }

        public string LineSign
        {
            get { return _lineSign; }
        }

        public byte[] Binary
        {
            get { return _inst.ToBytes(); }
        }
    }
}
