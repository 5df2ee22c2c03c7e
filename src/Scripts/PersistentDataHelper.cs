using System.IO;
using System.Text.Json;
using UnityEngine;

// Small records kept as JSON files (public fields by name) in the app's files folder.
public static class PersistentDataHelper
{
    public static T ReadWithLocalFile<T>(string fileName) where T : new()
    {
        string path = Path.Combine(Application.persistentDataPath, fileName);
        if (!File.Exists(path))
        {
            return new T();
        }

        return JsonSerializer.Deserialize<T>(File.ReadAllText(path), new JsonSerializerOptions { IncludeFields = true });
    }
}
