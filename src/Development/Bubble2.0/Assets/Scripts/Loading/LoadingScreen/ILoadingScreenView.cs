using System;

/// <summary>
/// A loading screen: shown while a scene loads, it tells the loading progress by tasks completed.
/// </summary>
public interface ILoadingScreenView
{
    void Init();
    void BootstrapSetup();
    void Setup(Action onLoadingScreenInPlace, Action onLoadingScreenRemoved);
    void Show(string sceneName);
    void InitProgress(string name, int totalTasks, Action onProgressUpdate, bool showPourcentage = false);
    void UpdateProgressAmount(float loadingProgress);
    void AddTaskCompleted();
    void LoadingTaskFinished();
    void HideLoadingScreen();
}
