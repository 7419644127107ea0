/*
 * Describes one instruction of the target instruction set: its opcode byte, a text pattern made of
 * a mnemonic and up to two comma-separated operands, and up to three optional notes. The
 * constructor splits the pattern with CommandParse and sorts each operand with GetParamType.
 * GetParamType treats a token as a register if AssembleSystem.Instance lists it, as an address if
 * it is $D, and as a value if it is $N or $M. From those types the constructor adds up the encoded
 * length. IsSameCommand later matches source statements against the same split pattern, so any
 * operand check loads the AssembleSystem configuration first.
 */
using System;

namespace QuaviVio.SystemInfomation
{
    public class AsmInstruction
    {
        /// <summary>
        /// Opcode byte, parsed from hexadecimal text by CreateFromString.
        /// </summary>
        protected byte _Code;
        protected string _Name;
        protected string _Note;
        protected string _NotePara1;
        protected string _NotePara2;

        /// <summary>
        /// Pieces of _Name as split by CommandParse; a piece stays null when the pattern has fewer
        /// operands.
        /// </summary>
        protected string _strCommand;
        protected string _strParam1;
        protected string _strParam2;

        /// <summary>
        /// Encoded size: one opcode byte, plus AddrLen for an address operand or ValueLen for a
        /// value operand. Register operands add nothing.
        /// </summary>
        protected ushort _CodeLen;

        public AsmInstruction(byte code,string name,string note,string notepara1,string notepara2)
        {
            _Code = code;
            // The name must not be null, while each note may be null and is stored as null.
            _Name = name.Trim();
            _Note = note == null ? null : note.Trim();
            _NotePara1 = notepara1 == null ? null : notepara1.Trim();
            _NotePara2 = notepara2 == null ? null : notepara2.Trim();

            string[] strCmd = CommandParse(_Name);
            if (strCmd != null)
            {
                if (strCmd.Length > 0)
                {
                    _strCommand = strCmd[0];
                }
                if (strCmd.Length > 1)
                {
                    _strParam1 = strCmd[1];
                }
                if (strCmd.Length > 2)
                {
                    _strParam2 = strCmd[2];
                }
            }
            // Example: with register A, ValueLen 2 and AddrLen 2, the pattern "MOV A,$N" gives 1 +
            // 0 + 2 = 3, and "JUMP $D" gives 1 + 2 = 3.
            _CodeLen = 1;
            if (GetParamType(_strParam1) == ParamType.Value)
            {
                _CodeLen += AssembleSystem.Instance.ValueLen;
            }
            else if (GetParamType(_strParam1) == ParamType.Address)
            {
                _CodeLen += AssembleSystem.Instance.AddrLen;
            }
            if (GetParamType(_strParam2) == ParamType.Value)
            {
                _CodeLen += AssembleSystem.Instance.ValueLen;
            }
            else if (GetParamType(_strParam2) == ParamType.Address)
            {
                _CodeLen += AssembleSystem.Instance.AddrLen;
            }
        }

        /// <summary>
        /// Nothing also covers any token that is neither a listed register nor one of the
        /// placeholders, such as a literal number.
        /// </summary>
        public enum ParamType
        {
            Nothing = 0,
            Register=1,
            Value=2,
            Address=3,
        }
        public ParamType Param1Type
        {
            get
            {
                return GetParamType(_strParam1);
            }
        }
        public ParamType Param2Type
        {
            get
            {
                return GetParamType(_strParam2);
            }
        }

        /// <summary>
        /// Takes the semicolon-split fields of one configuration line: hex opcode, pattern, then up
        /// to three notes. Fewer than two fields gives null. Spaces, quotes and NUL characters are
        /// trimmed from both ends of each text field. Convert.ToByte with base 16 throws on text
        /// that is not hex or is larger than FF.
        /// </summary>
        public static AsmInstruction CreateFromString(string[] strLine)
        {
            if (strLine == null || strLine.Length < 2) return null;
            byte BCode = Convert.ToByte(strLine[0], 16);
            string strName = strLine[1].Trim(new char[]{' ','"','\'','\0'});
            string strNote = null;
            string strNotePara1 = null;
            string strNotePara2 = null;
            if (strLine.Length > 2) strNote=strLine[2].Trim(new char[]{' ','"','\'','\0'});
            if (strLine.Length > 3) strNotePara1=strLine[3].Trim(new char[]{' ','"','\'','\0'});
            if (strLine.Length > 4) strNotePara2=strLine[4].Trim(new char[]{' ','"','\'','\0'});
            return new AsmInstruction(BCode, strName, strNote, strNotePara1, strNotePara2);
        }

