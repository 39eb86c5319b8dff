/*
 * Holds the body's skinned renderer, head and prop transforms, and head part.
 */
using UnityEngine;

public class CitizenBody : CitizenPart
{
    public SkinnedMeshRenderer mSMRenderer;
    public Transform mHeadTransform;
    public Transform mPropTransform;
    

    public CitizenPart mHead;
}
