/*
 * Builds six text styles for a stats viewer. Each style starts from a new default GUIStyle and
 * gets a text color. Five of them get font size 10, and the two bold styles get a bold font.
 */
using UnityEngine;

public class AlvitiaStatsViewerStyle
{
	public GUIStyle 	miniLabel;
	public GUIStyle 	miniBoldLabel;
	public GUIStyle 	miniButtonLeft;
	public GUIStyle 	miniButtonRight;
	public GUIStyle 	whiteMiniLabel;
	public GUIStyle 	boldLabel;

	public AlvitiaStatsViewerStyle()
	{
		this.miniLabel 		= new GUIStyle();
		this.miniBoldLabel 	= new GUIStyle();
		this.miniButtonLeft = new GUIStyle();
		this.miniButtonRight = new GUIStyle();
		this.whiteMiniLabel = new GUIStyle();
		this.boldLabel 		= new GUIStyle();

		// Every style except whiteMiniLabel uses the same light grey at full opacity;
		// whiteMiniLabel uses pure white.
		this.miniLabel.normal.textColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
		this.miniBoldLabel.normal.textColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
		this.miniButtonLeft.normal.textColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
		this.miniButtonRight.normal.textColor = new Color( 0.8f, 0.8f, 0.8f, 1f );
		this.whiteMiniLabel.normal.textColor = Color.white;
		this.boldLabel.normal.textColor = new Color( 0.8f, 0.8f, 0.8f, 1f );

		// boldLabel is not given a size here, so it keeps the default GUIStyle size.
		this.miniLabel.fontSize = 10;
		this.miniBoldLabel.fontSize = 10;
		this.miniButtonLeft.fontSize = 10;
		this.miniButtonRight.fontSize = 10;
		this.whiteMiniLabel.fontSize = 10;

		this.miniBoldLabel.fontStyle 	= FontStyle.Bold;
		this.boldLabel.fontStyle 		= FontStyle.Bold;
	}
}
