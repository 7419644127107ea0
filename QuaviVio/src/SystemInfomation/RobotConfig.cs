/*
 * Keeps editable display names for a robot's sensor ports, output ports, motors, global variables
 * and local variables, sized from the counts in Platform.Instance, and exposes them to
 * TypeDescriptor-based editors. RobotInfo owns five name arrays and builds one PropertyDescriptor
 * per name. Each descriptor stores a back-reference and an index, and routes GetValue, SetValue
 * and ResetValue to RobotInfo's matching Get or Set method while ignoring the component argument.
 * The converter classes offer suggested names in the editor's drop-down but still allow free text.
 * RobotInfoStore writes the same names to an XML file and reads them back into an existing
 * RobotInfo. ParamRange and VALUE_ENUMINFO are small value types kept alongside.
 */
using System.Xml;
using System;
using System.ComponentModel;

namespace QuaviVio.SystemInfomation
{
    /// <summary>
    /// Offers a fixed list of suggested sensor names for an input port's value, each name suffixed
    /// with the port index.
    /// </summary>
    public class InputConvert : StringConverter
    {
        /// <summary>
        /// Port index appended to every suggestion; set once by the constructor.
        /// </summary>
        private int _id;
        public InputConvert(int id)
        {
            _id = id;
        }
        /// <summary>
        /// True tells the editor to show the list from GetStandardValues as a drop-down.
        /// </summary>
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // For id 3 the first entry is "Optical reflective sensor No3". The list is rebuilt on
            // every call.
            string[] InTypeList = {"Optical reflective sensor No"+_id.ToString(), "Photosensor No"+_id.ToString(),
                                      "Feeler No"+ _id.ToString(),"Voice Sensor No"+ _id.ToString(),"Temperature sensor No"+_id.ToString()};
            return new StandardValuesCollection(InTypeList);
        }

