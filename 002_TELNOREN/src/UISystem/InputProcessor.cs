/*
 * Routes the Escape key to one registered listener per frame: receivers sit in a list that is
 * re-sorted by InputReceiverPriority after each successful register or unregister, and OnUpdate
 * gives the key press only to whichever receiver the sort leaves at index 0.
 */
using UISystem;
using UnityEngine;

namespace UISystem
{
/// <summary>
/// Keeps back-key listeners ordered by descending InputReceiverPriority (StableInsertionSort puts
/// the greater item first); only the first one (highest value) gets the back key each frame.
/// </summary>
public class InputProcessor
{
	private const string LOG_PREFIX = "<b><color=#cdcd00>Input Processor</color> - </b>";
     private System.Collections.Generic.List<IInputReceiver> _receivers = new System.Collections.Generic.List<IInputReceiver>();

     /// <summary>
     /// Null when nothing is registered, which turns OnUpdate into a no-op.
     /// </summary>
     private IInputReceiver Head
     {
          get
          {
               return _receivers.Count > 0 ? _receivers[0] : null;
          }
     }

     public void Teardown()
     {
          _receivers.Clear();
     }

     public void RegisterReceiver(IInputReceiver receiver)
     {
          // Duplicate registrations are ignored, so this method never adds the same receiver to
          // the list twice.
          if (_receivers.Contains(receiver))
          {
               return;
          }
          _receivers.Add(receiver);
          Reprioritize();
     }

     public void UnregisterReceiver(IInputReceiver receiver)
     {
          if (_receivers.Remove(receiver))
          {
               Reprioritize();
          }
     }

     private void Reprioritize()
     {
          _receivers.StableInsertionSort((IInputReceiver a, IInputReceiver b) => { return a.InputReceiverPriority.CompareTo(b.InputReceiverPriority); });
     }

     public void OnUpdate()
     {
          IInputReceiver head = Head;
          if (head == null)
          {
               return;
          }
          if (Input.GetKeyDown(KeyCode.Escape))
          {
               head.OnBack();
               return;
          }
     }
}
}
