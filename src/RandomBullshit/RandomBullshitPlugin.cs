/*
 * Starts the mod. Awake stores the singleton that the static log helpers use, applies every
 * Harmony patch in this assembly and registers a translation for the custom dummy's name token. It
 * also adds a console command. Building the cloned dummy piece waits until Jotunn reports that
 * vanilla prefabs are available.
 */
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;

namespace RandomBullshit
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    public sealed class RandomBullshitPlugin : BaseUnityPlugin
    {
        public const string PluginGuid = "com.randombullshit.mod";
        public const string PluginName = "RandomBullshit";
        public const string PluginVersion = "1.0.9";

        internal static RandomBullshitPlugin Instance { get; private set; }

        private void Awake()
        {
            // Set first, because LogInfo and LogError read Instance and would fail if anything
            // logged before it was set.
            Instance = this;
            new Harmony(PluginGuid).PatchAll(typeof(TrainingDummyCharacterDpsPatch).Assembly);

            Jotunn.Entities.CustomLocalization localization = LocalizationManager.Instance.GetLocalization();
            localization.AddTranslation("$piece_TWMTrainingDummy", "T.W.M");
            CommandManager.Instance.AddConsoleCommand(new KillPlayerCommand());

            PrefabManager.OnVanillaPrefabsAvailable += RegisterTrainingWithMexicanito;
            Logger.LogInfo("RandomBullshit loaded. Type Mexicaniando!");
        }

        private void RegisterTrainingWithMexicanito()
        {
            // Unsubscribing before registering means the clone is built at most once, even if the
            // event is raised again.
            PrefabManager.OnVanillaPrefabsAvailable -= RegisterTrainingWithMexicanito;
            TrainingWithMexicanitoPiece.Register();
        }

        internal static void LogInfo(string message)
        {
            Instance.Logger.LogInfo(message);
        }

        internal static void LogError(string message)
        {
            Instance.Logger.LogError(message);
        }
    }
}
