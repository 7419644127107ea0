/*
 * Provides one shared Settings instance, created on first access.
 */
using System.Configuration;

namespace CanvasSystem.Properties {
    public class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings m_Value;

        private static object m_SyncObject = new object();

        public static Settings Value
        {
            get
            {
                // Double-checked creation: the outer test skips the lock once the instance exists,
                // and the inner test under the lock stops two racing threads from each creating
                // one.
                if ((m_Value == null))
                {
                    System.Threading.Monitor.Enter(m_SyncObject);
                    try
                    {
                        if ((m_Value == null))
                        {
                            m_Value = new Settings();
                        }
                    }
                    finally
                    {
                        System.Threading.Monitor.Exit(m_SyncObject);
                    }
                }
                return m_Value;
            }
        }

        public Settings()
        {
        }

    }
}
