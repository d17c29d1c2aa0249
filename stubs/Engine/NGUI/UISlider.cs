// Stand-in for the NGUI plug-in: UISlider, a progress bar the player can drag (value, onChange, onDragFinished).
public class UISlider : UIProgressBar
{
}
