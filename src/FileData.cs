/*
 * Holds one file's path, existence flag, container ID and bytes, plus the callbacks to run once
 * loading finishes.
 */
using System;
using System.Collections.Generic;

public class FileData
{
    public FileData(string path, Action<FileData> onComplete)
    {
        this.Path = path;
        this.OnCompleteActions = new List<Action<FileData>>();
        // A null callback is skipped, so the list can start empty but is never null.
        if (onComplete != null)
        {
            OnCompleteActions.Add(onComplete);
        }
    }

    public bool Exists { get; set; }
    public string Path { get; set; }
    public string ContainerID { get; set; }
    public Byte[] Data { get; set; }
    public List<Action<FileData>> OnCompleteActions { get; private set; }
}
