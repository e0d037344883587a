/*
 * Decides what each select of the exit door does. When the task manager reports every task done,
 * it hides the fail message, stops the cleanup timer and music, plays an optional win clip and
 * loads the victory scene by name. Otherwise it plays a denied clip and shows the fail message for
 * 2.5 seconds. With no task manager instance, every select takes the denied path.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.SceneManagement;

[RequireComponent(typeof(XRSimpleInteractable))]
public class ExitDoorInteraction : MonoBehaviour
{
    public string victorySceneName = "Victory"; // Victory sceneod pl. Victory

    public CleanupTimer cleanupTimer;    // stop timer+music on win
    public GameObject failMessage;       // “Still dirty!”

    [Header("Audio (optional)")]
    public AudioSource audioSource;      // can be this object's AudioSource
    public AudioClip deniedClip;
    public AudioClip winClip;

    private XRSimpleInteractable interactable;

    private void Awake()
    {
        interactable = GetComponent<XRSimpleInteractable>();
        if (!audioSource) audioSource = GetComponent<AudioSource>();
        // Hidden at start, so it only appears after a denied attempt.
        if (failMessage) failMessage.SetActive(false);
    }

    private void OnEnable()
    {
        interactable.selectEntered.AddListener(OnSelectEntered);
    }

    private void OnDisable()
    {
        interactable.selectEntered.RemoveListener(OnSelectEntered);
    }

    private void OnSelectEntered(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        if (TaskManager.Instance && TaskManager.Instance.AllTasksCompleted())
        {
            // stop any pending "fail" UI
            CancelInvoke(nameof(HideFail));
            if (failMessage) failMessage.SetActive(false);
            // stop timer+music on win
            if (cleanupTimer) cleanupTimer.StopTimerAndMusic();

            // optional win sound
            if (audioSource && winClip)
                audioSource.PlayOneShot(winClip);

            // The name must match a scene in the build for the load to succeed.
            SceneManager.LoadScene(victorySceneName);
        }
        else
        {
            if (audioSource && deniedClip)
                audioSource.PlayOneShot(deniedClip);

            if (failMessage)
                failMessage.SetActive(true);

            // Cancelling first restarts the window on every press, so the message hides 2.5
            // seconds after the latest denied attempt.
            CancelInvoke(nameof(HideFail));
            Invoke(nameof(HideFail), 2.5f);
        }
    }

    private void HideFail()
    {
        if (failMessage) failMessage.SetActive(false);
    }
}
