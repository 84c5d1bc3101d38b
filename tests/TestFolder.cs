using System;
using System.IO;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A new empty folder under the temp folder, deleted on dispose.</summary>
public sealed class TestFolder : IDisposable
{
    public string Path { get; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "parts-tests", Guid.NewGuid().ToString("N"));

    public TestFolder()
    {
        Directory.CreateDirectory(Path);
    }

    public string File(string name, string text = null)
    {
        var path = System.IO.Path.Combine(Path, name);
        if (text != null)
        {
            Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
            System.IO.File.WriteAllText(path, text);
        }
        return path;
    }

    public void Dispose()
    {
        try { Directory.Delete(Path, true); } catch (IOException) { }
    }
}
