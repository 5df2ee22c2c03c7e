// Stand-in for the NativeShare plugin (the native share sheet), written from the callers in src/ (BtnShare.cs):
// Share() prints what would be shared instead of opening a share sheet.
using System;
using System.Collections.Generic;

public class NativeShare
{
    readonly List<string> files = new List<string>();
    string subject = "", text = "", title = "", target = "";

    public NativeShare AddFile(string filePath, string mime = null)
    {
        files.Add(filePath);
        return this;
    }

    public NativeShare SetSubject(string subject)
    {
        this.subject = subject;
        return this;
    }

    public NativeShare SetText(string text)
    {
        this.text = text;
        return this;
    }

    public NativeShare SetTitle(string title)
    {
        this.title = title;
        return this;
    }

    public NativeShare SetTarget(string androidPackageName, string androidClassName = null)
    {
        target = androidPackageName;
        return this;
    }

    public void Share()
    {
        Console.WriteLine("NativeShare: title=\"" + title + "\" subject=\"" + subject + "\" text=\"" + text
            + "\" files=[" + string.Join(", ", files) + "] target=\"" + target + "\"");
    }
}
