// Stand-in for the Unity engine's XR input devices (UnityEngine.XR), written for this program:
// the two hand controllers, whose pose and trigger the host sets (EngineHost.SetHandDevice) and
// whose haptic impulses are printed.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.XR;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// Connects the left or right hand device (if it was not yet) and sets its pose and its
        /// trigger value (0..1).
        /// </summary>
        public static void SetHandDevice(bool left, Vector3 position, Quaternion rotation, float trigger)
        {
            InputDevices.SetHand(left ? XRNode.LeftHand : XRNode.RightHand, position, rotation, trigger);
        }

        /// <summary>On Reset: the hand devices are disconnected and loaded assets are forgotten.</summary>
        static partial void ResetPackages()
        {
            InputDevices.Clear();
            Resources.Forget();
        }
    }
}

namespace UnityEngine.XR
{
    public enum XRNode
    {
        LeftHand = 4,
        RightHand = 5
    }

    /// <summary>A named feature of a device, with the type of its value.</summary>
    public struct InputFeatureUsage<T>
    {
        public InputFeatureUsage(string usageName)
        {
            name = usageName;
        }

        public string name { get; }
    }

    public static class CommonUsages
    {
        public static InputFeatureUsage<Vector3> devicePosition = new InputFeatureUsage<Vector3>("DevicePosition");
        public static InputFeatureUsage<Quaternion> deviceRotation = new InputFeatureUsage<Quaternion>("DeviceRotation");
        public static InputFeatureUsage<float> trigger = new InputFeatureUsage<float>("Trigger");
    }

    public static class InputDevices
    {
        internal sealed class HandState
        {
            internal Vector3 position;
            internal Quaternion rotation = Quaternion.identity;
            internal float trigger;
        }

        internal static readonly Dictionary<XRNode, HandState> s_hands = new Dictionary<XRNode, HandState>();

        /// <summary>The device at a node; it is valid once the host has connected it.</summary>
        public static InputDevice GetDeviceAtXRNode(XRNode node)
        {
            return new InputDevice(node);
        }

        internal static void SetHand(XRNode node, Vector3 position, Quaternion rotation, float trigger)
        {
            if (!s_hands.TryGetValue(node, out HandState state))
            {
                state = new HandState();
                s_hands[node] = state;
            }
            state.position = position;
            state.rotation = rotation;
            state.trigger = Mathf.Clamp01(trigger);
        }

        /// <summary>Disconnects both hands.</summary>
        internal static void Clear()
        {
            s_hands.Clear();
        }
    }

    public struct InputDevice
    {
        private readonly XRNode m_node;

        internal InputDevice(XRNode node)
        {
            m_node = node;
        }

        public bool isValid => InputDevices.s_hands.ContainsKey(m_node);

        private bool TryGetState(string usage, string expected, out InputDevices.HandState state)
        {
            state = null;
            return usage == expected && InputDevices.s_hands.TryGetValue(m_node, out state);
        }

        public bool TryGetFeatureValue(InputFeatureUsage<Vector3> usage, out Vector3 value)
        {
            value = Vector3.zero;
            if (!TryGetState(usage.name, CommonUsages.devicePosition.name, out InputDevices.HandState state))
                return false;
            value = state.position;
            return true;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<Quaternion> usage, out Quaternion value)
        {
            value = Quaternion.identity;
            if (!TryGetState(usage.name, CommonUsages.deviceRotation.name, out InputDevices.HandState state))
                return false;
            value = state.rotation;
            return true;
        }

        public bool TryGetFeatureValue(InputFeatureUsage<float> usage, out float value)
        {
            value = 0f;
            if (!TryGetState(usage.name, CommonUsages.trigger.name, out InputDevices.HandState state))
                return false;
            value = state.trigger;
            return true;
        }

        /// <summary>Prints the impulse; false when the device is not connected.</summary>
        public bool SendHapticImpulse(uint channel, float amplitude, float duration = 1f)
        {
            if (!isValid)
                return false;
            bool left = m_node == XRNode.LeftHand;
            EngineHost.Output("Haptics: " + (left ? "left" : "right") + " "
                + amplitude.ToString(CultureInfo.InvariantCulture) + " "
                + duration.ToString(CultureInfo.InvariantCulture));
            return true;
        }
    }
}
