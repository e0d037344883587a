/*
 * Loads the scene named in victorySceneName whenever LoadVictory is invoked.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class LoadSceneOnWin : MonoBehaviour
{
    public string victorySceneName = "VictoryScene";

    // Hook this to TaskManager.onAllTasksCompleted (UnityEvent)
    public void LoadVictory()
    {
        SceneManager.LoadScene(victorySceneName);
    }
}
