using System;
using System.Xml;
using DorveNia;
using QuaviVio.SystemInfomation;

namespace QuaviVio
{
    /// <summary>
    /// The drawing of an instruction on a canvas; the links of the flow are read from it.
    /// </summary>
    public interface InstructionView
    {
        Instruction FromIns { get; }
        Instruction InstObject { get; set; }
        Instruction MainOutputIns { get; }
        Instruction SubOutputIns { get; }
        void ConnectChanged();
        void ContentChanged();
        bool UnitFocus { get; set; }
    }

    /// <summary>
    /// One block of the flow: its type, its parameter values and the progress that owns it.
    /// </summary>
    public class Instruction : IPropertyContainer
    {
        protected Guid _id;
        protected Guid _tmpId = Guid.Empty;
        protected InstructionTypeInfo _type;
        protected Progress _progress;
        protected int[] _values;
        protected string _subName = "";
        protected InstructionView _view;
        protected int _lineNumber = -1;

        /// <summary>
        /// Raised after a parameter is set; it is the same event as PropertyValueChanged.
        /// </summary>
        public event ValueChanged OnValueChanged;

        protected Instruction(InstructionTypeInfo type, Guid id)
        {
            _type = type;
            _id = id;
            _values = new int[type.ParamCount];
            for (int i = 0; i < _values.Length; i++)
                _values[i] = type[i].Default;
        }

        #region Create, Load and Save
        /// <summary>
        /// A new instruction with default values, put into the progress; null without a type.
        /// </summary>
        public static Instruction Create(Progress progress, InstructionTypeInfo type)
        {
            if (progress == null || type == null)
                return null;
            Instruction ins = new Instruction(type, Guid.NewGuid());
            ins.OwnProgress = progress;
            return ins;
        }

        /// <summary>
        /// Reads an Instruction element written by Save and puts the instruction into the progress.
        /// </summary>
        public static Instruction Load(Progress progress, XmlElement ele)
        {
            Instruction ins = new Instruction(InstructionTypeBase.Instance.TypeByName(ele.GetAttribute("Type")),
                new Guid(ele.GetAttribute("Id")));
            string[] values = ele.GetAttribute("Values").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < values.Length && i < ins._values.Length; i++)
                ins._values[i] = Convert.ToInt32(values[i]);
            ins._subName = ele.GetAttribute("Sub");
            ins.OwnProgress = progress;
            return ins;
        }

        /// <summary>
        /// Appends &lt;Instruction Id Type Values Sub&gt; to parent and returns it.
        /// </summary>
        public XmlElement Save(XmlElement parent)
        {
            XmlElement ele = parent.OwnerDocument.CreateElement("Instruction");
            parent.AppendChild(ele);
            ele.SetAttribute("Id", IDString);
            ele.SetAttribute("Type", _type.Name);
            ele.SetAttribute("Values", string.Join(",", Array.ConvertAll<int, string>(_values, Convert.ToString)));
            if (_subName.Length > 0)
                ele.SetAttribute("Sub", _subName);
            return ele;
        }
        #endregion

        /// <summary>
        /// Takes the instruction out of its progress; OwnProgress still names that progress.
        /// </summary>
        public void Remove()
        {
            if (_progress != null)
                _progress.RemoveInstruction(this);
        }

        #region Property
        public InstructionView View
        {
            get { return _view; }
            set { _view = value; }
        }

        public InstructionType InstClass
        {
            get { return _type.InstType; }
        }

        public InstructionTypeInfo InstType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Setting another progress moves the instruction into it.
        /// </summary>
        public Progress OwnProgress
        {
            get { return _progress; }
            set
            {
                if (value == _progress)
                    return;
                if (_progress != null)
                    _progress.RemoveInstruction(this);
                _progress = value;
                if (_progress != null)
                    _progress.InsertInstruction(this);
            }
        }

        /// <summary>
        /// The instruction the main output leads to, from the view's links.
        /// </summary>
        public Instruction NextInst
        {
            get { return _view == null ? null : _view.MainOutputIns; }
        }

        public Instruction LastInst
        {
            get { return _view == null ? null : _view.FromIns; }
        }

        /// <summary>
        /// The instruction the go output leads to.
        /// </summary>
        public Instruction Jump
        {
            get { return _view == null ? null : _view.SubOutputIns; }
        }

        /// <summary>
        /// Index of the instruction's piece in the last compiled listing.
        /// </summary>
        public int LineNumber
        {
            get { return _lineNumber; }
            internal set { _lineNumber = value; }
        }

        /// <summary>
        /// The temporary id while one is set, else the instruction's own.
        /// </summary>
        public string IDString
        {
            get { return (_tmpId != Guid.Empty ? _tmpId : _id).ToString(); }
        }

        public bool IsProgressBegin
        {
            get { return InstClass == InstructionType.MAINSTART || InstClass == InstructionType.SUBSTART || InstClass == InstructionType.INTENTRY; }
        }

        public bool IsProgressEnd
        {
            get { return InstClass == InstructionType.MAINEND || InstClass == InstructionType.SUBRETURN; }
        }

