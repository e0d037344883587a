using System.Collections;
using UnityEngine;

/// <summary>
/// Full-screen fade overlay. Fading in darkens the view (alpha goes to maxAlpha), fading out clears
/// it again (alpha goes to minAlpha). Only one fade runs at a time: a new fade takes over from the
/// current alpha.
/// </summary>
public class FadeCanvas : MonoBehaviour
{
    [Header("Alpha")]
    [Range(0f, 1f)] public float alpha = 0f;
    public float maxAlpha = 1f;
    public float minAlpha = 0f;

    [Header("Timing")]
    public float fadeDuration = 0.5f;
    public float quickFadeDuration = 0.1f;

    /// <summary>
    /// The fade started last; callers wait on it with yield return.
    /// </summary>
    public Coroutine CurrentRoutine { get; private set; }

    private int fadeId;

    public void StartFadeIn()
    {
        FadeToCustom(maxAlpha, fadeDuration);
    }

    public void StartFadeOut()
    {
        FadeToCustom(minAlpha, fadeDuration);
    }

    public void QuickFadeIn()
    {
        FadeToCustom(maxAlpha, quickFadeDuration);
    }

    public void QuickFadeOut()
    {
        FadeToCustom(minAlpha, quickFadeDuration);
    }

    public void FadeToCustom(float targetAlpha, float duration)
    {
        // A newer fade ends the older one at its next step.
        fadeId++;
        CurrentRoutine = StartCoroutine(FadeRoutine(targetAlpha, duration, fadeId));
    }

    private IEnumerator FadeRoutine(float targetAlpha, float duration, int id)
    {
        float start = alpha;
        float t = 0f;
        while (t < duration)
        {
            yield return null;
            if (id != fadeId) yield break;
            t += Time.deltaTime;
            alpha = start + (targetAlpha - start) * Mathf.Clamp01(t / duration);
        }
        alpha = targetAlpha;
    }
}
