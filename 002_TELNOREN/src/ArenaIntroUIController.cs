/*
 * Plays a one-shot intro banner and then closes. A background bar slides in from the left while it
 * fades to bgBarGoalOpacity. A title then slides in from the right, followed by a detail line.
 * After a pause, all three fade out. Show pushes the element through the UI manager with a
 * TextDefinition as its parameter, and OnEnter stores that definition. Update starts the sequence
 * once the definition exists and the asset manager has stopped downloading. Each stage starts the
 * next through a one-shot onFinished callback on its position tween, so the stages run strictly in
 * order.
 */
using UnityEngine;

public class ArenaIntroUIController : UIElement {

	/// <summary>
	/// Holds the strings to display and an optional onDone callback. TweenOut attaches onDone to
	/// the final background fade, so the caller is told when the intro has finished.
	/// </summary>
	public class TextDefinition {
		public string title;
		public string detail;
		public EventDelegate.Callback onDone;
		
		public TextDefinition(string title_, string detail_) {
			title = title_;
			detail = detail_;
		}
	}
	
	public UILabel titleLabel;
	public UILabel detailLabel;
	public UITexture bgBar;
	public float bgBarGoalOpacity = 1;
	
	public float bgBarDuration = 1.5f;
	public float titleDuration = 1.5f;
	public float detailDuration = 1.5f;
	public float pauseDuration = 2.0f;
	public float fadeOutDuration = 1.0f;
	
	private float _screenWidth;
	
	public static readonly string UIKey = "combat.arenaIntro";
	public static void Show(TextDefinition textDef) {
		RalveRen.Instance.GetUIManager().Show(UIKey, textDef, UIGroupStack.ShowFlag.Overlay | UIGroupStack.ShowFlag.NewGroup, 150);
	}
	
	public void Start() {
		// Half the bar's width is the slide distance for all three widgets. The bar starts that
		// far to the left, and the labels start that far to the right.
		_screenWidth = bgBar.width/2;
		
		// Everything starts invisible, so nothing shows before Update launches the tweens.
		titleLabel.alpha = 0;
		detailLabel.alpha = 0;
		bgBar.alpha = 0;
	}
	
	private TextDefinition _textDefinition;
	protected override void OnEnter(int direction, object param) {
		_textDefinition = param as TextDefinition;
		base.OnEnter(direction, param);
	}
	
	private bool _shouldTriggerInitialAppear = true;
	public void Update() {
		AssetManager assetManager = RalveRen.Instance.GetAssetManager();
		// Clearing the flag below makes this block run only once. TweenOut relies on this check,
		// because it reads _textDefinition without testing for null.
		if(_shouldTriggerInitialAppear && !assetManager.Downloading && _textDefinition != null) {
			titleLabel.text = _textDefinition.title;
			detailLabel.text = _textDefinition.detail;
			
			_shouldTriggerInitialAppear = false;
			TweenInBackground();
			TweenInTitle();
		}
	}
	
	public void TweenInBackground() {
		var targetLocalPos = bgBar.transform.localPosition;
		// Example: a bar 800 wide gives _screenWidth 400, so a bar at local x 0 jumps to x -400
		// and eases back to 0 over bgBarDuration.
		var currentLocalPos = targetLocalPos + new Vector3(-_screenWidth, 0, 0);
		bgBar.transform.localPosition = currentLocalPos;
		
		var animAlpha = TweenAlpha.Begin(bgBar.gameObject, bgBarDuration, bgBarGoalOpacity);
		animAlpha.method = UITweener.Method.EaseOut;
		
		var animPosition = TweenPosition.Begin(bgBar.gameObject, bgBarDuration, targetLocalPos);
		animPosition.method = UITweener.Method.EaseOut;
	}
	
	public void TweenInTitle() {
		var targetLocalPos = titleLabel.transform.localPosition;
		var currentLocalPos = targetLocalPos + new Vector3(_screenWidth, 0, 0);
		titleLabel.transform.localPosition = currentLocalPos;
		
		// The labels also fade toward bgBarGoalOpacity, so that one field sets the final opacity
		// of all three widgets.
		var animAlpha = TweenAlpha.Begin(titleLabel.gameObject, titleDuration, bgBarGoalOpacity);
		animAlpha.method = UITweener.Method.EaseIn;
		
		var animPosition = TweenPosition.Begin(titleLabel.gameObject, titleDuration, targetLocalPos);
		animPosition.method = UITweener.Method.EaseOut;
		
		// The true argument makes the callback one-shot, so the detail stage starts once, when the
		// title's slide finishes.
		EventDelegate.Add(animPosition.onFinished, new EventDelegate.Callback(TweenInDetail), true);
	}
	
	public void TweenInDetail() {
		var targetLocalPos = detailLabel.transform.localPosition;
		var currentLocalPos = targetLocalPos + new Vector3(_screenWidth, 0, 0);
		detailLabel.transform.localPosition = currentLocalPos;
		
		var animAlpha = TweenAlpha.Begin(detailLabel.gameObject, detailDuration, bgBarGoalOpacity);
		animAlpha.method = UITweener.Method.EaseIn;
		
		var animPosition = TweenPosition.Begin(detailLabel.gameObject, detailDuration, targetLocalPos);
		animPosition.method = UITweener.Method.EaseOut;
		
		EventDelegate.Add(animPosition.onFinished, new EventDelegate.Callback(TweenPause), true);
	}
	
	public void TweenPause() {
		// Tweening the label to the position it already has moves nothing. It works as a timer
		// that waits pauseDuration before TweenOut.
		TweenPosition animPos = TweenPosition.Begin(detailLabel.gameObject, pauseDuration, detailLabel.transform.localPosition);
		EventDelegate.Add(animPos.onFinished, new EventDelegate.Callback(TweenOut), true);
	}
	
	public void TweenOut() {
		TweenAlpha.Begin(titleLabel.gameObject, fadeOutDuration, 0f);
		TweenAlpha.Begin(detailLabel.gameObject, fadeOutDuration, 0f);
		TweenAlpha animBg = TweenAlpha.Begin(bgBar.gameObject, fadeOutDuration, 0f);
		// The background fade is the one whose finish closes the element. Both label fades use the
		// same fadeOutDuration, so they end together with it.
		EventDelegate.Add(animBg.onFinished, new EventDelegate.Callback(OnDone));
		
		if(_textDefinition.onDone != null)
			EventDelegate.Add(animBg.onFinished, _textDefinition.onDone, true);
	}
	
	private void OnDone() {
		Close();
	}
	
	public override void OnBack() {
		// Not cancellable
	}
}
