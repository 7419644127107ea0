using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml;
using DorveNia;
using SolleFen;

namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// One parameter of a block type, read from a Param element of the catalogue.
    /// </summary>
    public class InstParam
    {
        protected string _name;
        protected ParamKind _kind;
        protected int _min;
        protected int _max;
        protected int _default;
        protected string[] _choices;

        internal InstParam(XmlElement ele)
        {
            _name = ele.GetAttribute("Name");
            _kind = (ParamKind)Enum.Parse(typeof(ParamKind), ele.GetAttribute("Kind"));
            _min = ReadInt(ele, "Min", 0);
            _max = ReadInt(ele, "Max", 255);
            _default = ReadInt(ele, "Default", _min);
            _choices = ele.GetAttribute("Choices").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static int ReadInt(XmlElement ele, string attr, int defaultValue)
        {
            string str = ele.GetAttribute(attr);
            return str.Length == 0 ? defaultValue : Convert.ToInt32(str);
        }

        public string Name { get { return _name; } }
        public ParamKind Kind { get { return _kind; } }
        public int Min { get { return _min; } }
        public int Max { get { return _max; } }
        public int Default { get { return _default; } }
        /// <summary>
        /// The fixed choices of an Enumerate parameter; the value is the index of the choice.
        /// </summary>
        public string[] Choices { get { return _choices; } }
    }

    /// <summary>
    /// A block type of the catalogue: its kind, shape, ports, parameters and the assembly
    /// template each of its blocks compiles to.
    /// </summary>
    public class InstructionTypeInfo
    {
        protected string _name;
        protected InstructionType _type;
        protected Shape _shape;
        protected Bitmap _icon;
        protected bool _portIn;
        protected bool _portNext;
        protected bool _portGo;
        protected string _blockName;
        protected string _template;
        protected List<InstParam> _params;

        /// <summary>
        /// Ports lists the ports the unit has ("In,Next,Go"). BlockName defaults to the name; a
        /// loop start and its end share one. Icon names an optional file under images\icons.
        /// </summary>
        internal InstructionTypeInfo(XmlElement ele)
        {
            _name = ele.GetAttribute("Name");
            _type = (InstructionType)Enum.Parse(typeof(InstructionType), ele.GetAttribute("Class"));
            _shape = ShapeBase.Instance.GetShape(ele.GetAttribute("Shape"));
            string icon = ele.GetAttribute("Icon");
            if (icon.Length > 0)
                _icon = new Bitmap(new FileStream(CommonFunctions.InstallPath + @"images\icons\" + icon, FileMode.Open, FileAccess.Read));
            string ports = "," + ele.GetAttribute("Ports") + ",";
            _portIn = ports.Contains(",In,");
            _portNext = ports.Contains(",Next,");
            _portGo = ports.Contains(",Go,");
            _blockName = ele.HasAttribute("BlockName") ? ele.GetAttribute("BlockName") : _name;
            _template = ele.GetAttribute("Template");
            _params = new List<InstParam>();
            foreach (XmlElement p in ele.GetElementsByTagName("Param"))
                _params.Add(new InstParam(p));
        }

        public string Name { get { return _name; } }
        public InstructionType InstType { get { return _type; } }
        public Shape TypeShape { get { return _shape; } }
        public Bitmap Icon { get { return _icon; } }
        public bool HasPortIn { get { return _portIn; } }
        public bool HasPortNext { get { return _portNext; } }
        public bool HasPortGo { get { return _portGo; } }
        public string BlockName { get { return _blockName; } }
        /// <summary>
        /// Statements separated by ';' as AssemblePiece reads them; $P1, $P2 .. take the
        /// parameter values, $O1 the next block, $O2 the go block and $S the called sub.
        /// </summary>
        public string Template { get { return _template; } }
        public int ParamCount { get { return _params.Count; } }
        public InstParam this[int index] { get { return _params[index]; } }

        /// <summary>
        /// The index of the parameter with that name, -1 if there is none.
        /// </summary>
        public int ParamIndex(string name)
        {
            return _params.FindIndex(delegate(InstParam p) { return p.Name == name; });
        }
    }
}
