/*
 * An assembly instruction that stands for several alternative instruction sequences, chosen by a
 * key value. The constructor parses text of the form "$SWITCH|key|value|inst\inst|value|inst..."
 * into a map from value to instruction list. SetValue with the matching key selects a branch, and
 * address layout, code length, bytes, text and line number all use the selected branch's list
 * only. When no branch exists for the current value, it produces no text, no bytes and a length of
 * zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaviVio;

namespace QuaviVio.SystemInfomation
{
    class AsmSwitchInstructionObject : AsmInstructionObject
    {
        /// <summary>
        /// Defaults to 0 until SetValue receives the switch key, so branch 0 is selected at first.
        /// </summary>
        protected int _switchvalue;
        protected string _switchkey;
        protected Dictionary<int, List<AsmInstructionObject>> _switchs;

        public AsmSwitchInstructionObject(string swtichstring)
        {
            // The whole string is uppercased, so the key and every instruction text are uppercase,
            // and the prefix check accepts any case in the input.
            string str = swtichstring.ToUpper().Trim();
            if (str.Length < "$SWITCH".Length || str.Substring(0, "$SWITCH".Length) != "$SWITCH")
            {
                throw (new Exception("Invalid switch format"));
            }
            _switchs = new Dictionary<int, List<AsmInstructionObject>>();

            // For example, "$SWITCH|MODE|0|A|1|B\C" gives key MODE, with value 0 mapped to [A] and
            // value 1 mapped to [B, C].
            string[] strs = str.Split('|');
            // At least the prefix, the key and one value/instruction pair are required.
            if (strs.Length < 4)
            {
                throw (new Exception("Invalid switch format"));
            }
            _switchkey = strs[1];

            for (int i = 2; i < strs.Length; i += 2)
            {
                // A trailing value with no instruction text after it is ignored.
                if (i + 1 >= strs.Length)
                    break;
                int value = Convert.ToInt32(strs[i]);
                // If a value appears twice, the first branch is kept and later ones are skipped.
                if (_switchs.ContainsKey(value))
                    continue;

                // A backslash separates instructions inside one branch, and each part is parsed by
                // the AsmInstructionObject constructor.
                string[] objs = strs[i + 1].Split('\\');
                List<AsmInstructionObject> lst = new List<AsmInstructionObject>();

                foreach (string o in objs)
                {
                    lst.Add(new AsmInstructionObject(o));
                }
                _switchs[value] = lst;
            }
        }

        #region override function

        /// <summary>
        /// Get objects
        /// </summary>
        /// <returns></returns>
        public override AsmInstructionObject[] GetObjects()
        {
            if (_switchs.ContainsKey(_switchvalue))
                return _switchs[_switchvalue].ToArray();
            return null;
        }

        public override ushort Address
        {
            get
            {
                return _address;
            }
            set
            {
                // Places the selected branch's instructions back to back: at 0x100 with lengths 2
                // and 3 they get 0x100 and 0x102. Only the current branch is placed, so after the
                // key value changes, Address has to be set again.
                _address = value;
                AsmInstructionObject[] objs = GetObjects();
                if (objs == null)
                    return;
                ushort address = _address;

                foreach (AsmInstructionObject inst in objs)
                {
                    inst.Address = address;
                    address += inst.CodeLen;
                }
            }
        }

        public override void SetLineNumber(string LineNumber)
        {
            AsmInstructionObject[] objs = GetObjects();
            if (objs != null && objs.Length >= 1)
            {
                // Only the first instruction of the branch carries the line number; the rest get
                // an empty string.
                objs[0].SetLineNumber(LineNumber);
                for (int i = 1; i < objs.Length; i++)
                {
                    objs[i].SetLineNumber("");
                }
            }
        }

        public override string GetLineNumber()
        {
            AsmInstructionObject[] objs = GetObjects();
            if (objs != null && objs.Length > 0)
            {
                return objs[0].GetLineNumber();
            }
            return "";
        }

        public int KeyValue
        {
            get
            {
                return _switchvalue;
            }
        }

        public override void SetValue(string key, object Value)
        {
            if (key == _switchkey)
            {
                // Convert.ToUInt16 throws for values outside 0 to 65535. Every branch also
                // receives every key, including the switch key.
                _switchvalue = Convert.ToUInt16(Value);
            }
            foreach (List<AsmInstructionObject> lst in _switchs.Values)
            {
                foreach (AsmInstructionObject inst in lst)
                {
                    inst.SetValue(key, Value);
                }
            }
        }

        public override string ToString()
        {
            // Each instruction is followed by the separator, including the last one.
            return ToString('\r');
        }

        /// <summary>
        /// To string with char insert like '\r'
        /// </summary>
        /// <param name="chInsert"></param>
        /// <returns></returns>
        public string ToString(char chInsert)
        {
            string strRet = "";
            AsmInstructionObject[] objs = GetObjects();
            if (objs == null)
                return strRet;
            foreach (AsmInstructionObject inst in objs)
            {
                strRet += inst.ToString();
                strRet += chInsert;
            }
            return strRet;
        }

        /// <summary>
        /// Get byte array
        /// </summary>
        /// <returns></returns>
        public override byte[] ToBytes()
        {
            List<byte> bys = new List<byte>();
            AsmInstructionObject[] objs = GetObjects();
            if (objs == null)
                return bys.ToArray();
            foreach (AsmInstructionObject inst in objs)
            {
                bys.AddRange(inst.ToBytes());
            }
            return bys.ToArray();
        }

        public override ushort CodeLen
        {
            get
            {
                ushort len = 0;
                AsmInstructionObject[] objs = GetObjects();
                if (objs == null)
                    return len;
                foreach (AsmInstructionObject inst in objs)
                {
                    // The length is the sum over the selected branch only, matching what ToBytes
                    // emits.
                    len += inst.CodeLen;
                }
                return len;
            }
        }
        #endregion
    }
}
