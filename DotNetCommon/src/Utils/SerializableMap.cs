/*
 * Keeps a string-to-string dictionary and converts it to one flat string and back. Each pair is
 * written as the Base64 key, a comma, the Base64 value and a semicolon. LoadMap empties the map
 * before reading such a string.
 */
using JalraLia.NET.Common.Utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DotNetCommon.Utils
{
    public class SerializableMap
    {
        private Dictionary<string, string> m_Map;

        public SerializableMap()
        {
            m_Map = new Dictionary<string, string>();
        }

        public void AddPair(string sParam, string sValue)
        {
            // Dictionary.Add throws ArgumentException when the key is already present, and LoadMap
            // input with a repeated key fails the same way.
            m_Map.Add(sParam, sValue);
        }

        public void RemoveValue(string sParam)
        {
            if (m_Map.ContainsKey(sParam))
            {
                m_Map.Remove(sParam);
            }
        }

        /// <summary>
        /// Returns the live dictionary, so changes made through it show up in this map.
        /// </summary>
        public Dictionary<string, string> GetMap()
        {
            return m_Map;
        }

        public Boolean GetValue(string sParam, out string sValue)
        {
            return m_Map.TryGetValue(sParam, out sValue);
        }

        public void Clear()
        {
            m_Map.Clear();
        }

        public void SaveMap(out string sMap)
        {
            sMap = "";

            foreach (KeyValuePair<string, string> pair in m_Map)
            {
                sMap += DSUtils.StrToBase64(pair.Key) + "," + DSUtils.StrToBase64(pair.Value) + ";";
            }
        }

        public void LoadMap(string sMap)
        {
            m_Map.Clear();
            // The trailing ';' leaves an empty last piece; ParseParam ignores it, along with any
            // piece that does not split into exactly two parts.
            string[] pairs = sMap.Split(';');

            foreach (string pair in pairs)
            {
                ParseParam(pair);
            }
        }

        private void ParseParam(string sParam)
        {
            string[] str_Result = sParam.Split(',');

            if (str_Result.Count() == 2)
            {
                string sKey   = DSUtils.Base64ToStr(str_Result[0]);
                string sValue = DSUtils.Base64ToStr(str_Result[1]);

                m_Map.Add(sKey, sValue);
            }
        }
    }
}
