/*
 * Stores the saved game, stats and purchase info as files in the persistent data folder using
 * BinaryFormatter, optionally through TripleDES. The Load methods check that their file exists
 * before reading. Deserialize logs and returns null when the contents fail to deserialize or are
 * of the wrong type. LoadGame also splits the saved players back out and reapplies the current
 * difficulty.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;

public class PersistentData
{
    const string GameFileName = "game.csd";
    const string StatsFileName = "stats.csd";
    const string PurchasesFileName = "purchases.csd";

    static string GetFilePath(string filename)
    {
        return Path.Combine(Renratix.Util.SaveUtil.PersistentDataPath(), filename);
    }

    public static CribbageGame LoadGame(out HumanPlayer human, out ComputerPlayer computer)
    {
        human = null;
        computer = null;
        // Deserialize opens the file directly, so existence is checked first.
        if (! PersistentData.HasSaveGame())
        {
            return null;
        }

        CribbageGame game = PersistentData.Deserialize<CribbageGame>(GameFileName);

        if (game != null && game.players != null && game.players.Length > 1)
        {
            // The human sits at index 0 and the computer at 1, matching the order BeginGame passes
            // them in.
            human = game.players[0] as HumanPlayer;
            computer = game.players[1] as ComputerPlayer;

            // The current difficulty setting replaces the saved one, which also rebuilds the
            // computer's play decider.
            computer.Intelligence = Settings.Difficulty;
        }

        return game;
    }

    public static void SaveGame(CribbageGame game)
    {
        PersistentData.Serialize(game, GameFileName);
    }

    static byte[] key = new byte[]{0x01, 0x02, 0x03, 0x04, 0x05, 0x06, 0x07, 0x08,
                                    0x09, 0x0a, 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x10 };

    static byte[] iv = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
                                    0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

    public static void DeleteSaveGame()
    {
        // File.Delete does not throw when the file does not exist.
        File.Delete(GetFilePath(GameFileName));
    }

    public static bool HasSaveGame()
    {
        return PersistentData.DataExists(GameFileName);
    }

    public static Stats LoadStats()
    {
        if (!HasSavedStats())
            return null;
        else
            return PersistentData.Deserialize<Stats>(StatsFileName);
    }

    public static void SaveStats(Stats stats)
    {
        PersistentData.Serialize(stats, StatsFileName);
    }

    public static bool HasSavedStats()
    {
        return PersistentData.DataExists(StatsFileName);
    }

    public static PurchaseInfo LoadPurchaseInfo()
    {
        if (!HasPurchaseInfo())
            return null;
        else
            return PersistentData.Deserialize<PurchaseInfo>(PurchasesFileName);
    }

    public static void SavePurchaseInfo(PurchaseInfo info)
    {
        PersistentData.Serialize(info, PurchasesFileName);
    }

    public static bool HasPurchaseInfo()
    {
        return PersistentData.DataExists(PurchasesFileName);
    }

    public static bool DataExists(string fileName)
    {
        return File.Exists(GetFilePath(fileName));
    }

    /// <summary>
    /// SaveGame, SaveStats and SavePurchaseInfo use the default, so they write unencrypted
    /// BinaryFormatter data; File.Create replaces any earlier file.
    /// </summary>
    public static void Serialize(object obj, string fileName, bool encrypt = false)
    {
        BinaryFormatter formatter = new BinaryFormatter();
        if( encrypt )
        {
            using(TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
            {
                using(ICryptoTransform encryptor = tdes.CreateEncryptor(key, iv))
                {
                    using (MemoryStream memStream = new MemoryStream())
                    using (CryptoStream cStream = new CryptoStream(memStream, encryptor, CryptoStreamMode.Write))
                    {
                        // Serializes into memory first; FlushFinalBlock writes the last padded
                        // block, without which the copied file would be cut short.
                        formatter.Serialize(cStream, obj);
                        cStream.FlushFinalBlock();

                        using (FileStream fileStream = File.Create(GetFilePath(fileName)))
                        {
                            memStream.WriteTo(fileStream);
                        }
                    }
                }
            }
        }
        else
        {
            using (FileStream stream = File.Create(GetFilePath(fileName)))
                formatter.Serialize(stream, obj);
        }
    }

    /// <summary>
    /// encrypted must match how the file was written, or deserialization fails and null is
    /// returned; errors while opening the file are not caught here.
    /// </summary>
    public static T Deserialize<T>(string fileName, bool encrypted = false) where T : class
    {
        using (FileStream fileStream = File.OpenRead(GetFilePath(fileName)))
        {
            if (encrypted)
            {
                using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
                using(ICryptoTransform decryptor = tdes.CreateDecryptor(key, iv))
                    using (Stream cStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                    {
                        return DeserializeFromStream<T>(cStream, fileName);
                    }
            }
            else
            {
                return DeserializeFromStream<T>(fileStream, fileName);
            }
        }
    }

    static T DeserializeFromStream<T>(Stream stream, string fileName) where T : class
    {
        try
        {
            BinaryFormatter formatter = new BinaryFormatter();
            object results = formatter.Deserialize(stream);

            // A file holding another type is logged and yields null, as does any exception.
            if (results is T)
            {
                return results as T;
            }
            else
            {
                string resultString = results == null ? "nothing" : results.GetType().ToString();
                Debug.LogError("Unexpected object when loading " + fileName + ": Found " + resultString);
            }
        }
        catch (Exception e)
        {
            Debug.LogError("Error while loading " + fileName + ": " + e);
        }

        return null;
    }
}
