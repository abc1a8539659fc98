using UnityEngine;

// One step of AssetsManager's queue: loads a bundle or a scene and reports its progress.
interface IOperation
{
    AsyncOperation GetAsyncOperation();
    void Start();
    void Update();
    DependencyItem GetDependency();
    bool IsDone { get; }
    float Progress { get; }
    string Print();
}
