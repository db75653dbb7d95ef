/*
 * Saves and loads game states as files in a per-platform folder using TorsaNixSerializer. Every
 * public method maps its name through ComputeSaveFilePath. Saving creates the folder and
 * overwrites any file, while loading logs a failure and returns default.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace TorsaNix.Network.ScalableServer
{
	public static class SaveManager
	{
		public static void SaveGameState<T>(T gameStateBase, String fileName) where T : GameStateBase
		{
			String filePath = ComputeSaveFilePath(fileName);
			Serialize<T>(gameStateBase, filePath);
		}

		public static T LoadGameState<T>(String fileName) where T : GameStateBase
		{
			String filePath = ComputeSaveFilePath(fileName);
			return Deserialize<T>(filePath);
		}

		static void Serialize<T>(T objectToSerialize, String filePath) where T : GameStateBase
		{
			Directory.CreateDirectory(Path.GetDirectoryName(filePath));
			using (Stream stream = File.Open(filePath, FileMode.Create))
			{
				TorsaNixSerializer serializer = new TorsaNixSerializer();
				serializer.Serialize(stream, objectToSerialize);
			}
		}

		/// <summary>
		/// Any failure, a missing file included, is logged and yields default(T), so callers get
		/// null for class types instead of an exception.
		/// </summary>
		static T Deserialize<T>(String filePath)
		{
			T objectToDeserialize = default(T);

			try
			{
				using (Stream stream = File.Open(filePath, FileMode.Open))
				{
					TorsaNixSerializer serializer = new TorsaNixSerializer();
					objectToDeserialize = (T)serializer.Deserialize(stream, null, typeof(T));
				}
			}
			catch (Exception e)
			{
				Debug.LogError(String.Format("Error when deserializing file {0}. The serializer changed.\r\nException : {1}", filePath, e.Message));
			}

			return objectToDeserialize;
		}

		/// <summary>
		/// An unreadable file adds a null entry, so the list has one item for each matching file.
		/// </summary>
		public static List<T> GetLocalGameState<T>(String filePattern) where T : GameStateBase
		{
			List<T> gameStates = new List<T>();
			String[] filePaths = GetLocalFiles(filePattern);

			foreach (string filePath in filePaths)
			{
				T objectToDeserialize = Deserialize<T>(filePath);
				gameStates.Add(objectToDeserialize);
			}
			return gameStates;
		}

		/// <summary>
		/// The pattern's file name part, wildcards allowed, is the search pattern; only that one
		/// folder is searched, and a missing folder gives an empty array.
		/// </summary>
		public static string[] GetLocalFiles(String filePattern)
		{
			String fileName = Path.GetFileName(filePattern);
			// The folder that ComputeSaveFilePath puts these files in.
			string path = Path.GetDirectoryName(ComputeSaveFilePath(filePattern));
			if (Directory.Exists(path))
			{
				return Directory.GetFiles(path, fileName, SearchOption.TopDirectoryOnly);
			}
			return new string[0];
		}

		/// <summary>
		/// Mobile keeps only the file name under persistentDataPath, so "saves/a.dat" becomes
		/// persistentDataPath/a.dat. Desktop keeps the relative path under LocalApplicationData,
		/// and other platforms get an empty string.
		/// </summary>
		static string ComputeSaveFilePath(String fileName)
		{
			String pathToSaveTo = string.Empty;

			switch (Application.platform)
			{
				case RuntimePlatform.Android:
				case RuntimePlatform.IPhonePlayer:
					pathToSaveTo = Path.Combine(Application.persistentDataPath, Path.GetFileName(fileName));
					break;
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.OSXPlayer:
					pathToSaveTo = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), fileName);
					break;
				default:
					break;
			}
			return pathToSaveTo;
		}
	}
}
