/*
 * Restarts every particle system on this object and its children on demand, from code or an
 * inspector button.
 */
using UnityEngine;

namespace MMLib
{
    public class ParticlePlayer : MonoBehaviour
    {
        #region 屬性
        private ParticleSystem[] _particles;
        #endregion
        private void Awake()
        {
            this._particles = this.GetComponentsInChildren<ParticleSystem>();
        }

        [Button()]
        public void Play()
        {
            for (int i = 0; i < this._particles.Length; ++i)
            {
                // Stopping first makes a system that is already playing start over.
                this._particles[i].Stop();
                this._particles[i].Play();
            }
        }
    }
}
