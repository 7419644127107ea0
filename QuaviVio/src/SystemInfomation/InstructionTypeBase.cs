/*
 * Reads the block-type catalogue from one XML file into classes, each holding its types, and
 * answers lookups by name. Instance builds the catalogue on first use, so the file is read then,
 * and a load failure throws from that first access. Type lookups scan the classes in file order
 * and return the first type whose name matches.
 */
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using DorveNia;

namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// A class of block types, as the instruction tree lists them.
    /// </summary>
    public class InstClass : IEnumerable<InstructionTypeInfo>
    {
        protected string _name;
        protected List<InstructionTypeInfo> _types = new List<InstructionTypeInfo>();

        internal InstClass(XmlElement ele)
        {
            _name = ele.GetAttribute("Name");
            // GetElementsByTagName collects all descendant Type elements, not only direct
            // children.
            foreach (XmlElement t in ele.GetElementsByTagName("Type"))
                _types.Add(new InstructionTypeInfo(t));
        }

        public string Name { get { return _name; } }

        public InstructionTypeInfo TypeByName(string name)
        {
            // Ordinal, case-sensitive match; the first type with the name wins.
            return _types.Find(delegate(InstructionTypeInfo t) { return t.Name == name; });
        }

        public IEnumerator<InstructionTypeInfo> GetEnumerator()
        {
            return _types.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _types.GetEnumerator();
        }
    }

    /// <summary>
    /// Singleton catalogue of the block types, read from Config\instructions.xml under the
    /// install path.
    /// </summary>
    public class InstructionTypeBase : IEnumerable<InstClass>
    {
        protected List<InstClass> _classes = new List<InstClass>();
        protected static InstructionTypeBase _instance;

        protected InstructionTypeBase()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, no external resources are fetched while parsing.
            doc.XmlResolver = null;
            doc.Load(CommonFunctions.InstallPath + "Config\\instructions.xml");
            // Class elements at any depth below the root become classes, in document order.
            foreach (XmlElement c in doc.DocumentElement.GetElementsByTagName("Class"))
                _classes.Add(new InstClass(c));
        }

        public static InstructionTypeBase Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new InstructionTypeBase();
                return _instance;
            }
        }

        public InstClass ClassByName(string name)
        {
            return _classes.Find(delegate(InstClass c) { return c.Name == name; });
        }

        /// <summary>
        /// Null when no class holds a type of that name.
        /// </summary>
        public InstructionTypeInfo TypeByName(string name)
        {
            foreach (InstClass c in _classes)
            {
                // When two classes hold a type of the same name, the one read first is returned.
                InstructionTypeInfo t = c.TypeByName(name);
                if (t != null)
                    return t;
            }
            return null;
        }

        public IEnumerator<InstClass> GetEnumerator()
        {
            return _classes.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _classes.GetEnumerator();
        }
    }
}
