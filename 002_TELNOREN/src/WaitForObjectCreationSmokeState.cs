/*
 * Polls until an object of type T exists, optionally one whose name contains objectName, then
 * switches the smoke tool to state U.
 */
using System;
using UnityEngine;

public class WaitForObjectCreationSmokeState<T,U> : ISmokeToolState
  where T : UnityEngine.Object
  where U : ISmokeToolState
{
	public WaitForObjectCreationSmokeState(SmokeTool smokeTool) : base(smokeTool)
	{		
		
	}

	public override TransitionStatus WaitForObjectCreation(string objectName = null)
	{
		if (SkipCutscene () == TransitionStatus.InProgress)
		{
			return TransitionStatus.InProgress;
		}

		T[] allChatacterss = UnityEngine.Object.FindObjectsOfType<T>( );
		if(allChatacterss.Length > 0)
		{
			// Array.Find yields null when nothing matches, which Unity's Object-to-bool conversion
			// reads as false.
			if( string.IsNullOrEmpty( objectName ) || Array.Find<T>(allChatacterss, obj => obj.name.Contains( objectName ) ) )
			{
				_smokeTool.SetState( _smokeTool.State<U>( ) );
				return TransitionStatus.Complete;
			}
		}
		return TransitionStatus.InProgress;
	}
}
