/*
 * Fills the credits popup from a JSON object whose keys are department names and whose values are
 * arrays of names. Each department adds a localized header row, then its names sorted by last
 * word, two to a row. Setup stores the params that OnEnter reads, so Setup has to run first.
 */
using Json;
using System;
using System.Collections.Generic;
using UnityEngine;

public class CreditsUIHub : PopupBehaviour {

	public static readonly string UIKey = "credits";

	public UILabel title;
	public UIGrid creditsGrid;
	public UIScrollView scrollView;
	public UIWidget headerTemplate;
	public UIWidget itemTemplate;

	private WatchtowerV2Controller.CreditsParams _creditsParams;

	protected override void Setup(IPopupData _data, bool permanent)
	{
		base.Setup(_data, permanent);
		// OnEnter reads the localizer and the credits from this field.
		_creditsParams = _data as WatchtowerV2Controller.CreditsParams;
	}

	protected override void OnEnter( int direction, object _param ) {

		base.OnEnter( direction, _param );

		// The templates stay hidden, and each clone is activated in BuildCreditsGeneric.
		headerTemplate.gameObject.SetActive(false);
		itemTemplate.gameObject.SetActive(false);

		title.text = _creditsParams.Loc.T("tf_credits");

		_creditsParams.Credits.ForeachObject( (key, department) => {

			BuildHeaderItem( _creditsParams.Loc, key );

			List<string> names = new List<string>();

			department.ForeachArray( (i, name) => {
				names.Add( name.AsString );
			} );

			// Compares only the last space-separated word. "Ann Lee", "Bo Kim" and "Cy Ray" sort
			// to Bo Kim, Ann Lee, Cy Ray.
			names.Sort( (a, b) => {
				string[] aa = a.Split(' ');
				string[] bb = b.Split(' ');

				return aa[aa.Length -1].CompareTo( bb[ bb.Length-1] );
				});

			// Each pass takes two names. With three names the rows are Bo Kim / Ann Lee and then
			// Cy Ray with an empty second label.
			for(var it = names.GetEnumerator(); it.MoveNext(); ) {

				string name1 = it.Current;
				string name2 = it.MoveNext() ? it.Current : string.Empty;

				BuildCreditsItem( name1, name2 );
			}
		});

		creditsGrid.Reposition();
		scrollView.ResetPosition();
	}

	protected override void OnExit( int direction ) {

	}

	private void BuildCreditsItem(string name1, string name2) {

		GameObject go = BuildCreditsGeneric( itemTemplate );

		UILabel[] labels = go.GetComponentsInChildren<UILabel>();
		DebugUtils.Assert( labels.Length == 2, "Strange number of labels in credits template" );

		if (labels.Length == 2) {
			labels[0].text = name1;
			labels[1].text = name2;
		}
	}

	private void BuildHeaderItem(LocalizationManager loc, string department) {

		GameObject go = BuildCreditsGeneric( headerTemplate );
		UILabel label = go.GetComponentInChildren<UILabel>();
		label.text = loc.T(department);
	}

	private GameObject BuildCreditsGeneric(UIWidget template) {

		// Clones the template, activates the clone and adds it under the grid at unit scale.
		GameObject go = (GameObject)GameObject.Instantiate(template.gameObject);
		go.SetActive(true);
		creditsGrid.AddChild(go.transform);
		go.transform.localScale = Vector3.one;

		return go;
	}

	public void OnCloseClick() {
		Close();
	}

}
