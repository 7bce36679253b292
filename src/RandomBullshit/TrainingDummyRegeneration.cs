/*
 * Restores a dummy to full health, and repairs its WearNTear component if it has one, once 5
 * seconds pass after the last hit recorded by the damage patch. Negative infinity means no restore
 * is pending, and Update resets to it after restoring, so the restore runs once per burst of hits.
 */
using UnityEngine;

namespace RandomBullshit
{
    internal sealed class TrainingDummyRegeneration : MonoBehaviour
    {
        private const float RegenerationDelaySeconds = 5f;

        private Character _character;
        private float _lastDamageAt = float.NegativeInfinity;

        private void Awake()
        {
            _character = GetComponent<Character>();
        }

        internal void RecordDamage()
        {
            _lastDamageAt = Time.time;
        }

        private void Update()
        {
            if (float.IsNegativeInfinity(_lastDamageAt) || Time.time - _lastDamageAt < RegenerationDelaySeconds)
            {
                return;
            }

            WearNTear wearNTear = GetComponent<WearNTear>();
            if (wearNTear != null)
            {
                wearNTear.Repair();
            }

            _character.SetHealth(_character.GetMaxHealth());
            _lastDamageAt = float.NegativeInfinity;
        }
    }
}
