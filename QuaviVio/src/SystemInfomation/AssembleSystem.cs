/*
 * Loads the assembler's target description from a configuration file once, then serves it through
 * a lazily created singleton. Each line that is not a comment is split on semicolons. A keyword in
 * the first field sets the register list or a numeric limit, and any other line becomes an
 * AsmInstruction unless its opcode byte is already taken. Other code reads its settings here:
 * GetParamType calls IsRegister, AsmInstruction reads AddrLen and ValueLen, and GetInsInfo finds
 * the loaded instruction that matches a source statement. A setting whose keyword never appears
 * stays 0.
 */
using System;
using System.Collections.Generic;
using System.IO;
using DorveNia;

namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// Singleton that holds the instruction set and target limits read from Config\asmcode.cfg
    /// under the install path.
    /// </summary>
    public class AssembleSystem
    {
        /// <summary>
        /// Operand sizes from ADDRLEN and VALUELEN, added to an instruction's one-byte opcode when
        /// its CodeLen is computed.
        /// </summary>
        protected ushort _addressLength;
        protected ushort _valueLength;
        protected ushort _CodeSpace; // 代码段的空间
        protected ushort _CodeStart; // 代码段的起始位置

        protected ushort _DownGroupLen; // 下载组的长度
        protected ushort _DownDelay; // 发送delay时间

        /// <summary>
        /// Upper-cased register names taken from the first REGISTER line only; later REGISTER lines
        /// are ignored.
        /// </summary>
        protected string[] _registers;
        protected List<AsmInstruction> _AsmCommands;
        protected static AssembleSystem _instance;

        protected AssembleSystem()
        {
            _AsmCommands = new List<AsmInstruction>();
        }

        protected void init()
        {
            if (!File.Exists(CommonFunctions.InstallPath + "Config\\asmcode.cfg"))
            {
                throw new Exception("System load failed");
            }
            // The reader is closed when end of file is reached or a line throws.
            string strLine = null;
            using (TextReader reader = new StreamReader(CommonFunctions.InstallPath + "Config\\asmcode.cfg"))
            while (true)
            {
                strLine = reader.ReadLine();
                // End of file ends init.
                if (strLine == null) return;
                strLine = strLine.Trim();
                // Blank lines and lines starting with ";", "#" or "'" are skipped.
                if (strLine.Length == 0 || strLine.Substring(0, 1) == ";"
                    || strLine.Substring(0, 1) == "#" || strLine.Substring(0, 1) == "'")
                {
                    continue;
                }
                string[] strDataElement = strLine.Split(';');
                // Split never returns null, so this skips only lines that contain no semicolon.
                if (strDataElement == null || strDataElement.Length < 2)
                {
                    continue;
                }

                // Keywords are compared case-insensitively but without trimming, so the keyword
                // field must not carry spaces.
                if (strDataElement[0].ToUpper() == "REGISTER")
                {
                    // register的处理
                    if (_registers == null)
                    {
                        // Example: "REGISTER;a; b" gives ["A","B"].
                        _registers = new string[strDataElement.Length - 1];
                        for (int i = 0; i < _registers.Length; i++)
                        {
                            _registers[i] = strDataElement[i + 1].Trim().ToUpper();
                        }
                    }
                }
                else if (strDataElement[0].ToUpper() == "ADDRLEN")
                {
                    // Values are read as decimal. Text that is not a number, or is over 65535,
                    // throws, and the exception escapes init.
                    _addressLength = Convert.ToUInt16(strDataElement[1]);
                }
                else if (strDataElement[0].ToUpper() == "PROGSTART")
                {
                    _CodeStart = Convert.ToUInt16(strDataElement[1]);
                }
                else if (strDataElement[0].ToUpper() == "VALUELEN")
                {
                    _valueLength = Convert.ToUInt16(strDataElement[1]);
                }
                else if (strDataElement[0].ToUpper() == "PROGLENLIMIT")
                {
                    _CodeSpace = Convert.ToUInt16(strDataElement[1]);
                }
                else if (strDataElement[0].ToUpper() == "DOWNGROUP")
                {
                    _DownGroupLen = Convert.ToUInt16(strDataElement[1]);
                }
                else if (strDataElement[0].ToUpper() == "DOWNDELAY")
                {
                    _DownDelay = Convert.ToUInt16(strDataElement[1]);
                }
                else
                {
                    // Each instruction constructor calls back into Instance, which is already
                    // assigned during init. So REGISTER, ADDRLEN and VALUELEN must come before any
                    // instruction line. Otherwise IsRegister loops over a null array and throws,
                    // or operand lengths of 0 go into CodeLen.
                    AsmInstruction ai=AsmInstruction.CreateFromString(strDataElement);
                    // For a repeated opcode byte, the first line in the file wins.
                    if (ai != null && !Contains(ai))
                    {
                        _AsmCommands.Add(ai);
                    }
                }
            }
        }
        public bool Contains(AsmInstruction asmins)
        {
            if (asmins == null)
            {
                return false;
            }
            // Instructions count as equal by opcode byte alone, not by pattern.
            return Contains(asmins.CommandCode);
        }
        public bool Contains(byte cmd)
        {
            foreach (AsmInstruction asmins in _AsmCommands)
            {
                if (asmins.CommandCode == cmd) return true;
            }
            return false;
        }

        public bool IsRegister(string strParam)
        {
            // The comparison trims whitespace and ignores case on both sides.
            foreach (string strReg in _registers)
            {
                if (strParam.Trim().ToUpper() == strReg.Trim().ToUpper())
                {
                    return true;
                }
            }
            return false;
        }
        public ushort AddrLen
        {
            get
            {
                return _addressLength;
            }
        }

        public ushort MaxCodeLength
        {
            get
            {
                return _CodeSpace;
            }
        }
        public ushort ValueLen
        {
            get
            {
                return _valueLength;
            }
        }

        public ushort ProgramStartAddr
        {
            get
            {
                return _CodeStart;
            }
        }

        public ushort DownloadGroupLength
        {
            get
            {
                return _DownGroupLen;
            }
        }

        public ushort DownloadDelay
        {
            get
            {
                return _DownDelay;
            }
        }

        public static AssembleSystem Instance
        {
            get
            {
                // Created lazily without locking, so it isn't guarded against concurrent first
                // access. init runs on first use and throws if the config file is missing; an
                // instance whose init threw is dropped, so the next access reads the file again.
                if (_instance == null)
                {
                    // The field is assigned before init runs, so calls made during init reach this
                    // same object.
                    _instance = new AssembleSystem();
                    try
                    {
                        _instance.init();
                    }
                    catch
                    {
                        _instance = null;
                        throw;
                    }
                }
                return _instance;
            }
        }

        public AsmInstruction GetInsInfo(string cmd)
        {
            // Scans in file order and returns the first match, or null if none matches. Patterns
            // that share a mnemonic are told apart only by their register operands.
            foreach (AsmInstruction asmins in _AsmCommands)
            {
                if (asmins.IsSameCommand(cmd)) return asmins;
            }
            return null;
        }

    }
}
