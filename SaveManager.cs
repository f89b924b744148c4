/*
 * Keeps the game's persistent data in per-user isolated storage: a small settings file, an index
 * of prop files grouped into named folders, an index of scene files, and the prop and scene files
 * themselves under fixed directory prefixes. InitLoad must run first; it opens the store, resets
 * the in-memory lists to defaults, then reads each index file that exists into those lists. The
 * index lists are parallel lists kept aligned by position and ordered newest first, and each
 * method here that changes them rewrites the whole index file. Other methods hand out readers and
 * writers on store paths built by the Generate*FilePath helpers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;

public static class SaveManager
{
	/// <summary>
	/// Store handle shared by most members; opened in InitLoad and reopened there when the store is
	/// wiped.
	/// </summary>
	private static IsolatedStorageFile m_file;
	private const string SettingsFile = "VoxelShooterSettings";

	private const string SceneSavesList = "VoxelShooterSceneSaves";
	private const string PropSavesList = "VoxelShooterPropSaves";
	/// <summary>
	/// These counters are saved with each index; within this class they are only raised (NewFolder,
	/// NewProp, NewScene, IterateScenes) or reloaded, never lowered on deletion, so they count
	/// creations rather than current entries.
	/// </summary>
	public static int TotalFolderIndexes;
	/// <summary>
	/// Folders, FolderCreationTime, PropFiles and PropFileModTimes are parallel: entry i of each
	/// describes the same folder, and PropFiles[i][j] pairs with PropFileModTimes[i][j].
	/// </summary>
	public static List<string> Folders;
    public static List<DateTime> FolderCreationTime;

	public static int TotalPropIndexes;
    public static List<List<string>> PropFiles;
    public static List<List<DateTime>> PropFileModTimes;

	public static int TotalSceneIndexes;
	/// <summary>
	/// SceneNames, SceneModTimers, SceneShared and SceneRunTime are parallel lists indexed by scene
	/// position, newest first.
	/// </summary>
	public static List<string> SceneNames;
	public static List<DateTime> SceneModTimers;
	public static List<bool> SceneShared;
	public static List<int> SceneRunTime;

	/// <summary>
	/// Set by LoadSettings when the settings file is older than version 2; InitLoad checks it right
	/// after reading settings.
	/// </summary>
	private static bool _bClearAll = false;
	public static void InitLoad()
	{   // initialize isolated storage (user scopeds, only by assembly)
		// The store must be open before SetDefaultProperties, whose GenerateFolder call queries
		// it. Defaults are applied before any reading, so a missing settings file still leaves
		// valid values, and LoadProps and LoadScenes append to fresh empty lists.
		m_file = IsolatedStorageFile.GetUserStoreForApplication();

		// load settings file
		SetDefaultProperties();
		BinaryReader reader;
		if (m_file.FileExists(SettingsFile))
		{
            _bClearAll = false;
			reader = new BinaryReader(m_file.OpenFile(SettingsFile, FileMode.Open, FileAccess.Read));
			LoadSettings(reader);
			reader.Close();
            if (_bClearAll)
            {
                // Wipes the whole store, including any prop and scene index files, before they are
                // read below; the store is reopened empty, so loading continues from the defaults.
                // The settings values just read stay in memory.
                m_file.Remove();
                _bClearAll = false;
                m_file = IsolatedStorageFile.GetUserStoreForApplication();
            }
		}

		// Props and scenes are loaded only if their index file exists; otherwise their lists stay
		// empty.
		if (m_file.FileExists(PropSavesList))
		{
			reader = new BinaryReader(m_file.OpenFile(PropSavesList, FileMode.Open, FileAccess.Read));
			LoadProps(reader);
			reader.Close();
		}
		if (m_file.FileExists(SceneSavesList))
		{
			reader = new BinaryReader(m_file.OpenFile(SceneSavesList, FileMode.Open, FileAccess.Read));
			LoadScenes(reader);
			reader.Close();
		}
	}
	/**
	 * Load and save properties
	 */
    public static float CamSensitivity
    {
        set;
        get;
    }
    public static float ModifiedSensitivity
    {
        get
        {
            // Maps the stored value linearly: 0 gives 0.6, the default 0.5 gives 1.6, and 1 gives
            // 2.6.
            return (0.6f + 2.0f * CamSensitivity);
        }
    }
    public static bool InvertYAxis
    {
        set;
        get;
    }
	public static bool BuildMusic
	{
		set;
		get;
	}

	/// <summary>
	/// Replaces each list with a new empty instance, so anything loaded earlier is dropped.
	/// </summary>
	private static void SetDefaultProperties()
	{
		TotalFolderIndexes = 0;
		TotalPropIndexes = 0;
		TotalSceneIndexes = 0;
		Folders = new List<string>();
        FolderCreationTime = new List<DateTime>();
        PropFiles = new List<List<string>>();
		PropFileModTimes = new List<List<DateTime>>();

		SceneModTimers = new List<DateTime>();
		SceneNames = new List<string>();
		SceneShared = new List<bool>();
		SceneRunTime = new List<int>();

        CamSensitivity = 0.5f;
        InvertYAxis = true;
		BuildMusic = true;
		GenerateFolder("userlevels");
	}

	/**
	 * General save load
	 */
	private static void LoadSettings(BinaryReader reader)
	{
        // Layout: Int32 version, Boolean invert flag, Single sensitivity, then from version 1 on a
        // Boolean music flag. A version 0 file has no music flag, so BuildMusic keeps its default
        // true. Any version below 2 also marks the store for wiping; a version 1 file, for
        // example, still has all three values read and then triggers the wipe.
        int version = reader.ReadInt32();
        if (version < 2)
        {
            _bClearAll = true;
            // nuke everything
        }

		InvertYAxis = reader.ReadBoolean();
        CamSensitivity = reader.ReadSingle();

		if (version > 0)
			BuildMusic = reader.ReadBoolean();
    }

    public static void SaveSetting()
    {

        // Opens and disposes its own store instance and does not use m_file, so it does not depend
        // on InitLoad having run. It writes version 2, the lowest version LoadSettings reads
        // without wiping.
        IsolatedStorageFile iStorage = IsolatedStorageFile.GetUserStoreForApplication();
        BinaryWriter writer = new BinaryWriter(iStorage.OpenFile(SettingsFile, FileMode.Create, FileAccess.Write));
        writer.Write(2/*version*/);
        writer.Write(InvertYAxis);
        writer.Write(CamSensitivity);
		writer.Write(BuildMusic);
        writer.Close();
        iStorage.Dispose();
    }


	/**
	 * Prop saving/loading
	 */

	private static void LoadProps(BinaryReader reader)
	{
		// Reads the layout SavePropList writes. Each folder name is followed by six Int32 date
		// parts, and a matching empty prop list is created per folder so the prop records below
		// can be placed by folder index.
		reader.ReadInt32(); // version info
		TotalFolderIndexes = reader.ReadInt32();
		int totalFolders = reader.ReadInt32();
        for (int i = 0; i < totalFolders; i++)
        {
            Folders.Add(reader.ReadString());
            int year = reader.ReadInt32(), month = reader.ReadInt32(), day = reader.ReadInt32();
            int hour = reader.ReadInt32(), minute = reader.ReadInt32(), second = reader.ReadInt32();
            DateTime creationTime = new DateTime(year, month, day, hour, minute, second);
            FolderCreationTime.Add(creationTime);
            PropFiles.Add(new List<string>());
			PropFileModTimes.Add(new List<DateTime>());
        }
		TotalPropIndexes = reader.ReadInt32();
		int totalProps = reader.ReadInt32();
		for (int i = 0; i < totalProps; i++)
		{
			// The folder index is the folder's list position at save time, which matches Folders
			// here because folders are read back in the same order; an out-of-range index throws
			// ArgumentOutOfRangeException.
			int folderindex = reader.ReadInt32();
			PropFiles[folderindex].Add(reader.ReadString());
			int year = reader.ReadInt32(), month = reader.ReadInt32(), day = reader.ReadInt32();
			int hour = reader.ReadInt32(), minute = reader.ReadInt32(), second = reader.ReadInt32();
			DateTime modtime = new DateTime(year, month, day, hour, minute, second);
			PropFileModTimes[folderindex].Add(modtime);
		}
	}
	public static void SavePropList()
	{
		// Rewrites the entire index with FileMode.Create, truncating the old file. Dates are
		// stored as six Int32 parts, so milliseconds are lost across a save and reload.
		BinaryWriter writer = new BinaryWriter(m_file.OpenFile(PropSavesList, FileMode.Create, FileAccess.Write));
		writer.Write(0/*version*/);
		writer.Write(TotalFolderIndexes);
        writer.Write(Folders.Count);
        for (int i = 0; i < Folders.Count; i++)
        {
            writer.Write(Folders[i]);
            writer.Write(FolderCreationTime[i].Year);
			writer.Write(FolderCreationTime[i].Month);
			writer.Write(FolderCreationTime[i].Day);
			writer.Write(FolderCreationTime[i].Hour);
			writer.Write(FolderCreationTime[i].Minute);
			writer.Write(FolderCreationTime[i].Second);
        }

		writer.Write(TotalPropIndexes);
		// The prop count must precede the records because LoadProps reads it to know how many
		// follow; props are flattened across folders, each tagged with its folder's list position.
		int proptotalcount = 0;
		// determine the total number of props
		for (int i = 0; i < PropFiles.Count; i++)
			for (int j = 0; j < PropFiles[i].Count; j++)
				proptotalcount++;
		// write/save it
		writer.Write(proptotalcount);
		for (int i = 0; i < PropFiles.Count; i++)
		{
			for (int j = 0; j < PropFiles[i].Count; j++)
			{
				writer.Write(i);
				writer.Write(PropFiles[i][j]);
				writer.Write(PropFileModTimes[i][j].Year);
				writer.Write(PropFileModTimes[i][j].Month);
				writer.Write(PropFileModTimes[i][j].Day);
				writer.Write(PropFileModTimes[i][j].Hour);
				writer.Write(PropFileModTimes[i][j].Minute);
				writer.Write(PropFileModTimes[i][j].Second);
			}
		}
		writer.Close();
	}
	public static void UpdateProp(string filename, int folderNum)
	{
		// Moves the prop to the front of its folder with a fresh timestamp, keeping newest-first
		// order. For an unknown name IndexOf returns -1 and RemoveAt(-1) throws
		// ArgumentOutOfRangeException before anything changes.
		int propIndex = PropFiles[folderNum].IndexOf(filename);
		PropFiles[folderNum].RemoveAt(propIndex);
		PropFileModTimes[folderNum].RemoveAt(propIndex);
		PropFiles[folderNum].Insert(0, filename);
		PropFileModTimes[folderNum].Insert(0, DateTime.Now);
		SavePropList();
	}

	public static void NewFolder( string folderName)
	{
		// Inserting at the front shifts each existing folder's index up by one, so folder numbers
		// held by callers point at a different folder afterwards.
		Folders.Insert(0, folderName);
        FolderCreationTime.Insert(0, DateTime.Now);
		PropFiles.Insert(0, new List<string>());
		PropFileModTimes.Insert(0, new List<DateTime>());
		TotalFolderIndexes++;
		SavePropList();
	}
	public static bool IsFolderEmpty(string folderName)
	{
		// An unknown folder name makes IndexOf return -1, and the indexer then throws.
		if (PropFiles[Folders.IndexOf(folderName)].Count == 0)
			return true;
		else
			return false;
	}
	public static void DeleteFolder(string folderName)
	{
        // Removes the entry from all four parallel lists together so they stay aligned; later
        // folders' indexes drop by one.
        int folderindex = Folders.IndexOf(folderName);
		Folders.RemoveAt(folderindex);
        FolderCreationTime.RemoveAt(folderindex);
		PropFiles.RemoveAt(folderindex);
		PropFileModTimes.RemoveAt(folderindex);
		SavePropList();
	}
	public static void NewProp(string filename,int folderNum)
	{
		// New props go to the front of the folder, matching the newest-first order UpdateProp
		// keeps.
		PropFiles[folderNum].Insert(0, filename);
		PropFileModTimes[folderNum].Insert(0, DateTime.Now);
		TotalPropIndexes++;
		SavePropList();
	}
	public static void DeleteProp(string filename, int folderNum)
	{
		// The index is saved before the prop file is deleted, so if the deletion throws, the saved
		// list already no longer names the file.
		int propIndex = PropFiles[folderNum].IndexOf(filename);
		PropFiles[folderNum].RemoveAt(propIndex);
		PropFileModTimes[folderNum].RemoveAt(propIndex);
		SavePropList();
		m_file.DeleteFile(GeneratePropFilePath(Folders[folderNum], filename));
	}


	/**
	 * Scene saving/loading
	 */

	private static void LoadScenes(BinaryReader reader)
	{
		// Per scene: name, Int32 run time, Boolean shared flag, then six Int32 date parts, in the
		// order SaveSceneList writes them.
		reader.ReadInt32(); // version info
		TotalSceneIndexes = reader.ReadInt32();
		int total = reader.ReadInt32();
		for (int i = 0; i < total; i++)
		{
			SceneNames.Add(reader.ReadString());
			SceneRunTime.Add(reader.ReadInt32());
			SceneShared.Add(reader.ReadBoolean());
			int year = reader.ReadInt32(), month = reader.ReadInt32(), day = reader.ReadInt32();
			int hour = reader.ReadInt32(), minute = reader.ReadInt32(), second = reader.ReadInt32();
			DateTime modtime = new DateTime(year, month, day, hour, minute, second);
			SceneModTimers.Add(modtime);
		}
	}
	public static void SaveSceneList()
	{
		// Fields are written in the same order LoadScenes reads them; changing one side without
		// the other misreads every record after the first change.
		BinaryWriter writer = new BinaryWriter(m_file.OpenFile(SceneSavesList, FileMode.Create, FileAccess.Write));
		writer.Write(0/*version*/);
		writer.Write(TotalSceneIndexes);
		int total = SceneNames.Count;
		writer.Write(total);
		for (int i = 0; i < total; i++)
		{
			writer.Write(SceneNames[i]);
			writer.Write(SceneRunTime[i]);
			writer.Write(SceneShared[i]);
			writer.Write(SceneModTimers[i].Year);
			writer.Write(SceneModTimers[i].Month);
			writer.Write(SceneModTimers[i].Day);
			writer.Write(SceneModTimers[i].Hour);
			writer.Write(SceneModTimers[i].Minute);
			writer.Write(SceneModTimers[i].Second);
		}
		writer.Close();
	}
	public static void UpdateScene(string sceneName, int newRunTime, bool isShared)
	{
		// Same move-to-front as UpdateProp, also replacing the run time and shared flag; an
		// unknown name throws from RemoveAt(-1) before the lists change.
		int index = SceneNames.IndexOf(sceneName);
		SceneNames.RemoveAt(index);
		SceneRunTime.RemoveAt(index);
		SceneShared.RemoveAt(index);
		SceneModTimers.RemoveAt(index);

		SceneNames.Insert(0, sceneName);
		SceneRunTime.Insert(0, newRunTime);
		SceneShared.Insert(0, isShared);
		SceneModTimers.Insert(0, DateTime.Now);
		SaveSceneList();
	}
	public static void NewScene(string sceneName, int newRunTime, bool isShared)
	{
		SceneNames.Insert(0, sceneName);
		SceneRunTime.Insert(0, newRunTime);
		SceneShared.Insert(0, isShared);
		SceneModTimers.Insert(0, DateTime.Now);
		TotalSceneIndexes++;
		SaveSceneList();
	}
	public static void IterateScenes() // for over-written files (they are at top of list but the total list count changes)
	{
		TotalSceneIndexes ++;
		SaveSceneList();		
	}
	public static void DeleteScene(string sceneName)
	{
		// Here the file is deleted before the index is saved, the reverse of DeleteProp; an
		// unknown name throws before the lists change.
		int index = SceneNames.IndexOf(sceneName);
		SceneNames.RemoveAt(index);
		SceneRunTime.RemoveAt(index);
		SceneShared.RemoveAt(index);
		SceneModTimers.RemoveAt(index);

		m_file.DeleteFile(GenerateSceneFilePath(sceneName));
		SaveSceneList();
	}

	/*
	 * File I/O
	 */
	public static BinaryReader GetSceneReader(string sceneName)
	{   // gets the readable contents of a scene in the store
		// Throws if the scene file does not exist; IsValidScene returns false exactly when such a
		// file is present.
		return new BinaryReader(m_file.OpenFile(GenerateSceneFilePath(sceneName), FileMode.Open, FileAccess.Read));
	}
	public static BinaryWriter GetSceneWriter(string sceneName)
	{   // gets the writing stream opened for a particular scene file
		// The scenes directory is created on demand so OpenFile has a directory to create the file
		// in.
		if (m_file.DirectoryExists("scenes") == false)
			m_file.CreateDirectory("scenes");
		return new BinaryWriter(m_file.OpenFile(GenerateSceneFilePath(sceneName), FileMode.Create, FileAccess.Write));
	}


	public static BinaryReader GetPropReader(string propName, int folder)
	{   // gets the readable contents of a prop in the store
		// The folder number is resolved to the folder's current name, so it must be a valid
		// Folders position at call time.
		return new BinaryReader(m_file.OpenFile(GeneratePropFilePath(SaveManager.Folders[folder],propName), FileMode.Open, FileAccess.Read));
	}
	public static BinaryReader GetDownloadedPropReader(string sendertag, string sceneName, string propName, string folderName)
	{
		return new BinaryReader(m_file.OpenFile(GenerateDownloadedPropFilePath(sendertag, sceneName, folderName, propName), FileMode.Open, FileAccess.Read));
	}
	public static BinaryReader GetBinaryReader(string filename)
	{
		// Takes a path relative to the store root; LevelSender and LevelReceiver use this and
		// GetBinaryWriter for their buffer files.
		return new BinaryReader(m_file.OpenFile(filename, FileMode.Open, FileAccess.Read));
	}
	public static BinaryWriter GetBinaryWriter(string filename)
	{
		return new BinaryWriter(m_file.OpenFile(filename, FileMode.Create, FileAccess.Write));
	}
	public static BinaryWriter GetPropWriter(string propName, int folder)
	{   // gets the writing stream opened for a particular prop file
		if (m_file.DirectoryExists("props") == false)
			m_file.CreateDirectory("props");
		return new BinaryWriter(m_file.OpenFile(GeneratePropFilePath(SaveManager.Folders[folder], propName), FileMode.Create, FileAccess.Write));
	}
	public static string GenerateSceneFilePath(string sceneName)
	{
		// For example, "arena" maps to "scenes/arena".
		return "scenes/" + sceneName;
	}
	public static string GeneratePropFilePath(int folder,string filename)
	{
		return GeneratePropFilePath(SaveManager.Folders[folder], filename);
	}
	public static string GenerateDownloadedPropFilePath(string sendertag, string sceneName, string folder, string filename)
	{
		// Building the path also creates the sender directory and its parents, so even
		// IsValidDownloadedProp leaves directories behind. Sender "p1", scene "arena", folder
		// "castle" and file "tower" give "Downloaded Props/arena/p1/castle-tower".
		if (m_file.DirectoryExists("Downloaded Props") == false)
			m_file.CreateDirectory("Downloaded Props");
		if (m_file.DirectoryExists("Downloaded Props/" + sceneName) == false)
			m_file.CreateDirectory("Downloaded Props/" + sceneName);
		if (m_file.DirectoryExists("Downloaded Props/" + sceneName + "/" + sendertag) == false)
			m_file.CreateDirectory("Downloaded Props/" + sceneName + "/" + sendertag);
		return "Downloaded Props/" + sceneName+"/"+ sendertag+"/"+ folder+  "-" + filename; // accessing by folder will be faster
	}
	public static string GenerateDownloadedScenesFilePath(string sendertag, string filename)
	{
		// Also creates directories as a side effect; sender "p1" and file "arena" give "Downloaded
		// Scenes/p1/arena".
		if (m_file.DirectoryExists("Downloaded Scenes") == false)
			m_file.CreateDirectory("Downloaded Scenes");
		if (m_file.DirectoryExists("Downloaded Scenes/" + sendertag) == false)
			m_file.CreateDirectory("Downloaded Scenes/" + sendertag);
		return "Downloaded Scenes/" + sendertag +"/"+ filename;
	}

	public static void RemoveDownloadedScene(string senderName, string sceneName)
	{
		// Building the path for this check also creates the sender's directory if it is absent.
		if (m_file.FileExists(GenerateDownloadedScenesFilePath(senderName, sceneName)))
		{
			m_file.DeleteFile(GenerateDownloadedScenesFilePath(senderName, sceneName));
		}
		// The sender's prop files are deleted one by one because a directory must be empty before
		// DeleteDirectory succeeds; GetFileNames returns bare names, so the directory prefix is
		// added back.
		if (m_file.DirectoryExists("Downloaded Props") == true && m_file.DirectoryExists("Downloaded Props/" + sceneName) == true && m_file.DirectoryExists("Downloaded Props/" + sceneName + "/" + senderName) == true)
		{
			string[] props = m_file.GetFileNames("Downloaded Props/" + sceneName + "/" + senderName + "/" + "*");
			for (int i = 0; i < props.Length; i++)
			{
				m_file.DeleteFile("Downloaded Props/" + sceneName + "/" + senderName + "/" + props[i]);
			}
			m_file.DeleteDirectory("Downloaded Props/" + sceneName + "/" + senderName);
			// The scene's directory is removed only once no other sender's subdirectory remains
			// under it.
			if (m_file.GetDirectoryNames("Downloaded Props/" + sceneName + "/" + "*").Length == 0)
			{
				m_file.DeleteDirectory("Downloaded Props/" + sceneName);
			}
		}
	}
	public static List<string> GetDownloadedScenes()
	{
		// returns a list of filepaths to downloaded scenes
		List<string> filenames = new List<string>();
		if (m_file.DirectoryExists("Downloaded Scenes") == true)
		{
			// Walks one level of sender directories, then their files, rebuilding full store paths
			// such as "Downloaded Scenes/p1/arena"; an absent root gives an empty list.
			string[] dirnames = m_file.GetDirectoryNames("Downloaded Scenes"+"/"+"*");
			for (int i = 0; i < dirnames.Length; i++)
			{
				string[] names = m_file.GetFileNames("Downloaded Scenes" + "/" + dirnames[i] + "/" + "*");
				for (int j = 0; j < names.Length; j++)
				{
					filenames.Add("Downloaded Scenes" + "/" + dirnames[i] + "/" + names[j]);
				}
			}
		}
		return filenames;
	}

	public static string GeneratePropFilePath(string folderName, string filename)
	{
		// Props live in one flat directory with the folder name as prefix; folder "castle" and
		// file "tower" give "props/castle-tower".
		return "props/" + folderName + "-" + filename;
	}
	public static bool IsValidProp(string s,int folderInd)
	{
		// True when the name is still free, that is, when no prop file exists for it yet.
		return (!m_file.FileExists(GeneratePropFilePath(folderInd, s)));
	}
	public static bool IsValidDownloadedProp(string sendertag, string sceneName, string s, string folder)
	{
		return (!m_file.FileExists(GenerateDownloadedPropFilePath(sendertag, sceneName, folder, s)));
	}
	public static bool DoesFileExist(string s)
	{
		return m_file.FileExists(s);
	}
	public static bool IsValidScene(string s)
	{
		return (!m_file.FileExists(GenerateSceneFilePath(s)));
	}
	public static bool IsValidFolder(string s)
	{
		// Compares case-insensitively against the in-memory folder list only; storage is not read.
		s = s.ToLowerInvariant();
		for (int i = 0; i < Folders.Count; i++)
		{
            if (Folders[i].ToLowerInvariant().Equals(s))
			{
				return false;
			}
		}
		return true;
	}
	/*
	 * Preset Levels
	 */
	public static string[] GetAvailableLevels()
	{
		if (m_file.DirectoryExists("userlevels") == true)
		{
			// Returns bare file names without the directory prefix; an absent directory gives an
			// empty array.
			return m_file.GetFileNames("userlevels" + "/" + "*");
		}
		return new string[0];
	}
	public static void GenerateFolder(string foldername)
	{
		if (m_file.DirectoryExists(foldername) == false)
		{
			m_file.CreateDirectory(foldername);
		}
	}
}
