/*
 * Each data sync turns this component off and on again, so any OnDisable and OnEnable handlers on
 * it run again.
 */
using UnityEngine;

namespace OBTETEC
{
    public class RefreshOnFacebookConnectBehaviour : MonoBehaviour {

        // Use this for initialization
        protected virtual void Start () {
            NetworkManager.dataManager.OnDataSynched += HandleDataSynched;
        }

        void HandleDataSynched ()
        {
            this.enabled = false;
            this.enabled = true;
        }
    }
}
