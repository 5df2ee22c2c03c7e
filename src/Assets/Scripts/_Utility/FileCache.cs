public class FileCache
{
    string name;
    string version;
    string cachePath;

    public FileCache(string name, string version = null)
    {
        this.name = name;
        this.version = version;

        cachePath = GetParentCacheDir() + "/" + this.name;

        Clean();
    }

    public static string GetParentCacheDir()
    {
#if UNITY_ANDROID
        return android.app.Activity.current.getCacheDir();
#else
        return UnityEngine.Application.temporaryCachePath;
#endif
    }

    public string GetPath()
    {
        return cachePath + "/" + version;
    }

    bool cleaned;
    public void Clean()
    {
        if (cleaned)
        {
            return;
        }
        cleaned = true;

        if (!System.IO.Directory.Exists(cachePath))
        {
            return;
        }

        if (version == null)
        {
            try
            {
                System.IO.Directory.Delete(cachePath, true);
            }
            catch
            {

            }
        }
        else
        {
            string[] old_cache_dirs = System.IO.Directory.GetDirectories(cachePath);
            foreach (var dir in old_cache_dirs)
            {
                if (!dir.EndsWith("/" + version) && !dir.EndsWith("\\" + version))
                {
                    try
                    {
                        System.IO.Directory.Delete(dir, true);
                    }
                    catch
                    {

                    }
                }
            }
        }
    }

    public void Store(string fileName, Persist.SaveDataHandler handler)
    {
        var path = this.GetPath();
        System.IO.Directory.CreateDirectory(path);

        Persist.SaveDataToPath(path + "/" + fileName, handler, encrypt: false);
    }

    public bool Load(string fileName, Persist.LoadDataHandler handler)
    {
        return Persist.LoadDataFromPath(GetPath() + "/" + fileName, handler, encrypt: false);
    }
}
