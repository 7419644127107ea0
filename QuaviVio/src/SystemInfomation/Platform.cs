/*
 * Supplies one shared description of the robot controller's capacities (input, output, motor and
 * variable counts, plus interrupt support), starting from constructor defaults that are
 * overwritten from an INI file on first access to Instance.
 */
namespace QuaviVio.SystemInfomation
{
    public class Platform
    {
        public bool SupportInterrupt { get { return _bSupportInterrupt; } }
        public int InputCount { get { return _inputCount; } }
        public int OutputCount { get { return _outputCount; } }
        public int MotoCount { get { return _motoCount; } }
        public int GlobalVarCount { get { return _globalVarCount; } }
        public int LocalVarCount { get { return _localVarCount; } }
        public string Name { get { return _name; } }
        protected string _name;
        protected int _inputCount;
        protected int _outputCount;
        protected int _motoCount;
        protected int _globalVarCount;
        protected int _localVarCount;
        protected bool _bSupportInterrupt;
        /// <summary>
        /// Protected, so instances come only from Instance or a subclass; interrupt support stays
        /// false here.
        /// </summary>
        protected Platform()
        {
            _name = "ZenvoNia Robot";
            _inputCount = 8;
            _outputCount = 8;
            _motoCount = 4;
            _globalVarCount = 8;
            _localVarCount = 8;
        }

        #region Singleton
        protected static Platform _platform;
        public static Platform Instance
        {
            get
            {
                if (_platform != null) return _platform;
                // Stored before the config is read, so if Create returns null, callers keep these
                // defaults.
                _platform = new Platform();
                DorveNia.SimpleConfig.ConfigFile cfg = DorveNia.SimpleConfig.ConfigFile.Create(DorveNia.CommonFunctions.InstallPath + "Config\\ZenvoNia.ini");
                if (cfg == null)
                {
                    return _platform;
                }

                // Once the file loads, every count comes from its Platform section instead of the
                // defaults; Name is never read from the file.
                _platform._inputCount = cfg.GetValue<int>("Platform", "InputCount");
                _platform._outputCount = cfg.GetValue<int>("Platform", "OutputCount");
                _platform._motoCount = cfg.GetValue<int>("Platform", "MotoCount");
                // A motor count of zero falls back to half the outputs, rounded down: 8 outputs
                // give 4 motors, 7 give 3.
                if (_platform._motoCount == 0)
                {
                    _platform._motoCount = _platform._outputCount / 2;
                }
                _platform._globalVarCount = cfg.GetValue<int>("Platform", "GlobalVarCount");
                _platform._localVarCount = cfg.GetValue<int>("Platform", "LocalVarCount");
                // Any nonzero integer counts as supported.
                _platform._bSupportInterrupt = cfg.GetValue<int>("Platform", "SupportInterrupt") != 0;
                return _platform;
            }
        }
        #endregion
    }
}
