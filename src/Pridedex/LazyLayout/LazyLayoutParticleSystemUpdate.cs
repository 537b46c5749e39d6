/*
 * Scales a particle system's start speed, start size and gravity modifier by a factor picked from
 * the current orientation, portrait or landscape. It reapplies the factor whenever the layout
 * controller reports a rotation, clearing and replaying the system if it is active and playing.
 * The base values are captured once in Awake, so each update multiplies the originals instead of
 * compounding earlier results.
 */
using UnityEngine;

namespace PrideDex.LazyLayout
{
	/// <summary>
	/// Particle system size adjuster.
	/// </summary>
	public class LazyLayoutParticleSystemUpdate : MonoBehaviour, ILazyLayoutControllerProtocol
	{
		#region properties

		ParticleSystem adjustableParticleSystem;

		float startingSpeed;

		float startingSize;

		float startingGravityModifier;

		public float ModifierP = 1f;
		public float ModifierL = 1.5f;

		#endregion

		void Awake ()
		{

			adjustableParticleSystem = GetComponent<ParticleSystem> ();

			// Captured before any scaling. For example, a startSize of 2 gives 2 in portrait and 3
			// in landscape with the default factors, however many rotations happen.
			startingSpeed = adjustableParticleSystem.startSpeed;
			startingSize = adjustableParticleSystem.startSize;
			startingGravityModifier = adjustableParticleSystem.gravityModifier;

			LazyLayoutController.Instance.AddListener (this);

			UpdateParticles ();

		}

		public void OrientationChangedFromRotation ()
		{

			if (adjustableParticleSystem.gameObject.activeSelf) {
				if (adjustableParticleSystem.isPlaying) {
					adjustableParticleSystem.Clear ();
				}
			}

			UpdateParticles ();

			if (adjustableParticleSystem.gameObject.activeSelf) {
				if (adjustableParticleSystem.isPlaying) {

					adjustableParticleSystem.Play ();
				}
			}
		}

		void UpdateParticles ()
		{
			float modifier = LazyLayoutController.IsPortrait () ? ModifierP : ModifierL;

			adjustableParticleSystem.startSpeed = startingSpeed * modifier;
			adjustableParticleSystem.startSize = startingSize * modifier;
			adjustableParticleSystem.gravityModifier = startingGravityModifier * modifier;
		}

		void OnDestroy ()
		{
			LazyLayoutController.Instance.RemoveListener (this);
		}
	}
}
