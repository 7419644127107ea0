/*
 * Holds one flowchart routine (main, subprogram or interrupt) as a dictionary of instructions
 * keyed by ID string, together with its start and end instructions, name, info and visibility.
 * Create builds a new routine around a pair of boundary instructions, while Load and Save move a
 * routine to and from an XML element. CheckError walks the instructions in the order
 * FSFlowLinker.Compile returns and reports broken connections and unbalanced loops.
 * InsertInstruction subscribes to each instruction's value changes, so those edits, like Name and
 * Info changes, raise ContentChanged. ErrorInfo pairs a message with the related object for both
 * this checker and the assembler.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Xml;

using DorveNia;
using QuaviVio.SystemInfomation;

namespace QuaviVio
{
    /// <summary>
    /// Error infomation of TorlavanLab Studio designer
    /// </summary>
    public struct ErrorInfo
    {
        public string ErrorText;
        public object ErrorObject;

        public ErrorInfo(string text, object obj)
        {
            ErrorText = text;
            ErrorObject = obj;
        }

        public override string ToString()
        {
            return "{" + ErrorObject.ToString() + "}" + ErrorText;
        }
    }

    /// <summary>
    /// Chart progress for TorlavanLab Studio
    /// </summary>
    public class Progress : IEnumerable<Instruction>
    {
        public enum PROGRESSTYPE
        {
            MAIN,
            SUBPROGRAM,
            INTERRUPT
        }

        #region Content changed event
        /// <summary>
        /// On content changed events implement
        /// </summary>
        public event ContentChangedEventHandle ContentChanged;  //while any content changed the event raise
        #endregion

        #region Inner fields
        /// <summary>
        /// Program that own the progress
        /// </summary>
        internal Program _program;

        /// <summary>
        /// This stays SUBPROGRAM until Create or Load sets the real type.
        /// </summary>
        protected PROGRESSTYPE _progresstype = PROGRESSTYPE.SUBPROGRAM;
        protected string _name;
        protected string _info;

        protected Instruction _insStart = null;
        protected Instruction _insEnd = null;

        protected bool _shown = true;

        /// <summary>
        /// Keyed by IDString, so an instruction with the same ID replaces the earlier one.
        /// </summary>
        private Dictionary<string, Instruction> _insList;

        /// <summary>
        /// Kept in a field so the same delegate instance is added in InsertInstruction and removed
        /// in RemoveInstruction.
        /// </summary>
        protected ValueChanged _handleOnValueChanged;
        #endregion

        #region Constructor
        internal Progress()
        {
            _handleOnValueChanged = new ValueChanged(ins_OnValueChanged);
            _insList = new Dictionary<string, Instruction>();
        }
        #endregion

        #region Property
        /// <summary>
        /// Read instructions
        /// </summary>
        /// <param name="id">Id of instruction to read</param>
        /// <returns>Instruction</returns>
        public Instruction this[string id]
        {
            get
            {
                // An unknown id returns null instead of throwing. The setter adds or replaces
                // without subscribing to events, so InsertInstruction is the way to add a tracked
                // instruction.
                if (_insList.ContainsKey(id))
                    return _insList[id];
                return null;
            }
            set
            {
                _insList[id] = value;
            }

        }

        /// <summary>
        /// Get line number of the instruction start of the progress
        /// </summary>
        internal int EntryLineNumber
        {
            get
            {
                // Requires _insStart to be set, for example by Create, Load or inserting a begin
                // instruction.
                return _insStart.LineNumber;
            }
        }
        #endregion

        /// <summary>
        /// Reset the progress all to default
        /// </summary>
        protected void Clear()
        {
            // Only the instructions and the two boundaries are reset; name, info, type and
            // visibility keep their values.
            _insList.Clear();
            _insStart = null;
            _insEnd = null;
        }

        #region Static
        /// <summary>
        /// Create a new progress
        /// </summary>
        /// <param name="prog">Program that own the progress</param>
        /// <param name="type">Type of the progress</param>
        /// <param name="name">Name of the progress</param>
        /// <returns>Progress that create success, null if not</returns>
        internal static Progress Create(Program prog, PROGRESSTYPE type, string name)
        {
            Progress progress = new Progress();
            Instruction end = null;
            Instruction start = null;

            // Without the boundary instruction class nothing can be built, so null is returned.
            InstClass boundaries = InstructionTypeBase.Instance.ClassByName("Progress boundary");

            if (boundaries == null)
                return null;

            // Picks the entry and exit pair by type: subprogram and interrupt have their own
            // pairs, and MAIN uses Start and End.
            if (type == PROGRESSTYPE.SUBPROGRAM)
            {
                start = Instruction.Create(progress, boundaries.TypeByName("Sub Entry"));
                end = Instruction.Create(progress, boundaries.TypeByName("Sub Return"));
            }
            else if (type == PROGRESSTYPE.INTERRUPT)
            {
                start = Instruction.Create(progress, boundaries.TypeByName("Int Entry"));
                end = Instruction.Create(progress, boundaries.TypeByName("Int Return"));
            }
            else
            {
                start = Instruction.Create(progress, boundaries.TypeByName("Start"));
                end = Instruction.Create(progress, boundaries.TypeByName("End"));
            }

            // If either boundary could not be created, no Progress is returned.
            if(start == null || end == null)
                return null;

            // The fields are filled only after both boundaries exist, so a Progress is returned
            // only fully set up.
            progress._program = prog;
            progress._insStart = start;
            progress._insEnd = end;
            progress._progresstype = type;
            progress._name = name;
            return progress;
        }
        #endregion

        #region Save & Load

        /// <summary>
        /// Check error in TorlavanLab designer progress
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ErrorInfo> CheckError(bool bFocus)
        {
            List<ErrorInfo> retList = new List<ErrorInfo>();
            // Both passes below work in the order FSFlowLinker.Compile returns, and the loop
            // pairing depends on that order.
            List<Instruction> insts = FSFlowLinker.Compile(this);
            foreach (Instruction i in insts)
            {
                bool bErr = false;
                string strErr = "Instruction Connection Error!";

                // Instructions without a View are skipped in this connection check, but they still
                // take part in the loop check below.
                if (i.View == null)
                    continue;

                // Entry kinds need a following instruction, and the return and end kinds checked
                // below need a preceding one.
                if (i.InstClass == InstructionType.SUBSTART || i.InstClass == InstructionType.MAINSTART || i.InstClass == InstructionType.INTENTRY)
                {
                    if (i.NextInst == null)
                    {
                        bErr = true;
                    }
                }
                else if (i.InstClass == InstructionType.SUBRETURN || i.InstClass == InstructionType.MAINEND)
                {
                    if (i.LastInst == null)
                    {
                        bErr = true;
                    }
                }
                else if (i.InstClass == InstructionType.SUBCALL)
                {
                    string strPropSub = ((IPropertyContainer)i).GetValueString("Sub name");
                    if (strPropSub == null || strPropSub.Length == 0)
                    {
                        bErr = true;
                        // The text is appended without a separator, giving "Instruction Connection
                        // Error!No Instructions in Subprogram".
                        strErr += "No Instructions in Subprogram";
                    }
                }
                else if (i.InstClass == InstructionType.JUMP || i.InstClass == InstructionType.CONDITION || i.InstClass == InstructionType.LOOPEND)
                {
                    if (i.Jump == null)
                    {
                        bErr = true;
                        strErr += "No Instructions for jump";
                    }
                }
                if (bErr)
                {
                    // The message is built as the type name, then the instruction text in
                    // brackets, then the error text.
                    retList.Add(new ErrorInfo(i.InstType.Name + "[" + i.ToString() + "]" + strErr, i));
                }
            }

            // Loop starts are pushed, and each loop end must jump to the most recent unclosed
            // start with the same BlockName. For example, start A, start B, end to B, end to A
            // pops both starts. If the first end jumps to A instead, it is reported as a mismatch
            // and nothing is popped.
            Stack<Instruction> stk = new Stack<Instruction>();

            foreach (Instruction i in insts)
            {
                if (i.InstClass == InstructionType.LOOPSTART)
                {
                    stk.Push(i);
                }
                else if (i.InstClass == InstructionType.LOOPEND)
                {
                    Instruction jump = i.Jump;
                    Instruction peek = null;
                    if (stk.Count > 0)
                    {
                        peek = stk.Peek();
                    }

                    if (jump != null && jump == peek && jump.InstType.BlockName == i.InstType.BlockName)
                    {
                        stk.Pop();
                    }
                    else if (jump == null)
                    {
                        retList.Add(new ErrorInfo("Cannot connect to the start of corrlated loop", i));
                    }
                    else if (jump != peek)
                    {
                        retList.Add(new ErrorInfo("Return of loop must connect to the corresponding start of loop, cannot connect to other types of instrcutions", i));
                    }
                    else if (jump.InstType.BlockName != i.InstType.BlockName)
                    {
                        retList.Add(new ErrorInfo("Return and Start of loop cannot match!", i));
                    }
                    else
                    {
                        retList.Add(new ErrorInfo("Wrong return of loop!", i));
                    }
                }
            }
            // Starts left on the stack are reported here, including those whose end was reported
            // as mismatched, since a mismatch does not pop.
            while (stk.Count > 0)
            {
                Instruction i = stk.Pop();
                retList.Add(new ErrorInfo("No return corresponding to the start of loop!", i));
            }

            return retList;
        }

        /// <summary>
        /// Load progress from a progress node
        /// </summary>
        /// <param name="eleProgress">Xml element that contain all information of the progress</param>
        public void Load(XmlElement eleProgress)
        {
            _name = eleProgress.GetAttribute("Name");
            string strShown = eleProgress.GetAttribute("Show");
            // XmlElement.GetAttribute returns an empty string for a missing attribute, so
            // visibility defaults to shown and only "no" (in any case, after trimming) hides the
            // progress.
            _shown = true;
            if (strShown != null && strShown.Trim().ToLower() == "no")
            {
                _shown = false;
            }

            // The match ignores case, and anything other than main or interrupt, including a
            // missing attribute or "Sub" as written by Save, becomes SUBPROGRAM.
            string strType = eleProgress.GetAttribute("Type").Trim().ToLower();
            if (strType == "main")
            {
                _progresstype = PROGRESSTYPE.MAIN;
            }
            else if (strType == "interrupt")
            {
                _progresstype = PROGRESSTYPE.INTERRUPT;
            }
            else
            {
                _progresstype = PROGRESSTYPE.SUBPROGRAM;

            }
            _info = eleProgress.GetAttribute("Info");
            // GetElementsByTagName matches descendants at any depth, not only direct children.
            XmlNodeList list = eleProgress.GetElementsByTagName("Instruction");

            Instruction istart = null;
            Instruction iend = null;

            // This loop adds nothing to _insList itself, so the Start and End lookups below find
            // only what Instruction.Load placed there.
            _insList.Clear();

            foreach (XmlNode n in list)
            {
                XmlElement ele = (XmlElement)n;
                Instruction inst = Instruction.Load(this, ele);

                inst.OwnProgress = this;
                // The first and last loaded instructions are fallbacks, used when the Start or End
                // attribute does not name a known ID; with no instructions both stay null.
                if (istart == null)
                    istart = inst;
                iend = inst;
            }
            _insStart = istart;
            _insEnd = iend;

            string strStart = eleProgress.GetAttribute("Start");
            string strEnd = eleProgress.GetAttribute("End");

            if (_insList.ContainsKey(strStart))
                _insStart = _insList[strStart];
            if (_insList.ContainsKey(strEnd))
                _insEnd = _insList[strEnd];
        }

        /// <summary>
        /// Save progress to xml element node
        /// </summary>
        /// <param name="eleParent"></param>
        public bool Save(XmlElement eleParent)
        {
            XmlElement eleProgress = eleParent.OwnerDocument.CreateElement("ZenvoNiaProgress");
            eleParent.AppendChild(eleProgress);

            eleProgress.SetAttribute("Name", Name);
            eleProgress.SetAttribute("Info", Info);


            // Interrupt is checked first, then anything that is not main is written as "Sub"; Load
            // maps these back to the same types.
            string strType = "Main";
            if (_progresstype == PROGRESSTYPE.INTERRUPT)
            {
                strType = "Interrupt";
            }
            else if (!IsMain)
            {
                strType = "Sub";
            }

            eleProgress.SetAttribute("Type", strType);

            foreach (Instruction inst in _insList.Values)
            {
                inst.Save(eleProgress);
            }

            // Both boundaries must be set, or IDString cannot be read here.
            eleProgress.SetAttribute("Start", _insStart.IDString);
            eleProgress.SetAttribute("End", _insEnd.IDString);

            if (Shown)
                eleProgress.SetAttribute("Show", "yes");
            else
                eleProgress.SetAttribute("Show", "no");
            return true;
        }
        
        #endregion

        #region property
        public bool Shown
        {
            get
            {
                return _shown;
            }
            set
            {
                // A main progress cannot be hidden; the request is silently ignored.
                if (!value && this.IsMain)
                    return;

                _shown = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Setting the name raises ContentChanged, whereas Load assigns _name directly and
                // raises nothing.
                _name = value;
                if (ContentChanged != null)
                    ContentChanged(this);
            }
        }

        /// <summary>
        /// Get or set information of the progress
        /// </summary>
        public string Info
        {
            get
            {
                return _info;
            }
            set
            {
                _info = value;
                if (ContentChanged != null)
                    ContentChanged(this);
            }
        }
        #endregion
        /// <summary>
        /// Insert instruction to progress
        /// </summary>
        /// <param name="ins">Instruction to insert</param>
        /// <returns>Instruction has inserted</returns>
        public Instruction InsertInstruction(Instruction ins)
        {
            // The instruction is stored under its IDString, replacing any instruction with the
            // same ID, and begin or end instructions also become the new boundaries.
            this[ins.IDString] = ins;
            ins.OnValueChanged += _handleOnValueChanged;

            if (ins.IsProgressBegin)
            {
                _insStart = ins;
            }
            else if (ins.IsProgressEnd)
            {
                _insEnd = ins;
            }

            return ins;
        }

        public void RemoveInstruction(Instruction ins)
        {
            // Only the dictionary entry and the subscription are removed; _insStart and _insEnd
            // still refer to the instruction if it was one of them.
            ins.OnValueChanged -= _handleOnValueChanged;
            _insList.Remove(ins.IDString);
        }


        public Instruction InstStart
        {
            get
            {
                return _insStart;
            }
        }

        public Instruction InstEnd
        {
            get
            {
                return _insEnd;
            }
        }



        public bool IsMain
        {
            get
            {
                return (_progresstype == PROGRESSTYPE.MAIN);
            }
        }

        public bool IsINT
        {
            get
            {
                if (IsMain)
                    return false;
                // For a non-main progress this reads InstStart, so a start instruction must be
                // set.
                if (InstStart.InstClass == InstructionType.INTENTRY)
                    return true;
                return false;
            }
        }

        public Program OwnProgram
        {
            get
            {
                return this._program;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Enumerates dictionary values, whose order is not flow order; CheckError gets flow
            // order from FSFlowLinker instead.
            return this._insList.Values.GetEnumerator();
        }

        IEnumerator<Instruction> IEnumerable<Instruction>.GetEnumerator()
        {
            return this._insList.Values.GetEnumerator();
        }

        private void ins_OnValueChanged(IPropertyContainer container, string propname)
        {
            // Any property change on an inserted instruction is reported as a change of this whole
            // progress.
            if (ContentChanged != null)
                ContentChanged(this);
        }
    }
}
