// Where the server stand-ins (GameSparksServer, WebApiServer) keep their state between starts, written for
// this port: the folder named by the setting TCG_SERVER_DIR, else "server" inside the data folder
// (Application.persistentDataPath). Two data folders share one server when the setting names one folder.
using System;
using System.Collections.Generic;
using System.IO;
using GameSparks.Core;
using UnityEngine;

namespace StandIns
{
    public static class ServerFolder
    {
        public static string Path
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TCG_SERVER_DIR");
                if (string.IsNullOrEmpty(dir))
                {
                    dir = System.IO.Path.Combine(Application.persistentDataPath, "server");
                }
                Directory.CreateDirectory(dir);
                return dir;
            }
        }

        /// <summary>The state kept under the name, or null when there is none yet.</summary>
        public static Dictionary<string, object> Load(string name)
        {
            string file = System.IO.Path.Combine(Path, name + ".json");
            return File.Exists(file) ? GSJson.From(File.ReadAllText(file)) as Dictionary<string, object> : null;
        }

        public static void Save(string name, object state)
        {
            File.WriteAllText(System.IO.Path.Combine(Path, name + ".json"), GSJson.To(state));
        }
    }
}
