/*
 * Builds a keyword list from the fixed menu commands plus words added through AddWordToList.
 * InitializeRecognitionEngine turns that list into a running KeywordRecognizer and forwards each
 * recognized phrase to onWordDetection subscribers. Words added after initialization are heard
 * only once InitializeRecognitionEngine is called again.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Windows.Speech;

/// <summary>
/// Listens for the songs' words and the menu's commands, and hands each recognized phrase to
/// onWordDetection.
/// </summary>
public class SpeechRecognitionEngine : MonoBehaviour
{
    public static SpeechRecognitionEngine current;

    public event System.Action<string> onWordDetection;

    static readonly string[] commands =
    {
        "Continuar", "Cantar Solo", "Cantar con Artista", "Buscar Canción",
        "Abandonar Karaoke", "Descartar Grabación", "Guardar Grabación", "Aleatorio"
    };

    List<string> words = new List<string>(commands);
    KeywordRecognizer recognizer;

    void Awake()
    {
        current = this;
    }

    public void AddWordToList(string word)
    {
        // Skips empty and duplicate words, so each phrase appears once in the recognizer's list.
        if (string.IsNullOrEmpty(word) || words.Contains(word))
            return;

        words.Add(word);
    }

    public void InitializeRecognitionEngine()
    {
        recognizer?.Dispose();

        recognizer = new KeywordRecognizer(words.ToArray());
        recognizer.OnPhraseRecognized += (args) => onWordDetection?.Invoke(args.text);
        recognizer.Start();
    }

    void OnDestroy()
    {
        recognizer?.Dispose();
    }
}
