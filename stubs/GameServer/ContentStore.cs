// Stand-in for the game's content host (CDN): the manifests, data bundles and versioned files,
// built at start from the JSON sources in 002_TELNOREN/Data with the game's own Json.Compiler.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace GameServer
{
	/// <summary>
	/// What the content host serves, by file name (the folders in the client's URLs, such as the
	/// asset version and platform, are not looked at):
	/// - Data.manifest.{DataVersion}.{platform}.bin and Assets.manifest.{AssetVersion}.{playerType}.bin:
	///   compiled {assets: {name: {v, c, b, p, l}}, bundles: {name: {hash, bytes, crc, mainAsset,
	///   dependencies}}, revision};
	/// - one bundle per data asset: a zip archive holding the asset as "{name}.txt" (JSON text:
	///   Data/GameData/*.json) or "{name}.bytes" (compiled JSON: Data/GameData/Compiled/*.json,
	///   the ProtoDB and the CharacterIndex);
	/// - the versioned files that Resources/Data/VersionedFiles lists: the data file (JSON text),
	///   its version file ([FNV-1a hash of that text]) and the compiled file.
	/// - the asset viewer's uploads, Data/AssetViewer/{namespace}/{asset}.{ext}, under AssetViewer/{namespace}/ in
	///   the URL as the viewer polls them: {asset}, a bundle holding the upload as its one entry, and {asset}.txt,
	///   {"version": hash of the upload}.
	/// The ProtoDB is {category: {protoId: prototype}} from Data/ProtoDB/{category}.json, and the
	/// CharacterIndex is worked out from it.
	/// Versions are hashes of what is served, so they change exactly when the sources do.
	/// </summary>
	public sealed class ContentStore
	{
		private static readonly Regex DataManifestName = new Regex(@"^Data\.manifest\.(.+?)\.[^.]+\.bin$");
		private static readonly Regex AssetManifestName = new Regex(@"^Assets\.manifest\.(.+?)\.[^.]+\.bin$");

		private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.Ordinal);
		private readonly Dictionary<string, byte[]> _viewerFiles = new Dictionary<string, byte[]>(StringComparer.Ordinal);
		private readonly Dictionary<string, JsonNode> _gameDataSources = new Dictionary<string, JsonNode>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> _currencyTypeByProtoId = new Dictionary<string, string>(StringComparer.Ordinal);
		private JsonObject _protoDB = new JsonObject();
		private byte[] _dataManifest;
		private byte[] _assetManifest;

		public string DataVersion { get; private set; }
		public string AssetVersion { get; private set; }

		/// <summary>The data assets by name, as the client will load them (for tests and logs).</summary>
		public IReadOnlyCollection<string> DataAssetNames { get { return _dataAssets.Keys; } }

		private readonly SortedDictionary<string, byte[]> _dataAssets = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
		private readonly Dictionary<string, string> _dataAssetFileNames = new Dictionary<string, string>(StringComparer.Ordinal);

		public ContentStore(string gameFolder)
		{
			string data = Path.Combine(gameFolder, "Data");
			LoadGameData(Path.Combine(data, "GameData"));
			LoadProtoDB(Path.Combine(data, "ProtoDB"));
			LoadVersionedFiles(Path.Combine(data, "VersionedFiles"), Path.Combine(gameFolder, "Resources"));
			BuildDataManifest();
			BuildAssetManifest();
			LoadAssetViewerUploads(Path.Combine(data, "AssetViewer"));
		}

		/// <summary>
		/// A data table as the client gets it (Data/GameData/{name}.json), for the server's own rules
		/// (the login calendar, ...); null when there is none.
		/// </summary>
		public JsonNode GameData(string name)
		{
			JsonNode node;
			return _gameDataSources.TryGetValue(name, out node) ? node : null;
		}

		/// <summary>
		/// A prototype as the client gets it in the ProtoDB (Data/ProtoDB/{category}.json, looked up
		/// by lowercased id), for the server's own rules; null when there is none.
		/// </summary>
		public JsonObject Proto(string category, string id)
		{
			return id == null ? null : Category(_protoDB, category)[id.ToLowerInvariant()] as JsonObject;
		}

		/// <summary>All prototypes of a category, by lowercased id.</summary>
		public JsonObject Protos(string category)
		{
			return Category(_protoDB, category);
		}

		/// <summary>
		/// The currency type ("Matter", ...) of a currency prototype id, from the ProtoDB; null if
		/// the id is not a currency.
		/// </summary>
		public string CurrencyType(string protoId)
		{
			string type;
			return protoId != null && _currencyTypeByProtoId.TryGetValue(protoId.ToLowerInvariant(), out type) ? type : null;
		}

		/// <summary>
		/// The file whose name ends the path, if served. Manifests are served only for the current
		/// version.
		/// </summary>
		public bool TryGet(string path, out byte[] bytes)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);

			Match m = DataManifestName.Match(name);
			if (m.Success)
			{
				bytes = m.Groups[1].Value == DataVersion ? _dataManifest : null;
				return bytes != null;
			}
			m = AssetManifestName.Match(name);
			if (m.Success)
			{
				bytes = m.Groups[1].Value == AssetVersion ? _assetManifest : null;
				return bytes != null;
			}
			int viewer = path.IndexOf("/AssetViewer/", StringComparison.Ordinal);
			if (viewer >= 0)
			{
				return _viewerFiles.TryGetValue(path.Substring(viewer + "/AssetViewer/".Length), out bytes);
			}
			return _files.TryGetValue(name, out bytes);
		}

		#region Sources
		/// <summary>
		/// Data/GameData/*.json are text assets (their managers parse the text);
		/// Data/GameData/Compiled/*.json are compiled, for the managers that read the bytes with
		/// Json.Compiler.Parse.
		/// </summary>
		private void LoadGameData(string folder)
		{
			foreach (string file in JsonFiles(folder))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				// Parsed and written back, so a source that is not JSON fails here and not in the client.
				string text = global::Json.Writer.Write(global::Json.Parser.Parse(File.ReadAllText(file)), false, "    ");
				AddDataAsset(name, name + ".txt", Encoding.UTF8.GetBytes(text));
				_gameDataSources[name] = JsonNode.Parse(text);
			}
			foreach (string file in JsonFiles(Path.Combine(folder, "Compiled")))
			{
				string name = Path.GetFileNameWithoutExtension(file);
				AddDataAsset(name, name + ".bytes", Compile(File.ReadAllText(file)));
				_gameDataSources[name] = JsonNode.Parse(File.ReadAllText(file));
			}
		}

		private static IEnumerable<string> JsonFiles(string folder)
		{
			return Directory.Exists(folder)
				? Directory.GetFiles(folder, "*.json").OrderBy(f => f, StringComparer.Ordinal)
				: Enumerable.Empty<string>();
		}

		private void LoadProtoDB(string folder)
		{
			var db = new JsonObject();
			foreach (string file in JsonFiles(folder))
			{
				var category = (JsonObject)JsonNode.Parse(File.ReadAllText(file));
				var lowered = new JsonObject();
				foreach (var proto in category)
				{
					// The client looks prototypes up by lowercased id.
					lowered[proto.Key.ToLowerInvariant()] = proto.Value.DeepClone();
				}
				db[Path.GetFileNameWithoutExtension(file)] = lowered;
			}
			_protoDB = db;
			AddDataAsset("ProtoDB", "ProtoDB.bytes", Compile(db.ToJsonString()));
			JsonObject index = BuildCharacterIndex(db);
			index["ShardIDToProtoID"] = ShardOwners(GameData("HeroStats") as JsonObject);
			AddDataAsset("CharacterIndex", "CharacterIndex.bytes", Compile(index.ToJsonString()));
			foreach (var proto in Category(db, "Currency"))
			{
				_currencyTypeByProtoId[proto.Key] = (string)proto.Value["type"];
			}
		}

		/// <summary>
		/// The index the client keeps beside the ProtoDB (CharacterAttributeIndex): the prototype ids
		/// of the categories it lists without reading the whole database, and the currency
		/// prototype of each currency type. Characters are ownable unless they say "ownable": false.
		/// </summary>
		private static JsonObject BuildCharacterIndex(JsonObject db)
		{
			var currencyByType = new JsonObject();
			foreach (var proto in Category(db, "Currency"))
			{
				currencyByType[(string)proto.Value["type"]] = proto.Key;
			}
			var ownable = new JsonArray();
			foreach (var proto in Category(db, "Character"))
			{
				if (proto.Value["ownable"] == null || (bool)proto.Value["ownable"])
				{
					ownable.Add(proto.Key);
				}
			}
			return new JsonObject
			{
				["CurrencyProtoIDByType"] = currencyByType,
				["AllCharacters"] = Ids(db, "Character"),
				["OwnableCharacters"] = ownable,
				["CampaignIDs"] = Ids(db, "Campaign"),
				["MapIDs"] = Ids(db, "Map"),
				["ScheduleIDs"] = Ids(db, "EventSchedule"),
				["AllSynergies"] = Ids(db, "Synergy"),
				["XPItemIDs"] = Ids(db, "XPItem")
			};
		}

		/// <summary>Each hero's shards (the rank-up items of its HeroStats rows), by shard id.</summary>
		private static JsonObject ShardOwners(JsonObject heroStats)
		{
			var owners = new JsonObject();
			foreach (var hero in heroStats ?? new JsonObject())
			{
				foreach (JsonObject rank in (hero.Value as JsonArray ?? new JsonArray()).OfType<JsonObject>())
				{
					string shard = (string)rank["RankUpItem"];
					if (!string.IsNullOrEmpty(shard) && !owners.ContainsKey(shard))
					{
						owners[shard] = hero.Key;
					}
				}
			}
			return owners;
		}

		private static JsonObject Category(JsonObject db, string name)
		{
			return db[name] as JsonObject ?? new JsonObject();
		}

		private static JsonArray Ids(JsonObject db, string category)
		{
			var ids = new JsonArray();
			foreach (var proto in Category(db, category))
			{
				ids.Add(proto.Key);
			}
			return ids;
		}

		/// <summary>
		/// Each task of the client's versioned files config is served from
		/// Data/VersionedFiles/{taskName}.json.
		/// </summary>
		private void LoadVersionedFiles(string folder, string resourcesFolder)
		{
			string config = FindResource(Path.Combine(resourcesFolder, "Data"), "VersionedFiles");
			if (config == null)
			{
				return;
			}
			var tasks = (JsonArray)JsonNode.Parse(File.ReadAllText(config));
			foreach (JsonObject task in tasks)
			{
				string taskName = (string)task["taskName"];
				string source = Path.Combine(folder, taskName + ".json");
				if (!File.Exists(source))
				{
					Console.Error.WriteLine("GameServer: no source for versioned file task " + taskName + " (" + source + ")");
					continue;
				}

				// Written and versioned the way the game's own PhaseDownloadVersionedFiles.WriteTask
				// writes them.
				global::Json.Value contents = global::Json.Parser.Parse(File.ReadAllText(source));
				string serialized = global::Json.Writer.Write(contents, false, "    ");
				uint version = global::Json.Compiler.FnvHash32String(serialized);

				_files[(string)task["dataFile"]] = Encoding.UTF8.GetBytes(serialized);
				_files[(string)task["versionFile"]] = Encoding.UTF8.GetBytes("[" + version + "]");
				string compiledFile = (string)task["compiledFile"];
				if (!string.IsNullOrEmpty(compiledFile))
				{
					_files[compiledFile] = Compile(serialized);
				}
			}
		}

		/// <summary>
		/// What the asset viewer's upload step puts in each namespace: the asset's bundle and its
		/// version file.
		/// </summary>
		private void LoadAssetViewerUploads(string folder)
		{
			if (!Directory.Exists(folder))
			{
				return;
			}
			foreach (string upload in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
			{
				string key = Path.GetFileName(Path.GetDirectoryName(upload)) + "/" + Path.GetFileNameWithoutExtension(upload);
				byte[] contents = File.ReadAllBytes(upload);
				uint version = global::Json.Compiler.FnvHash32String(Path.GetFileName(upload) + Encoding.UTF8.GetString(contents)) & 0x7fffffff;
				_viewerFiles[key] = Zip(Path.GetFileName(upload), contents);
				_viewerFiles[key + ".txt"] = Encoding.UTF8.GetBytes("{\"version\": " + version + "}");
			}
		}

		private static string FindResource(string folder, string name)
		{
			foreach (string ext in new[] { ".json", ".txt", ".bytes" })
			{
				string path = Path.Combine(folder, name + ext);
				if (File.Exists(path))
				{
					return path;
				}
			}
			return null;
		}
		#endregion

		#region Building
		private void AddDataAsset(string name, string fileName, byte[] contents)
		{
			_dataAssets[name] = contents;
			_dataAssetFileNames[name] = fileName;
		}

		private void BuildDataManifest()
		{
			var assets = new JsonObject();
			var bundles = new JsonObject();
			uint revision = 2166136261;

			foreach (var asset in _dataAssets)
			{
				uint crc = AddBundle(assets, bundles, asset.Key, asset.Key.ToLowerInvariant(), "GameData/" + _dataAssetFileNames[asset.Key], Zip(_dataAssetFileNames[asset.Key], asset.Value));
				revision = (revision ^ crc) * 16777619;
			}

			var manifest = new JsonObject { ["assets"] = assets, ["bundles"] = bundles, ["revision"] = (int)(revision & 0x7fffffff) };
			_dataManifest = Compile(manifest.ToJsonString());
			DataVersion = Crc32(_dataManifest).ToString();
		}

		/// <summary>
		/// The battle choreographies that the client names in its code rather than in the content
		/// (the arena's beam in and out, deaths, the plain apply-damage step).
		/// </summary>
		private static readonly string[] CodeNamedChoreographies =
		{
			"apply_damage", "beam_in_attacker", "beam_in_attacker_leader", "beam_in_defender", "beam_in_defender_leader",
			"beam_out_attacker", "beam_out_defender", "death_attacker", "death_defender"
		};

		/// <summary>
		/// The campaign map's art that the client names in its code (the link between two nodes and the
		/// node prefabs of its global config's defaults).
		/// </summary>
		private static readonly string[] CodeNamedArt = { "MapNodeLink", "MapNodePvE", "MapNodePvP", "MapNodeEvent", "MapNodeBoss" };

		/// <summary>
		/// The game's art is not part of this checkout: each art asset the content (data and prototypes) names (the value
		/// of a member whose name ends in "Asset" or "Prefab", or a choreography: "ChoreographyId") and each
		/// choreography or map art the client names is listed in a blank bundle of its own, which the client
		/// loads as a blank placeholder (an empty timeline for a choreography).
		/// </summary>
		private void BuildAssetManifest()
		{
			var assets = new JsonObject();
			var bundles = new JsonObject();
			var names = new SortedSet<string>(CodeNamedArt, StringComparer.Ordinal);
			var choreographies = new SortedSet<string>(CodeNamedChoreographies, StringComparer.Ordinal);
			foreach (JsonNode source in _gameDataSources.Values.Append(_protoDB))
			{
				CollectArtNames(source, names, choreographies);
			}
			names.ExceptWith(choreographies);
			foreach (string name in names)
			{
				AddBundle(assets, bundles, name, "art_" + name.ToLowerInvariant(), "Art/" + name, Zip(name + ".blank", new byte[0]));
			}
			// A choreography is a timeline asset, not a prefab: its blank entry names its class.
			foreach (string name in choreographies)
			{
				AddBundle(assets, bundles, name, "art_" + name.ToLowerInvariant(), "Art/" + name, Zip(name + ".blank", Encoding.UTF8.GetBytes("ChoreographyTimeline")));
			}
			var manifest = new JsonObject { ["assets"] = assets, ["bundles"] = bundles, ["revision"] = names.Count + choreographies.Count };
			_assetManifest = Compile(manifest.ToJsonString());
			AssetVersion = Crc32(_assetManifest).ToString();
		}

		private static void CollectArtNames(JsonNode node, SortedSet<string> names, SortedSet<string> choreographies)
		{
			if (node is JsonObject obj)
			{
				foreach (var member in obj)
				{
					if (member.Value is JsonValue v && v.TryGetValue(out string name) && name.Length > 0)
					{
						if (member.Key.EndsWith("Asset", StringComparison.Ordinal) || member.Key.EndsWith("Prefab", StringComparison.Ordinal))
						{
							names.Add(name);
						}
						else if (member.Key.EndsWith("ChoreographyId", StringComparison.Ordinal))
						{
							choreographies.Add(name);
						}
					}
					CollectArtNames(member.Value, names, choreographies);
				}
			}
			else if (node is JsonArray array)
			{
				foreach (JsonNode item in array)
				{
					CollectArtNames(item, names, choreographies);
				}
			}
		}

		/// <summary>Lists an asset in its own bundle and serves the bundle; returns the bundle's crc.</summary>
		private uint AddBundle(JsonObject assets, JsonObject bundles, string assetName, string bundleName, string path, byte[] bundle)
		{
			uint crc = Crc32(bundle);
			string hash = TransactionService.Fnv32(Convert.ToBase64String(bundle)).ToString("x8");
			assets[assetName] = new JsonObject
			{
				["v"] = (int)(crc & 0x7fffffff),
				["c"] = crc,
				["b"] = bundleName,
				["p"] = path,
				["l"] = false
			};
			bundles[bundleName] = new JsonObject
			{
				["hash"] = hash,
				["bytes"] = bundle.Length,
				["crc"] = crc,
				["mainAsset"] = assetName,
				["dependencies"] = new JsonArray()
			};
			_files[bundleName] = bundle;
			_files[hash] = bundle;
			return crc;
		}

		private static byte[] Compile(string jsonText)
		{
			global::Json.Value value = global::Json.Parser.Parse(jsonText);
			using (var stream = new MemoryStream())
			{
				global::Json.Compiler.Compile(value, stream);
				return stream.ToArray();
			}
		}

		private static byte[] Zip(string entryName, byte[] contents)
		{
			using (var stream = new MemoryStream())
			{
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
				{
					ZipArchiveEntry entry = zip.CreateEntry(entryName);
					// A fixed time, so the same sources give the same bundle bytes and versions.
					entry.LastWriteTime = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero);
					using (Stream s = entry.Open())
					{
						s.Write(contents, 0, contents.Length);
					}
				}
				return stream.ToArray();
			}
		}

		private static uint Crc32(byte[] bytes)
		{
			uint crc = 0xffffffff;
			foreach (byte b in bytes)
			{
				crc ^= b;
				for (int k = 0; k < 8; k++)
				{
					crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xedb88320 : crc >> 1;
				}
			}
			return ~crc;
		}
		#endregion
	}
}
