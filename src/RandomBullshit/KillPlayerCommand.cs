/*
 * Registers a console command that finds exactly one online player by case-insensitive name, deals
 * them one very large blunt hit and reports each outcome to the terminal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jotunn.Entities;

namespace RandomBullshit
{
	public sealed class KillPlayerCommand : ConsoleCommand
	{
		public override string Name => "kill";
		public override string Help => "Joke-kills a player by name. Usage: /kill <player name>";

		public override void Run(string[] args, Terminal context)
		{
			if (args.Length == 0)
			{
				context.AddString("Usage: /kill <player name>");
				return;
			}

			// Arguments are rejoined with single spaces so multi-word names match, e.g. "Big Bob"
			// from two args; names with repeated spaces cannot match.
			string playerName = string.Join(" ", args);
			List<Player> matches = Player.GetAllPlayers().Where(player => string.Equals(player.GetPlayerName(), playerName, StringComparison.OrdinalIgnoreCase)).ToList();
			if (matches.Count == 0)
			{
				context.AddString("No online player found named '" + playerName + "'.");
				return;
			}

			// Duplicate names abort instead of damaging an arbitrary player.
			if (matches.Count > 1)
			{
				context.AddString("More than one online player is named '" + playerName + "'; use a unique name.");
				return;
			}

			HitData hit = new HitData();
			hit.m_damage.m_blunt = 1000000f;
			matches[0].Damage(hit);
			context.AddString("Joke-killed " + playerName + ".");
		}
	}
}