        public ushort CodeLen
        {
            get
            {
                return _CodeLen;
            }
        }

        public byte[] GetCode(ushort[] param)
        {
            return null;
        }

        public byte CommandCode
        {
            get
            {
                return _Code;
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
        }

        public string CommandString
        {
            get
            {
                return _strCommand;
            }
        }

        /// <summary>
        /// A register operand returns its own pattern text. A value operand prints the argument as
        /// a decimal UInt16, so 300 gives "300". Address and absent operands give an empty string.
        /// </summary>
        public string Param1String(object value)
        {
            if (GetParamType(_strParam1) == ParamType.Register)
                return _strParam1;
            else if (GetParamType(_strParam1) == ParamType.Value)
            {
                return Convert.ToUInt16(value).ToString();
            }
            return "";
        }
        public string Param2String(ushort value)
        {
            if (GetParamType(_strParam2) == ParamType.Register)
                return _strParam2;
            else if(GetParamType(_strParam2) == ParamType.Value)
            {
                return value.ToString();
            }
            return "";
        }

        //判断是否为同一指令（指令结构相同）
        public bool IsSameCommand(string cmd)
        {
            // The mnemonic is compared case-insensitively. A register slot in the pattern needs
            // the same register text with the same case. A slot that is not a register accepts any
            // token that is not a register, including a missing one. So "MOV A,$N" matches "mov
            // A,5" and "MOV A", but not "MOV B,5" or "MOV A,B" when B is a register.
            string strCmd = null;
            string strParam1 = null;
            string strParam2 = null;
            string[] strCmds = CommandParse(cmd);
            if (strCmds != null)
            {
                if (strCmds.Length > 0)
                {
                    strCmd = strCmds[0];
                }
                if (strCmds.Length > 1)
                {
                    strParam1 = strCmds[1];
                }
                if (strCmds.Length > 2)
                {
                    strParam2 = strCmds[2];
                }
            }
            else
                return false;
            if (strCmd.ToLower() != _strCommand.ToLower())
            {
                return false;
            }
            else if ((GetParamType(_strParam1) == ParamType.Register && _strParam1 != strParam1)
                || (GetParamType(_strParam1) != ParamType.Register && GetParamType(strParam1)==ParamType.Register))
            {
                return false;
            }
            else if ((GetParamType(_strParam2) == ParamType.Register && _strParam2 != strParam2)
                || (GetParamType(_strParam2) != ParamType.Register && GetParamType(strParam2) == ParamType.Register))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 解析命令字符串
        /// </summary>
        public static string[] CommandParse(string sCmd)
        {
            // Splits at the first space only. The rest is split on commas, and only the first two
            // pieces are kept, trimmed. Example: "ADD A, $N" gives ["ADD","A","$N"], and "NOP"
            // gives ["NOP"]. The array length counts only the non-empty operand pieces, so it is 1
            // to 3.
            string strCmd = null;
            string strParam1 = null;
            string strParam2 = null;
            sCmd = sCmd.Trim();
            // Only a space separates the mnemonic; a tab does not, so "NOP\tA" is treated as a
            // single mnemonic.
            if (sCmd.Contains(" "))
            {
                int iblank = sCmd.IndexOf(' ');
                strCmd = sCmd.Substring(0, iblank);
                if (sCmd.Length > iblank + 1)
                {
                    string strParams = sCmd.Substring(iblank + 1);
                    string[] strSeps = strParams.Split(',');
                    if (strSeps != null)
                    {
                        if (strSeps.Length >= 1)
                        {
                            strParam1 = strSeps[0].Trim();
                        }
                        if (strSeps.Length >= 2)
                        {
                            strParam2 = strSeps[1].Trim();
                        }
                    }
                }
            }
            else
            {
                strCmd = sCmd.Trim();
            }
            int len = 1;
            if (strParam1 != null && strParam1.Length > 0) len++;
            if (strParam2 != null && strParam2.Length > 0) len++;
            string[] strs = new string[len];
            strs[0] = strCmd;
            if (len > 1) strs[1] = strParam1;
            if (len > 2) strs[2] = strParam2;
            return strs;
        }

        public static ParamType GetParamType(string strParam)
        {
            if (strParam == null) return ParamType.Nothing;
            // Placeholder matching is case-insensitive, so "$n" counts as a value. The register
            // test is checked first.
            string strParamUp = strParam.Trim().ToUpper();
            if (AssembleSystem.Instance.IsRegister(strParam))
                return ParamType.Register;
            else if (strParamUp == "$D")
                return ParamType.Address;
            else if (strParamUp == "$N" || strParamUp == "$M")
                return ParamType.Value;
            else
                return ParamType.Nothing;
        }
    }
}
