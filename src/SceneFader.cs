/*
 * Starts a fade on a fade canvas, waits a short delay, then loads the named scene asynchronously.
 * If none is assigned, the canvas is found in the scene; if none exists, the load still happens
 * after the delay.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class SceneFader : MonoBehaviour
{
    public FadeCanvas fadeCanvas;
    public float beforeLoadDelay = 0.15f;
    public bool useQuickFade;

    private void Awake()
    {
        // ha nem állítottad be az inspectorban, keressük meg
        if (!fadeCanvas)
            fadeCanvas = FindObjectOfType<FadeCanvas>();
    }

    public void LoadSceneWithFade(string sceneName)
    {
        StartCoroutine(LoadRoutine(sceneName));
    }

    private IEnumerator LoadRoutine(string sceneName)
    {
        if (fadeCanvas)
        {
            if (useQuickFade)
                fadeCanvas.QuickFadeIn();
            else
                fadeCanvas.StartFadeIn();
        }

        // WaitForSeconds uses scaled time, so a zero time scale would hold the load here.
        yield return new WaitForSeconds(beforeLoadDelay);

        yield return SceneManager.LoadSceneAsync(sceneName);
    }
}