        /// <summary>
        /// One value per parameter: the number, or the index of the chosen name.
        /// </summary>
        public int[] Values
        {
            get { return _values; }
            set { _values = value; }
        }

        public void NewTmpID()
        {
            _tmpId = Guid.NewGuid();
        }

        public void ClearTmpID()
        {
            _tmpId = Guid.Empty;
        }
        #endregion

        /// <summary>
        /// The type name and the parameter values, e.g. "Motor: Moto 0, 128".
        /// </summary>
        public override string ToString()
        {
            string str = _type.Name;
            for (int i = 0; i < _type.ParamCount; i++)
                str += (i == 0 ? ": " : ", ") + GetValueString(_type[i].Name);
            return str;
        }

        #region IPropertyContainer
        event ValueChanged IPropertyContainer.PropertyValueChanged
        {
            add { OnValueChanged += value; }
            remove { OnValueChanged -= value; }
        }

        public string Name
        {
            get { return _type.Name; }
        }

        public string[] PropertyNames
        {
            get
            {
                string[] names = new string[_type.ParamCount];
                for (int i = 0; i < names.Length; i++)
                    names[i] = _type[i].Name;
                return names;
            }
        }

        public string GetValueString(string propName)
        {
            int idx = _type.ParamIndex(propName);
            if (idx < 0)
                return null;
            if (_type[idx].Kind == ParamKind.Sub)
                return _subName;
            string[] choices = GetEnumValues(propName);
            if (choices != null && _values[idx] < choices.Length)
                return choices[_values[idx]];
            return _values[idx].ToString();
        }

        public DorveNia.ValueType GetValueType(string propname)
        {
            int idx = _type.ParamIndex(propname);
            if (idx < 0)
                return DorveNia.ValueType.None;
            return _type[idx].Kind == ParamKind.Integer ? DorveNia.ValueType.Integer : DorveNia.ValueType.Enumerate;
        }

        /// <summary>
        /// A number must lie in the parameter's range and a name must be one of its choices;
        /// otherwise this throws and the value stays.
        /// </summary>
        public void SetValue(string propname, string value)
        {
            int idx = _type.ParamIndex(propname);
            if (idx < 0)
                throw new ArgumentException("No property " + propname);
            int v;
            if (_type[idx].Kind == ParamKind.Integer)
            {
                v = Convert.ToInt32(value);
                if (v < MinValue(propname) || v > MaxValue(propname))
                    throw new ArgumentOutOfRangeException(propname, v, "Out of range " + MinValue(propname) + "-" + MaxValue(propname));
            }
            else
            {
                v = Array.IndexOf(GetEnumValues(propname), value);
                if (v < 0)
                    throw new ArgumentException(value + " is not a choice of " + propname);
            }
            if (_type[idx].Kind == ParamKind.Sub)
                _subName = value;
            else
                _values[idx] = v;
            if (OnValueChanged != null)
                OnValueChanged(this, propname);
            if (_view != null)
                _view.ContentChanged();
        }

        /// <summary>
        /// Fixed choices, the program's subs, or the robot's names of the ports or variables.
        /// </summary>
        public string[] GetEnumValues(string propname)
        {
            int idx = _type.ParamIndex(propname);
            if (idx < 0 || _type[idx].Kind == ParamKind.Integer)
                return null;
            InstParam param = _type[idx];
            Program prog = _progress.OwnProgram;
            RobotInfo robot = prog.Robot;
            Platform pf = Platform.Instance;
            Converter<int, string> name = null;
            int count = 0;
            switch (param.Kind)
            {
                case ParamKind.Enumerate:
                    return param.Choices;
                case ParamKind.Sub:
                    return prog._progresses.FindAll(delegate(Progress p) { return !p.IsINT; })
                        .ConvertAll<string>(delegate(Progress p) { return p.Name; }).ToArray();
                case ParamKind.Input:
                    count = pf.InputCount;
                    name = robot.GetInputName;
                    break;
                case ParamKind.Output:
                    count = pf.OutputCount;
                    name = robot.GetOutputName;
                    break;
                case ParamKind.Moto:
                    count = pf.MotoCount;
                    name = robot.GetMotoName;
                    break;
                case ParamKind.GlobalVar:
                    count = pf.GlobalVarCount;
                    name = robot.GetGlobalName;
                    break;
            }
            string[] names = new string[count];
            for (int i = 0; i < count; i++)
                names[i] = name(i);
            return names;
        }

        public int MinValue(string propname)
        {
            int idx = _type.ParamIndex(propname);
            if (idx < 0 || _type[idx].Kind != ParamKind.Integer)
                return 0;
            return _type[idx].Min;
        }

        public int MaxValue(string propname)
        {
            int idx = _type.ParamIndex(propname);
            if (idx < 0)
                return 0;
            if (_type[idx].Kind == ParamKind.Integer)
                return _type[idx].Max;
            return GetEnumValues(propname).Length - 1;
        }
        #endregion
    }
}
