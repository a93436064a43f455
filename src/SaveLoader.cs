/*
 * Saves the profile singleton to an encrypted file in the app's persistent data folder and
 * restores it from there. Save serializes ProfileService.instance with DataContractSerializer,
 * encrypts the text and overwrites the file; Load reverses those steps and passes the result to
 * ProfileService.Load. Both call ParseProfileSaver.Instance.SyncProfile only after their file work
 * succeeds. Both log exceptions instead of rethrowing, so callers are not told about a failure.
 */
using System;
using System.IO;
using System.Runtime.Serialization;

using Assets.Scripts.Common;
using UnityEngine;

class SaveLoader
{
	static readonly string fileName = "save.dat";
    static readonly string _encryptionPass = "ENCRYPTION_PASSWORD";

    public static void Save(bool sendSaveToParse = true)
	{
		try
		{
			string plain;
			using (Stream memoryStream = new MemoryStream())
			{
				DataContractSerializer serializer = new DataContractSerializer(typeof(ProfileService));
				serializer.WriteObject(memoryStream, ProfileService.instance);
				// The stream is rewound after writing so the reader starts at the serialized XML
				// rather than at its end.
				memoryStream.Position = 0;

				using (var sr = new StreamReader(memoryStream))
					plain = sr.ReadToEnd();
			}
            using (StreamWriter sw = new StreamWriter(File.Create(FileNameInit(fileName))))
				sw.Write(Utils.Encrypt(plain, _encryptionPass, "ENCRYPTION_SALT", "SHA1", 2, "ENCRYPTION_IV_16", 256));

            // Sits inside the try, so it runs only if serializing and writing the file did not
            // throw.
            ParseProfileSaver.Instance.SyncProfile();
        }
		catch (Exception e)
		{
			Debug.LogError(e.Message);
		}
	}

	public static void Load()
	{
		string fileNameInit = FileNameInit(fileName);
		// Without a save file nothing happens and the current profile stays as it is.
		if (File.Exists(fileNameInit))
		{
			try
			{
				string encrypted;
				using (Stream fileStream = File.OpenRead(FileNameInit(fileName)))
				using (var sr = new StreamReader(fileStream))
					encrypted = sr.ReadToEnd();
                
                // Decrypt must receive the same password, salt, hash name, iteration count, IV and
                // key size that Save passed to Encrypt.
                string decrypted = Utils.Decrypt(encrypted, _encryptionPass, "ENCRYPTION_SALT", "SHA1", 2, "ENCRYPTION_IV_16", 256);

                using (Stream memoryStream = Utils.GenerateStreamFromString(decrypted))
				{
					DataContractSerializer serializer = new DataContractSerializer(typeof(ProfileService));
					// If the result is not a ProfileService, the as cast passes null to
					// ProfileService.Load.
					ProfileService.Load(serializer.ReadObject(memoryStream) as ProfileService);
				}
                ParseProfileSaver.Instance.SyncProfile();
            }
			catch (Exception exception)
			{
				Debug.LogException(exception);
			}
		}
	}

    /// <summary>
    /// Compares only the first three characters of each version as numbers. For example, saved
    /// "1.2.9" against build "1.3.0" gives 1.2 &lt; 1.3, so the result is true. Both strings need
    /// at least three characters.
    /// </summary>
    static bool IsNeedToResetRateMeData()
    {
        bool result = false;
        string savedVersion = ParseProfileSaver.Instance.GetSerializedVersion();
        string buildVersionSetting = Common.SingletonMonoBehaviour<Common.BuildVersions>.Instance.GetSetting("version");
        if (!string.IsNullOrEmpty(savedVersion) && !string.IsNullOrEmpty(buildVersionSetting))
        {
            string savedVer = savedVersion.Substring(0, 3);
            string buildVerSett = buildVersionSetting.Substring(0, 3);
            float savedVerFloat = NumbersParser.ParseFloat(savedVer);
            float buildVerSettFloat = NumbersParser.ParseFloat(buildVerSett);
            if (savedVerFloat < buildVerSettFloat) result = true;
        }
        return result;
    }

	public static bool isSaveFileExists()
	{
        string fileNameInit = FileNameInit(fileName);
		return File.Exists(fileNameInit);
	}

	static string FileNameInit(string fileName)
	{
		// All file access goes through this path under Application.persistentDataPath.
		return Application.persistentDataPath + "/" + fileName;
	}
}
