/*
 * Builds a vertical column of localized text labels from the TextScroll passed on entry and
 * scrolls it upward with position tweens. It then fades out the last paragraph and the whole
 * screen, and navigates back one step. OnEnter fills the table and calls StartTextScroll, and the
 * tweens' finish handlers chain into DismissTextScroll. DismissTextScroll asks the UI manager to
 * go back and then runs CleanUpTextScroll. The skip button and the back-key confirmation jump
 * straight to DismissTextScroll. CleanUpTextScroll nulls _textScroll, so the completion callback
 * runs at most once per entry, whether dismissal or OnExit gets there first.
 */
using UnityEngine;
using System.Collections.Generic;

public class TextScrollUIController : UIElement 
{
	public UITable 	scrollGrid;
	public UIButton skipButton;
	/// <summary>
	/// Template for every line: each paragraph gets an activated copy of it, so its own label
	/// settings define how all lines look.
	/// </summary>
	public UILabel	templateLable;
	
	/// <summary>
	/// Labels created for the current entry, in paragraph order; StartTextScroll reads the last
	/// one, so the list must hold at least one label by then.
	/// </summary>
	private List<UILabel>	_paragraphs;	
	private TextScroll 		_textScroll;
	private RalveRen			_app;
	private float			_backgroundTimer;
	
	//-----
	
	public static readonly string UIKey = "textscroll";
	
	//-----
	
	#region UIElement Overrides	
	
	protected override void OnEnter( int direction, object param )
	{
		// Without the app instance nothing is built, and OnExit later sees a null _app and skips
		// tracking.
		_app = RalveRen.Instance;
		if( _app != null )
		{			
			LocalizationManager localizationManager = _app.GetLocalizationManager();
			
			// Load TextScroll information			
			_textScroll = param as TextScroll;
			DebugUtils.Assert( _textScroll != null, "Improper TextScroll params passed to TextScrollUIController" );
			DebugUtils.Assert( _textScroll == null || _textScroll.paragraphs != null, "TextScroll had no paragraphs" );
			// A missing param or a null paragraphs array leaves the screen empty, with no scroll
			// started and no dismissal scheduled.
			if( _textScroll != null && _textScroll.paragraphs != null )
			{		
				DebugUtils.Assert( scrollGrid != null, "TextScrollUIController has no scrollGrid" );
				if( scrollGrid ) 
				{
					Transform tableTransform = scrollGrid.transform;										
					
					_app.GetTrackingManager().GlobalTrack( "textscroll", 1, "start", _textScroll.textScrollName, string.Empty );
					_paragraphs = new List<UILabel>( _textScroll.paragraphs.Length );
					// Populate the grid with localized paragraphs, each in a child-copy of a hidden template											
					for(int i = 0, imax = _textScroll.paragraphs.Length; i < imax; ++i)
					{
						string key = _textScroll.paragraphs[i]; 
						string text = localizationManager.T(key);
						DebugUtils.Assert( key != null, "TextScrollUIController line is null for text scroll line ", key );
						DebugUtils.Assert( templateLable != null, "TextScrollUIController has null templateLable" );
						if( key != null && templateLable != null )
						{				
							GameObject copy = GameObject.Instantiate( templateLable.gameObject );
							DebugUtils.Assert( copy != null, "TextScrollUIController was unable to create templateCopy" );
							if( copy != null )
							{							
								// Copies start in whatever active state the template has, so they
								// are switched on explicitly.
								copy.SetActive(true);
								copy.name = string.Empty + (char)('A'+i); // Letters as names keep the table's sort order
								UILabel lblCopy = copy.GetComponent<UILabel>();
								DebugUtils.Assert( lblCopy != null, "TextScrollUIController templateCopy had no UILabel" );
								if( lblCopy != null )
								{
									Transform runtTransform = copy.transform;
									// Parenting under the table and resetting the local transform
									// lets the table, not the template's placement, decide where
									// the line sits.
									runtTransform.parent = tableTransform;
									runtTransform.localPosition = Vector3.zero;
									runtTransform.localRotation = Quaternion.identity;
									runtTransform.localScale = Vector3.one;
	
									lblCopy.text = text;
									// Refreshing anchors and the label now gives it its final size
									// before the table lays the rows out.
									lblCopy.ResetAndUpdateAnchors();
									lblCopy.Update();
									
									_paragraphs.Add( lblCopy );
								}
							}
						}
					}
					
					// Do re-position and layout
					scrollGrid.repositionNow = true;
					// Repositioning immediately stacks the labels, so the bounds measured in
					// StartTextScroll cover every line.
					scrollGrid.Reposition();			
					
					// Puts the new children on the grid's layer so the copies render with the same
					// camera as the table.
					NGUITools.SetLayer( scrollGrid.gameObject, scrollGrid.gameObject.layer );
					
					StartTextScroll();
				}
			}
		}
	}
	
