using UnityEngine;

/*
 * This script hides a label for a period of time after scene load, then shows it.
 */
public class DelayedLabelShower : MonoBehaviour
{
    public float secondsBeforeShow = 10.0f;
    private float _timeActive = 0.0f;
    private UILabel _label = null;
	// Use this for initialization
	void Start () {
        _label = GetComponent<UILabel>();
        if (_label != null)
        {
            _label.enabled = false;
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (_label != null)
        {
            _timeActive += Time.deltaTime;
            if (_timeActive > secondsBeforeShow)
            {
                _label.enabled = true;
                // Clearing the reference stops the timer, so the label is shown once and never
                // hidden again.
                _label = null;
            }
        }
	}
}
