/*
 * Counts a time limit down each frame once StartTimer is called, shows it as minutes and seconds
 * on a text mesh, and on reaching zero stops the optional music and raises the task manager's lose
 * event. StopTimerAndMusic halts the count without raising that event and keeps the remaining
 * time.
 */
using UnityEngine;
using TMPro;

public class CleanupTimer : MonoBehaviour
{
    [Header("Timer")]
    public float timeSeconds = 300f; // 5 perc

    [Header("UI")]
    public TextMeshPro timerText;

    [Header("Audio")]
    public AudioSource musicSource;

    private bool running;

    private void Start()
    {
        UpdateTimerText();
    }

    public void StartTimer()
    {
        running = true;

        if (musicSource && !musicSource.isPlaying)
        {
            musicSource.Play();
        }
    }

    public void StopTimerAndMusic()
    {
        running = false;

        if (musicSource && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }

    private void Update()
    {
        // Before StartTimer, and after the count is stopped or hits zero, the time and text stay
        // unchanged.
        if (!running) return;

        timeSeconds -= Time.deltaTime;
        // Clamped so the display never shows negative time; because running is cleared below, the
        // zero branch fires only once per run.
        if (timeSeconds < 0f) timeSeconds = 0f;

        UpdateTimerText();

        if (timeSeconds <= 0f)
        {
            running = false;

            if (musicSource && musicSource.isPlaying)
            {
                musicSource.Stop();
            }

            if (TaskManager.Instance)
            {
                TaskManager.Instance.onLose?.Invoke();
            }
        }
    }

    private void UpdateTimerText()
    {
        if (!timerText) return;

        // For 125.7 seconds, minutes is 2 and seconds is floor(5.7) = 5, shown as "02:05".
        int minutes = Mathf.FloorToInt(timeSeconds / 60f);
        int seconds = Mathf.FloorToInt(timeSeconds % 60f);
        timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
    }
}
