/*
 * Holds a flow program as one main progress plus a list of subs and at most one interrupt, and
 * forwards every progress's content change as an unsaved signal. AllProgresses builds a fresh list
 * with main first, so name lookup, instruction search, error checking, compiling and saving all
 * visit main before the others in list order. CompileToString flattens each progress through
 * FSFlowLinker.Compile and numbers every instruction by its position. It then makes one assembly
 * piece per instruction, and in a second pass fills in the next, go and sub-call targets by those
 * numbers. Load drops the subs and rebuilds them from XML, reusing the existing main.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using DorveNia;
using QuaviVio.SystemInfomation;

namespace QuaviVio
{
    public delegate void ContentChangedEventHandle(object sender);
    public delegate void UnsavedChangedHandler(bool bUnsaved);
    public delegate void NameChangedHandler();

    /// <summary>
    /// The flow program: a main progress, its subs and at most one interrupt, and the robot's
    /// names of its ports and variables.
    /// </summary>
    public class Program : IPropertyContainer
    {
        protected string _name;
        protected Progress _main;
        /// <summary>
        /// The subs and the interrupt.
        /// </summary>
        internal List<Progress> _progresses = new List<Progress>();
        protected RobotInfo _robot = new RobotInfo();
        /// <summary>
        /// The one handler wired to each progress's ContentChanged: the constructor and AddProgress
        /// subscribe it, and RemoveProgress unsubscribes it.
        /// </summary>
        protected ContentChangedEventHandle _handleOnContentChanged;

        public event NameChangedHandler OnNameChanged;
        public event UnsavedChangedHandler UnsavedChanged;
        public event ValueChanged PropertyValueChanged;

        /// <summary>
        /// A new program holds a main progress with its Start and End.
        /// </summary>
        public Program(string name)
        {
            _name = name;
            // Created before _main exists, because the main progress is subscribed right after it
            // is made.
            _handleOnContentChanged = new ContentChangedEventHandle(progress_ContentChanged);
            _main = Progress.Create(this, Progress.PROGRESSTYPE.MAIN, "Main");
            // A null from Progress.Create ends construction with an exception, so _main is never
            // null afterwards.
            if (_main == null)
                throw new Exception("The instruction catalogue has no progress boundary");
            _main.ContentChanged += _handleOnContentChanged;
        }

        #region Property
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                // Raised on every set, even when the new name equals the old one.
                if (OnNameChanged != null)
                    OnNameChanged();
            }
        }

        public Progress MainProgress
        {
            get { return _main; }
        }

        /// <summary>
        /// Null when the program has no interrupt.
        /// </summary>
        public Progress InterruptProgress
        {
            // Find returns the first progress with IsINT; NewSub refuses a second interrupt, so
            // there is at most one.
            get { return _progresses.Find(delegate(Progress p) { return p.IsINT; }); }
        }

        public RobotInfo Robot
        {
            get { return _robot; }
        }

        protected List<Progress> AllProgresses
        {
            get
            {
                // A new list on each get, so adding to or removing from it leaves the program
                // unchanged.
                List<Progress> all = new List<Progress>();
                all.Add(_main);
                all.AddRange(_progresses);
                return all;
            }
        }
        #endregion

        #region Progresses
        /// <summary>
        /// Null when the name is empty or in use, or when a second interrupt is asked for.
        /// </summary>
        public Progress NewSub(string name, string info, bool isInterrupt)
        {
            // GetProgress also searches main, so a sub cannot take main's name; for example,
            // NewSub("Main", ..) returns null.
            if (name == null || name.Length == 0 || GetProgress(name) != null
                || (isInterrupt && InterruptProgress != null))
                return null;
            Progress progress = Progress.Create(this,
                isInterrupt ? Progress.PROGRESSTYPE.INTERRUPT : Progress.PROGRESSTYPE.SUBPROGRAM, name);
            // Create can fail, and in that case nothing is added.
            if (progress == null)
                return null;
            progress.Info = info;
            AddProgress(progress);
            return progress;
        }

        protected void AddProgress(Progress progress)
        {
            _progresses.Add(progress);
            progress.ContentChanged += _handleOnContentChanged;
        }

        public Progress GetProgress(string name)
        {
            // The == comparison is ordinal and case-sensitive, and the first match wins with main
            // checked first.
            return AllProgresses.Find(delegate(Progress p) { return p.Name == name; });
        }

        /// <summary>
        /// The main progress stays.
        /// </summary>
        public void RemoveProgress(Progress progress)
        {
            // Remove is false for main and for a progress not in the list, so only listed subs
            // lose the handler.
            if (_progresses.Remove(progress))
                progress.ContentChanged -= _handleOnContentChanged;
        }

        public Instruction FindInstruction(Guid id)
        {
            // Instructions are looked up by the string form of the Guid, through the progress
            // indexer.
            foreach (Progress p in AllProgresses)
            {
                Instruction ins = p[id.ToString()];
                if (ins != null)
                    return ins;
            }
            return null;
        }

        public IEnumerable<ErrorInfo> CheckError()
        {
            List<ErrorInfo> errors = new List<ErrorInfo>();
            foreach (Progress p in AllProgresses)
                errors.AddRange(p.CheckError(false));
            return errors;
        }

        private void progress_ContentChanged(object sender)
        {
            // Only true is ever passed from here; nothing in this class signals false.
            if (UnsavedChanged != null)
                UnsavedChanged(true);
        }
        #endregion

        #region Compile
        /// <summary>
        /// The assembly listing of the whole program: the interrupt vector the platform asks for,
        /// then the main progress, the subs and the interrupt in flow order, one piece per
        /// instruction under its label L0000, L0001 .. (the interrupt entry under INTR). A piece
        /// jumps to its next instruction only when that is not the one below it.
        /// </summary>
        public string CompileToString()
        {
            // Concatenation order is main first, then the subs and interrupt in list order, which
            // fixes every label number.
            List<Instruction> insts = new List<Instruction>();
            foreach (Progress p in AllProgresses)
                insts.AddRange(FSFlowLinker.Compile(p));

            List<AssemblePiece> pieces = new List<AssemblePiece>();
            for (int i = 0; i < insts.Count; i++)
            {
                Instruction ins = insts[i];
                // The second pass and the lookups by EntryLineNumber index pieces by this
                // position, so it has to match the index in pieces.
                ins.LineNumber = i;
                AssemblePiece piece = AssemblePiece.Create(ins.InstType.Template, ins);
                for (int j = 0; j < ins.InstType.ParamCount; j++)
                {
                    // Sub parameters are skipped because the called sub's label goes in through $S
                    // in the second pass; $P numbering starts at 1, so index 0 fills $P1.
                    if (ins.InstType[j].Kind != ParamKind.Sub)
                        piece.SetValue("$P" + (j + 1), ins.Values[j]);
                }
                piece.SetLineNumber(i);
                // A jump is needed when the next instruction is not the one placed just below it.
                // In the test listing, the go-branch motor at 9 has the loop at 4 as its next, and
                // 10 is the sub start, so the line JUMP L0004 follows it. The last instruction
                // also needs one if it has a next.
                piece.NeedJNext = ins.NextInst != null && (i + 1 == insts.Count || insts[i + 1] != ins.NextInst);
                pieces.Add(piece);
            }

            string listing = "";
            Progress intr = InterruptProgress;
            if (intr != null)
                pieces[intr.EntryLineNumber].SetLineName("INTR");
            if (Platform.Instance.SupportInterrupt)
                listing = intr != null ? "\tNOP\n\tJUMP INTR\n" : "\tNOP\n\tNOP\n\tNOP\n\tRETI\n";

            // A separate pass, because targets can lie later in the list and every piece must
            // exist before another piece refers to it.
            for (int i = 0; i < insts.Count; i++)
            {
                Instruction ins = insts[i];
                if (ins.NextInst != null)
                    pieces[i].SetValue("$O1", pieces[ins.NextInst.LineNumber]);
                if (ins.Jump != null)
                    pieces[i].SetValue("$O2", pieces[ins.Jump.LineNumber]);
                if (ins.InstClass == InstructionType.SUBCALL)
                {
                    // The sub is found by its "Sub name" value; when no progress has that name, $S
                    // is left unset.
                    Progress sub = GetProgress(ins.GetValueString("Sub name"));
                    if (sub != null)
                        pieces[i].SetValue("$S", pieces[sub.EntryLineNumber]);
                }
                listing += pieces[i].ToString('\n');
            }
            return listing;
        }
        #endregion

        #region Save & Load
        /// <summary>
        /// Writes the progresses to the file name with ".prg" in place of ".gra".
        /// </summary>
        public void Save(string filename)
        {
            // The check ignores case, so "a.GRA" is saved as "a.prg", while "a.txt" becomes
            // "a.txt.prg".
            if (filename.Length > 4 && filename.Substring(filename.Length - 4).ToLower() == ".gra")
                filename = filename.Substring(0, filename.Length - 4);
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("Program");
            doc.AppendChild(root);
            root.SetAttribute("Name", _name);
            // Main is written first, then the others in list order.
            foreach (Progress p in AllProgresses)
                p.Save(root);
            doc.Save(filename + ".prg");
        }

        /// <summary>
        /// Reads a file written by Save; the name of the program stays.
        /// </summary>
        public void Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, no external resources are fetched while the file is parsed.
            doc.XmlResolver = null;
            doc.Load(filename);
            // A copy is iterated because RemoveProgress changes _progresses.
            foreach (Progress p in _progresses.ToArray())
                RemoveProgress(p);
            foreach (XmlElement ele in doc.DocumentElement.GetElementsByTagName("ZenvoNiaProgress"))
            {
                // Every element typed "main", trimmed and in any case, is read into the existing
                // _main. Any other element becomes a new progress, with no check here for
                // duplicate names or a second interrupt.
                if (ele.GetAttribute("Type").Trim().ToLower() == "main")
                {
                    _main.Load(ele);
                    continue;
                }
                Progress progress = new Progress();
                // Linked to this program before it reads its element.
                progress._program = this;
                progress.Load(ele);
                AddProgress(progress);
            }
        }
        #endregion

        #region IPropertyContainer
        public string[] PropertyNames
        {
            get { return new string[] { "Name" }; }
        }

        public string GetValueString(string propName)
        {
            return propName == "Name" ? _name : null;
        }

        public DorveNia.ValueType GetValueType(string propname)
        {
            return propname == "Name" ? DorveNia.ValueType.String : DorveNia.ValueType.None;
        }

        public void SetValue(string propname, string value)
        {
            if (propname != "Name")
                return;
            // Goes through Name, so OnNameChanged fires before PropertyValueChanged.
            Name = value;
            if (PropertyValueChanged != null)
                PropertyValueChanged(this, propname);
        }

        /// <summary>
        /// Name is the only property and it is a plain string, so there are no enum values and no
        /// range.
        /// </summary>
        public string[] GetEnumValues(string propname)
        {
            return null;
        }

        public int MinValue(string propname)
        {
            return 0;
        }

        public int MaxValue(string propname)
        {
            return 0;
        }
        #endregion
    }
}