	protected override void OnExit( int direction )
	{
		if( _app != null )
		{
			TrackingManager trackingManager = _app.GetTrackingManager();
			if( trackingManager != null )
			{
				trackingManager.GlobalTrack( "textscroll", 1, "end", (_textScroll != null) ? _textScroll.textScrollName : string.Empty, string.Empty );
			}
			// Clearing _app stops a still-running dismiss fade from calling GoBackBy after the
			// screen has already left.
			_app = null;
		}
		
		CleanUpTextScroll();		
		if( _paragraphs != null )
		{
			_paragraphs.Clear();
		}
		_paragraphs = null;
	}
	
	private void CleanUpTextScroll()
	{
		if( _textScroll != null )
		{
			if( _textScroll.onCompleteCallback != null )
			{
				// The callback is nulled right after it runs, so the other cleanup path cannot
				// fire it again.
				_textScroll.onCompleteCallback();
				_textScroll.onCompleteCallback = null;
			}
			
			_textScroll.Teardown();
			_textScroll = null;
		}
	}
	
	#endregion
		
	#region UI Callbacks

	public void OnSkipPressed()
	{					
		// Disabling the pressed button blocks repeated skips while the fade-out runs.
		UIButton.current.isEnabled = false;			
		
		Skip(null);	
	}
	
	private void Skip(PopupBehaviour behaviour)
	{
		// A non-null behaviour means the call came from the back-key confirm popup, which is
		// closed first.
		if(behaviour != null)
		{
			behaviour.Close();
		}
		
		_app.GetTrackingManager().GlobalTrack( "textscroll", 1, "skip", string.Empty, string.Empty );
		
		DismissTextScroll();
	}
	
	// Android only dialog confirm.
	public override void OnBack()
	{				
		var localizationManager = RalveRen.Instance.GetLocalizationManager();
		
		// Skip is passed as the confirm handler and receives the popup so it can close it; cancel
		// only closes the popup.
		GenericConfirmController.ShowPopup( localizationManager.T("tf_android_skip_title"), localizationManager.T("tf_android_skip_description"), Skip, localizationManager.T("tf_android_skip_ok_button"), PopupManager.ClosePopup, localizationManager.T("tf_android_skip_cancel_button"), false, UILayerEnums.AndroidDialogLayer, true, 10, null, true, null);
	}
	
	#endregion
	
	
	#region Text Scroll Flow
	
	private void StartTextScroll()
	{
		// Calculate duration of TextScroll based on content and speed						
		// Vertical distance covered by number of labels 
		// divide by speed at which labels are to grided to indicate velocity = seconds passed to animator
		Bounds scrollBounds = NGUIMath.CalculateRelativeWidgetBounds(scrollGrid.transform);
		UILabel lastParagraph = _paragraphs[_paragraphs.Count -1];
		// Distance is the table height minus half the last label. For example, bounds 1000 high
		// and a last label 100 high give 950, and a velocity of 190 gives a 5 second tween.
		Vector3 height = scrollGrid.transform.up * (scrollBounds.size.y - (lastParagraph.height * 0.5f));
		float duration = height.y / _textScroll.textScrollVelocity;
		Vector3 loc = scrollGrid.transform.localPosition;
		Vector3 halfScreen = Vector3.zero - loc;
		// Since halfScreen is -loc, pos equals height here, so the first tween moves the table to
		// local position height.
		Vector3 pos = halfScreen + loc + height;
		
		// Animate text scroller with last paragraph remaining		
		TweenPosition tweenUp = TweenPosition.Begin( scrollGrid.gameObject, duration, pos, false );
		EventDelegate.Add( tweenUp.onFinished, delegate(){			
			// Reparenting the last label to this controller detaches it from the table, so it
			// stays put while the table keeps moving.
			lastParagraph.transform.parent = transform;
			
			TweenAlpha tween = TweenAlpha.Begin( lastParagraph.gameObject, 1.0f, 0.0f );
			// The label holds for lastLineStayDuration seconds and then fades over 1 second; its
			// one-shot finish handler starts the dismissal.
			tween.delay = _textScroll.lastLineStayDuration;
			EventDelegate.Add( tween.onFinished, DismissTextScroll, true);
			
			loc = scrollGrid.transform.localPosition;
			// halfScreen still holds the original position, so with an original loc of (0,-500)
			// and height (0,950) the second target is (0,2400).
			pos = halfScreen + loc + height;
			
			TweenPosition.Begin( scrollGrid.gameObject, duration, pos, false );
		}, true);
	}
	
	private void DismissTextScroll()
	{				
		// Fades the whole screen out over 0.3 seconds before navigating back.
		TweenAlpha destroyTween = TweenAlpha.Begin( gameObject, 0.3f, 0 );
		EventDelegate.Add( destroyTween.onFinished, delegate()
		{
			// _app is null once OnExit has run, so a screen that has already left does not go back
			// a second time.
			if( _app != null ) 
			{						
				// Cleanup waits for the navigation callback, so the completion callback fires only
				// after going back one step.
				_app.GetUIManager().GoBackBy( 1, null, delegate() 
				{				
					CleanUpTextScroll();
				});
			}
					
		}, true);
	}	
	#endregion
}
