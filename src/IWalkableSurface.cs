/*
 * Lets a surface adjust a contact point, normal and walkability, all passed by ref.
 */
using UnityEngine;

public interface IWalkableSurface
{
    void GetWalkingParameters(ref Vector3 point,
                              ref Vector3 normal,
                              ref bool walkable);
}
