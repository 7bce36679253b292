// The example host. It builds the game's world, loads the plug-in as BepInEx does, then
// takes the player's lines: chat, "hit N", "wait S", "remove" and "look", each followed by one frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using RandomBullshit;
using UnityEngine;

/// <summary>
/// Static state shared by every caller; Enter, Describe and Distance assume Start has already run
/// and a local player exists.
/// </summary>
public static class Host
{
    public static Chat Chat { get; private set; }

    /// <summary>
    /// Players stand at x = 20 × index, so four names put bodies at 0, 20, 40 and 60 m. Duplicate
    /// names each still get their own body.
    /// </summary>
    public static void Start(IList<string> names)
    {
        // The game's vanilla prefab lies outside the world, under an inactive parent.
        GameObject prefabs = new GameObject("Prefabs");
        // Components added under an inactive parent do not wake, so the prefab sits unused until
        // it is instantiated.
        prefabs.SetActive(false);
        GameObject dummy = new GameObject("piece_TrainingDummy");
        dummy.transform.SetParent(prefabs.transform, false);
        dummy.AddComponent<ZNetView>();
        dummy.AddComponent<Piece>().m_name = "Training dummy";
        dummy.AddComponent<WearNTear>();
        dummy.AddComponent<Character>().m_name = "T.W.I.G.";
        dummy.AddComponent<BaseAI>();

        // The local player stands at the origin facing +z; the others stand apart.
        for (int i = 0; i < names.Count; i++)
        {
            GameObject body = new GameObject(names[i]);
            body.transform.position = new Vector3(20f * i, 0f, 0f);
            body.AddComponent<ZNetView>();
            Player player = body.AddComponent<Player>();
            player.m_name = names[i];
            // The assignment happens only while it is still null, so the first name becomes the
            // local player.
            Player.m_localPlayer ??= player;
        }

        Chat = new GameObject("Chat").AddComponent<Chat>();

        // BepInEx loads plug-ins before the game's scene wakes with its prefabs.
        new GameObject("BepInEx_Manager").AddComponent<RandomBullshitPlugin>();
        GameObject scene = new GameObject("_NetScene");
        // The scene starts inactive so its prefab list is filled before it wakes; waking after the
        // plug-in component exists matches the load order described above.
        scene.SetActive(false);
        scene.AddComponent<ZNetScene>().m_prefabs.Add(dummy);
        scene.SetActive(true);
        PlayerLoop.RunFrame();
    }

    public static List<string> Enter(string line)
    {
        // Chat lines already present are skipped, so the result holds only this command's messages
        // followed by new chat.
        int shown = Chat.m_chatBuffer.Count;
        List<string> output = new List<string>();
        string[] words = line.Trim().Split(' ');
        Player local = Player.m_localPlayer;
        float number = 0f;
        // The number must be the second of exactly two words and parse in invariant culture.
        // "hit", "hit 1,5" and "hit 1 2" all fall through to chat.
        bool hasNumber = words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        switch (words[0])
        {
            case "hit" when hasNumber:
                // Other players are candidates too, but a dummy 3 m ahead beats any player
                // standing 20 m or more away.
                Character target = Characters().Where(c => c != local).OrderBy(c => Distance(c)).FirstOrDefault();
                if (target == null)
                {
                    output.Add("Nothing to hit.");
                    break;
                }

                HitData hit = new HitData { m_attacker = local.GetZDOID() };
                hit.m_damage.m_blunt = number;
                target.Damage(hit);
                output.Add($"You hit {Localization.instance.Localize(target.m_name)} for {number}.");
                break;
            case "wait" when hasNumber:
                // Frames run until their summed length reaches the number, so a wait that is not a
                // whole number of frames rounds up to the next frame.
                for (float waited = 0f; waited < number; waited += PlayerLoop.FrameSeconds)
                {
                    PlayerLoop.RunFrame();
                }

                break;
            case "remove" when words.Length == 1:
                // The hammer's removal is the player's own input handling, private to the game.
                MethodInfo removePiece = typeof(Player).GetMethod("RemovePiece", BindingFlags.Instance | BindingFlags.NonPublic);
                if (!(bool)removePiece.Invoke(local, null))
                {
                    output.Add("Nothing to remove.");
                }

                break;
            case "look" when words.Length == 1:
                output.AddRange(Characters().Select(Describe));
                break;
            // Everything else, including slash commands and malformed hit or wait lines, is typed
            // into chat, where the plug-in's command handling sees it.
            default:
                Chat.m_input.text = line;
                Chat.InputText();
                break;
        }

        // Every line ends with one more frame, so "wait 1" runs its frames plus one.
        PlayerLoop.RunFrame();
        output.AddRange(Chat.m_chatBuffer.Skip(shown));
        return output;
    }

    private static Character[] Characters() => UnityEngine.Object.FindObjectsByType<Character>(FindObjectsSortMode.None);

    private static float Distance(Character character) => Vector3.Distance(character.transform.position, Player.m_localPlayer.transform.position);

    private static string Describe(Character character)
    {
        // By default GetComponentsInChildren skips inactive objects, so a hidden label is left out
        // of the description.
        TextMesh label = character.GetComponentsInChildren<TextMesh>().FirstOrDefault();
        return $"{Localization.instance.Localize(character.m_name)}: {Distance(character):F1} m, " +
               $"{character.GetHealth():F0}/{character.GetMaxHealth():F0}, {(character.IsDead() ? "dead" : "alive")}" +
               (label == null ? "" : $", DPS label {label.text}");
    }

    /// <summary>
    /// Command-line arguments are the player names, with the first as local; input is read until
    /// end of stream.
    /// </summary>
    private static void Main(string[] args)
    {
        Start(args);
        for (string line = Console.ReadLine(); line != null; line = Console.ReadLine())
        {
            Enter(line).ForEach(Console.WriteLine);
        }
    }
}
