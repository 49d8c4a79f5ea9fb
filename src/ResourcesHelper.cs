/*
 * Locates an asset file under the project's data folder and loads it through Resources.Load.
 * FindPathRecource turns the first matching file into a path relative to its Resources folder,
 * without the extension. FindResource loads that path, logging an error when loading fails and a
 * warning when no file matched, and returns null in both cases.
 */
using System;
using System.IO;
using UnityEngine;

public static class ResourcesHelper
{
    public static T FindResource<T>(string file) where T : UnityEngine.Object
    {
        string path = FindPathRecource(file);
        T resource = null;
        if (path != string.Empty)
        {
            resource = Resources.Load(path) as T;
            if (resource == null)
            {
                Debug.LogError("Error loading '" + file + "'");
            } else
            {
                Debug.Log("'" + file + "' loaded");
            }
        }
        else
        {
            Debug.LogWarning("'" + file + "' not found!");
        }

        return resource;
    }

    /// <summary>
    /// The data folder and the folders below it are searched, and the first name that starts with
    /// the file name wins, so "Enemy" may match "Enemy2.prefab".
    /// </summary>
    public static string FindPathRecource(string file)
    {
        string filename = Path.GetFileName(file);

        // Every folder below the data path is searched.
        string[] files = Directory.GetFiles(Application.dataPath, filename + "*", SearchOption.AllDirectories);
        string path = string.Empty;

        if (files.Length > 0)
        {
            path = files[0];
            path = path.Replace("\\", "/");
            // For .../Assets/Resources/Units/Enemy.prefab this cut gives Units/Enemy.prefab, and
            // the extension cut below gives Units/Enemy. A path without a Resources folder is kept
            // whole.
            int idx = path.LastIndexOf("Resources");
            if (idx > 0)
            {
                path = path.Substring(idx + "Resources".Length + 1, path.Length - (idx + "Resources".Length + 1));
            }

            // Only the last dot is cut, so a name such as a.b.prefab keeps a.b.
            idx = path.LastIndexOf(".");
            if (idx > 0)
            {
                path = path.Substring(0, idx);
            }
        }

        return path;
    }
}
