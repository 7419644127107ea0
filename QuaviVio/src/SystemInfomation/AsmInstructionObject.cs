/*
 * Models one assembly instruction: it is built either from an AsmInstruction or by parsing a
 * source line through AssembleSystem.Instance, and it holds up to two operand keys, each operand's
 * display form and its 16-bit numeric value. Literal operands are converted while the object is
 * being constructed. Keys containing "$" stay unresolved until SetValue fills them, either with a
 * number or with another instruction's line number and address. Target objects therefore need
 * their Address and line number set before SetValue links to them. ToBytes then writes the opcode
 * followed by the operand bytes, and ToString formats the instruction as a listing line.
 */
using System;
using System.Collections.Generic;

namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// 该类用于实现机器语言的指令对象
    /// </summary>
    public class AsmInstructionObject
    {
        /// <summary>
        /// 程序装入时的地址计数器的值
        /// </summary>
        protected ushort _address;
        /// <summary>
        ///  指令的第一个参数 可以是程序的键或者指令操作数
        /// </summary>
        protected object _param1;
        /// <summary>
        /// 指令的第二个参数 可以是程序的键或者指令操作数
        /// </summary>
        protected object _param2;
        /// <summary>
        /// 第一个操作数
        /// </summary>
        protected ushort _p1Value;
        /// <summary>
        /// 第二个操作数
        /// </summary>
        protected ushort _p2Value;
        /// <summary>
        /// 第一个键
        /// </summary>
        protected string _key1;
        /// <summary>
        /// 第二个键
        /// </summary>
        protected string _key2;
        /// <summary>
        /// 指令信息
        /// </summary>
        private AsmInstruction _info;
        /// <summary>
        /// Label text for this line. ToString prints it, and SetValue copies it into the display
        /// operand of instructions that reference this one.
        /// </summary>
        protected string _strLineNo;
        protected string _strIntro;
        /// <summary>
        /// Raw source text, kept only by the string constructor.
        /// </summary>
        protected string _initstring;

        /// <summary>
        /// 构造函数
        /// </summary>
        protected AsmInstructionObject()
        {

        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AsmInstructionObject(AsmInstruction info)
        {
            // A null info throws, so objects built here always carry _info. The protected
            // constructor leaves it null, and ToString checks for that case.
            if (info == null)
                throw new Exception("Robot load failed");
            _info = info;
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        public AsmInstructionObject(string asmInsInfo)
        {
            this._initstring = asmInsInfo;
            //按照机器语言的格式进行解析。
            AsmInstruction info = AssembleSystem.Instance.GetInsInfo(asmInsInfo);
            if (info != null)
            {
                _info = info;
            }
            else
            {
                throw new Exception("Robot load failed");
            }
            // Operands are read from indexes 1 and 2. If the result has fewer elements, the
            // matching keys stay null, and so do _param1 and _param2.
            string[] sResults = AsmInstruction.CommandParse(asmInsInfo);
            if (sResults.Length > 1)
            {
                _key1 = sResults[1];
                if (_info.Param1Type == AsmInstruction.ParamType.Register)
                {
                    _param1 = _key1;
                }
                // Keys containing "$" are placeholders. Unless the operand is a register, they
                // leave _param1 null and _p1Value at 0 until SetValue resolves them.
                if (!_key1.Contains("$"))
                {
                    _param1 = _key1;
                    if (_info.Param1Type == AsmInstruction.ParamType.Value)
                    {
                        try
                        {
                            if (_key1.Contains("#"))
                            {
                                // Trim strips only leading and trailing spaces, '#', 'H' and 'h'.
                                // For example, "#1AH" becomes "1A", which base-16 parsing turns
                                // into 26. Text without '#' is parsed as decimal, so "1AH" fails
                                // there. Any parse error, or a value above 65535, is rethrown as
                                // "Invalid value".
                                string strP1 = _key1.Trim(new char[4] { ' ', '#', 'H', 'h' });
                                _p1Value = Convert.ToUInt16(strP1, 16);
                            }
                            else
                                _p1Value = Convert.ToUInt16(_key1);
                        }
                        catch
                        { throw new Exception("Invalid value " + _key1); }
                    }

                }
            }
            // The second operand goes through the same placeholder, register and literal rules as
            // the first.
            if (sResults.Length > 2)
            {
                _key2 = sResults[2];
                if (_info.Param2Type == AsmInstruction.ParamType.Register)
                {
                    _param2 = _key2;
                }
                if (!_key2.Contains("$"))
                {
                    _param2 = _key2;
                    if (_info.Param2Type == AsmInstruction.ParamType.Value)
                    {
                        try
                        {
                            if (_key2.Contains("#"))
                            {
                                string strP2 = _key2.Trim(new char[4] { ' ', '#', 'H', 'h' });
                                _p2Value = Convert.ToUInt16(strP2, 16);
                            }
                            else
                                _p2Value = Convert.ToUInt16(_key2);
                        }
                        catch
                        { throw new Exception("Invalid value " + _key2); }
                    }

                }
            }
        }

        /// <summary>
        /// 用于设置行号
        /// </summary>
        public virtual void SetLineNumber(string LineNumber)
        {
            _strLineNo = LineNumber;
        }

        /// <summary>
        /// 获取代码行的行号
        /// </summary>
        public virtual string GetLineNumber()
        {
            return _strLineNo;
        }

        /// <summary>
        /// Location counter assigned at load time. SetValue reads another object's _address as an
        /// operand value, so this must be set before any instruction referring to this one is
        /// resolved.
        /// </summary>
        public virtual ushort Address
        {
            get
            {
                return _address;
            }
            set
            {
                _address = value;
            }
        }

        /// <summary>
        /// 用于取得从装入程序计数器的值开始的所有指令对象
        /// </summary>
        public virtual AsmInstructionObject[] GetObjects()
        {
            // A single instruction returns only itself. The member is virtual, so an override can
            // return several objects.
            return new AsmInstructionObject[1] { this };
        }

        /// <summary>
        /// 指令的参数1
        /// </summary>
        public object Param1
        {
            get
            {
                return _param1;
            }
            set
            {
                // The setter changes only the numeric value, not the display value _param1. The
                // value must be a boxed ushort, or the unboxing cast throws InvalidCastException.
                _p1Value = (ushort)value;
            }
        }

        /// <summary>
        /// 指令的参数2
        /// </summary>
        public object Param2
        {
            get
            {
                return _param2;
            }
            set
            {
                _p2Value = (ushort)value;
            }
        }

        /// <summary>
        /// 指令的长度
        /// </summary>
        public virtual ushort CodeLen
        {
            get
            {
                return _info.CodeLen;
            }
        }
        /// <summary>
        /// 获取指令对象的数据
        /// </summary>
        public AsmInstruction InstInfo
        {
            get { return _info; }
        }
        /// <summary>
        /// 计算出键中的数字
        /// </summary>
        protected int GetIdxFromOutputKey(string key)
        {
            // Example: "$O1+2" splits into "$O1" and "2". The part containing "$O" is skipped and
            // the rest is summed, giving 2. A key without '+' returns 0.
            int idx = 0;
            if (key.Contains("+"))
            {
                string[] spl = key.Split('+');
                foreach (string iStr in spl)
                {
                    if (iStr.Contains("$O"))
                        continue;
                    idx += Convert.ToInt32(iStr);
                }
            }
            return idx;
        }

        /// <summary>
        /// 替换指令键对应的数据
        /// </summary>
        /// <param name="key">键值</param>
        /// <param name="Value">实际数据</param>
        public virtual void SetValue(string key, object Value)
        {
            //替换输出
            if (key.Contains("$O") || key.Contains("$S"))
            {
                // Output and segment keys point the operand at another instruction. Its line
                // number becomes the display text and its _address becomes the numeric value. The
                // match uses Contains, so the key "$O1" also matches "$O1+2". Only an
                // AssemblePiece, indexed by the offset in the key, or an AsmInstructionObject has
                // any effect. Any other Value is ignored.
                if (_key1 != null &&
                    _key1.Contains(key) &&
                    (Value is AssemblePiece || Value is AsmInstructionObject))
                {
                    //计算出下标
                    int idx = GetIdxFromOutputKey(_key1);
                    AsmInstructionObject obj = null;
                    if (Value is AssemblePiece)
                        obj = (Value as AssemblePiece)[idx];
                    else
                        obj = Value as AsmInstructionObject;
                    if (obj != null)
                    {
                        _param1 = obj.GetLineNumber();
                        _p1Value = obj._address;
                    }
                }
                if (_key2 != null &&
                    _key2.Contains(key) &&
                    (Value is AssemblePiece || Value is AsmInstructionObject))
                {
                    //计算出下标
                    int idx = GetIdxFromOutputKey(_key2);
                    AsmInstructionObject obj = null;
                    if (Value is AssemblePiece)
                        obj = (Value as AssemblePiece)[idx];
                    else
                        obj = Value as AsmInstructionObject;
                    if (obj != null)
                    {
                        _param2 = obj.GetLineNumber();
                        _p2Value = obj._address;
                    }
                }
            }
            else //替换带标识符的
            {
                // On an exact match, Value replaces the whole operand. It must convert to a number
                // from 0 to 65535, or Convert.ToUInt16 throws.
                if (_key1 == key || _key2 == key)
                {
                    if (_key1 == key)
                    {
                        _param1 = Value;
                        _p1Value = Convert.ToUInt16(_param1);
                    }
                    if (_key2 == key)
                    {
                        _param2 = Value;
                        _p2Value = Convert.ToUInt16(_param2);
                    }
                }
                else
                {
                    string strKey;
                    // On a partial match, Value is substituted as text. For example, _key1 "$A+3"
                    // with key "$A" and Value 5 becomes "5+3", and Calc turns that into "8", so
                    // _p1Value is 8. Without '+', the substituted text must parse as a number by
                    // itself.
                    if (_key1 != null && _key1.Contains(key))
                    {
                        strKey = _key1;
                        strKey = strKey.Replace(key, Value.ToString());
                        // With '+' the substituted expression is summed. Without it, the
                        // substituted text is the value.
                        if (_key1.Contains("+"))
                        {
                            _param1 = Calc(strKey);
                        }
                        else
                            _param1 = strKey;
                        _p1Value = Convert.ToUInt16(_param1);
                    }
                    // The second key goes through the same substitution, so one call can resolve
                    // both operands if both contain the key.
                    if (_key2 != null && _key2.Contains(key))
                    {
                        strKey = _key2;
                        strKey = strKey.Replace(key, Value.ToString());
                        if (_key2.Contains("+"))
                        {
                            _param2 = Calc(strKey);
                        }
                        else
                            _param2 = strKey;
                        _p2Value = Convert.ToUInt16(_param2);
                    }
                }
            }
        }
        /// <summary>
        /// 用于计算有加法的表达式
        /// </summary>
        public string Calc(string expression)
        {
            // Each '+'-separated part must be decimal text that fits a UInt16, and the total is
            // kept in a ushort. An empty part, such as in "5+", makes Convert.ToUInt16 throw.
            string[] strValue = expression.Split('+');
            ushort newValue = 0;
            foreach (string v in strValue)
            {
                newValue += Convert.ToUInt16(v);
            }
            return newValue.ToString();
        }
        /// <summary>
        /// 返回字符串的描述方式
        /// </summary>
        public override string ToString()
        {
            if (_info == null)
                return "";
            else
            {
                string instString = "";
                // A label shorter than 8 characters gets a tab after its colon so the columns line
                // up. A longer label gets only the colon. With no label, a tab takes its place.
                if (_strLineNo != null && _strLineNo.Length > 0)
                {
                    if (_strLineNo.Length < 8)
                        instString = _strLineNo + ":\t";
                    else
                        instString = _strLineNo + ":";
                }
                else
                    instString += "\t";

                instString += "\t";
                if (_info != null)
                    instString += _info.CommandString;
                instString += "\t";
                // The comma appears only when both operands are present, giving output such as
                // "A,B".
                if (_param1 != null)
                {
                    instString += _param1.ToString();
                    if (_param2 != null)
                    {
                        instString += ",";
                    }
                }
                instString += "\t";
                if (_param2 != null)
                    instString += _param2.ToString();
                return instString;
            }
        }
        /// <summary>
        /// 用于将该对象转换成机器代码
        /// </summary>
        public virtual byte[] ToBytes()
        {
            // The buffer length comes from the instruction info's CodeLen. The opcode goes in byte
            // 0 and the operands follow it. Register operands write no bytes.
            byte[] array = new byte[_info.CodeLen];
            array[0] = _info.CommandCode;

            // idx tracks the next free byte. The first operand always starts at 1, and the second
            // is placed right after whatever the first one wrote.
            int idx = 1;
            AssembleSystem robot = AssembleSystem.Instance;

            byte[] newArr = null;
            if (_info.Param1Type == AsmInstruction.ParamType.Value)
            {
                // Operand width depends on its type: value operands use robot.ValueLen bytes and
                // address operands use robot.AddrLen bytes.
                newArr = GetValueBytes(_p1Value, robot.ValueLen);
            }
            else if (_info.Param1Type == AsmInstruction.ParamType.Address)
            {
                newArr = GetValueBytes(_p1Value, robot.AddrLen);
            }
            if (newArr != null)
            {
                newArr.CopyTo(array, 1);
                idx += newArr.Length;
            }
            newArr = null;
            if (_info.Param2Type == AsmInstruction.ParamType.Value)
            {
                newArr = GetValueBytes(_p2Value, robot.ValueLen);
            }
            else if (_info.Param2Type == AsmInstruction.ParamType.Address)
            {
                newArr = GetValueBytes(_p2Value, robot.AddrLen);
            }
            if (newArr != null)
            {
                newArr.CopyTo(array, idx);
                idx += newArr.Length;
            }
            return array;
        }
        /// <summary>
        /// 用于将一个整数转换为机器码中的整数，可以是1/2个字节
        /// </summary>
        protected byte[] GetValueBytes(ushort Value, ushort ValueLen)
        {
            // Only 1 or 2 bytes are allowed. Any other length from AssembleSystem throws.
            if (ValueLen != 1 && ValueLen != 2)
            {
                throw new Exception("Invalid value format. Only accept 1 or 2 bytes");
            }
            if (ValueLen == 1)
            {
                byte[] fArr = new byte[1];
                // With one byte, only the low 8 bits are kept, so 300 becomes 44.
                fArr[0] = (byte)Value;
                return fArr;
            }
            else
            {
                byte[] fArr = new byte[2];
                // Two bytes are written low byte first. For example, 0x1234 becomes 0x34 followed
                // by 0x12.
                fArr[0] = (byte)(Value % 256);
                fArr[1] = (byte)(Value / 256);
                return fArr;
            }
        }
    }
}