        /// <summary>
        /// Returning false keeps the list as suggestions only, so the user may still type any name.
        /// </summary>
        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }

    /// <summary>
    /// Converter for motor names that offers no drop-down list, so the value is edited as plain
    /// text.
    /// </summary>
    public class MotoConvert : StringConverter
    {
        private int _id;
        public MotoConvert(int id)
        {
            // Accepts ids from 0 through MotoCount inclusive and throws otherwise.
            // MotoPropertyDescriptor.Converter creates a new instance on each access, so an
            // out-of-range id surfaces as an exception when the converter is requested.
            if (id > Platform.Instance.MotoCount || id < 0)
                throw new Exception("Invalid moto id");
            _id = id;
        }
        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            // False means the editor shows no drop-down, so no GetStandardValues override is
            // needed here.
            return false;
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }

    /// <summary>
    /// Suggests two output-device names for a port as a non-exclusive list, with the port index
    /// appended to each.
    /// </summary>
    public class OutputConvert : StringConverter
    {
        private int _id;
        public OutputConvert(int id)
        {
            _id = id;
        }

        public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            // For id 1 this yields "LBD No1" and "electromagnet No1".
            string[] InTypeList = {"LBD No"+_id.ToString(),"electromagnet No"+ _id.ToString() };
            return new StandardValuesCollection(InTypeList);
        }

        public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
        {
            return false;
        }
    }

    /// <summary>
    /// Exposes one entry of the RobotInfo input-name array as an editable string property.
    /// </summary>
    public class InputPropertyDescriptor : PropertyDescriptor
    {
        private RobotInfo _robot;
        private int _id = 0;
        /// <summary>
        /// The base name "Sensor propertires " + id gives each input descriptor a distinct Name. A
        /// null RobotInfo is rejected because every value access goes through it.
        /// </summary>
        public InputPropertyDescriptor(RobotInfo ri, int id)
            : base("Sensor propertires " + id, null)
        {
            if (ri == null)
            {
                throw new Exception("Invalid robot config.");
            }
            _id = id;

            _robot = ri;
        }
        public override string Category
        {
            get
            {
                // All input descriptors share this category, so the editor groups the sensor
                // entries together.
                return "Sensor naming";
            }
        }
        public override string Description
        {
            get
            {
                return "Sensor at port " + _id;
            }
        }
        public override string DisplayName
        {
            get
            {
                // Port numbering is shown zero-based, so the first port reads "Input port 0".
                return "Input port " + _id.ToString();
            }
        }
        public override TypeConverter Converter
        {
            get
            {
                // A new InputConvert is created on each access, carrying this port's index into
                // its suggestions.
                return new InputConvert(_id);
            }
        }
        /// <summary>
        /// The component argument is ignored and the value is written to the RobotInfo captured at
        /// construction. A value that is not a string makes the cast throw InvalidCastException.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            _robot.SetInputName(_id, (string)value);
        }
        /// <summary>
        /// Returns null only if the index lies outside the platform's current input count.
        /// </summary>
        public override object GetValue(object component)
        {
            return _robot.GetInputName(_id);
        }
        /// <summary>
        /// Always true, so the reset command is available for every input.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return true;
        }
        public override Type ComponentType
        {
            get
            {
                return typeof(string);
            }
        }
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void ResetValue(object component)
        {
            // Restores the same "Sensor n" text that the RobotInfo constructor assigns, e.g.
            // "Sensor 2" for port 2.
            _robot.SetInputName(_id, "Sensor " + _id);
        }
        /// <summary>
        /// Reports that the value needs no designer serialization. Names are written to disk
        /// through RobotInfoStore instead.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
    /// <summary>
    /// Robot config information
    /// 2008.8.7
    /// </summary>
    public class RobotInfo : ICustomTypeDescriptor
    {
        /// <summary>
        /// Allocates each name array from the platform counts read at construction and fills it
        /// with a default name, then builds the descriptor array. The bounds checks in the Get and
        /// Set methods read the counts again, so they assume the counts have not changed since
        /// construction.
        /// </summary>
        public RobotInfo()
        {
            Platform p = Platform.Instance;
            _inNames = new string[p.InputCount];
            for (int i = 0; i < p.InputCount; ++i)
            {
                _inNames[i] = "Sensor " + i;
            }
            _outNames = new string[p.OutputCount];
            for (int i = 0; i < p.OutputCount; ++i)
            {
                _outNames[i] = "Output port " + i;
            }
            _motoNames = new string[p.MotoCount];
            for (int i = 0; i < p.MotoCount; ++i)
            {
                _motoNames[i] = "Moto " + i;
            }
            _globalVarNames = new string[p.GlobalVarCount];
            for (int i = 0; i < p.GlobalVarCount; ++i)
            {
                // Globals are lettered from 'A': index 0 is "Variable A" and index 2 is "Variable
                // C".
                _globalVarNames[i] = "Variable " + (char)('A' + i);
            }
            _localVarNames = new string[p.LocalVarCount];
            for (int i = 0; i < p.LocalVarCount; ++i)
            {
                // Locals start one letter past 'a': index 0 is "Variable b" and index 1 is
                // "Variable c".
                _localVarNames[i] = "Variable " + (char)('a' + i + 1);
            }


            // With 4 inputs, 2 outputs, 2 motors, 3 globals and 3 locals, num is 14. The
            // descriptors then fill slots 0-3, 4-5, 6-7, 8-10 and 11-13 in that order, which is
            // also the order in which editors receive them.
            int num = p.InputCount + p.OutputCount + p.MotoCount + p.GlobalVarCount + p.LocalVarCount;
            _props = new PropertyDescriptor[num];
            // j is the running slot shared by all five loops, so the loop order fixes each kind's
            // position in _props.
            int j = 0;
            for (int i = 0; i < p.InputCount; ++i)
            {
                // Descriptors capture this instance before the constructor finishes. They only
                // read it when a value is accessed, and by then every name array is filled.
                _props[j++] = new InputPropertyDescriptor(this, i);
            }
            for (int i = 0; i < p.OutputCount; ++i)
            {
                _props[j++] = new OutputPropertyDescriptor(this, i);
            }
            for (int i = 0; i < p.MotoCount; ++i)
            {
                _props[j++] = new MotoPropertyDescriptor(this, i);
            }
            for (int i = 0; i < p.GlobalVarCount; ++i)
            {
                _props[j++] = new GlobalPropertyDescriptor(this, i);
            }
            for (int i = 0; i < p.LocalVarCount; ++i)
            {
                _props[j++] = new LocalPropertyDescriptor(this, i);
            }
        }
        /// <summary>
        /// 传感器的名称 （端口 0，1 .. n)
        /// </summary>
        protected string[] _inNames;

        /// <summary>
        /// 输出设备的名称　．
        /// </summary>
        protected string[] _outNames;

        /// <summary>
        /// 马达的名称
        /// </summary>
        protected string[] _motoNames;

        /// <summary>
        /// 全局变量的名称
        /// </summary>
        protected string[] _globalVarNames;

        /// <summary>
        /// 局部变量的名称
        /// </summary>
        protected string[] _localVarNames;
        /// <summary>
        /// 属性　描述
        /// </summary>
        protected PropertyDescriptor[] _props = null;
        #region PropertyDescriptor
        /// <summary>
        /// 获取属性数组
        /// </summary>
        public PropertyDescriptor[] PropertyDescriptorArray
        {
            // Returns the array itself, so a caller that replaces its elements changes what
            // GetProperties reports.
            get
            {
                return _props;
            }
        }
        #endregion
        #region Set/Get
        /// <summary>
        /// 设置idx 指定输入端口设备的名称
        /// </summary>
        /// <param name="name">端口设备的名称</param>
        /// <param name="idx">端口的索引, ( 0 - n)</param>
        public void SetInputName(int idx, string name)
        {
            // An index outside 0 to InputCount-1 is ignored silently rather than throwing. Each
            // Set method here follows the same rule against its own platform count.
            if (idx < 0 || idx >= Platform.Instance.InputCount)
                return;
            _inNames[idx] = name;
        }
        /// <summary>
        /// 设置idx 指定输出端口设备的名称
        /// </summary>
        /// <param name="name">端口设备的名称</param>
        /// <param name="idx">端口的索引, ( 0 - n)</param>
        public void SetOutputName(int idx, string name)
        {
            if (idx < 0 || idx >= Platform.Instance.OutputCount)
                return;
            _outNames[idx] = name;
        }

        /// <summary>
        /// 设置idx 指定马达的名称
        /// </summary>
        /// <param name="name">马达的名称</param>
        /// <param name="idx">马达的索引, ( 0 - n)</param>
        public void SetMotoName(int idx, string name)
        {
            if (idx < 0 || idx >= Platform.Instance.MotoCount)
                return;
            _motoNames[idx] = name;
        }

        /// <summary>
        /// 设置idx 指定全局变量的名称
        /// </summary>
        /// <param name="name">全局变量的名称</param>
        /// <param name="idx">全局变量的索引, ( 0 - n)</param>
        public void SetGlobalVarName(int idx, string name)
        {
            if (idx < 0 || idx >= Platform.Instance.GlobalVarCount)
                return;
            _globalVarNames[idx] = name;
        }

        /// <summary>
        /// 设置idx 指定局部变量的名称
        /// </summary>
        /// <param name="name">局部变量的名称</param>
        /// <param name="idx">局部变量的索引, ( 0 - n)</param>
        public void SetLocalVarName(int idx, string name)
        {
            if (idx < 0 || idx >= Platform.Instance.LocalVarCount)
                return;
            _localVarNames[idx] = name;
        }

        /// <summary>
        /// 通过端口索引获取名称
        /// </summary>
        /// <param name="idx">端口索引, (0-n)</param>
        /// <returns>端口上的那个设备的名称</returns>
        public string GetInputName(int idx)
        {
            // An out-of-range index returns null instead of throwing, and each Get method here
            // follows the same rule. Callers such as RobotInfoStore.Save pass that value on
            // unchanged.
            if (idx < 0 || idx >= Platform.Instance.InputCount)
                return null;
            return _inNames[idx];
        }
        /// <summary>
        /// 通过端口索引获取名称
        /// </summary>
        /// <param name="idx">端口索引, (0-n)</param>
        /// <returns>端口上的那个设备的名称</returns>
        public string GetOutputName(int idx)
        {
            if (idx < 0 || idx >= Platform.Instance.OutputCount)
                return null;
            return _outNames[idx];
        }

        /// <summary>
        /// 通过马达索引获取名称
        /// </summary>
        /// <param name="idx">马达索引, (0-n)</param>
        /// <returns>马达的名称</returns>
        public string GetMotoName(int idx)
        {
            if (idx < 0 || idx >= Platform.Instance.MotoCount)
                return null;
            return _motoNames[idx];
        }

        /// <summary>
        /// 获取全局变量的名称
        /// </summary>
        /// <param name="idx">全局变量的索引, (0-n)</param>
        /// <returns>全局变量的名称</returns>
        public string GetGlobalName(int idx)
        {
            if (idx < 0 || idx >= Platform.Instance.GlobalVarCount)
                return null;
            return _globalVarNames[idx];
        }

        /// <summary>
        /// 获取局部变量的名称
        /// </summary>
        /// <param name="idx">局部变量的索引, (0-n)</param>
        /// <returns>局部变量的名称</returns>
        public string GetLocalName(int idx)
        {
            if (idx < 0 || idx >= Platform.Instance.LocalVarCount)
                return null;
            return _localVarNames[idx];
        }
        #endregion
        #region ICustomTypeDescriptor 成员
        /// <summary>
        /// Built lazily on the first GetAttributes call and reused afterwards.
        /// </summary>
        AttributeCollection _attributes = null;
        /// <summary>
        /// 获取特性集合
        /// </summary>
        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            if (_attributes == null)
            {
                // Carries only a DisplayName attribute for the whole object.
                _attributes = new AttributeCollection(new Attribute[] { new DisplayNameAttribute("Robot propertires") });
            }
            return _attributes;
        }
        /// <summary>
        /// 获取类名
        /// </summary>
        string ICustomTypeDescriptor.GetClassName()
        {
            return "Robot propertires";
        }

        /// <summary>
        /// 获取组件的名字
        /// </summary>
        string ICustomTypeDescriptor.GetComponentName()
        {
            return "RobotInfomation";
        }
        System.ComponentModel.TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            // The object as a whole is converted with a plain StringConverter.
            return new StringConverter();
        }
        System.ComponentModel.EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            return null;
        }
        System.ComponentModel.PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            return null;
        }
        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            return null;
        }
        System.ComponentModel.EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            return EventDescriptorCollection.Empty;
        }
        System.ComponentModel.EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            return EventDescriptorCollection.Empty;
        }
        System.ComponentModel.PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            // The attribute filter is ignored. Both overloads wrap the same full _props array, so
            // filtering by attribute has no effect.
            return new PropertyDescriptorCollection(_props);
        }

        System.ComponentModel.PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            return new PropertyDescriptorCollection(_props);
        }

        object ICustomTypeDescriptor.GetPropertyOwner(System.ComponentModel.PropertyDescriptor pd)
        {
            return new PropertyDescriptorCollection(_props);
        }
        #endregion
    }

    /// <summary>
    /// Output Property Description
    /// </summary>
    public class OutputPropertyDescriptor :
        PropertyDescriptor
    {
        /// <summary>
        /// Owning RobotInfo; each read and write of this output's name is forwarded to it.
        /// </summary>
        private RobotInfo _robot;
        private int _id = 0;
        /// <summary>
        /// The base name includes the index so each output descriptor has a distinct Name. A null
        /// RobotInfo is rejected before any value access can use it.
        /// </summary>
        public OutputPropertyDescriptor(RobotInfo ri, int id)
            : base("Output propertires " + id, null)
        {
            if (ri == null)
            {
                throw new Exception("Invalid Robot Config");
            }
            _id = id;
            _robot = ri;
        }
        public override string Category
        {
            get
            {
                return "Ouput port";
            }
        }
        public override string Description
        {
            get
            {
                return "Output equipment at port " + _id;
            }
        }
        public override string DisplayName
        {
            get
            {
                return "Output port " + _id.ToString();
            }
        }
        public override TypeConverter Converter
        {
            get
            {
                // A new OutputConvert is created on each access with this port's index.
                return new OutputConvert(_id);
            }
        }
        public override Type ComponentType
        {
            get
            {
                return typeof(string);
            }
        }
        /// <summary>
        /// As for inputs, the component is ignored and the value is cast to string before being
        /// stored.
        /// </summary>
        public override void SetValue(object component, object value)
        {
            _robot.SetOutputName(_id, (string)value);
        }
        public override object GetValue(object component)
        {
            return _robot.GetOutputName(_id);
        }
        public override bool CanResetValue(object component)
        {
            return true;
        }
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void ResetValue(object component)
        {

            // Writes "Output port n", the same default the RobotInfo constructor uses, e.g.
            // "Output port 1".
            _robot.SetOutputName(_id, "Output port " + _id.ToString());
        }
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }


    /// <summary>
    /// Exposes one motor name from RobotInfo as an editable string property.
    /// </summary>
    public class MotoPropertyDescriptor :
        PropertyDescriptor
    {
        private RobotInfo _robot;
        private int _id = 0;
        public MotoPropertyDescriptor(RobotInfo ri, int id)
            : base("Moto propertires " + id, null)
        {
            if (ri == null)
            {
                throw new Exception("Invalid Robot Config");
            }
            _id = id;
            _robot = ri;
        }
        public override string Category
        {
            get
            {
                return "Moto Proerty";
            }
        }
        public override string Description
        {
            get
            {
                return "Moto " + _id;
            }
        }
        public override string DisplayName
        {
            get
            {
                // The display text has no space before the index, e.g. "Moto3".
                return "Moto" + _id.ToString();
            }
        }
        public override TypeConverter Converter
        {
            get
            {
                // Each access constructs a MotoConvert, whose constructor throws for an index
                // outside 0 through MotoCount.
                return new MotoConvert(_id);
            }
        }
        public override Type ComponentType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void SetValue(object component, object value)
        {
            _robot.SetMotoName(_id, (string)value);
        }
        public override object GetValue(object component)
        {
            return _robot.GetMotoName(_id);
        }
        public override bool CanResetValue(object component)
        {
            return true;
        }
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void ResetValue(object component)
        {

            // Reset writes "Moto" plus the index with no space, e.g. "Moto2" for index 2. This is
            // not the "Moto 2" text the RobotInfo constructor assigns.
            _robot.SetMotoName(_id, "Moto" + _id.ToString());
        }
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    /// <summary>
    /// Global variable descriptors
    /// </summary>
    public class GlobalPropertyDescriptor :
        PropertyDescriptor
    {
        /// <summary>
        /// Owning RobotInfo, through which the global variable name at _id is read and written.
        /// </summary>
        private RobotInfo _robot;
        private int _id = 0;
        public GlobalPropertyDescriptor(RobotInfo ri, int id)
            : base("Global variable Properties " + id, null)
        {
            if (ri == null)
            {
                throw new Exception("Invalid Robot Config");
            }
            _id = id;
            _robot = ri;
        }
        public override string Category
        {
            get
            {
                return "Global variable";
            }
        }
        public override string Description
        {
            get
            {
                // Description counts from 0 while DisplayName counts from 1. Index 0 reads "Global
                // variable no0" here and "Global variable no1" as its display name.
                return "Global variable no" + _id;
            }
        }
        public override string DisplayName
        {
            get
            {
                return "Global variable no" + (_id + 1).ToString();
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                // A plain StringConverter, so no suggestions are offered for variable names.
                return new StringConverter();
            }
        }

        public override void SetValue(object component, object value)
        {
            _robot.SetGlobalVarName(_id, (string)value);
        }
        public override object GetValue(object component)
        {
            return _robot.GetGlobalName(_id);
        }
        public override bool CanResetValue(object component)
        {
            return true;
        }
        public override Type ComponentType
        {
            get
            {
                return typeof(string);
            }
        }
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void ResetValue(object component)
        {

            // Reset gives "Global variable no" plus the one-based index, e.g. "Global variable
            // no1" for index 0. This replaces the lettered default that the RobotInfo constructor
            // set.
            _robot.SetGlobalVarName(_id, "Global variable no" + (_id + 1).ToString());
        }
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    /// <summary>
    /// Property edit for local variables
    /// </summary>
    public class LocalPropertyDescriptor :
        PropertyDescriptor
    {
        private RobotInfo _robot;
        private int _id = 0;
        /// <summary>
        /// A null RobotInfo is rejected, as with the other descriptors, because every value access
        /// goes through it.
        /// </summary>
        public LocalPropertyDescriptor(RobotInfo ri, int id)
            : base("Global variable propertires " + id, null)
        {
            if (ri == null)
            {
                throw new Exception("Invalid Robot Config");
            }
            _id = id;
            _robot = ri;
        }
        public override string Category
        {
            get
            {
                return "Local variable";
            }
        }
        public override string Description
        {
            get
            {
                // Both Description and DisplayName are one-based, e.g. index 0 shows "Local
                // variable no1" and "Local variable1".
                return "Local variable no" + (_id + 1).ToString();
            }
        }
        public override string DisplayName
        {
            get
            {
                return "Local variable" + (_id + 1).ToString();
            }
        }

        public override TypeConverter Converter
        {
            get
            {
                return new StringConverter();
            }
        }
        public override Type ComponentType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void SetValue(object component, object value)
        {
            _robot.SetLocalVarName(_id, (string)value);
        }
        public override object GetValue(object component)
        {
            return _robot.GetLocalName(_id);
        }
        public override bool CanResetValue(object component)
        {
            return true;
        }
        public override bool IsReadOnly
        {
            get
            {
                return false;
            }
        }
        public override Type PropertyType
        {
            get
            {
                return typeof(string);
            }
        }
        public override void ResetValue(object component)
        {

            // Reset writes "Local variable" plus the one-based index, e.g. "Local variable1" for
            // index 0.
            _robot.SetLocalVarName(_id, "Local variable" + (_id + 1).ToString());
        }
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }

    /// <summary>
    /// This class is used to store and load the robot config file.
    /// </summary>
    public class RobotInfoStore
    {
        #region Public Static Functions
        /// <summary>
        /// 将robot的配置保存到文件名为filename的文件中.
        /// </summary>
        /// <param name="filename">配置信息的文件, 以xml格式存储</param>
        /// <param name="robot">要保存的配置.</param>
        public static void Save(string filename, RobotInfo robot)
        {
            // Builds a single RobotInfo root element with one child element per name, grouped by
            // kind in the same order as the descriptors. Each child carries its zero-based index
            // in an id attribute and the name as its text, e.g. an Input element with id "0" and
            // text "Sensor 0".
            XmlDocument doc = new XmlDocument();
            XmlElement root = doc.CreateElement("RobotInfo");
            doc.AppendChild(root);
            // Counts come from the platform at save time, so the file holds as many entries of
            // each kind as the platform then reports.
            Platform p = Platform.Instance;
            for (int i = 0; i < p.InputCount; ++i)
            {
                XmlElement e = doc.CreateElement("Input");
                e.SetAttribute("id", Convert.ToString(i));
                e.InnerText = robot.GetInputName(i);
                root.AppendChild(e);
            }
            for (int i = 0; i < p.OutputCount; ++i)
            {
                XmlElement e = doc.CreateElement("Output");
                e.SetAttribute("id", Convert.ToString(i));
                e.InnerText = robot.GetOutputName(i);
                root.AppendChild(e);
            }
            for (int i = 0; i < p.MotoCount; ++i)
            {
                XmlElement e = doc.CreateElement("Moto");
                e.SetAttribute("id", Convert.ToString(i));
                e.InnerText = robot.GetMotoName(i);
                root.AppendChild(e);
            }
            for (int i = 0; i < p.GlobalVarCount; ++i)
            {
                XmlElement e = doc.CreateElement("GlobalVar");
                e.SetAttribute("id", Convert.ToString(i));
                e.InnerText = robot.GetGlobalName(i);
                root.AppendChild(e);
            }
            for (int i = 0; i < p.LocalVarCount; ++i)
            {
                XmlElement e = doc.CreateElement("LocalVar");
                e.SetAttribute("id", Convert.ToString(i));
                e.InnerText = robot.GetLocalName(i);
                root.AppendChild(e);
            }
            // XmlDocument.Save creates the file or overwrites an existing one of that name.
            doc.Save(filename);
        }
        /// <summary>
        /// 将文件名为filename的文件载入到robot中.
        /// </summary>
        /// <param name="filename">配置信息的文件(XML)</param>
        /// <param name="robot">要读取的配置目标.</param>
        public static void Load(string filename, RobotInfo robot)
        {
            // Load fills an existing RobotInfo. Names whose ids do not appear in the file keep
            // their current values.
            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            XmlElement root = doc.DocumentElement;
            // GetElementsByTagName matches Input elements at any depth below the root, not only
            // its direct children.
            XmlNodeList nodes = root.GetElementsByTagName("Input");
            foreach (XmlNode node in nodes)
            {
                string name = ((XmlElement)node).InnerText;
                // Convert.ToInt32 throws FormatException when the id attribute is missing
                // (GetAttribute then returns an empty string) or not numeric. That aborts the load
                // after earlier names have already been applied.
                int id = Convert.ToInt32(((XmlElement)node).GetAttribute("id"));
                // Ids outside the platform's current input range are skipped. If an id appears
                // twice, the later element wins.
                if (id >= 0 && id < Platform.Instance.InputCount)
                    robot.SetInputName(id, name);
            }
            // Outputs, motors, globals and locals go through the same parse, range check and set
            // steps as inputs, each against its own platform count.
            nodes = root.GetElementsByTagName("Output");
            foreach (XmlNode node in nodes)
            {
                string name = ((XmlElement)node).InnerText;
                int id = Convert.ToInt32(((XmlElement)node).GetAttribute("id"));
                if (id >= 0 && id < Platform.Instance.OutputCount)
                    robot.SetOutputName(id, name);
            }
            nodes = root.GetElementsByTagName("Moto");
            foreach (XmlNode node in nodes)
            {
                string name = ((XmlElement)node).InnerText;
                int id = Convert.ToInt32(((XmlElement)node).GetAttribute("id"));
                if (id >= 0 && id < Platform.Instance.MotoCount)
                    robot.SetMotoName(id, name);
            }
            nodes = root.GetElementsByTagName("GlobalVar");
            foreach (XmlNode node in nodes)
            {
                string name = ((XmlElement)node).InnerText;
                int id = Convert.ToInt32(((XmlElement)node).GetAttribute("id"));
                if (id >= 0 && id < Platform.Instance.GlobalVarCount)
                    robot.SetGlobalVarName(id, name);
            }
            nodes = root.GetElementsByTagName("LocalVar");
            foreach (XmlNode node in nodes)
            {
                string name = ((XmlElement)node).InnerText;
                int id = Convert.ToInt32(((XmlElement)node).GetAttribute("id"));
                if (id >= 0 && id < Platform.Instance.LocalVarCount)
                    robot.SetLocalVarName(id, name);
            }
        }
        #endregion
    }
    /// <summary>
    /// Parameter range
    /// </summary>
    public struct ParamRange
    {
        /// <summary>
        /// minimum value
        /// </summary>
        private int _minvalue;

        /// <summary>
        /// Maximum Value
        /// </summary>
        private int _maxvalue;

        /// <summary>
        /// coonstruct
        /// </summary>
        public ParamRange(int min, int max)
        {
            // Arguments may come in either order: ParamRange(10, 3) gives Min 3 and Max 10.
            _maxvalue = Math.Max(min, max);
            _minvalue = Math.Min(min, max);
        }

        /// <summary>
        /// Minimum 
        /// </summary>
        public int Min
        {
            get
            {
                return _minvalue;
            }
            set
            {
                // A new minimum above the current maximum is ignored silently. With Max 10,
                // setting Min to 12 leaves Min unchanged, while Min equal to Max is allowed.
                if (value > _maxvalue)
                    return;
                _minvalue = value;
            }
        }


        /// <summary>
        /// Max Value
        /// </summary>
        public int Max
        {
            get
            {
                return _maxvalue;
            }
            set
            {
                // A maximum below the current minimum is dropped in the same way, so Min stays at
                // or below Max after any assignment through these properties. A
                // default-constructed ParamRange has both at 0.
                if (value < _minvalue)
                    return;
                _maxvalue = value;
            }
        }

    }

    /// <summary>
    /// Pairs an integer parameter value with its display name.
    /// </summary>
    public struct VALUE_ENUMINFO
    {
        public int paramvalue;				/* param value */
        public string name;				/* desp value */

        public VALUE_ENUMINFO(string n, int val)
        {
            paramvalue = val;
            // Clone is called on n, so a null name throws NullReferenceException. For strings,
            // Clone returns the same instance.
            name = (string)n.Clone();
        }
    }
}
