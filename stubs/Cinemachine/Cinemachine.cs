// Stand-in for Cinemachine, not the real thing: cameras keep their settings; nothing moves or blends.
using System;
using System.Linq;
using UnityEngine;

namespace Cinemachine
{
    [Serializable]
    public struct LensSettings
    {
        public float FieldOfView;
    }

    public class CinemachineBlend
    {
        public float TimeInBlend { get; }
        public float Duration { get; }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        /// <summary>The Camera on the brain's object.</summary>
        public Camera OutputCamera => GetComponent<Camera>();

        /// <summary>The blend under way; the stand-in runs no blends, so there is none.</summary>
        public CinemachineBlend ActiveBlend => null;
    }

    public class CinemachineVirtualCamera : MonoBehaviour
    {
        public LensSettings m_Lens = new() { FieldOfView = 40 };
    }

    public class CinemachineTargetGroup : MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public void AddMember(Transform t, float weight, float radius)
        {
            if (m_Targets.Any(it => it.target == t)) return;
            m_Targets = m_Targets.Append(new Target { target = t, weight = weight, radius = radius }).ToArray();
        }
    }

    public class CinemachineDollyCart : MonoBehaviour
    {
        /// <summary>Position along the path; no path is followed in the stand-in.</summary>
        public float m_Position;
    }
}
