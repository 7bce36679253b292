/*
 * Makes training dummies into nearly indestructible targets that report damage per second. A dummy
 * is recognised by name prefix or by the marker component. On Awake its health is raised to a
 * fixed value, and on Start the DPS display and regeneration components are attached. Health is
 * kept at 1 or more, and destruction and resource drops are blocked. The exception is while the
 * shared IsRemovingPiece flag is set by the removal patches, which save and restore its previous
 * value. Damage is measured from the health change across RPC_Damage, and the attacking client
 * also records hits sent to a dummy another peer owns.
 */
using System;
using HarmonyLib;

namespace RandomBullshit
{
    [HarmonyPatch(typeof(Character), "Awake")]
    internal static class TrainingDummyHealthPatch
    {
        private static void Prefix(Character __instance)
        {
            if (TrainingDummyDpsDisplayPatch.IsTrainingDummy(__instance))
            {
                // Runs before the original Awake, so the original sees the raised m_health field.
                __instance.m_health = TrainingDummySettings.MaxHealth;
            }
        }

        private static void Postfix(Character __instance)
        {
            if (!TrainingDummyDpsDisplayPatch.IsTrainingDummy(__instance))
            {
                return;
            }

            ZNetView zNetView = __instance.GetComponent<ZNetView>();
            // Only a valid owner writes max health and health; other peers leave these values to
            // the owner.
            if (zNetView == null || !zNetView.IsValid() || !zNetView.IsOwner())
            {
                return;
            }

            // Raises the values only when they are below the target; a dummy already at or above
            // 500000 keeps its current health.
            if (__instance.GetMaxHealth() < TrainingDummySettings.MaxHealth)
            {
                __instance.SetMaxHealth(TrainingDummySettings.MaxHealth);
                __instance.SetHealth(TrainingDummySettings.MaxHealth);
            }
        }
    }

    [HarmonyPatch(typeof(Character), "Start")]
    internal static class TrainingDummyDpsDisplayPatch
    {
        private static void Postfix(Character __instance)
        {
            if (!IsTrainingDummy(__instance))
            {
                return;
            }

            Piece piece = __instance.GetComponent<Piece>();
            if (piece != null)
            {
                // Turns on removal for every dummy instance, stock ones included.
                piece.m_canBeRemoved = true;
            }

            // The check avoids adding a second display when RecordDamage has already added one
            // lazily.
            if (__instance.GetComponent<TrainingDummyDpsDisplay>() == null)
            {
                __instance.gameObject.AddComponent<TrainingDummyDpsDisplay>();
            }

            if (__instance.GetComponent<TrainingDummyRegeneration>() == null)
            {
                __instance.gameObject.AddComponent<TrainingDummyRegeneration>();
            }
        }

        internal static bool IsTrainingDummy(Character character)
        {
            return IsTwigDummy(character) || IsTwmDummy(character);
        }

        internal static bool IsTwmDummy(Character character)
        {
            // The name fallback also matches instances named like "piece_TWMTrainingDummy(Clone)".
            // The stock prefix test does not match these, because the two names differ after
            // "piece_T".
            return character.GetComponent<TwmTrainingDummyMarker>() != null ||
                   character.gameObject.name.StartsWith(TrainingWithMexicanitoPiece.PrefabName, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Matches the stock target, whose instances keep its prefab name with a "(Clone)" suffix.
        /// </summary>
        private static bool IsTwigDummy(Character character)
        {
            return character.gameObject.name.StartsWith("piece_TrainingDummy", StringComparison.OrdinalIgnoreCase);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.SetHealth), new[] { typeof(float) })]
    internal static class TwmDummyPreventDeathPatch
    {
        // __0 is the new health value. Outside a removal, any value at or below zero becomes 1, so
        // a hit that would leave -250 stores 1 and the dummy cannot die.
        private static void Prefix(Character __instance, ref float __0)
        {
            if (!TrainingDummyDpsDisplayPatch.IsTrainingDummy(__instance) ||
                TrainingDummyRemovalContext.IsRemovingPiece)
            {
                return;
            }

            if (__0 <= 0f)
            {
                __0 = 1f;
            }
        }
    }

    [HarmonyPatch(typeof(Piece), nameof(Piece.CanBeRemoved))]
    internal static class TrainingDummyCanBeRemovedPatch
    {
        private static bool Prefix(Piece __instance, ref bool __result)
        {
            Character character = __instance.GetComponent<Character>();
            if (character == null || !TrainingDummyDpsDisplayPatch.IsTrainingDummy(character))
            {
                return true;
            }

            // Reports removal as allowed for every dummy and skips the original check.
            __result = true;
            return false;
        }
    }

    internal static class TrainingDummyRemovalContext
    {
        /// <summary>
        /// A flag shared by the blocking patches. Each removal patch saves its old value and
        /// restores it afterward, so nested removals leave the outer value in place.
        /// </summary>
        internal static bool IsRemovingPiece { get; set; }
    }

    [HarmonyPatch(typeof(Player), "RemovePiece")]
    internal static class TrainingDummyPlayerRemovalContextPatch
    {
        private static void Prefix(out bool __state)
        {
            __state = TrainingDummyRemovalContext.IsRemovingPiece;
            TrainingDummyRemovalContext.IsRemovingPiece = true;
        }

        private static void Postfix(bool __state)
        {
            TrainingDummyRemovalContext.IsRemovingPiece = __state;
        }
    }

