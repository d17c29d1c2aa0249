/*
 * Gamepad-driven free camera that can record its path and play it back. EnterFreeRoam and
 * LeaveFreeRoam find the scene's CombatCamera, add this strategy if it is missing, remember the
 * mode that was active, and lock or unlock free roam. Each CameraUpdate first moves the camera
 * according to _state: from stick input, from input while sampling TargetPosition and
 * TargetForward at recordFPS into _recorededFrames, or from those samples blended at playbackFPS.
 * Button presses that switch states are read afterwards. A recording is also looked for as an
 * .anim file under Assets/FlyThroughCameras, and Play prefers that file over the in-memory frames.
 */
using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public class CombatCameraFreeRoamStrategy : CombatCameraStrategy
{
	private const string FlyThroughCameraDir = "FlyThroughCameras";
	private const string FlyThroughCameraPath = "Assets/" + FlyThroughCameraDir;
	private const string CamearaAnimationName = "Camera Animation";

	/// <summary>
	/// Mode that was active before EnterFreeRoam; LeaveFreeRoam restores it and then resets this to
	/// None.
	/// </summary>
	private CombatCameraStrategyKey _previousMode;
	
	public string replayAnimName;
	
	public float movementScale = 2;
	public float rotationScale = 2;
	
	public Vector3 movementSpeed = Vector3.one * 10f;
	public Vector3 yawPitchRollSpeed = Vector3.one * 70f;
	
	public float recordFPS = 30f;
	public float playbackFPS = 30f;

	/// <summary>
	/// Accumulated yaw and pitch in degrees from the left stick; the camera's forward is rebuilt
	/// from them on every input frame.
	/// </summary>
	private float _rotX, _rotY;
	private float _playbackScale = 1.0f;
	/// <summary>
	/// 1 plays forward and 0 holds the current frame; Step adds this to the frame index.
	/// </summary>
	private int _playDirection = 1;
	private int _currentPlaybackFrame = 0;
	
	private float _recordTimer;
	private float _playbackTimer;
	
	private RecordState _state;
	private List<RecordFrame> _recorededFrames = new List<RecordFrame>();

	public override CombatCameraStrategyKey Key
	{
		get
		{
			return CombatCameraStrategyKey.FreeRoam;
		}
	}

	public static void EnterFreeRoam()
	{

		CombatCamera combatCamera = UnityEngine.Object.FindObjectOfType<CombatCamera>();

		if (combatCamera != null)
		{
			CombatCameraFreeRoamStrategy freeRoamStrategy = combatCamera.GetStrategy(CombatCameraStrategyKey.FreeRoam) as CombatCameraFreeRoamStrategy;

			if (freeRoamStrategy == null)
			{
				freeRoamStrategy = combatCamera.gameObject.AddComponent<CombatCameraFreeRoamStrategy>();
				combatCamera.AddStrategy(freeRoamStrategy);
			}

			// Captured before SwitchMode, so it holds the mode being left rather than FreeRoam.
			freeRoamStrategy._previousMode = combatCamera.Mode;				
		
			combatCamera.SwitchMode(freeRoamStrategy.Key);
			combatCamera.LockMode(freeRoamStrategy.Key);
		}
	}

	public static void LeaveFreeRoam()
	{
		CombatCamera combatCamera = UnityEngine.Object.FindObjectOfType<CombatCamera>();

		if (combatCamera != null)
		{
			CombatCameraFreeRoamStrategy freeRoamStrategy = combatCamera.GetComponent<CombatCameraFreeRoamStrategy>();

			if (freeRoamStrategy != null)
			{
				// The lock set by EnterFreeRoam is released before switching back to the stored
				// mode.
				combatCamera.UnlockMode(freeRoamStrategy.Key);
				combatCamera.SwitchMode(freeRoamStrategy._previousMode);
				freeRoamStrategy._previousMode = CombatCameraStrategyKey.None;
			}
		}
	}
	
	/// <summary>
	/// Resets rotation, state and timers, but keeps the recorded frames and the playback frame
	/// index.
	/// </summary>
	public override void OnEnterMode(object param)
	{
		_rotX = 0.0f;
		_rotY = 0.0f;
		_state = RecordState.FreeRoam;
		_playbackScale = 1.0f;
		_recordTimer = 0;
		_playbackTimer = 0;
		_playDirection = 1;
	}
	
	public override void OnExitMode()
	{

	}

	/// <summary>
	/// Zeroed angles point the camera along world +Z on the next input frame; the position is left
	/// as it is.
	/// </summary>
	public void ResetCameraPosition()
	{
		_rotX = 0.0f;
		_rotY = 0.0f;
	}
	
	public void StartRecording(int startIndexOfRecording)
	{
		_state = RecordState.Recording;
		// A zero timer makes the first recording frame take a sample at once.
		_recordTimer = 0;

		// A negative index starts from scratch. Otherwise frames from the index on are dropped and
		// recording continues after them: with 100 frames and index 40, 60 are removed and 40
		// kept. The index must not exceed the frame count.
		if (startIndexOfRecording < 0)
		{
			_recorededFrames.Clear();
		}
		else
		{
			_recorededFrames.RemoveRange(startIndexOfRecording, _recorededFrames.Count - startIndexOfRecording);
		}
	}

	public void StopRecording()
	{
		_state = RecordState.FreeRoam;

		if (!string.IsNullOrEmpty(replayAnimName)) 
		{
			SaveRecording(replayAnimName);
		}
	}

	public void FreeRoam()
	{
		_state = RecordState.FreeRoam;
	}
	
	public void ClearRecording()
	{
		_recorededFrames.Clear();
	}
	
	public void Play()
	{
		// An .anim file on disk takes precedence. Otherwise playback of the in-memory frames
		// restarts from the current frame index. With neither, nothing changes.
		if (RecordingExists(replayAnimName))
		{
			PlayAnimation(replayAnimName);
		}
		else if(_recorededFrames.Count > 0) {
			_state = RecordState.Playback;
			_playDirection = 1;
			_playbackTimer = 0;
		}
	}
	
	public void Pause()
	{
		_playDirection = 0;
	}

	/// <summary>
	/// Rewinds to frame 0 and holds there; _state stays Playback.
	/// </summary>
	public void Stop()
	{
		_currentPlaybackFrame = 0;
		_playDirection = 0;
		_playbackTimer = 0;
	}

	/// <summary>
	/// Moves the index without wrapping, clamped between the first and the last recorded frame.
	/// </summary>
	public void Seek(int direction)
	{
		_currentPlaybackFrame = Mathf.Clamp(_currentPlaybackFrame + direction, 0, _recorededFrames.Count - 1);
	}

	/// <summary>
	/// Wraps once: with 50 frames, stepping -1 from 0 gives 49 and +1 from 49 gives 0. Steps larger
	/// than the frame count are not fully wrapped.
	/// </summary>
	public void Step(int direction)
	{
		_currentPlaybackFrame += direction;
		if(_currentPlaybackFrame < 0) {
			_currentPlaybackFrame += _recorededFrames.Count;
		} else if(_currentPlaybackFrame >= _recorededFrames.Count) {
			_currentPlaybackFrame -= _recorededFrames.Count;
		}
	}
	
	public void PlayAnimation (string animationName)
	{
	}

	public void StopAnimation()
	{
		UnityEngine.Animation animation = _camera.GetComponent<UnityEngine.Animation>();

		if (animation != null)
		{
			animation.Stop(CamearaAnimationName);
		}

		_state = RecordState.FreeRoam;
	}

	public void SaveRecording (string animationName)
	{
	}

	/// <summary>
	/// The path is relative, so File.Exists resolves it against the process working directory.
	/// </summary>
	public bool RecordingExists(string animationName)
	{
		string fileName = FileUtils.MakeFilePath(FlyThroughCameraPath, animationName + ".anim");
		bool exists =  File.Exists(fileName);
		return exists;
	}

	public override void CameraUpdate()
	{
		
		float dt = Time.deltaTime;
		
		switch(_state) {
		case RecordState.FreeRoam:
			UpdateCameraFromInput(dt);
			break;
		case RecordState.Recording:
			UpdateCameraFromInput(dt);
			
			// Counts down one sample period (1/recordFPS, about 0.033 s at 30) and writes a sample
			// when it runs out. At most one sample is taken per frame.
			_recordTimer -= dt;
			if(_recordTimer < 0) {
				_recordTimer += 1f / recordFPS;
				WriteCamera();
			}
			
			break;
		case RecordState.Playback:

			// _playbackTimer is the time left until the next frame step, and 1 minus its share of
			// the period is the blend toward the next sample. At 30 fps with 0.025 s left, the
			// blend is 0.25.
			_playbackTimer -= dt * _playbackScale;
			if(_playbackTimer < 0) {
				_playbackTimer += (1f / playbackFPS);
				Step(_playDirection);
			}
			UpdateCameraFromPlayback(_currentPlaybackFrame, _playDirection, 1 - _playbackTimer / (1f / playbackFPS) );
			
			break;
		case RecordState.PlaybackAnimation:
			break;
		}

		// Handle input

		switch (_state)
		{
			case RecordState.FreeRoam:
			
			// Input is read after the movement above, so a state change here takes effect on the
			// next CameraUpdate. Start rewinds ten frames and plays, Back starts a fresh
			// recording, and d-pad right resets the rotation.
			if (GetStartDown())
			{
				Seek(-10);
				Play();
			}
			else if (GetBackDown())
			{
				StartRecording(-1);
			}
			else if (GetDPadDown().x > 0.0f)
			{
				ResetCameraPosition();
			}
			break;

			case RecordState.Recording:
			// Start ends the recording, saving it when replayAnimName is set, and plays it back;
			// Back only ends it.
			if (GetStartDown()) 
			{
				StopRecording();
				Play();
			}

			else if (GetBackDown())
			{
				StopRecording();
			}
			break;
		case RecordState.Playback:
			// While paused, the bumpers step single frames, Start resumes and Back re-records from
			// the current frame. While playing, the bumpers pause and step, Start pauses and Back
			// rewinds to frame 0.
			if(_playDirection == 0) {
				if(GetLeftBumperDown()) {
					Step(-1);
				} else if(GetRightBumperDown()) {
					Step(1);
				} else if(GetStartDown()) {
					Play();
				} else if(GetBackDown()) {
					StartRecording(_currentPlaybackFrame);
				}
			} else {
				if(GetLeftBumperDown()) {
					Pause();
					Step(-1);
				} else if(GetRightBumperDown()) {
					Pause();
					Step(1);
				} else if(GetStartDown()) {
					Pause();
				} else if(GetBackDown()) {
					Stop();
				}
			}

			// GetDPadDown reads an axis, not a button event, so this holds on every frame the
			// d-pad is pushed left.
			if(GetDPadDown().x < 0) {
				FreeRoam();
			}
			break;
		case RecordState.PlaybackAnimation:
			if(GetStartDown()) {
				StopAnimation();
			}
			break;
		}
	}
	
	/// <summary>
	/// Builds a looping legacy clip with one key per recorded frame at i / recordFPS seconds, so
	/// frame 3 lands at 0.1 s at 30 fps. Position and forward components become six Transform
	/// curves on the clip's root.
	/// </summary>
	private AnimationClip ConvertRecordingToAnimation()
	{
		AnimationClip clip = new AnimationClip();
		
		clip.frameRate = recordFPS;
		clip.wrapMode = WrapMode.Loop;

		float time = 0;
		float deltaTime = 1f / recordFPS;
		
		AnimationCurve lpx = new AnimationCurve();
		AnimationCurve lpy = new AnimationCurve();
		AnimationCurve lpz = new AnimationCurve();
		AnimationCurve fwx = new AnimationCurve();
		AnimationCurve fwy = new AnimationCurve();
		AnimationCurve fwz = new AnimationCurve();

		int c = _recorededFrames.Count;
		
		for(int i=0;i<c;i++) {
			RecordFrame frame = _recorededFrames[i];
			lpx.AddKey(time, frame.position.x);
			lpy.AddKey(time, frame.position.y);
			lpz.AddKey(time, frame.position.z);
			fwx.AddKey(time, frame.forward.x);
			fwy.AddKey(time, frame.forward.y);
			fwz.AddKey(time, frame.forward.z);
			time += deltaTime;
		}
		
		Type transT = typeof(Transform);
		clip.SetCurve(string.Empty, transT, "localPosition.x", lpx);
		clip.SetCurve(string.Empty, transT, "localPosition.y", lpy);
		clip.SetCurve(string.Empty, transT, "localPosition.z", lpz);
		clip.SetCurve(string.Empty, transT, "localForward.x", fwx);
		clip.SetCurve(string.Empty, transT, "localForward.y", fwy);
		clip.SetCurve(string.Empty, transT, "localForward.z", fwz);
		
		
		return clip;
	}
	
	private void UpdateCameraFromInput(float dt)
	{
		Transform cameraTransform = _camera.transform;
		
		Vector3 right = cameraTransform.right;
		Vector3 forward = cameraTransform.forward;
		Vector3 up = cameraTransform.up;
		
		Vector2 leftAxis = GetLeftAxis();
		float leftTrigger = GetLeftTrigger();

		// The left trigger blends the rotation speed from yawPitchRollSpeed up to rotationScale
		// times it: 70 deg/s at half trigger with scale 2 gives 105 deg/s. The local rotationScale
		// hides the field of the same name.
		Vector3 rotationScale = dt * Vector3.Lerp(yawPitchRollSpeed, yawPitchRollSpeed * this.rotationScale, leftTrigger);

		leftAxis.x *= rotationScale.x;
		leftAxis.y *= rotationScale.y;
		// Pitch is negated when building the rotation, so a positive stick y tilts the view
		// upward.
		_rotX += leftAxis.x;
		_rotY += leftAxis.y;
		// Rotation angles accumulate in _rotX and _rotY and are turned into a forward direction
		// for TargetForward.
		_camera.TargetForward = Quaternion.Euler(-_rotY, _rotX, 0) * Vector3.forward;
		
		Vector2 rightAxis = GetRightAxis();
		Vector2 dPad = GetDPad();
		float rightTrigger = GetRightTrigger();

		// The right trigger boosts movement the same way, up to movementScale times movementSpeed.
		// Stick x moves along the camera's right axis at speed x, stick y along forward at speed
		// z, and the vertical d-pad along up at speed y, all using the transform's current axes.
		Vector3 translationScale = dt * Vector3.Lerp(movementSpeed, movementSpeed * movementScale, rightTrigger);

		rightAxis.x *= translationScale.x;
		rightAxis.y *= translationScale.z;
		dPad.y *= translationScale.y;
		_camera.TargetPosition += right * rightAxis.x + forward * rightAxis.y + up * dPad.y;
	}
	
	
	/// <summary>
	/// Snaps to one recorded frame without blending.
	/// </summary>
	private void UpdateCameraFromPlayback(int frame)
	{
		RecordFrame rf = _recorededFrames[frame];
		_camera.TargetPosition = rf.position;
		_camera.TargetForward = rf.forward;
	}
	
	/// <summary>
	/// The dt parameter is a 0..1 blend factor, not a time. The next frame is clamped, not wrapped,
	/// so at the last frame playing forward, or with direction 0, both samples are the same and the
	/// camera holds still.
	/// </summary>
	private void UpdateCameraFromPlayback(int currentFrame, int direction, float dt)
	{
		int targetFrame = Mathf.Clamp(_currentPlaybackFrame + direction, 0, _recorededFrames.Count - 1);
		RecordFrame rf2 = _recorededFrames[currentFrame];
		RecordFrame rf1 = _recorededFrames[targetFrame];
		_camera.TargetPosition = Vector3.Lerp(rf2.position, rf1.position, dt);
		_camera.TargetForward = Vector3.Lerp(rf2.forward, rf1.forward, dt);
	}
	
	
	/// <summary>
	/// Stores the targets being driven, not the transform's current pose.
	/// </summary>
	private void WriteCamera()
	{
		_recorededFrames.Add(new RecordFrame
		                     {
			position = _camera.TargetPosition,
			forward = _camera.TargetForward,
			
		});
	}
	
    private Vector2 GetRightAxis()
    {
		float h = Input.GetAxis("Horizontal Right Xbox");
		float v = Input.GetAxis("Vertical Right Xbox");

        return new Vector2(h, v);
    }
	
    private Vector2 GetLeftAxis()
    {
		float h = Input.GetAxis("Horizontal Left Xbox");
		float v = Input.GetAxis("Vertical Left Xbox");


        return new Vector2(h, v);
    }

    /// <summary>
    /// Both d-pad helpers map each axis to -1, 0 or 1; neither tracks the moment of the press.
    /// </summary>
    private Vector2 GetDPadDown()
    {
		float x = Input.GetAxis("D-Pad Horizontal Xbox");
		float y = Input.GetAxis("D-Pad Vertical Xbox");


		bool dpadUpDown = y > 0.0f;
		bool dpadDownDown = y < 0.0f;
		bool dpadLeftDown = x < 0.0f;
		bool dpadRightDown = x > 0.0f;

		Vector2 dir = Vector2.zero;
		dir.x = dpadLeftDown ? -1 : dpadRightDown ? 1 : 0;
		dir.y = dpadUpDown ? 1 : dpadDownDown ? -1 : 0;

		return dir;
    }
    private Vector2 GetDPad()
    {
		float x = Input.GetAxis("D-Pad Horizontal Xbox");
		float y = Input.GetAxis("D-Pad Vertical Xbox");
		
		bool dpadUpDown = y > 0.0f;
		bool dpadDownDown = y < 0.0f;
		bool dpadLeftDown = x < 0.0f;
		bool dpadRightDown = x > 0.0f;
		
		Vector2 dir = Vector2.zero;
		dir.x = dpadLeftDown ? -1 : dpadRightDown ? 1 : 0;
		dir.y = dpadUpDown ? 1 : dpadDownDown ? -1 : 0;

		return dir;
    }
	
    private float GetLeftTrigger()
    {
		float value =  Input.GetAxis("Trigger Left Xbox");
		return value;
    }
	
    private float GetRightTrigger()
    {
		float value = Input.GetAxis("Trigger Right Xbox");
		return value;
    }

    private bool GetLeftBumperDown()
	{
		bool bDown = Input.GetButtonDown("Bumper Left Xbox");
		return bDown;
	}

    private bool GetRightBumperDown()
	{
        bool bDown = Input.GetButtonDown("Bumper Right Xbox");
		return bDown;
	}

    private bool GetBackDown()
    {
		bool bDown = Input.GetButtonDown("Back Xbox");
		return bDown;
    }
    private bool GetStartDown()
    {
		bool bDown = Input.GetButtonDown("Start Xbox");
		return bDown;
    }
	
	/// <summary>
	/// One sample: the camera target's position and forward direction.
	/// </summary>
	private struct RecordFrame
	{
		public Vector3 position;
		public Vector3 forward;
	}

	private enum RecordState
	{
		FreeRoam,
		Recording,
		Playback,
		PlaybackAnimation
	}
}
