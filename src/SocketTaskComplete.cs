/*
 * Reports one completed task to the shared task manager when the required socket receives an
 * object, once per component by default.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

[RequireComponent(typeof(XRSocketInteractor))]
public class SocketTaskComplete : MonoBehaviour
{
    public bool completeOnce = true;
    private bool done;

    private XRSocketInteractor socket;

    private void Awake()
    {
        socket = GetComponent<XRSocketInteractor>();
    }

    private void OnEnable()
    {
        socket.selectEntered.AddListener(OnSelectEntered);
    }

    private void OnDisable()
    {
        socket.selectEntered.RemoveListener(OnSelectEntered);
    }

    private void OnSelectEntered(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        if (done && completeOnce) return;
        done = true;

        // The task manager clamps its count, so reports past the total do not raise it, but each
        // one raises onAllTasksCompleted again.
        TaskManager.Instance.CompleteTask();
    }
}
