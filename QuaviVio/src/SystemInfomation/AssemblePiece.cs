/*
 * Groups the assembler statements produced for one Instruction into a unit that can be sized,
 * placed at an address, filled with values and written out as text or bytes. Create splits a
 * semicolon-separated template into statement objects, using the switch variant for segments that
 * start with $SWITCH. It also prepares two trailing jumps, one to $O2 and one to $O1. The
 * NeedJJump and NeedJNext flags decide which trailing jump, if any, is appended; NeedJJump wins
 * when both are set. ProgSpace, SetAddress, ToString and ToBytes all make that same choice, so
 * they agree only while the flags stay unchanged between calls.
 */
using System;
using System.Collections.Generic;

namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// 将一个Instruction所对应的指令打包成一个Piece
    /// </summary>
    public class AssemblePiece
    {
        /// <summary>
        /// Source instruction; read only for its class in SetLineName.
        /// </summary>
        protected Instruction _ins;
        protected List<AsmInstructionObject> _asmObjets;
        protected AsmInstructionObject _asmNext;
        protected AsmInstructionObject _asmJump;
        /// <summary>
        /// Backs NeedJNext: append the jump to $O1.
        /// </summary>
        protected bool _bNeedJump2Main = false;
        /// <summary>
        /// Backs NeedJJump: append the jump to $O2. It takes priority over NeedJNext.
        /// </summary>
        protected bool _bNeedJump2Sub = false;

        protected AssemblePiece(Instruction ins)
        {
            _asmObjets = new List<AsmInstructionObject>();
            _ins = ins;
        }

        public static AssemblePiece Create(string strPiece, Instruction ins)
        {
            // Every segment becomes an object, including empty ones produced by doubled or
            // trailing semicolons.
            string[] strObjects = strPiece.Split(';');
            AssemblePiece asmPiece = new AssemblePiece(ins);
            AsmInstructionObject asmObject = null;
            foreach (string strObj in strObjects)
            {
                asmObject = null;
                // The prefix test is case-insensitive. The segment must be longer than the prefix,
                // so a bare "$SWITCH" becomes a plain statement.
                if (strObj.Length > "$SWITCH".Length
                    && strObj.Substring(0, "$SWITCH".Length).ToUpper() == "$SWITCH")
                {
                    asmObject = new AsmSwitchInstructionObject(strObj);
                }
                else
                {
                    asmObject = new AsmInstructionObject(strObj);
                }
                asmPiece._asmObjets.Add(asmObject);
            }
            asmPiece._asmJump = new AsmInstructionObject("JUMP $O2");
            asmPiece._asmNext = new AsmInstructionObject("JUMP $O1");
            return asmPiece;
        }
        public AsmInstructionObject this[int index]
        {
            get
            {
                // An out-of-range index returns null instead of throwing.
                if (index < 0 || index >= _asmObjets.Count) return null;
                return _asmObjets[index];
            }
        }

        public ushort ProgSpace
        {
            get
            {
                // Example: statements of length 3 and 1 with NeedJJump set, and a jump of length
                // 3, give 7. The total is summed in a ushort.
                ushort iLen = 0;
                foreach (AsmInstructionObject obj in _asmObjets)
                {
                    iLen += obj.CodeLen;
                }
                if (NeedJJump)
                {
                    iLen += _asmJump.CodeLen;
                }
                else if (NeedJNext)
                {
                    iLen += _asmNext.CodeLen;
                }
                return iLen;
            }
        }

        public override string ToString()
        {
            // Uses a carriage return as the default separator between statements.
            return ToString('\r');
        }
        public string ToString(char chInsert)
        {
            string strContent = "";
            foreach (AsmInstructionObject obj in _asmObjets)
            {
                // A switch object gets the separator and formats its own lines, so no separator is
                // added here. Every other statement is followed by one, so the text ends with a
                // separator.
                if(obj is AsmSwitchInstructionObject)
                    strContent+=((AsmSwitchInstructionObject)obj).ToString(chInsert);
                else
                    strContent += obj.ToString() + chInsert;
            }
            if (NeedJJump)
            {
                strContent += _asmJump.ToString() + chInsert;
            }
            else if (NeedJNext)
            {
                strContent += _asmNext.ToString() + chInsert;
            }
            return strContent;
        }

        /// <summary>
        /// Bytes come out in the same order that SetAddress assigns addresses.
        /// </summary>
        public byte[] ToBytes()
        {
            List<byte> CodeList = new List<byte>();
            foreach (AsmInstructionObject obj in _asmObjets)
            {
                CodeList.AddRange(obj.ToBytes());
            }
            if (NeedJJump)
            {
                CodeList.AddRange(_asmJump.ToBytes());
            }
            else if (NeedJNext)
            {
                CodeList.AddRange(_asmNext.ToBytes());
            }
            return CodeList.ToArray();
        }

        public bool NeedJNext
        {
            get
            {
                return _bNeedJump2Main;
            }
            set
            {
                _bNeedJump2Main = value;
            }
        }
        public bool NeedJJump
        {
            get
            {
                return _bNeedJump2Sub;
            }
            set
            {
                _bNeedJump2Sub = value;
            }
        }

        /// <summary>
        /// 设置内容中每一句的位置信息
        /// </summary>
        public void SetAddress(ushort addr)
        {
            // Addresses are consecutive. Example: with addr 100 and statement lengths 3 and 2, the
            // statements sit at 100 and 103, and the chosen trailing jump at 105.
            ushort iNextAddress = addr;
            foreach (AsmInstructionObject obj in _asmObjets)
            {
                obj.Address = iNextAddress;
                iNextAddress += obj.CodeLen;
            }
            if (NeedJJump)
            {
                _asmJump.Address = iNextAddress;
            }
            else if (NeedJNext)
            {
                _asmNext.Address = iNextAddress;
            }
        }

        public void SetValue(string key,object value)
        {
            // Every key is passed to every statement. Each trailing jump receives only its own
            // placeholder key.
            if (_asmObjets.Count > 0)
            {
                for (int i = 0; i < _asmObjets.Count; i++)
                {
                    _asmObjets[i].SetValue(key, value);
                }
            }
            if(key=="$O2")
                _asmJump.SetValue(key, value);
            if (key == "$O1")
                _asmNext.SetValue(key, value);
        }
        public void SetLineName(string linename)
        {
            // The label goes on the first statement and the others are cleared. In a LOOPSTART
            // piece with a non-empty label, the second statement gets the label plus "_L".
            // Trailing jumps are never labelled.
            if (_asmObjets.Count <= 0) return;
            _asmObjets[0].SetLineNumber(linename);
            for (int i = 1; i < _asmObjets.Count; i++)
            {
                if (linename != "" && _ins.InstClass == InstructionType.LOOPSTART && i == 1)
                {
                    _asmObjets[i].SetLineNumber(linename + "_L");
                    continue;
                }
                _asmObjets[i].SetLineNumber("");
            }
        }
        public void SetLineNumber(int LineNumber)
        {
            // A negative number clears all labels. Other numbers are zero-padded to four digits
            // after "L": 7 gives "L0007" and 12345 gives "L12345".
            string strLine = LineNumber.ToString();
            if (LineNumber < 0)
            {
                strLine = "";
            }
            if (strLine != "")
            {
                while (strLine.Length < 4)
                {
                    strLine = "0" + strLine;
                }
                strLine = "L" + strLine;
            }
            SetLineName(strLine);
        }
    }
}
