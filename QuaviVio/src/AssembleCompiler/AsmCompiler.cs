/*
 * Turns assembly source text into a byte list in two passes, and rebuilds the result every time
 * the Source setter runs. PreCompile splits the text into lines, strips comments and optional
 * "label:" prefixes, and builds one AsmInst per line at a running address, recording errors as it
 * goes. Compile then replaces label parameters with the address of the matching labelled line and
 * joins every valid instruction's Binary. Errors and Binary hand out the same list objects that
 * each compile clears and refills, so a caller holding them sees later compiles too.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuaviVio.SystemInfomation;

namespace QuaviVio.AssembleCompiler
{
    /// <summary>
    /// Compile TorlavanVM assemble language into binary for execute
    /// </summary>
    public class AsmCompiler
    {
        private string mAsmSource;
        private List<ErrorInfo> mErrors;
        private List<byte> mBinary;
        private List<AsmInst> mInsts;

        public AsmCompiler(string asm_src)
        {
            mErrors = new List<ErrorInfo>();
            mBinary = new List<byte>();
            mInsts = new List<AsmInst>();
            // This goes through the setter rather than the field, so it compiles at once; the
            // three lists above must already exist before this line.
            this.Source = asm_src;
        }

        public AsmCompiler()
        {
            mErrors = new List<ErrorInfo>();
            mBinary = new List<byte>();
            mInsts = new List<AsmInst>();

            // This sets the field directly, so nothing is compiled and Binary stays empty until
            // Source is assigned.
            mAsmSource = "";
        }

        public string Source
        {
            get
            {
                return mAsmSource;
            }
            set
            {
                mAsmSource = value;

                Compile();
            }
        }

        public List<ErrorInfo> Errors
        {
            get
            {
                return mErrors;
            }
        }

        public List<byte> Binary
        {
            get
            {
                return mBinary;
            }
        }

        protected void PreCompile()
        {
            mInsts.Clear();
            mErrors.Clear();
            StringReader reader = new StringReader(mAsmSource);
            string strLine = null;
            int iLineIndex = 0;

            // Each AsmInst is placed at this address, and the next line starts at that
            // instruction's NextAddress, so a label resolves to where its own line's code begins.
            ushort uiAddress = 0;

            while ((strLine = reader.ReadLine()) != null)
            {
                // The 1-based number goes into the message text, while ErrorObject gets the
                // 0-based index, iLineIndex - 1.
                iLineIndex++;
                string strLineAssembled = strLine;
                
                //the comments
                if (strLine.IndexOf(';') >= 0)
                {
                    // The first ';' anywhere in the line starts a comment, and everything from it
                    // onward is dropped.
                    strLineAssembled = strLine.Remove(strLine.IndexOf(';'));
                }
                strLineAssembled = strLineAssembled.Trim();

                if (strLineAssembled.Length == 0)
                    continue;

                //get line sign
                string strLineSign = "";
                string strInstString = strLineAssembled;
                int iLs = strLineAssembled.IndexOf(":");
                // The check is iLs > 0, so a colon in the first column is not a label separator
                // and the whole text goes to AsmInst as instruction text.
                if (iLs > 0)
                {
                    strLineSign = strLineAssembled.Substring(0, iLs).Trim();
                    // A label with any of these characters, including a space, comma or quote,
                    // skips the whole line: no instruction is added and the address does not
                    // advance.
                    if (strLineSign.IndexOfAny(", '\";+)(*&^$#%!=-'".ToCharArray()) >= 0)
                    {
                        mErrors.Add(new ErrorInfo("Invalid char in line mark - Line" + iLineIndex, iLineIndex - 1));
                        continue;
                    }
                    strInstString = strLineAssembled.Substring(iLs + 1).Trim();
                }

                AsmInst inst = new AsmInst(uiAddress, strLineSign, strInstString);
                // A line holding only a label has empty instruction text and is not an error; only
                // non-empty text that AsmInst could not turn into an InstObj is reported.
                if (strInstString.Trim().Length > 0 && inst.InstObj == null)
                {
                    mErrors.Add(new ErrorInfo("Can not compile the line " + iLineIndex, iLineIndex - 1));
                }

                // Failed lines are still kept, and Compile skips them because their InstObj is
                // null.
                mInsts.Add(inst);

                uiAddress = inst.NextAddress;
            }
        }

        protected void Compile()
        {
            PreCompile();
            mBinary.Clear();
            foreach (AsmInst i in mInsts)
            {
                if (i.InstObj == null)
                    continue;

                //sort out jump address
                AsmInstruction instinfo = i.InstObj.InstInfo;
                if (instinfo != null)
                {
                    // Only one parameter is resolved per instruction: when Param1 is an address,
                    // Param2 is never looked at.
                    if (instinfo.Param1Type == AsmInstruction.ParamType.Address)
                    {
                        string label = (string)i.InstObj.Param1;
                        foreach (AsmInst i2 in mInsts)
                        {
                            // The comparison is an exact, case-sensitive match. With duplicate
                            // labels the last one in source order wins, and an unknown label
                            // leaves the parameter as the label string.
                            if (i2.LineSign == label)
                            {
                                i.InstObj.Param1 = i2.Address;
                            }
                        }
                    }
                    else if (instinfo.Param2Type == AsmInstruction.ParamType.Address)
                    {
                        string label = (string)i.InstObj.Param2;
                        foreach (AsmInst i2 in mInsts)
                        {
                            if (i2.LineSign == label)
                            {
                                i.InstObj.Param2 = i2.Address;
                            }
                        }
                    }
                }
            }

            //Second Compile
            foreach(AsmInst i in mInsts  )
            {
                if (i.InstObj == null)
                    continue;

                // Bytes are read only after every label has been resolved, so jumps to labels
                // defined further down get their addresses.
                mBinary.AddRange(i.Binary);            
            }
        }
    }
}
