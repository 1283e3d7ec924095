/// <summary>
/// Serializable holder for one object ID, written as the objectID XML attribute.
/// </summary>
[System.Serializable]
public class SpawnableObjectReference
{
    [System.Xml.Serialization.XmlAttribute("objectID")]
    public string objectID;
}
