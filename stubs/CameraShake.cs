// Stand-in for ThinksquirrelSoftware.Utilities.CameraShake (Thinksquirrel's camera shake for Unity):
// shakes the transforms of its cameras for the following frames, then puts them back.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace ThinksquirrelSoftware.Utilities
{
    public class CameraShake : MonoBehaviour
    {
        public static CameraShake instance;
        public List<Camera> cameras = new List<Camera>();

        // Seconds one shake (one full swing) takes at speed 1.
        const float ShakePeriod = 0.1f;

        void Awake() { instance = this; }

        // numberOfShakes swings; each moves by shakeAmount * distance and turns by rotationAmount (degrees),
        // scaled down by decay (0..1) after every swing. Cameras default to Camera.main when the list is empty.
        // uiShakeModifier (shaking of the IMGUI matrix) has no effect here.
        public static void Shake(int numberOfShakes, Vector3 shakeAmount, Vector3 rotationAmount, float distance, float speed, float decay, float uiShakeModifier, bool multiplyByTimeScale)
        {
            if (instance == null || numberOfShakes <= 0 || speed <= 0f) return;
            List<Transform> targets = new List<Transform>();
            foreach (Camera c in instance.cameras) if (c != null) targets.Add(c.transform);
            if (targets.Count == 0 && Camera.main != null) targets.Add(Camera.main.transform);
            instance.StartCoroutine(instance.DoShake(targets, numberOfShakes, shakeAmount * distance, rotationAmount, speed, decay, multiplyByTimeScale));
        }

        IEnumerator DoShake(List<Transform> targets, int shakes, Vector3 move, Vector3 turn, float speed, float decay, bool scaled)
        {
            Vector3 lastPos = Vector3.zero;
            Quaternion lastRot = Quaternion.identity;
            float phase = 0f;
            while (true)
            {
                phase += (scaled ? Time.deltaTime : Time.unscaledDeltaTime) * speed / ShakePeriod;
                bool done = phase >= shakes;
                float s = done ? 0f : Mathf.Sin(phase * 2f * Mathf.PI) * Mathf.Pow(1f - Mathf.Clamp01(decay), Mathf.Floor(phase));
                Vector3 pos = move * s;
                Quaternion rot = Quaternion.Euler(turn * s);
                // Take back last frame's offset and apply this frame's, so other shakes add up.
                foreach (Transform t in targets)
                {
                    if (t == null) continue;
                    t.localPosition += pos - lastPos;
                    t.localRotation = t.localRotation * Quaternion.Inverse(lastRot) * rot;
                }
                lastPos = pos;
                lastRot = rot;
                if (done) yield break;
                yield return null;
            }
        }
    }
}
