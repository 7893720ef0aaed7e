// Stand-in for the LeotiaSDK platform service: it gives the game its ID, writes a demo
// achievements file and keeps encrypted saves, all in Application.persistentDataPath.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace LeotiaSDK.Unity
{
    public static class LeotiaSDKForUnity
    {
        /// <summary>The ID that the platform gives this game; the stand-in has one game.</summary>
        public static int GameID { get; private set; }

        public static void Initialize() => GameID = 1;
    }
}

namespace LeotiaSDK
{
    public static class LeotiaAchievementsManager
    {
        public static void CreateDemoAchievementsFile(int id, int gameID) =>
            File.WriteAllText(Path.Combine(Application.persistentDataPath, $"achievements_{gameID}.json"),
                $"{{\"gameID\":{gameID},\"achievements\":[{{\"id\":{id},\"name\":\"Demo\",\"unlocked\":false}}]}}");
    }

    public static class LeotiaSmartSaves
    {
        static Aes Cipher(int key, int gameID)
        {
            var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes($"{key}:{gameID}"));
            return aes;
        }

        /// <summary>Writes the text encrypted with the key and the game, after a random IV.</summary>
        public static void SaveFile(string fileName, string text, int key, int gameID)
        {
            using var aes = Cipher(key, gameID);
            byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(text), aes.IV);
            File.WriteAllBytes(Path.Combine(Application.persistentDataPath, fileName), [.. aes.IV, .. data]);
        }

        public static string LoadFile(string fileName, int key, int gameID)
        {
            byte[] file = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, fileName));
            using var aes = Cipher(key, gameID);
            return Encoding.UTF8.GetString(aes.DecryptCbc(file.AsSpan(16), file.AsSpan(0, 16)));
        }
    }
}
