/*
 * Catches chat input so that "/removedummy" deletes the nearest training dummy within 8 meters
 * instead of being sent as chat. Prefix returns false to skip the original InputText whenever it
 * takes the command, and returns true for every other message. RemoveNearestDummy checks for a
 * local player and a network scene. It then scans every Character with the shared IsTrainingDummy
 * test and destroys the closest match only if this client owns its network view.
 */
using System;
using GUIFramework;
using HarmonyLib;
using UnityEngine;

namespace RandomBullshit
{
    [HarmonyPatch(typeof(Chat), "InputText")]
    internal static class RemoveTrainingDummyChatPatch
    {
        private const string Command = "/removedummy";
        private const float RemovalRange = 8f;

        private static bool Prefix(Chat __instance)
        {
            GuiInputField input = __instance.m_input;
            if (input == null)
            {
                return true;
            }

            string currentText = input.text;
            // The match ignores case and must be a whole word: "/removedummy now" passes this
            // test, while "/removedummyx" fails it and goes through as normal chat.
            if (string.IsNullOrEmpty(currentText) ||
                !currentText.StartsWith(Command, StringComparison.OrdinalIgnoreCase) ||
                (currentText.Length > Command.Length && !char.IsWhiteSpace(currentText[Command.Length])))
            {
                return true;
            }

            // The input is cleared before the arguments are checked, so a rejected command also
            // leaves the field empty.
            input.text = string.Empty;
            // The command takes no arguments, so any non-blank text after it only prints the usage
            // line.
            if (!string.IsNullOrWhiteSpace(currentText.Substring(Command.Length)))
            {
                __instance.AddString("Usage: /removedummy");
                return false;
            }

            RemoveNearestDummy(__instance);
            return false;
        }

        private static void RemoveNearestDummy(Terminal context)
        {
            if (Player.m_localPlayer == null)
            {
                context.AddString("Cannot remove a training dummy because no local player is available.");
                return;
            }

            if (ZNetScene.instance == null)
            {
                context.AddString("Cannot remove a training dummy because the network scene is unavailable.");
                return;
            }

            Vector3 playerPosition = Player.m_localPlayer.transform.position;
            Character nearestDummy = null;
            // The best distance starts at the range squared, so the range works as a cutoff
            // without a square root: at 8 m, anything beyond 64 squared units is skipped.
            float nearestDistanceSquared = RemovalRange * RemovalRange;

            Character[] characters = UnityEngine.Object.FindObjectsByType<Character>(FindObjectsSortMode.None);
            foreach (Character character in characters)
            {
                if (!TrainingDummyDpsDisplayPatch.IsTrainingDummy(character))
                {
                    continue;
                }

                float distanceSquared = (character.transform.position - playerPosition).sqrMagnitude;
                // Uses > rather than >=, so a dummy at exactly 8 m still counts. When two
                // distances are equal, the one later in the unordered array wins.
                if (distanceSquared > nearestDistanceSquared)
                {
                    continue;
                }

                nearestDummy = character;
                nearestDistanceSquared = distanceSquared;
            }

            if (nearestDummy == null)
            {
                context.AddString($"No training dummy found within {RemovalRange:F0} meters.");
                return;
            }

            ZNetView zNetView = nearestDummy.GetComponent<ZNetView>();
            if (zNetView == null)
            {
                context.AddString("Cannot remove the training dummy because its network view is missing.");
                return;
            }

            // Only the owner attempts the destroy; any other client gets an explanation instead.
            if (!zNetView.IsOwner())
            {
                context.AddString("Cannot remove the training dummy because your player does not own it.");
                return;
            }

            ZNetScene.instance.Destroy(nearestDummy.gameObject);
            context.AddString("Removed the nearest training dummy.");
        }
    }
}
