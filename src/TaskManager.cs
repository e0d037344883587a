/*
 * Counts completed tasks against a configured total and exposes the most recently awakened
 * instance statically, so sockets, the exit door and the timer can reach it. CompleteTask raises
 * onAllTasksCompleted once the total is reached, and the timer raises onLose.
 */
using UnityEngine;
using UnityEngine.Events;

public class TaskManager : MonoBehaviour
{
    [Header("Tasks")]
    public int totalTasks = 5; // állítsd Inspectorban ha kell

    private int completedTasks;

    [Header("UI")]
    public GameObject notAllTasksMessage;

    [Header("Events")]
    public UnityEvent onAllTasksCompleted;
    public UnityEvent onLose;

    public static TaskManager Instance;

    private void Awake()
    {
        // A TaskManager that wakes later replaces this reference.
        Instance = this;

        if (notAllTasksMessage)
            notAllTasksMessage.SetActive(false);
    }

    public void CompleteTask()
    {
        completedTasks++;
        // With totalTasks 5, a sixth call leaves the count at 5.
        completedTasks = Mathf.Clamp(completedTasks, 0, totalTasks);

        if (completedTasks >= totalTasks)
        {
            if (notAllTasksMessage) notAllTasksMessage.SetActive(false);
            onAllTasksCompleted?.Invoke();
        }
    }

    public bool AllTasksCompleted()
    {
        return completedTasks >= totalTasks;
    }
}
