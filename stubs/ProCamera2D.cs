// Stand-in for the camera-follow package: a rig with no renderer here, which keeps its targets.
using System.Collections.Generic;
using UnityEngine;

namespace Com.LuisPedroFonseca.ProCamera2D {
	public class ProCamera2D {
		public static ProCamera2D Instance { get; } = new ProCamera2D();
		private readonly List<Transform> m_Targets = new List<Transform>();

		public void AddCameraTarget(Transform target, float influenceH, float influenceV, float duration) { m_Targets.Add(target); }
	}
}
