// Stand-in for the game's script host: the Script base class and its ini settings.
// The host raises Tick once a frame and KeyDown / KeyUp for every key, through the Raise methods.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace GTA
{
    public abstract class Script
    {
        public event EventHandler Tick;
        public event KeyEventHandler KeyDown;
        public event KeyEventHandler KeyUp;

        // We let the game run on while the script waits; here that is plain time passing.
        public static void Wait(int ms)
        {
            Thread.Sleep(ms);
        }

        public void RaiseTick()
        {
            Game.FrameStarted();
            Tick?.Invoke(this, EventArgs.Empty);
        }

        public void RaiseKeyDown(Keys key)
        {
            KeyDown?.Invoke(this, new KeyEventArgs(key));
        }

        public void RaiseKeyUp(Keys key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs(key));
        }
    }

    public class ScriptSettings
    {
        private readonly Dictionary<string, string> VALUES = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        // We read "[Section]" headers and "key=value" lines; ';' starts a comment. A missing file gives empty settings.
        public static ScriptSettings Load(string path)
        {
            var settings = new ScriptSettings();
            string section = "";
            if (!File.Exists(path))
            {
                return settings;
            }
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith(";"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    settings.VALUES[section + "]" + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
            return settings;
        }

        public string GetValue(string section, string name)
        {
            string value;
            return VALUES.TryGetValue(section + "]" + name, out value) ? value : null;
        }

        public T GetValue<T>(string section, string name, T defaultValue)
        {
            string value = GetValue(section, name);
            if (value == null)
            {
                return defaultValue;
            }
            try
            {
                if (typeof(T).IsEnum)
                {
                    return (T)Enum.Parse(typeof(T), value, true);
                }
                return (T)Convert.ChangeType(value, typeof(T));
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
