// A small working replacement for the members of the Jötunn modding library that the mod calls:
// custom chat commands, cloned prefabs, custom pieces on a piece table, and translations.
using System;
using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn
{
    public static class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }

        public abstract string Help { get; }

        public abstract void Run(string[] args, Terminal context);
    }

    public class CustomPiece
    {
        // No mock references are modelled here, so there is nothing for fixReference to fix.
        public CustomPiece(GameObject piecePrefab, string pieceTable, bool fixReference)
        {
            PiecePrefab = piecePrefab;
            PieceTable = pieceTable;
        }

        public GameObject PiecePrefab { get; }
        public string PieceTable { get; }
        public Piece Piece => PiecePrefab.GetComponent<Piece>();
    }

    public class CustomLocalization
    {
        // The game's words are stored without the leading '$' of a token.
        public void AddTranslation(in string key, string value) => Localization.instance.AddWord(key.TrimStart('$'), value);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();

        public List<ConsoleCommand> CustomCommands { get; } = new List<ConsoleCommand>();

        public void AddConsoleCommand(ConsoleCommand command) => CustomCommands.Add(command);
    }

    public class LocalizationManager
    {
        public static LocalizationManager Instance { get; } = new LocalizationManager();

        private readonly CustomLocalization _localization = new CustomLocalization();

        public CustomLocalization GetLocalization() => _localization;
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();

        // No build menu is shown here, so joining the table is joining the game's scene, which can then
        // spawn the piece by name.
        public bool AddPiece(CustomPiece customPiece)
        {
            ZNetScene scene = ZNetScene.instance;
            if (customPiece.Piece == null || string.IsNullOrEmpty(customPiece.PieceTable) || scene == null ||
                scene.GetPrefab(customPiece.PiecePrefab.name) != null)
            {
                return false;
            }

            scene.m_prefabs.Add(customPiece.PiecePrefab);
            scene.m_namedPrefabs[customPiece.PiecePrefab.name] = customPiece.PiecePrefab;
            return true;
        }
    }

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();

        public static event Action OnVanillaPrefabsAvailable;

        private GameObject _container;

        // Jötunn hooks the game: once its ZNetScene has woken with the vanilla prefabs, mods hear of it.
        static PrefabManager()
        {
            new Harmony(Main.ModGuid).Patch(AccessTools.Method(typeof(ZNetScene), "Awake"),
                postfix: new HarmonyMethod(typeof(PrefabManager), nameof(RaiseVanillaPrefabsAvailable)));
        }

        private static void RaiseVanillaPrefabsAvailable() => OnVanillaPrefabsAvailable?.Invoke();

        // Copies sit under an inactive container, so they stay prefabs and never wake.
        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject original = ZNetScene.instance == null ? null : ZNetScene.instance.GetPrefab(baseName);
            if (original == null)
            {
                return null;
            }

            if (_container == null)
            {
                _container = new GameObject("Jotunn prefabs");
                _container.SetActive(false);
            }

            GameObject clone = UnityEngine.Object.Instantiate(original, _container.transform);
            clone.name = name;
            return clone;
        }
    }
}
