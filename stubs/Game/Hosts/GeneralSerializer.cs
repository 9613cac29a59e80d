// Stand-in for the game's HG.GeneralSerializer: the name/value records an EntityStateConfiguration keeps.
using System;

namespace HG.GeneralSerializer
{
    [Serializable]
    public struct SerializedValue
    {
        public string stringValue;
        public UnityEngine.Object objectValue;
    }

    [Serializable]
    public struct SerializedField
    {
        public string fieldName;
        public SerializedValue fieldValue;
    }

    [Serializable]
    public struct SerializedFieldCollection
    {
        public SerializedField[] serializedFields;
    }
}
