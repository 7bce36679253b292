/*
 * Harmony prefix on Chat.InputText that sends a typed /kill line, in any letter case, to a
 * registered Jotunn command named kill instead of the normal chat handling.
 */
using System;
using Jotunn.Managers;
using HarmonyLib;
using System.Linq;

namespace RandomBullshit
{
	[HarmonyPatch(typeof(Chat), "InputText")]
	static class ChatCommandPatch
	{
		[HarmonyPrefix]
		static bool Prefix(Chat __instance)
		{
			string text = __instance.m_input.text;
			if (!text.StartsWith("/kill", StringComparison.OrdinalIgnoreCase))
				return true;

			// Rejects longer words such as /killall, while a bare /kill or /kill followed by
			// whitespace passes.
			if (text.Length > "/kill".Length && !char.IsWhiteSpace(text["/kill".Length]))
				return true;

			var command = CommandManager.Instance.CustomCommands
				.FirstOrDefault(candidate => string.Equals(candidate.Name, "kill", StringComparison.OrdinalIgnoreCase));
			// With no kill command registered, returning true lets the original method run.
			if (command == null)
				return true;

			string[] args = text.Substring("/kill".Length).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			// Returning false skips the original InputText, so the field is cleared here.
			__instance.m_input.text = string.Empty;
			command.Run(args, __instance);

			return false;
		}
	}
}
