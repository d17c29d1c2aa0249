/*
 * Handles data files paired with a small version file, driven by a task list read from a JSON
 * config in Resources. Each task names a data file, its version file and an optional compiled
 * binary; WriteTask writes all three from JSON contents, while WriteVersionedFile writes raw bytes
 * plus a version file. Each lookup helper re-reads the config unless a task list is passed in.
 */
using System.Collections.Generic;
using System.IO;

using UnityEngine;

public static class VersionedFiles
{
	public class VersionedFileTask
	{
		public bool complete = false;
		public string taskName = string.Empty;
		public string versionFile = string.Empty;
		public string dataFile = string.Empty;
		public string compiledFile = string.Empty;

		public VersionedFileTask()
		{
		}

		/// <summary>
		/// Expects an object with taskName, versionFile, dataFile and compiledFile; a loaded task
		/// always starts as not complete.
		/// </summary>
		public void Load(Json.Value v)
		{
			taskName = v["taskName"].AsString;
			versionFile = v["versionFile"].AsString;
			dataFile = v["dataFile"].AsString;
			compiledFile = v["compiledFile"].AsString;

			complete = false;
		}
	}

	public static List<VersionedFileTask> ReadVersionFileConfig()
	{
		
		Json.Value root = null;
		
		TextAsset _config = Resources.Load(Files.versionedFilesConfig) as TextAsset;
		// The config text must be a JSON array; each element becomes one task, in array order.
		root = Json.Parser.Parse(_config.text);

		List<VersionedFileTask> taskList = new List<VersionedFileTask>(root.Size);

		root.ForeachArray((i, v) =>
		{
			VersionedFileTask task = new VersionedFileTask();
			task.Load(v);
			taskList.Add(task);
		});

		return taskList;
	}

	public static VersionedFileTask GetTaskByName(string name)
	{
		var taskList = VersionedFiles.ReadVersionFileConfig();

		// The first task with that name is returned, or null when none matches.
		int idx = taskList.FindIndex(x => x.taskName == name);

		VersionedFileTask task = (idx < 0) ? null : taskList[idx];

		return task;
	}

	public static bool IsFileVersioned(string filename, List<VersionedFileTask> taskList = null)
	{
		if(taskList == null)
		{
			taskList = ReadVersionFileConfig();
		}

		foreach(VersionedFileTask task in taskList)
		{
			// A file counts as versioned when it exactly equals a task's data file or compiled
			// file; version files are not matched.
			if(task.dataFile == filename ||
			   task.compiledFile == filename)
			{
				return true;
			}
		}

		return false;
	}

	public static void WriteVersionedFile(string dir, string versionFilePath, string dataFilePath, MemoryStream fileContents, uint version, bool pretty = false)
	{
		// Write file
		var fileName = FileUtils.MakeFilePath(dir, dataFilePath);
		var versionFileName = FileUtils.MakeFilePath(dir, versionFilePath);

		if(File.Exists(fileName))
		{
			FileUtils.MakeWritable(fileName);
		}
		
		if(File.Exists(versionFileName))
		{
			FileUtils.MakeWritable(versionFileName);
		}

		FileUtils.MakeWritable( FileUtils.MakeFilePath(Application.dataPath, "..", fileName));

		// WriteTo copies the whole MemoryStream buffer, whatever its current Position.
		using (Stream strings = new BufferedStream( new FileStream(fileName, FileMode.Create, FileAccess.Write))) 
		{
			fileContents.WriteTo(strings);
		}
		
		// The version file holds a one-element JSON array containing the version.
		Json.Value rootObj = Json.Factory.CreateArray();
		rootObj[0] = Json.Factory.CreateLong(version);
		
		// Write version file
		FileUtils.MakeWritable( FileUtils.MakeFilePath(Application.dataPath, "..", versionFileName));
		
		using (StreamWriter strings = new StreamWriter(versionFileName)) 
		{
			strings.Write(Json.Writer.Write(rootObj, pretty, pretty ? " " : string.Empty));
		}
	}
		
	public static void WriteTask(string dir, VersionedFileTask task, Json.Value contents, uint? version = null, bool pretty = false)
	{				
		// Write file
		var fileName = FileUtils.MakeFilePath(dir, task.dataFile);
		var versionFileName = FileUtils.MakeFilePath(dir, task.versionFile);

		if(File.Exists(fileName))
		{
			FileUtils.MakeWritable(fileName);
		}
		
		if(File.Exists(versionFileName))
		{
			FileUtils.MakeWritable(versionFileName);
		}
		
		// The text is produced once, so the same string is both written and, when no version is
		// given, hashed.
		string dump = Json.Writer.Write(contents, pretty, "    ");	

		FileUtils.MakeWritable( FileUtils.MakeFilePath(Application.dataPath, "..", fileName));

		using (StreamWriter strings = new StreamWriter(fileName)) 
		{
			strings.Write(dump);
		}
		
		// Without an explicit version, the FNV-32 hash of the written JSON text is used, so
		// unchanged contents give an unchanged version.
		if(!version.HasValue)
		{
			// Default to Fnv32 version if version not passed in
			version = Json.Compiler.FnvHash32String(dump);
		}
		
		Json.Value rootObj = Json.Factory.CreateArray();
		rootObj[0] = Json.Factory.CreateLong(version.Value);
		
		// Write version file
		FileUtils.MakeWritable( FileUtils.MakeFilePath(Application.dataPath, "..", versionFileName));

		using (StreamWriter strings = new StreamWriter(versionFileName)) 
		{
			strings.Write(Json.Writer.Write(rootObj, pretty, pretty ? " " : string.Empty));
		}
		
		// Write compiled binary file
		if(!string.IsNullOrEmpty(task.compiledFile))
		{
			// Write file
			var compiledFileName = FileUtils.MakeFilePath(dir, task.compiledFile);

			// An existing compiled file is deleted before it is rewritten from a fresh compile of
			// contents.
			if(File.Exists(compiledFileName))
			{
				FileUtils.MakeWritable(compiledFileName);

				File.Delete(compiledFileName);
			}

			MemoryStream compiled = new MemoryStream();
			
			Json.Compiler.Compile(contents, compiled);
			
			using (Stream strings = new BufferedStream( new FileStream(compiledFileName, FileMode.Create, FileAccess.Write))) 
			{
				compiled.WriteTo(strings);
			}
		}
	}	
}
