// Stand-in for the engine's COM type library (EngineLib): the engine's settings, an in-memory store by section and name.
using System.Collections.Generic;

namespace EngineLib
{
    public interface ISettings
    {
        int GetInt(string name, string section, int defaultValue);
        int GetIntGlobal(string name, string section, int defaultValue);
        string GetString(string name, string section, string defaultValue);
        string GetStringGlobal(string name, string section, string defaultValue);
        string GetDecryptedString(string name, string section, string defaultValue, string key);
        void SetInt(string name, string section, int value);
        void SetIntGlobal(string name, string section, int value);
        void SetString(string name, string section, string value);
        void SetStringGlobal(string name, string section, string value);
        void SetEncryptedString(string name, string section, string value, string key);
        int GetAutomount();
    }

    internal class EngineSettings : ISettings
    {
        private readonly Dictionary<(string, string), object> user = new Dictionary<(string, string), object>();
        private readonly Dictionary<(string, string), object> global = new Dictionary<(string, string), object>();

        private static T Get<T>(Dictionary<(string, string), object> store, string name, string section, T defaultValue)
        {
            object value;
            return store.TryGetValue((section, name), out value) && value is T ? (T)value : defaultValue;
        }

        public int GetInt(string name, string section, int defaultValue)
        {
            return Get(user, name, section, defaultValue);
        }

        public int GetIntGlobal(string name, string section, int defaultValue)
        {
            return Get(global, name, section, defaultValue);
        }

        public string GetString(string name, string section, string defaultValue)
        {
            return Get(user, name, section, defaultValue);
        }

        public string GetStringGlobal(string name, string section, string defaultValue)
        {
            return Get(global, name, section, defaultValue);
        }

        public string GetDecryptedString(string name, string section, string defaultValue, string key)
        {
            return Get(user, name, section, defaultValue);
        }

        public void SetInt(string name, string section, int value)
        {
            user[(section, name)] = value;
        }

        public void SetIntGlobal(string name, string section, int value)
        {
            global[(section, name)] = value;
        }

        public void SetString(string name, string section, string value)
        {
            user[(section, name)] = value;
        }

        public void SetStringGlobal(string name, string section, string value)
        {
            global[(section, name)] = value;
        }

        public void SetEncryptedString(string name, string section, string value, string key)
        {
            user[(section, name)] = value;
        }

        public int GetAutomount()
        {
            return GetInt("Automount", "Config", 0);
        }
    }
}
