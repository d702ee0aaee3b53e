// Stand-in for UnityEngine's Resources and AsyncOperation (the Unity engine is not here): nothing to unload.
namespace UnityEngine;

public class AsyncOperation : YieldInstruction
{
    public bool isDone => true;
    public float progress => 1f;
}

public static class Resources
{
    public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation();
}