    [HarmonyPatch(typeof(WearNTear), "RPC_Remove", new[] { typeof(long), typeof(bool) })]
    internal static class TrainingDummyWearNTearRemovalContextPatch
    {
        private static void Prefix(WearNTear __instance, out bool __state)
        {
            // The flag is raised only for dummies, but the saved value is restored either way.
            __state = TrainingDummyRemovalContext.IsRemovingPiece;

            Character character = __instance.GetComponent<Character>();
            if (character != null && TrainingDummyDpsDisplayPatch.IsTrainingDummy(character))
            {
                TrainingDummyRemovalContext.IsRemovingPiece = true;
            }
        }

        private static void Postfix(bool __state)
        {
            TrainingDummyRemovalContext.IsRemovingPiece = __state;
        }
    }

    [HarmonyPatch(typeof(Destructible), "Destroy", new[] { typeof(HitData) })]
    internal static class TrainingDummyPreventDamageDestructionPatch
    {
        private static bool Prefix(Destructible __instance, HitData __0)
        {
            Character character = __instance.GetComponent<Character>();
            // Returning false skips the original destroy, so a dummy is destroyed only during a
            // removal. The WearNTear destroy and DropResources patches below use the same rule.
            return character == null ||
                   !TrainingDummyDpsDisplayPatch.IsTrainingDummy(character) ||
                   TrainingDummyRemovalContext.IsRemovingPiece;
        }
    }

    [HarmonyPatch(typeof(WearNTear), "Destroy", new[] { typeof(HitData), typeof(bool) })]
    internal static class TrainingDummyPreventDamageWearNTearDestructionPatch
    {
        private static bool Prefix(WearNTear __instance, HitData __0)
        {
            Character character = __instance.GetComponent<Character>();
            return character == null ||
                   !TrainingDummyDpsDisplayPatch.IsTrainingDummy(character) ||
                   TrainingDummyRemovalContext.IsRemovingPiece;
        }
    }

    [HarmonyPatch(typeof(Piece), "DropResources", new[] { typeof(HitData) })]
    internal static class TrainingDummyDropResourcesPatch
    {
        private static bool Prefix(Piece __instance, HitData __0)
        {
            Character character = __instance.GetComponent<Character>();
            return character == null ||
                   !TrainingDummyDpsDisplayPatch.IsTrainingDummy(character) ||
                   TrainingDummyRemovalContext.IsRemovingPiece;
        }
    }

    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    internal static class TrainingDummyCharacterDpsPatch
    {
        /// <summary>
        /// __state carries the health from before the hit to the Postfix. NaN marks a non-dummy, so
        /// the Postfix returns at once.
        /// </summary>
        private static bool Prefix(Character __instance, out float __state)
        {
            if (!TrainingDummyDpsDisplayPatch.IsTrainingDummy(__instance))
            {
                __state = float.NaN;
                return true;
            }

            __state = __instance.GetHealth();
            return true;
        }

        private static void Postfix(Character __instance, HitData __1, float __state)
        {
            if (float.IsNaN(__state))
            {
                return;
            }

            // The damage is the drop in health: 500000 before and 499880 after gives 120. Because
            // of the death floor, a hit that would go below 1 counts only the drop down to 1.
            float damage = __state - __instance.GetHealth();

            // A local owner may clamp the predicted hit to zero before this RPC is processed.
            // Preserve the requested damage so every peer records the same hit.
            if (damage <= 0f && __1 != null)
            {
                damage = __1.GetTotalDamage();
            }

            if (damage <= 0f)
            {
                return;
            }

            // The display and the regeneration timer are fed by the same hit, so regeneration
            // waits until 5 seconds after the last recorded hit.
            RecordDamage(__instance, damage);

            TrainingDummyRegeneration regeneration = __instance.GetComponent<TrainingDummyRegeneration>();
            if (regeneration != null)
            {
                regeneration.RecordDamage();
            }
        }

        internal static void RecordDamage(Character character, float damage)
        {
            // Adds the display lazily if a hit arrives before the Start patch has attached it.
            TrainingDummyDpsDisplay display = character.GetComponent<TrainingDummyDpsDisplay>();
            if (display == null)
            {
                display = character.gameObject.AddComponent<TrainingDummyDpsDisplay>();
            }

            display.RecordDamage(damage);
        }
    }

    [HarmonyPatch(typeof(ZNetView), nameof(ZNetView.InvokeRPC), new[] { typeof(string), typeof(object[]) })]
    internal static class TrainingDummyLocalDamageRpcPatch
    {
        // __0 is the RPC name and __1 its argument array; the first argument is expected to be the
        // HitData.
        private static void Postfix(ZNetView __instance, string __0, object[] __1)
        {
            if (!string.Equals(__0, "RPC_Damage", StringComparison.Ordinal) ||
                __1 == null ||
                __1.Length == 0)
            {
                return;
            }

            Character character = __instance.GetComponent<Character>();
            // This covers a hit that this client makes on a dummy another peer owns, recording the
            // requested total damage. The owner's own hits are handled by the RPC_Damage patch.
            if (character == null ||
                !TrainingDummyDpsDisplayPatch.IsTrainingDummy(character) ||
                __instance.IsOwner() ||
                Player.m_localPlayer == null ||
                __1[0] is not HitData hit ||
                hit.m_attacker != Player.m_localPlayer.GetZDOID())
            {
                return;
            }

            float damage = hit.GetTotalDamage();
            if (damage > 0f)
            {
                TrainingDummyCharacterDpsPatch.RecordDamage(character, damage);
            }
        }
    }
}
