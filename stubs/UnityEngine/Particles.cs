// Stand-in for Unity's engine API (UnityEngine), written from the game's calls: ParticleEmitter, ParticleAnimator, ParticleRenderer.
using System.Collections.Generic;

namespace UnityEngine
{
	// Particles are kept only as their remaining energy (seconds to live); each lives a random
	// time between minEnergy and maxEnergy.
	public class ParticleEmitter : Behaviour
	{
		public bool emit;
		public float maxSize = 0.1f;
		public float minEnergy = 3f;
		public float maxEnergy = 3f;
		public float minEmission = 50f;
		public float maxEmission = 50f;
		public Vector3 rndVelocity;

		readonly List<float> m_Energies = new List<float>();
		float m_EmitDebt;

		public int particleCount { get { return m_Energies.Count; } }

		// A burst of a random count between minEmission and maxEmission.
		public void Emit() { Emit(Mathf.RoundToInt(Random.Range(minEmission, maxEmission))); }

		public void Emit(int count)
		{
			for (int i = 0; i < count; i++)
				m_Energies.Add(Random.Range(minEnergy, maxEnergy));
		}


		void Update()
		{
			float dt = Time.deltaTime;
			for (int i = m_Energies.Count - 1; i >= 0; i--)
			{
				m_Energies[i] -= dt;
				if (m_Energies[i] <= 0f) m_Energies.RemoveAt(i);
			}
			if (emit)
			{
				m_EmitDebt += Random.Range(minEmission, maxEmission) * dt;
				int count = (int)m_EmitDebt;
				m_EmitDebt -= count;
				Emit(count);
			}
			else
			{
				m_EmitDebt = 0f;
			}
		}
	}

	// With autodestruct, the object is destroyed once its emitter has had particles and has none left.
	public class ParticleAnimator : Component
	{
		public bool autodestruct;

		bool m_HadParticles;

		void Update()
		{
			ParticleEmitter emitter = GetComponent<ParticleEmitter>();
			if (null == emitter) return;
			if (emitter.particleCount > 0) m_HadParticles = true;
			else if (autodestruct && m_HadParticles && !emitter.emit) Destroy(gameObject);
		}
	}

	public class ParticleRenderer : Renderer
	{
	}
}
