/*
 * Static helpers: a one-step angle wrap followed by a clamp, an optional host override taken from
 * the first line of a text file under the data path, and on/off player preferences stored as 0/1
 * integers.
 */
using System.IO;
using UnityEngine;

namespace Battlemass
{
    public static partial class plyUtil
    {
        /// <summary>
        /// The angle wraps by at most one turn before clamping; with limits -80..80, 370 becomes
        /// 10, and -400 becomes -40.
        /// </summary>
        public static float ClampAngle(float angle, float min, float max)
        {
            if (angle < -360f)
            {
                angle += 360f;
            }
            if (angle > 360f)
            {
                angle -= 360f;
            }
            return Mathf.Clamp(angle, min, max);
        }

        /// <summary>
        /// A missing file, an empty first line or any thrown exception leaves defaultUrl as the
        /// result.
        /// </summary>
        public static string ReadHostFile(string defaultUrl)
        {
            string ret = defaultUrl;
            try
            {
                var assetPath = Application.dataPath + "/StreamingAssets/hosts.txt";
                if (File.Exists(assetPath))
                {
                    StreamReader appReader = File.OpenText(assetPath);
                    string first = appReader.ReadLine();
                    if (!string.IsNullOrEmpty(first))
                    {
                        ret = first;
                    }
                    appReader.Close();
                }
            }
            catch
            {
            }
            return ret;
        }

        public static void SetPrefsBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }

        /// <summary>
        /// Any stored value other than 1 reads as false.
        /// </summary>
        public static bool GetPrefsBool(string key, bool defaultValue)
        {
            return PlayerPrefs.GetInt(key, defaultValue ? 1 : 0) == 1;
        }
    }
}
