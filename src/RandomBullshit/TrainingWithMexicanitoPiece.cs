/*
 * Builds the custom dummy by cloning the stock training dummy prefab through Jotunn. It adds the
 * marker component the patches use to recognise it, names it with the localization token and
 * attaches regeneration. It then disables any AI and adds the piece to the hammer build menu. If
 * the Piece or Character component is missing, or the menu rejects the piece, the clone is
 * destroyed and an error is logged.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace RandomBullshit
{
    internal static class TrainingWithMexicanitoPiece
    {
        private const string VanillaPrefabName = "piece_TrainingDummy";

        internal const string PrefabName = "piece_TWMTrainingDummy";
        internal static GameObject Prefab { get; private set; }

        internal static void Register()
        {
            // Null here means the stock prefab name was not found.
            GameObject prefab = PrefabManager.Instance.CreateClonedPrefab(PrefabName, VanillaPrefabName);
            if (prefab == null)
            {
                RandomBullshitPlugin.LogError($"Could not create TWM because the vanilla prefab '{VanillaPrefabName}' was not found.");
                return;
            }

            Prefab = prefab;
            prefab.AddComponent<TwmTrainingDummyMarker>();

            Piece piece = prefab.GetComponent<Piece>();
            if (piece == null)
            {
                RandomBullshitPlugin.LogError($"Could not register TWM because prefab '{VanillaPrefabName}' has no Piece component.");
                UnityEngine.Object.Destroy(prefab);
                return;
            }

            piece.m_canBeRemoved = true;
            piece.m_name = "$piece_TWMTrainingDummy";
            piece.m_description = "A stationary training dummy for practicing attacks.";

            Character character = prefab.GetComponent<Character>();
            if (character == null)
            {
                RandomBullshitPlugin.LogError("Could not set the TWM dummy's in-world name because its Character component was not found.");
                UnityEngine.Object.Destroy(prefab);
                return;
            }

            character.m_name = "$piece_TWMTrainingDummy";

            if (prefab.GetComponent<TrainingDummyRegeneration>() == null)
            {
                prefab.AddComponent<TrainingDummyRegeneration>();
            }

            // Spawn it stationary; errant test AI components must not move the parent dummy transform.
            BaseAI[] aiComponents = prefab.GetComponentsInChildren<BaseAI>(true);
            foreach (BaseAI ai in aiComponents)
            {
                ai.enabled = false;
            }

            if (aiComponents.Length == 0)
            {
                RandomBullshitPlugin.LogInfo("TWM prefab has no AI components to disable.");
            }
            else
            {
                RandomBullshitPlugin.LogInfo($"Disabled {aiComponents.Length} AI component(s) on TWM.");
            }

            // If the hammer menu rejects the piece, the clone is destroyed.
            CustomPiece customPiece = new CustomPiece(prefab, "Hammer", false);
            if (!PieceManager.Instance.AddPiece(customPiece))
            {
                RandomBullshitPlugin.LogError("Jötunn could not add TWM to the hammer build menu.");
                UnityEngine.Object.Destroy(prefab);
                return;
            }

            RandomBullshitPlugin.LogInfo("Registered TWM (Training with Mexicanito) in the hammer build menu.");
        }
    }

    internal sealed class TwmTrainingDummyMarker : MonoBehaviour { }

    internal static class TrainingDummySettings
    {
        /// <summary>
        /// Used both as the starting health set before Awake and as the minimum max health the
        /// owner enforces.
        /// </summary>
        internal const float MaxHealth = 500000f;
    }
}
