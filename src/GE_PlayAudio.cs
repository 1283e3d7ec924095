/*
 * Plays a clip from the asset library through an AudioSource on a linked object, which defaults to
 * the main camera. If the object has no AudioSource, one is added. A looping clip is assigned to
 * the source and played. A one-shot goes through the music generator when one exists, otherwise
 * through AudioSource.PlayOneShot. Execute ends without yielding a frame.
 */
using System.Collections;
using UnityEngine;

[System.Serializable]
public class GE_PlayAudio : GameEventBase
{
    [System.Xml.Serialization.XmlAttribute("loop")]
    public bool loop = false;

    /// <summary>
    /// Defaults to the main camera, so sounds play at the listener unless another object is linked.
    /// </summary>
    public GameObjectLink sourceObject = new GameObjectLink(GameObjectType.MainCamera, string.Empty);

    [System.Xml.Serialization.XmlAttribute("audioReferenceName")]
    public string audioReferenceName = string.Empty;

    [System.Xml.Serialization.XmlAttribute("volume")]
    public float volume = 1.0f;

    [System.Xml.Serialization.XmlAttribute("max_distance")]
    public float maxDistance = 1000f;

    /// <summary>
    /// Written to the source's minDistance; together with maxDistance it shapes 3D attenuation.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("min_distance")]
    public float minDistance = 500f;

    /// <summary>
    /// Written to dopplerLevel; the editor clamps it to 0–1.
    /// </summary>
    [System.Xml.Serialization.XmlAttribute("doppler_scale")]
    public float dopplerScale = 0.0f;


    public GE_PlayAudio()
    {
    }

    public override IEnumerator Execute(SpawnObjectScriptBase scriptable, int contextID)
    {
        GameObject sourceObj = scriptable.gameObject;
        // The clip is looked up by name on every play; an unknown name logs an error and plays
        // nothing.
        AudioClip clip = GameState.Instance().mAssetLibrary.FindAudioClip(audioReferenceName);
        if (clip)
        {
            GameObject relativeTo = FindObjectFromLink(sourceObject, sourceObj, contextID);
            if (relativeTo)
            {
                AudioSource source = relativeTo.GetComponent<AudioSource>();

                if (!source)
                {
                    // The added component stays on the object and is reused by later plays on the
                    // same object.
                    source = relativeTo.AddComponent<AudioSource>();
                }

                // These settings are rewritten on every play and apply to anything else that
                // shares this source.
                source.minDistance = minDistance;
                source.maxDistance = maxDistance;
                source.dopplerLevel = dopplerScale;
                if (loop)
                {
                    // Assigning the clip replaces whatever the source was playing, and Play starts
                    // it from the beginning.
                    source.clip = clip;
                    source.volume = volume;
                    source.Play();
                }
                else
                {
                    // The one-shot path leaves the source's clip untouched, so effects can overlap
                    // a clip already playing there.
                    MusicGenerator m = GameState.Instance().mMusicGenerator;
                    if (m)
                    {
                        m.PlayOneShotFX(clip, source, volume);
                    }
                    else
                    {
                        source.PlayOneShot(clip, volume);
                    }
                }
            }
            else
            {
                Debug.Log("GE_PlayAudio couldn't find source object: " + sourceObject.type);
            }
        }
        else
        {
            Debug.LogError("Couldn't find audio clip: " + audioReferenceName);
        }
        yield break;
    }

    public override void OnGUI()
    {
        base.OnGUI();
        GameEventEditor.DrawHeaderTitle("Audio Parameters");
        GameEventEditor.DoGUIAudioReference("Clip:", ref audioReferenceName);
        GameEventEditor.DoGUIGameObjectLink("Source Object: ", ref sourceObject);
        GameEventEditor.DoGUIBool("Loop:", ref loop);
        GameEventEditor.DoGUIFloat("Volume:", ref volume, this);
        GameEventEditor.DoGUIFloat("Min Distance:", ref minDistance, this);
        GameEventEditor.DoGUIFloat("Max Distance:", ref maxDistance, this);
        GameEventEditor.DoGUIFloat("Doppler Level (0-1)", ref dopplerScale, this);
        // Clamped each time the inspector draws, so a stored out-of-range value is corrected once
        // it is shown.
        dopplerScale = Mathf.Clamp01(dopplerScale);
    }
}
