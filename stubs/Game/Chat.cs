// Stand-in for the host game's chat window, its input field and its localisation of $tokens.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

namespace GUIFramework
{
    public class GuiInputField
    {
        public string text = "";
    }
}

public class Terminal : MonoBehaviour
{
    public readonly List<string> m_chatBuffer = new List<string>();

    public void AddString(string text) => m_chatBuffer.Add(text);
}

public class Chat : Terminal
{
    public GUIFramework.GuiInputField m_input = new GUIFramework.GuiInputField();

    // Plain chat: the player's line is shown and the field cleared.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void InputText()
    {
        string text = m_input.text;
        if (text.Length > 0)
        {
            AddString($"{Player.m_localPlayer?.GetPlayerName()}: {text}");
        }

        m_input.text = "";
    }
}

public class Localization
{
    public static readonly Localization instance = new Localization();

    private readonly Dictionary<string, string> _words = new Dictionary<string, string>();

    public void AddWord(string key, string text) => _words[key] = text;

    public string Localize(string text) => Regex.Replace(text, @"\$(\w+)", m => _words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}
