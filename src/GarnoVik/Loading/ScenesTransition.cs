using System.Collections;
using UnityEngine;

namespace GarnoVik.Loading
{
    /// <summary>
    /// The cover between two scenes: the clouds close before SceneManager changes the scene and open once
    /// the new one has loaded. Without clouds the change shows at once.
    /// </summary>
    public class ScenesTransition : MonoBehaviour
    {
        public CloudsController _clouds;

        /// <summary>Closes the clouds and waits until they are closed.</summary>
        public IEnumerator close()
        {
            if (_clouds == null || _clouds.areClosed())
            {
                yield break;
            }
            _clouds.setActive(true);
            _clouds.closeClouds();
            yield return new WaitForSeconds(_clouds.getTravelTime());
        }

        /// <summary>Opens the clouds and waits until they are open.</summary>
        public IEnumerator open()
        {
            if (_clouds == null || _clouds.areOpen())
            {
                yield break;
            }
            _clouds.setActive(true);
            _clouds.openClouds();
            yield return new WaitForSeconds(_clouds.getTravelTime());
        }
    }
}
