/*
 * Owns one persistent, cloned Light2D for each registered weapon light source, and addresses each
 * by an integer handle. Handles are indices into a list that is only appended to, so they stay
 * valid for the life of the pool. Pulse entries, started by Play, jump to a peak intensity and
 * fade out quadratically over their duration. Mirrored entries, started by PlayMirrored, copy the
 * intensity and colour of their original light, which is disabled. A second list holds the handles
 * being animated, and each entry stores its own position in that list so it can be removed in
 * constant time. Update advances all active entries by the frame time.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering.Universal;

namespace EVTATOR
{
    /// <summary>
    /// Одна Light 2D на источник огня. Таблица стабильных handle не сдвигается при стрельбе.
    /// </summary>
    public sealed class WeaponVfxLightPool : MonoBehaviour
    {
        /// <summary>
        /// Entries are never removed, so each handle is simply the index returned by Register or
        /// RegisterMirrored.
        /// </summary>
        private readonly List<Entry> entries = new List<Entry>();
        /// <summary>
        /// Each handle in this list has its entry's ActiveIndex pointing back to the handle's
        /// position here. RemoveActive and Activate keep the two in step.
        /// </summary>
        private readonly List<int> activeEntries = new List<int>();

        /// <summary>
        /// Returns -1 for a null source or template, and TryGetEntry rejects that handle. The
        /// source is disabled while the clone is made so the copied component starts disabled and
        /// its OnEnable does not run during Instantiate. The source's original enabled state is
        /// restored afterwards.
        /// </summary>
        internal int Register(WeaponVfxLightPulse source, Light2D template)
        {
            if (source == null || template == null)
            {
                return -1;
            }

            bool sourceWasEnabled = source.enabled;
            source.enabled = false;
            Light2D light = CreatePersistentLight(template);
            source.enabled = sourceWasEnabled;

            entries.Add(new Entry(light));
            return entries.Count - 1;
        }

        internal int RegisterMirrored(Light2D source)
        {
            if (source == null)
            {
                return -1;
            }

            // The original light is disabled after cloning so the clone keeps it enabled. From
            // then on only the pooled copy renders, and it mirrors the original's values.
            Light2D light = CreatePersistentLight(source);
            source.enabled = false;
            entries.Add(new Entry(light, source));
            return entries.Count - 1;
        }

        internal void Play(
            int handle,
            Transform source,
            float peakIntensity,
            float duration)
        {
            if (!TryGetEntry(handle, out Entry entry) || source == null)
            {
                return;
            }

            entry.Source = source;
            entry.PeakIntensity = peakIntensity;
            // The minimum duration of 0.01 keeps the Elapsed/Duration division in Advance away
            // from zero. Calling Play again on an active entry restarts its fade from the peak.
            entry.Duration = Mathf.Max(0.01f, duration);
            entry.Elapsed = 0f;
            FollowSource(entry.Light.transform, source);
            entry.Light.intensity = peakIntensity;
            Activate(handle, entry);
        }

        internal void Stop(int handle)
        {
            if (!TryGetEntry(handle, out Entry entry))
            {
                return;
            }

            entry.Light.intensity = 0f;
            entry.Source = null;
            RemoveActive(entry);
        }

        internal void PlayMirrored(int handle)
        {
            if (!TryGetEntry(handle, out Entry entry)
                || entry.MirroredSource == null)
            {
                return;
            }

            // Mirrored entries have no duration. They stay active until their source Transform is
            // destroyed.
            entry.Source = entry.MirroredSource.transform;
            FollowSource(entry.Light.transform, entry.Source);
            MirrorSource(entry);
            Activate(handle, entry);
        }

        private void Update()
        {
            Advance(Time.deltaTime);
        }

        internal void Advance(float deltaTime)
        {
            // The loop runs backwards because RemoveActive moves the last handle into the removed
            // slot, and at that point the last handle has already been processed in this pass.
            for (int activeIndex = activeEntries.Count - 1;
                activeIndex >= 0;
                activeIndex--)
            {
                int handle = activeEntries[activeIndex];
                Entry entry = entries[handle];
                // Unity's null check also catches a source that has been destroyed. The light is
                // then darkened and the entry leaves the active list.
                if (entry.Source == null)
                {
                    entry.Light.intensity = 0f;
                    RemoveActive(entry);
                    continue;
                }

                FollowSource(entry.Light.transform, entry.Source);
                if (entry.MirroredSource != null)
                {
                    MirrorSource(entry);
                    continue;
                }

                // Negative deltas count as 0. For example, with peak 4, duration 0.2 and elapsed
                // 0.1, normalized is 0.5 and the intensity is 4 × 0.25 = 1.
                entry.Elapsed = Mathf.Min(
                    entry.Elapsed + Mathf.Max(0f, deltaTime),
                    entry.Duration);
                float normalized = 1f - entry.Elapsed / entry.Duration;
                entry.Light.intensity = entry.PeakIntensity * normalized * normalized;
                if (entry.Elapsed >= entry.Duration)
                {
                    entry.Source = null;
                    RemoveActive(entry);
                }
            }
        }

        private Light2D CreatePersistentLight(Light2D template)
        {
            // The clone is parented under the pool object with its local transform kept, and
            // FollowSource later moves it onto the source.
            GameObject clone = Object.Instantiate(
                template.gameObject,
                transform,
                false);
            clone.name = "Pooled " + template.gameObject.name;

            // Every Behaviour on the clone except Light2D is disabled, including any copied pulse
            // component, so only the light remains active.
            Behaviour[] behaviours = clone.GetComponents<Behaviour>();
            for (int i = 0; i < behaviours.Length; i++)
            {
                if (behaviours[i] is not Light2D)
                {
                    behaviours[i].enabled = false;
                }
            }

            // Particle, Audio и другие child-компоненты шаблона отключаются,
            // но сам GameObject с Light2D должен остаться активным.
            for (int childIndex = 0; childIndex < clone.transform.childCount; childIndex++)
            {
                clone.transform.GetChild(childIndex).gameObject.SetActive(false);
            }

            Light2D light = clone.GetComponent<Light2D>();
            // The light starts dark and only brightens when Play or PlayMirrored is called.
            light.intensity = 0f;
            light.enabled = true;
            return light;
        }

        private static void MirrorSource(Entry entry)
        {
            float intensity = entry.MirroredSource.intensity;
            // The intensity and colour are only written when they have changed.
            if (!Mathf.Approximately(entry.Light.intensity, intensity))
            {
                entry.Light.intensity = intensity;
            }

            Color color = entry.MirroredSource.color;
            if (entry.Light.color != color)
            {
                entry.Light.color = color;
            }
        }

        private bool TryGetEntry(int handle, out Entry entry)
        {
            if (handle >= 0 && handle < entries.Count)
            {
                entry = entries[handle];
                return entry.Light != null;
            }

            entry = null;
            return false;
        }

        /// <summary>
        /// Swap-remove. For example, with activeEntries [5, 2, 9], removing handle 5 (ActiveIndex
        /// 0) moves 9 into slot 0, leaving [9, 2], and sets entries[9].ActiveIndex to 0. If the
        /// removed slot was the last one, no other entry moves and no back-pointer needs updating.
        /// </summary>
        private void RemoveActive(Entry entry)
        {
            if (entry.ActiveIndex < 0)
            {
                return;
            }

            int removedIndex = entry.ActiveIndex;
            int lastIndex = activeEntries.Count - 1;
            int movedHandle = activeEntries[lastIndex];
            activeEntries[removedIndex] = movedHandle;
            activeEntries.RemoveAt(lastIndex);
            entry.ActiveIndex = -1;

            if (removedIndex < activeEntries.Count)
            {
                entries[movedHandle].ActiveIndex = removedIndex;
            }
        }

        private void Activate(int handle, Entry entry)
        {
            // Activating an entry that is already active is a no-op, so it is never listed twice.
            if (entry.ActiveIndex >= 0)
            {
                return;
            }

            entry.ActiveIndex = activeEntries.Count;
            activeEntries.Add(handle);
        }

        /// <summary>
        /// Copies the world position and rotation, then divides the source's world scale by the
        /// parent's scale on each axis. For example, a parent scale of 2 and a source scale of 1
        /// gives a local scale of 0.5.
        /// </summary>
        private static void FollowSource(Transform target, Transform source)
        {
            target.SetPositionAndRotation(source.position, source.rotation);
            Vector3 sourceScale = source.lossyScale;
            Vector3 parentScale = target.parent != null
                ? target.parent.lossyScale
                : Vector3.one;
            target.localScale = new Vector3(
                DivideScale(sourceScale.x, parentScale.x),
                DivideScale(sourceScale.y, parentScale.y),
                DivideScale(sourceScale.z, parentScale.z));
        }

        private static float DivideScale(float value, float parentValue)
        {
            // When the parent's scale on an axis is near zero, the source value is used unchanged
            // instead of dividing by almost zero.
            return Mathf.Abs(parentValue) > 0.0001f
                ? value / parentValue
                : value;
        }

        private sealed class Entry
        {
            public Entry(Light2D light)
            {
                Light = light;
            }

            public Entry(Light2D light, Light2D mirroredSource)
            {
                Light = light;
                MirroredSource = mirroredSource;
            }

            public Light2D Light { get; }
            public Light2D MirroredSource { get; }
            public Transform Source { get; set; }
            public float PeakIntensity { get; set; }
            public float Duration { get; set; }
            public float Elapsed { get; set; }
            /// <summary>
            /// -1 means the entry is not in activeEntries.
            /// </summary>
            public int ActiveIndex { get; set; } = -1;
        }
    }
}
