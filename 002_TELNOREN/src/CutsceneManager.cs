/*
 * Plays scripted dialogue scenes. A scene is a JSON file of pages, each an array of lines, which
 * LoadCutscene turns into a Book of Pages of Lines, optionally preloading the character models the
 * lines name. PlayCutscene opens the cutscene screen and, once the book arrives, marks the shared
 * CutsceneProgress as loaded. From then on each OnUpdate call runs ProgressCutscene unless
 * waitForTyping is set; ProgressCutscene shows one line by raising UI events and sets that flag,
 * which the Next and ProgressImmediate events clear. The Next event moves to the following page or
 * queues the dismiss event, and dismissing tears the progress down and runs the completion
 * callback. Setup must run before anything else, since it fetches the managers and registers the
 * three events handled here.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ValidateBoolean("=>=>EnableMaterialOverride", false)]
[ValidateLocStringElement("Cutscene", "=>=>LocalizedText", false)]
[DataSource("Cutscenes", "Data/Cutscenes")]
public class CutsceneManager : IEventListener
{
	/// <summary>
	/// State of the one scene being played: the current book, page and line, plus, per screen slot
	/// (three, indexed by PositionNode), the character id and animation last shown there.
	/// ProgressCutscene compares each new line against these slots to choose between placing a
	/// character and only changing its animation.
	/// </summary>
	public class CutsceneProgress
	{
		public bool isLoaded;

		public string name = string.Empty;

		public CutsceneManager.Book book;

		public CutsceneManager.Page page;

		public CutsceneManager.Line line;

		public string[] characterProtoId = new string[]
		{
			string.Empty,
			string.Empty,
			string.Empty
		};

		public string[] characterAnims = new string[]
		{
			string.Empty,
			string.Empty,
			string.Empty
		};

		public Action onPlayComplete;

		/// <summary>
		/// Clears the callback without invoking it and tears down the book, whose Teardown also
		/// releases its preloaded asset handles; HandleEvent therefore copies onPlayComplete before
		/// calling this.
		/// </summary>
		public void Teardown()
		{
			this.onPlayComplete = null;
			if (this.book != null)
			{
				this.book.Teardown();
				this.book = null;
			}
			if (this.page != null)
			{
				this.page.Teardown();
				this.page = null;
			}
		}
	}

	/// <summary>
	/// One entry of a page as read from the scene JSON. PositionNode selects screen slot 0 to 2, or
	/// -1 for a line that places no character; Rank, together with CharacterProtoId, picks the view
	/// data and is clamped to 1..5 on load.
	/// </summary>
	public class Line
	{
		public bool EnableMaterialOverride;

		public string CharacterProtoId = string.Empty;

		public string LocalizedText = string.Empty;

		public string Animation = string.Empty;

		public string IdleFallback = string.Empty;

		public string TalkBubbleSprite = string.Empty;

		public int PositionNode = -1;

		public int Rank = 1;

		public float Duration = -1f;

		public void Teardown()
		{
		}
	}

	/// <summary>
	/// Payload of ShowNextLineEventName; sideOfScreen receives the line's PositionNode, so it may
	/// be -1 when the line has no slot.
	/// </summary>
	public class ShowNextLineEventData
	{
		public string localizedText = string.Empty;

		public string localizedName = string.Empty;

		public int sideOfScreen;

		public string talkBubbleSprite = string.Empty;

		public ShowNextLineEventData()
		{
		}

		public ShowNextLineEventData(string name, string text, int side, string talkBubble)
		{
			this.localizedName = name;
			this.localizedText = text;
			this.sideOfScreen = side;
			this.talkBubbleSprite = talkBubble;
		}
	}

	/// <summary>
	/// Payload of ChangeCutsceneAnimationEventName, sent when a slot keeps its character but the
	/// line asks for a different animation.
	/// </summary>
	public class AnimationEventData
	{
		public string animation = string.Empty;

		public string idleFallback = string.Empty;

		public float duration;

		public int position;

		public AnimationEventData()
		{
		}

		public AnimationEventData(int p, string a, string f, float d)
		{
			this.position = p;
			this.animation = a;
			this.idleFallback = f;
			this.duration = d;
		}
	}

	/// <summary>
	/// Payload of the per-slot SetCharacterUIEventName events. ProgressCutscene fills stayOnScreen
	/// and oldScreenPos when the same character already stood in another slot, which is then
	/// cleared; otherwise oldScreenPos stays -1.
	/// </summary>
	public class SetCharacterEventData
	{
		public string prefab = string.Empty;

		public string animation = string.Empty;

		public string idleFallback = string.Empty;

		public CharacterViewData.CharacterViewEntry characterViewEntry;

		public int rank = 1;

		public float animDuration;

		public UI3DObject cache;

		public bool stayOnScreen;

		public int oldScreenPos = -1;

		public bool enableMaterialOverrides;

		public SetCharacterEventData()
		{
		}

		public SetCharacterEventData(string p, string a, string f, CharacterViewData.CharacterViewEntry viewEntry, int r, float d, bool m)
		{
			this.prefab = p;
			this.animation = a;
			this.idleFallback = f;
			this.characterViewEntry = viewEntry;
			this.rank = r;
			this.animDuration = d;
			this.enableMaterialOverrides = m;
		}

		/// <summary>
		/// Variant carrying an already built UI3DObject instead of a prefab name; prefab stays
		/// empty.
		/// </summary>
		public SetCharacterEventData(UI3DObject c, string a, string f, CharacterViewData.CharacterViewEntry viewEntry, int r, float d, bool m)
		{
			this.cache = c;
			this.animation = a;
			this.idleFallback = f;
			this.characterViewEntry = viewEntry;
			this.rank = r;
			this.animDuration = d;
			this.enableMaterialOverrides = m;
		}
	}

	public class Page
	{
		public List<CutsceneManager.Line> Lines = new List<CutsceneManager.Line>();

		/// <summary>
		/// Tears down each line, then nulls the list, so a second call does nothing.
		/// </summary>
		public void Teardown()
		{
			if (this.Lines != null)
			{
				this.Lines.ForEach(delegate(CutsceneManager.Line x)
				{
					x.Teardown();
				});
				this.Lines.Clear();
				this.Lines = null;
			}
		}
	}

	/// <summary>
	/// Handles holds only the preloaded model handles whose asset loaded; it stays null when
	/// characters were not preloaded.
	/// </summary>
	public class Book
	{
		public List<CutsceneManager.Page> Pages = new List<CutsceneManager.Page>();

		public List<AssetHandle<UnityEngine.Object>> Handles;

		/// <summary>
		/// Releasing the handles here frees the preloaded character models;
		/// CutsceneProgress.Teardown reaches this through the book.
		/// </summary>
		public void Teardown()
		{
			if (this.Pages != null)
			{
				this.Pages.ForEach(delegate(CutsceneManager.Page x)
				{
					x.Teardown();
				});
				this.Pages.Clear();
				this.Pages = null;
			}
			if (this.Handles != null)
			{
				this.Handles.ForEach(delegate(AssetHandle<UnityEngine.Object> x)
				{
					x.Release();
				});
				this.Handles.Clear();
				this.Handles = null;
			}
		}
	}

	private CutsceneManager.CutsceneProgress _currentCutscene;

	private AssetManager _assetManager;

	private EventManager _eventManager;

	private ProtoDBManager _protoDBManager;

	private UIManager _uiManager;

	private LocalizationManager _localizationManager;

	private PreloadManager _preloadManager;

	private PreloadTask _preloadTask;

	private RalveRen _app;

	/// <summary>
	/// Gate for OnUpdate: true while a shown line or the Next/Finish button waits for the player.
	/// It is cleared by the Next and ProgressImmediate events, by PlayCutscene, and at once for a
	/// line without text.
	/// </summary>
	private bool waitForTyping;

	public static readonly string ShowNextButtonEventName = "CutsceneShowNextButton";

	public static readonly string ShowFinishButtonEventName = "CutsceneShowFinishButton";

	public static readonly string ShowNextLineEventName = "CutsceneShowLine";

	public static readonly string HideCutsceneUIEventName = "CutsceneHideUI";

	public static readonly string ChangeCutsceneAnimationEventName = "CutsceneChangeAnimUI";

	/// <summary>
	/// Indexed by PositionNode: 0 left, 1 middle, 2 right.
	/// </summary>
	public static readonly string[] SetCharacterUIEventName = new string[]
	{
		"CutsceneShowLeftCharacterUI",
		"CutsceneShowMiddleCharacterUI",
		"CutsceneShowRightCharacterUI"
	};

	/// <summary>
	/// The Next, Dismiss and ProgressImmediate names are the three events Setup registers this
	/// manager for.
	/// </summary>
	public static readonly string NextButtonEventName = "CutsceneNext";

	public static readonly string StartCutsceneEventName = "CutsceneStart";

	public static readonly string DismissCutsceneEventName = "CutsceneFinish";

	public static readonly string ProgressImmediateEventName = "CutsceneProgressImmediate";

	public static readonly string ClosedCutsceneEventName = "CutsceneClosed";

	public CutsceneManager.CutsceneProgress CurrentCutscene
	{
		get
		{
			return this._currentCutscene;
		}
	}

	/// <summary>
	/// Teardown detaches the same three listeners registered here.
	/// </summary>
	public void Setup(RalveRen app)
	{
		this._assetManager = app.GetDataManager();
		this._eventManager = app.GetEventManager();
		this._uiManager = app.GetUIManager();
		this._localizationManager = app.GetLocalizationManager();
		this._protoDBManager = app.GetProtoDB();
		this._preloadManager = app.GetPreloadManager();
		this._app = app;
		this._eventManager.AddListener(this, CutsceneManager.NextButtonEventName);
		this._eventManager.AddListener(this, CutsceneManager.DismissCutsceneEventName);
		this._eventManager.AddListener(this, CutsceneManager.ProgressImmediateEventName);
	}

	/// <summary>
	/// Loads the scene's TextAsset asynchronously, builds the Book and hands it to onSceneLoaded,
	/// either at once or, with preloadCharacters, after the model preload finishes. The root JSON
	/// array holds pages, and each page array holds line objects.
	/// </summary>
	public void LoadCutscene(string sceneName, Action<CutsceneManager.Book> onSceneLoaded, bool preloadCharacters = false)
	{
		this._assetManager.LoadAssetAsync<TextAsset>(sceneName, delegate(AssetHandle<TextAsset> handle, object param)
		{
			DebugUtils.Assert(handle.asset != null, "Could not load asset: ", sceneName);
			Json.Value value = Json.Parser.Parse(handle.asset.text);
			HashSet<CharacterViewData.CharacterViewEntry> characterModels = new HashSet<CharacterViewData.CharacterViewEntry>();
			CutsceneManager.Book book = new CutsceneManager.Book();
			value.ForeachArray(delegate(int idx, Json.Value val)
			{
				CutsceneManager.Page page = new CutsceneManager.Page();
				book.Pages.Add(page);
				val.ForeachArray(delegate(int i, Json.Value v)
				{
					CutsceneManager.Line line = new CutsceneManager.Line();
					page.Lines.Add(line);
					line.CharacterProtoId = FrameworkHelpers.GetNullableLowercasedString(v["CharacterProtoId"].AsString);
					line.LocalizedText = v["LocalizedText"].AsString;
					line.Animation = v["Animation"].AsString;
					line.IdleFallback = v["IdleFallback"].AsString;
					line.PositionNode = v["PositionNode"].AsInt;
					line.Rank = v["Rank"].AsInt;
					// A rank outside 1..5 is pulled into range before the view-data lookup below;
					// for example, 0 becomes 1 and 9 becomes 5.
					line.Rank = Mathf.Clamp(line.Rank, 1, 5);
					line.Duration = v["Duration"].AsFloat;
					line.EnableMaterialOverride = v["EnableMaterialOverride"].AsBoolean;
					line.TalkBubbleSprite = v["TalkBubbleSprite"].AsString;
					// Lines without a character add nothing, and the HashSet drops view entries
					// already added, so repeated entries yield one prefab name for the preload.
					if (!string.IsNullOrEmpty(line.CharacterProtoId))
					{
						ProgressionDataManager progressionDataManager = this._app.GetProgressionDataManager();
						CharacterViewData.CharacterViewEntry viewData = progressionDataManager.CharacterViewData.GetViewData(line.CharacterProtoId, line.Rank);
						characterModels.Add(viewData);
					}
				});
			});
			if (preloadCharacters)
			{
				List<string> modelPrefabAssets = new List<string>(characterModels.Count);
				foreach (CharacterViewData.CharacterViewEntry current in characterModels)
				{
					string modelPrefabAsset = current.ModelPrefabAsset;
					modelPrefabAssets.Add(modelPrefabAsset);
				}
				// Only one preload task is tracked in _preloadTask; Teardown destroys it if it is
				// still set.
				this._preloadTask = this._preloadManager.GetTask(this._app, modelPrefabAssets, delegate(List<AssetHandle<UnityEngine.Object>> handles)
				{
					List<AssetHandle<UnityEngine.Object>> keptHandles = null;
					// A null handle list leaves Handles null. Handles whose asset failed to load
					// are released at once, and the rest are kept as clones, which Book.Teardown
					// later releases.
					if (handles != null)
					{
						keptHandles = new List<AssetHandle<UnityEngine.Object>>(handles.Count);
						for (int j = 0; j < handles.Count; j++)
						{
							AssetHandle<UnityEngine.Object> assetHandle = handles[j];
							if (assetHandle.asset != null)
							{
								keptHandles.Add(assetHandle.Clone());
							}
							else
							{
								assetHandle.Release();
							}
						}
					}
					book.Handles = keptHandles;
					if (onSceneLoaded != null)
					{
						onSceneLoaded(book);
					}
					this._preloadManager.DestroyTask(ref this._preloadTask);
				});
			}
			else if (onSceneLoaded != null)
			{
				onSceneLoaded(book);
			}
		}, null, false, false);
	}

	/// <summary>
	/// Advances at most one line per call, and only while nothing waits for the player; because
	/// lines without text clear the wait at once, a run of them advances one line per call.
	/// </summary>
	public void OnUpdate()
	{
		if (this._currentCutscene != null && this._currentCutscene.isLoaded && !this.waitForTyping)
		{
			this.ProgressCutscene(this._currentCutscene);
		}
	}

	/// <summary>
	/// Detaches the listeners, destroys any unfinished preload task and tears down the playing
	/// scene without running its onPlayComplete.
	/// </summary>
	public void Teardown()
	{
		this._eventManager.DetachListener(this, CutsceneManager.NextButtonEventName);
		this._eventManager.DetachListener(this, CutsceneManager.DismissCutsceneEventName);
		this._eventManager.DetachListener(this, CutsceneManager.ProgressImmediateEventName);
		this._eventManager = null;
		this._assetManager = null;
		this._uiManager = null;
		this._localizationManager = null;
		this._protoDBManager = null;
		if (this._preloadTask != null)
		{
			this._preloadManager.DestroyTask(ref this._preloadTask);
		}
		this._preloadManager = null;
		this._app = null;
		if (this._currentCutscene != null)
		{
			this._currentCutscene.Teardown();
			this._currentCutscene = null;
		}
	}

	/// <summary>
	/// Returns false for every event.
	/// </summary>
	public bool HandleEvent(IEvent evt)
	{
		string name = evt.GetName();
		if (name == CutsceneManager.NextButtonEventName)
		{
			if (this._currentCutscene != null && this._currentCutscene.isLoaded)
			{
				// Past the last page, nextPageIndex equals the page count and the dismiss event is
				// queued; for example, with 3 pages and the scene on page index 2, nextPageIndex
				// is 3.
				int pageIndex = this._currentCutscene.book.Pages.IndexOf(this._currentCutscene.page);
				int count = this._currentCutscene.book.Pages.Count;
				int nextPageIndex = pageIndex + 1;
				if (nextPageIndex >= count)
				{
					this._eventManager.QueueEvent(new ObjectEvent(CutsceneManager.DismissCutsceneEventName, null));
				}
				else if (nextPageIndex >= 0 && nextPageIndex < this._currentCutscene.book.Pages.Count)
				{
					this._currentCutscene.page = this._currentCutscene.book.Pages[nextPageIndex];
					this._currentCutscene.line = null;
					this._eventManager.QueueEvent(new ObjectEvent(CutsceneManager.HideCutsceneUIEventName, null));
				}
			}
			// Cleared even when no scene is loaded, so OnUpdate resumes on its next call.
			this.waitForTyping = false;
		}
		else if (name == CutsceneManager.DismissCutsceneEventName)
		{
			if (this._currentCutscene != null)
			{
				// The callback is copied first because Teardown nulls it, and _currentCutscene is
				// cleared before the call, so the callback can start another cutscene without
				// tripping PlayCutscene's assertion.
				Action onPlayComplete = this._currentCutscene.onPlayComplete;
				this._currentCutscene.Teardown();
				this._currentCutscene = null;
				if (onPlayComplete != null)
				{
					onPlayComplete();
				}
			}
		}
		else if (name == CutsceneManager.ProgressImmediateEventName)
		{
			this.waitForTyping = false;
		}
		return false;
	}

	/// <summary>
	/// Only one scene plays at a time: a call while one is active asserts and changes nothing.
	/// Otherwise the progress object exists at once but stays unloaded, so OnUpdate does nothing
	/// until the book arrives.
	/// </summary>
	public void PlayCutscene(string sceneName, Action onPlayComplete = null, bool preloadCharacters = false, bool allowTransparency = true, UISystem.TendrilFlag extraFlags = UISystem.TendrilFlag.None)
	{
		if (this._currentCutscene != null)
		{
			DebugUtils.Assert(false, " Trying to play ", sceneName, " but currently playing ", this._currentCutscene.name);
		}
		else
		{
			this.waitForTyping = false;
			this._currentCutscene = new CutsceneManager.CutsceneProgress();
			this._currentCutscene.line = null;
			this._currentCutscene.name = sceneName;
			this._currentCutscene.onPlayComplete = onPlayComplete;
			CutsceneUIController.CutsceneScreenParams param = new CutsceneUIController.CutsceneScreenParams
			{
				allowTransparency = allowTransparency
			};
			// Loading starts from the callback passed to Show; the screen is shown as an overlay
			// with NoNavigation added to extraFlags.
			this._uiManager.Show(CutsceneUIController.UIKey, param, UIGroupStack.ShowFlag.Overlay, 154, null, delegate
			{
				this.LoadCutscene(sceneName, delegate(CutsceneManager.Book book)
				{
					// If the scene was dismissed while loading, the loaded book is not stored.
					if (this._currentCutscene != null)
					{
						this._currentCutscene.isLoaded = true;
						this._currentCutscene.book = book;
						if (book != null && book.Pages != null)
						{
							this._currentCutscene.page = book.Pages[0];
						}
					}
				}, preloadCharacters);
			}, null, true, UISystem.TendrilFlag.NoNavigation | extraFlags, null);
		}
	}

	/// <summary>
	/// Moves to the line after cutscene.line and raises its events; when the page's last line was
	/// already shown, it raises ShowNextButtonEventName instead, or ShowFinishButtonEventName on
	/// the last page. waitForTyping is set first, so OnUpdate stops until the player acts. An empty
	/// page has lineIndex -1 and lineCount 0, so it goes straight to the button.
	/// </summary>
	private void ProgressCutscene(CutsceneManager.CutsceneProgress cutscene)
	{
		int lineIndex = cutscene.page.Lines.IndexOf(cutscene.line);
		int lineCount = cutscene.page.Lines.Count;
		int pageIndex = cutscene.book.Pages.IndexOf(cutscene.page);
		int pageCount = cutscene.book.Pages.Count;
		this.waitForTyping = true;
		if (lineIndex + 1 >= 0 && lineIndex + 1 < lineCount)
		{
			cutscene.line = cutscene.page.Lines[lineIndex + 1];
			int positionNode = cutscene.line.PositionNode;
			string localizedName = string.Empty;
			string modelPrefabAsset = string.Empty;
			CharacterPrototype prototype = null;
			ProgressionDataManager progressionDataManager = this._app.GetProgressionDataManager();
			CharacterViewData.CharacterViewEntry viewData = progressionDataManager.CharacterViewData.GetViewData(cutscene.line.CharacterProtoId, cutscene.line.Rank);
			// A line without a character keeps an empty name and prefab; the slot logic below
			// still runs and stores the empty id.
			if (!string.IsNullOrEmpty(cutscene.line.CharacterProtoId))
			{
				prototype = this._protoDBManager.GetPrototype<CharacterPrototype>(cutscene.line.CharacterProtoId);
				localizedName = this._localizationManager.T(prototype.name, new string[0]);
				modelPrefabAsset = viewData.ModelPrefabAsset;
			}
			if (positionNode != -1)
			{
				// A slot whose stored id differs from the line's gets a set-character event; a
				// slot already holding that character gets an animation event only when the
				// animation changed, and nothing otherwise.
				if (cutscene.characterProtoId[positionNode] != cutscene.line.CharacterProtoId)
				{
					CutsceneManager.SetCharacterEventData setCharacterEventData = new CutsceneManager.SetCharacterEventData(modelPrefabAsset, cutscene.line.Animation, cutscene.line.IdleFallback, viewData, cutscene.line.Rank, cutscene.line.Duration, cutscene.line.EnableMaterialOverride);
					// If the character already stands in another slot, that slot is cleared and
					// the event is marked stayOnScreen with the old slot; for example, a character
					// moving from slot 0 to slot 2 sends oldScreenPos 0 on the right-slot event.
					for (int i = 0; i < 3; i++)
					{
						if (i != positionNode && cutscene.characterProtoId[i] == cutscene.line.CharacterProtoId)
						{
							setCharacterEventData.stayOnScreen = true;
							setCharacterEventData.oldScreenPos = i;
							cutscene.characterProtoId[setCharacterEventData.oldScreenPos] = string.Empty;
							cutscene.characterAnims[setCharacterEventData.oldScreenPos] = string.Empty;
							break;
						}
					}
					cutscene.characterProtoId[positionNode] = cutscene.line.CharacterProtoId;
					cutscene.characterAnims[positionNode] = cutscene.line.Animation;
					this._eventManager.TriggerEvent(new ObjectEvent(CutsceneManager.SetCharacterUIEventName[positionNode], setCharacterEventData));
				}
				else if (cutscene.characterAnims[positionNode] != cutscene.line.Animation)
				{
					cutscene.characterAnims[positionNode] = cutscene.line.Animation;
					this._eventManager.TriggerEvent(new ObjectEvent(CutsceneManager.ChangeCutsceneAnimationEventName, new CutsceneManager.AnimationEventData(positionNode, cutscene.line.Animation, cutscene.line.IdleFallback, cutscene.line.Duration)));
				}
			}
			if (!string.IsNullOrEmpty(cutscene.line.LocalizedText))
			{
				string localizedText = this._localizationManager.T(cutscene.line.LocalizedText, new string[0]);
				this._eventManager.TriggerEvent(new ObjectEvent(CutsceneManager.ShowNextLineEventName, new CutsceneManager.ShowNextLineEventData(localizedName, localizedText, cutscene.line.PositionNode, cutscene.line.TalkBubbleSprite)));
			}
			else
			{
				// With no text, nothing waits for the player, so the next OnUpdate shows the
				// following line.
				this.waitForTyping = false;
			}
		}
		else if (lineIndex == lineCount - 1)
		{
			string name = (pageIndex != pageCount - 1) ? CutsceneManager.ShowNextButtonEventName : CutsceneManager.ShowFinishButtonEventName;
			this._eventManager.TriggerEvent(new ObjectEvent(name, null));
		}
	}
}
