/*
 * Catches chat input so that "/spawndummy" places a training dummy 3 meters in front of the local
 * player. Prefix reads an optional argument: none or "twm" picks the cloned custom prefab, and
 * "twig" picks the stock prefab. It returns false to suppress the original chat handling whenever
 * it takes the text. SpawnDummy looks the prefab up by name in the network scene, so it reports an
 * error if the custom clone was never registered.
 */
using System;
using GUIFramework;
using HarmonyLib;
using UnityEngine;

namespace RandomBullshit
{
    [HarmonyPatch(typeof(Chat), "InputText")]
    internal static class SpawnTrainingDummyChatPatch
    {
        private const string Command = "/spawndummy";
        private const float SpawnDistance = 3f;
        private const string TwigPrefabName = "piece_TrainingDummy";

        private static bool Prefix(Chat __instance)
        {
            GuiInputField input = __instance.m_input;
            if (input == null)
            {
                return true;
            }

            string currentText = input.text;
            // Uses the same whole-word, case-insensitive match as the removal command, so
            // "/spawndummytwig" is treated as ordinary chat.
            if (string.IsNullOrEmpty(currentText) ||
                !currentText.StartsWith(Command, StringComparison.OrdinalIgnoreCase) ||
                (currentText.Length > Command.Length && !char.IsWhiteSpace(currentText[Command.Length])))
            {
                return true;
            }

            input.text = string.Empty;
            // Trimming lets "/spawndummy   TWIG " pick the stock prefab, because the comparisons
            // below ignore case.
            string arguments = currentText.Substring(Command.Length).Trim();
            string prefabName;
            if (string.IsNullOrEmpty(arguments) || string.Equals(arguments, "twm", StringComparison.OrdinalIgnoreCase))
            {
                prefabName = TrainingWithMexicanitoPiece.PrefabName;
            }
            else if (string.Equals(arguments, "twig", StringComparison.OrdinalIgnoreCase))
            {
                prefabName = TwigPrefabName;
            }
            else
            {
                __instance.AddString("Usage: /spawndummy [twig|twm]");
                return false;
            }

            SpawnDummy(__instance, prefabName);

            return false;
        }

        private static void SpawnDummy(Terminal context, string prefabName)
        {
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                context.AddString("Cannot spawn a training dummy because no local player is available.");
                return;
            }

            ZNetScene zNetScene = ZNetScene.instance;
            if (zNetScene == null)
            {
                context.AddString("Cannot spawn a training dummy because the network scene is unavailable.");
                return;
            }

            GameObject prefab = zNetScene.GetPrefab(prefabName);
            if (prefab == null)
            {
                context.AddString($"Cannot spawn training dummy: prefab '{prefabName}' is unavailable.");
                return;
            }

            Vector3 forward = player.transform.forward;
            // Flattening the facing onto the ground plane keeps the spawn point level with the
            // player when they look up or down. When looking straight up or down the flattened
            // vector is zero, so world forward is used to give Normalize and LookRotation a usable
            // direction.
            forward.y = 0f;
            if (forward.sqrMagnitude <= 0f)
            {
                forward = Vector3.forward;
            }

            forward.Normalize();
            Vector3 position = player.transform.position + forward * SpawnDistance;
            // The dummy gets the player's flattened facing direction as its own forward.
            Quaternion rotation = Quaternion.LookRotation(forward);
            zNetScene.SpawnObject(position, rotation, prefab);
            // The label comes from comparing against the stock prefab name, so any other prefab is
            // reported as T.W.M.
            context.AddString($"Spawned {(prefabName == TwigPrefabName ? "T.W.I.G." : "T.W.M.")} for testing.");
        }
    }
}
