/*
 * Reads and writes INI files through the Win32 profile-string functions. An instance is bound to
 * one file path and writes default Setting entries when they are absent, while GetKeys reads a
 * whole section of any file into a dictionary.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace D500point4
{
    class RW_INI
    {
        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(
            string section,string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(
            string section,string key, string def,
            StringBuilder retVal,int size, string filePath);

        [DllImport("kernel32.dll")]
        private static extern int GetPrivateProfileSection(string lpAppName, byte[] lpszReturnBuffer, int nSize, string lpFileName);

        public static Dictionary<string,string> GetKeys(string iniFile, string category)
        {
          byte[] buffer = new byte[2048];

          // A section that does not fit returns the size less 2: read it again into a larger
          // buffer.
          while (GetPrivateProfileSection(category, buffer, buffer.Length, iniFile) == buffer.Length - 2)
              buffer = new byte[buffer.Length * 2];

          // Entries arrive separated by null characters, so trimming the trailing nulls first
          // avoids empty entries.
          string[] tmp =  System.Text.Encoding.GetEncoding(0).GetString(buffer).Trim('\0').Split('\0');
            Dictionary<string, string> dic = new Dictionary<string, string>();
          foreach(String entry in tmp)
          {
              // Splitting only at the first '=' keeps later ones in the value, e.g. a=b=c gives
              // key a and value b=c.
              string[] tmp1 = entry.Split('=', 2);
              if (tmp1.Length < 2)
                  continue;
             // A repeated key keeps its first value, as GetPrivateProfileString reads it.
             dic.TryAdd(tmp1[0], tmp1[1]);
          }

          return dic;
        }

        public RW_INI(string iniPath)
        {
            path = iniPath;
            StringBuilder sb = new StringBuilder(255);
            // A zero-length result, for a missing or empty key, causes the default to be written.
            if (GetPrivateProfileString("Setting", "WindowTitle", "", sb, 255, path) == 0)
            {
                IniWritevalue("Setting", "WindowTitle", "TD-500.4 DSP V2");
            }
            if (GetPrivateProfileString("Setting", "Version", "", sb, 255, path) == 0)
            {
                IniWritevalue("Setting", "Version", "v1.7.5");
            }
        }

        public void IniWritevalue(string Section, string Key, string value)
        {
            WritePrivateProfileString(Section, Key, value, path);
        }

        public string IniReadvalue(string Section, string Key)
        {
            // A 255-character buffer truncates longer values, and a missing key yields an empty
            // string.
            StringBuilder temp = new StringBuilder(255);
            int i = GetPrivateProfileString(Section, Key, "", temp, 255, path);
            return temp.ToString();
        }
    }
}
