using System;
using System.Runtime.Serialization;
using UnityEngine;

/// <summary>
/// A position that the save file can hold.
/// </summary>
[Serializable]
[DataContract]
public class SerializableVector3
{
    [DataMember]
    public float x;

    [DataMember]
    public float y;

    [DataMember]
    public float z;

    public SerializableVector3(Vector3 v)
    {
        x = v.x;
        y = v.y;
        z = v.z;
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, y, z);
    }
}
