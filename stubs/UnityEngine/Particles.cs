// Stand-in for Unity 3's legacy particles (UnityEngine): ParticleEmitter keeps its settings;
// ParticleRenderer holds its material; nothing is drawn. An emitter that is on when its object
// appears sends one burst whose particles live maxEnergy seconds; a ParticleAnimator with
// autodestruct removes the object when that burst is over.
using System;

namespace UnityEngine
{
	public class ParticleEmitter : Component
	{
		private bool mEnabled = true;
		public bool emit = true;
		public float maxEnergy = 3f;
		public float minEmission = 50f;
		public float maxEmission = 50f;

		public bool enabled { get { return mEnabled; } set { mEnabled = value; } }

		public void ClearParticles() { }
	}

	public class ParticleRenderer : Renderer
	{
	}

	public class ParticleAnimator : Component
	{
		public bool autodestruct;

		internal override void EngineAwake()
		{
			if (!autodestruct)
				return;
			ParticleEmitter emitter = GetComponent<ParticleEmitter>();
			if (emitter != null && emitter.enabled && emitter.emit)
				Object.Destroy(gameObject, emitter.maxEnergy);
		}
	}
}
