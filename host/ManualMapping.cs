using System;
using System.Linq;
using ElleRel;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The `map &lt;rig&gt;` line: the part the editor's manual hand-mapping window plays. It starts
    /// the layer for mapping, registers the rig as a validation avatar, fills each slot
    /// (Wrist_L, Thumb0_L, ...) with the rig's bone of that name, then assigns and analyzes.
    /// </summary>
    public static class ManualMapping
    {
        public static void Map(Session s, string[] a)
        {
            string name = a.Length > 0 ? a[0] : throw new ArgumentException("map <rig>");
            var rig = s.Find(name)?.GetComponent<SkinnedMeshRenderer>();
            if (!rig) throw new ArgumentException(name + " has no SkinnedMeshRenderer");

            VG_Controller.InitializeForManualHandMapping();
            s.Output.WriteLine("InitializeForManualHandMapping -> " + (VG_Controller.IsEnabled() ? "enabled" : "not enabled"));
            var result = VG_Controller.RegisterValidationAvatar(rig, out int id);
            s.Output.WriteLine("RegisterValidationAvatar -> " + result + ", id = " + id);

            var assignment = new VG_AvatarHandAssignment();
            assignment.SetAvatarID(id);
            foreach (var map in assignment.m_handBoneMap.Values)
                foreach (var slot in map.m_fingerBoneMap.Prepend(map.m_wrist))
                    slot.m_transform = rig.bones.FirstOrDefault(b => b && b.name == slot.m_name);
            s.Output.WriteLine("ManualAssignBones -> " + (assignment.ManualAssignBones() ? "true" : "false"));
            s.Output.WriteLine("AnalyzeManualMappedHands -> " + (assignment.AnalyzeManualMappedHands() ? "true" : "false"));
        }
    }
}
