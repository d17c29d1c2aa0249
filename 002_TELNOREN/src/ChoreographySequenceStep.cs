/*
 * A plain data node for one choreography step: its performers, choreography, triggering animation
 * event and child steps, which together form a tree.
 */
using System.Collections.Generic;

using System.Xml.Serialization;



public class ChoreographySequenceStep
{
    public string sourcePerformerID;
    public List<string> targetPerformerIDs;
    public string choreographyID;
    public string animationEvent;
    public List<ChoreographySequenceStep> children;
    public bool useCinematicCameras = false;
    public bool forceSequence = false;
}
