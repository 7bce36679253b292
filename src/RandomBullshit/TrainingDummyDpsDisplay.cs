/*
 * Tracks recent damage on one dummy and shows it as a floating number above it. RecordDamage,
 * called from the damage patches, adds a time-stamped sample to a running total. Update drops
 * samples older than 5 seconds and clears everything after 3 idle seconds. About every 0.1 seconds
 * it writes the rate to a TextMesh, which stays visible only within 5 seconds of the last hit.
 * LateUpdate copies the main camera's rotation onto the label so it reads toward the viewer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RandomBullshit
{
    internal sealed class TrainingDummyDpsDisplay : MonoBehaviour
    {
        private const float DpsWindowSeconds = 5f;
        private const float IdleResetSeconds = 3f;
        private const float DisplayTimeoutSeconds = 5f;
        private const float RefreshIntervalSeconds = 0.1f;
        private const float MinimumAverageSeconds = 1f;

        /// <summary>
        /// _totalDamage always equals the sum of Amount over this queue: adding a sample adds to
        /// it, expiry subtracts from it, and resets clear both.
        /// </summary>
        private readonly Queue<DamageSample> _samples = new Queue<DamageSample>();
        private TextMesh _label;
        private float _totalDamage;
        /// <summary>
        /// Negative infinity means no damage since the last reset. In that state GetDps returns 0,
        /// and the idle test in RecordDamage always passes, because now minus negative infinity is
        /// infinite.
        /// </summary>
        private float _lastDamageAt = float.NegativeInfinity;
        /// <summary>
        /// Start of the current burst of hits; GetDps uses it to choose the averaging period.
        /// </summary>
        private float _windowStartedAt;
        private float _lastActivityAt;
        private float _nextRefreshAt;

        private void Awake()
        {
            // Set to the creation time, so the label shows "0" for the first 5 seconds even before
            // any hit.
            _lastActivityAt = Time.time;

            // Unity reports "Arial.ttf" as unavailable on some runtime versions, by null or, on
            // current ones, by throwing, while "LegacyRuntime.ttf" is the built-in font Unity
            // itself recommends for this path.
            Font font = null;
            try
            {
                font = Resources.GetBuiltinResource<Font>("Arial.ttf");
            }
            catch (System.ArgumentException)
            {
            }

            if (font == null)
            {
                font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
            }

            if (font == null)
            {
                RandomBullshitPlugin.LogError("Could not create the T.W.I.G. DPS label because Unity's built-in font could not be loaded.");
                return;
            }

            // The label is a child object raised 3 units above the dummy. If no font loaded, the
            // method returned earlier, so _label stays null and Update and LateUpdate skip all
            // label work.
            GameObject labelObject = new GameObject("RandomBullshit.TwigDps");
            labelObject.transform.SetParent(transform, false);
            labelObject.transform.localPosition = Vector3.up * 3f;

            _label = labelObject.AddComponent<TextMesh>();
            _label.font = font;
            _label.fontSize = 64;
            _label.characterSize = 0.06f;
            _label.anchor = TextAnchor.MiddleCenter;
            _label.alignment = TextAlignment.Center;
            _label.color = new Color(1f, 0.92f, 0.68f);
            _label.text = "0";

            RandomBullshitPlugin.LogInfo("Attached DPS label to a training dummy.");
        }

        private void LateUpdate()
        {
            if (_label == null)
            {
                return;
            }

            Camera camera = Camera.main;
            if (camera != null)
            {
                _label.transform.rotation = camera.transform.rotation;
            }
        }

        private void Update()
        {
            float now = Time.time;

            // The infinity check stops this reset from repeating every frame once the dummy is
            // idle. It also moves the burst start to now.
            if (now - _lastDamageAt >= IdleResetSeconds && !float.IsNegativeInfinity(_lastDamageAt))
            {
                _samples.Clear();
                _totalDamage = 0f;
                _lastDamageAt = float.NegativeInfinity;
                _windowStartedAt = now;
            }

            // Expired samples are subtracted from the total. GetDps caps its divisor at the same 5
            // seconds, so the total and the divisor cover the same span.
            while (_samples.Count > 0 && now - _samples.Peek().Time > DpsWindowSeconds)
            {
                _totalDamage -= _samples.Dequeue().Amount;
            }

            if (_label != null && now >= _nextRefreshAt)
            {
                float dps = GetDps(now);
                // Visibility depends on the time since the last hit, not on the rate, so the label
                // hides 5 seconds after the last recorded damage.
                bool recentlyDamaged = now - _lastActivityAt < DisplayTimeoutSeconds;
                _label.text = $"{dps:F0}";
                _label.gameObject.SetActive(recentlyDamaged);
                _nextRefreshAt = now + RefreshIntervalSeconds;
            }
        }

        internal void RecordDamage(float amount)
        {
            float now = Time.time;
            // A hit 3 or more seconds after the previous one starts a new burst and discards the
            // old samples, so the idle gap does not dilute the rate.
            if (now - _lastDamageAt >= IdleResetSeconds)
            {
                _samples.Clear();
                _totalDamage = 0f;
                _windowStartedAt = now;
            }

            _samples.Enqueue(new DamageSample(now, amount));
            _totalDamage += amount;
            _lastDamageAt = now;
            _lastActivityAt = now;
        }

        private float GetDps(float now)
        {
            if (_lastDamageAt == float.NegativeInfinity)
            {
                return 0f;
            }

            float activeDuration = now - _windowStartedAt;
            // The divisor is the burst age clamped to between 1 and 5 seconds. A single 100-damage
            // hit reads 100 during its first second, and 600 damage over 2 s reads 300.
            float averageDuration = Mathf.Min(DpsWindowSeconds, Mathf.Max(MinimumAverageSeconds, activeDuration));

            return _totalDamage / averageDuration;
        }

        private readonly struct DamageSample
        {
            internal DamageSample(float time, float amount)
            {
                Time = time;
                Amount = amount;
            }

            internal float Time { get; }
            internal float Amount { get; }
        }
    }
}
