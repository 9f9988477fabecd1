/*
 * Coroutine-driven defeat sequence: it finds a hand object and a camera in the active scene,
 * freezes gameplay time and audio, and resizes the hand relative to the player's base. It then
 * drives the hand down onto the base while flying the camera to a framing pose. After contact it
 * plays an impact sound, shakes the camera with decaying Perlin noise and waits a short real-time
 * delay. Every pose, the hand's scale and the camera framing are derived from combined renderer
 * bounds, so the hand is temporarily moved into each pose to measure it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace TorvoRa.NewGame
{
    [DisallowMultipleComponent]
    public sealed class DefeatHandCutscene : MonoBehaviour
    {
        /// <summary>
        /// Durations are in seconds of real time, since Play animates with unscaled time while
        /// Time.timeScale is zero; the 1.15-second camera move finishes well inside the 3-second
        /// strike.
        /// </summary>
        private const float CameraMoveDuration = 1.15f;
        private const float StrikeDuration = 3f;
        private const float ImpactShakeDuration = 0.72f;
        private const float ResultDelay = 0.35f;
        /// <summary>
        /// Degrees of extra tilt about the hand's own X axis at the moment of impact.
        /// </summary>
        private const float HandRotationX = 60f;
        /// <summary>
        /// Peak shake amplitudes in world units and degrees: on the first shake frame, jitter spans
        /// about ±0.65 units and ±1.35 degrees per axis, then fades linearly to zero.
        /// </summary>
        private const float CameraShakePosition = 0.65f;
        private const float CameraShakeRotation = 1.35f;

        // The imported hand uses artist/world-space dimensions; target its visible span, not raw scale.
        private const float DesiredHandToBaseRatio = 1.55f;
        /// <summary>
        /// Clamp range for the hand's target largest dimension, so a tiny or huge base still yields
        /// a hand between 18 and 42 units across.
        /// </summary>
        private const float MinHandWorldSpan = 18f;
        private const float MaxHandWorldSpan = 42f;
        /// <summary>
        /// Bounds on the multiplier applied to the hand's original local scale, limiting one
        /// normalization to between 0.5% and 8 times.
        /// </summary>
        private const float MinScaleCorrection = 0.005f;
        private const float MaxScaleCorrection = 8f;
        /// <summary>
        /// Extra distance factor over the exact fit, leaving about 22% slack around the framed
        /// sequence.
        /// </summary>
        private const float CameraFrameMargin = 1.22f;

        private Transform _hand;
        private Camera _camera;
        private StrategyCameraController _cameraController;
        /// <summary>
        /// Camera pose at the end of the strike; the impact shake offsets from it each frame, and
        /// the camera is snapped back to it afterwards.
        /// </summary>
        private Vector3 _cameraBasePosition;
        private Quaternion _cameraBaseRotation;

        /// <summary>
        /// Must run as a coroutine. When the hand or camera cannot be found, it ends right after
        /// gameplay has been paused; otherwise it takes about 3 + 0.72 + 0.35 seconds of real time.
        /// </summary>
        public IEnumerator Play(CoreStructure playerBase)
        {
            // Bind scene objects by stable names instead of serialized references.
            _hand = FindSceneTransform("RUK", "РУКА", "Hand");
            _camera = Camera.main;
            // Camera.main is null when no camera is tagged MainCamera, so the code falls back to
            // the first camera in the scene hierarchy, inactive ones included.
            if (_camera == null)
                _camera = FindSceneCamera();

            // Stop gameplay camera input before taking control of the camera transform.
            if (_camera != null)
            {
                _cameraController = _camera.GetComponent<StrategyCameraController>();
                if (_cameraController != null)
                    _cameraController.enabled = false;
            }

            // Either source may be null, so every audio call below is null-conditional.
            GameAudioService audio = GameContext.Audio != null ? GameContext.Audio : GameAudioService.Active;
            audio?.StopBattleAmbience();
            audio?.SetGameplayPaused(true);
            // With the time scale at zero, every delta and wait below uses unscaled time. Freezing
            // happens before the missing-object check, so a skipped cutscene still leaves time
            // frozen.
            Time.timeScale = 0f;

            // Do not block the destruction forever if the hand object or camera is missing.
            if (_hand == null || _camera == null)
            {
                Debug.LogWarning("[TorvoRa] Defeat hand cutscene skipped: scene object RUK or Main Camera was not found.", this);
                yield break;
            }

            // The hand is activated only if it is inactive, so it is visible during the sequence.
            if (!_hand.gameObject.activeSelf)
                _hand.gameObject.SetActive(true);

            // Without a base, a 12 by 4 by 12 box at the world origin is used as its bounds.
            Bounds baseBounds = playerBase != null
                ? CalculateBounds(playerBase.gameObject, playerBase.transform.position)
                : new Bounds(Vector3.zero, new Vector3(12f, 4f, 12f));

            // The starting position anchors both poses and the starting rotation is the pre-tilt
            // orientation. The starting scale is what NormalizeHandScale multiplies.
            Vector3 originalHandPosition = _hand.position;
            Quaternion originalHandLocalRotation = _hand.localRotation;
            Vector3 originalHandLocalScale = _hand.localScale;

            // Scale the actual hand sub-tree, including all child renderers/colliders.
            NormalizeHandScale(baseBounds, originalHandLocalScale);

            // First calculate the resting impact pose using the normalized world bounds.
            Vector3 baseTopCenter = new Vector3(
                baseBounds.center.x,
                Mathf.Max(baseBounds.max.y, 0.5f),
                baseBounds.center.z);
            // Right-multiplying applies the 60-degree tilt about the hand's local X axis, relative
            // to its original orientation.
            Quaternion impactHandRotation = originalHandLocalRotation * Quaternion.Euler(HandRotationX, 0f, 0f);

            // Renderer bounds follow the transform, so the hand is placed in the impact rotation
            // at its original position only to measure it. The next lines shift it so its bounds
            // are centred over the base top and its lowest point rests on it; for example, bounds
            // min y 10 over a base top at 3 moves the hand down 7.
            _hand.position = originalHandPosition;
            _hand.localRotation = impactHandRotation;
            Bounds impactHandBounds = CalculateBounds(_hand.gameObject, originalHandPosition);
            Vector3 impactHandPosition = originalHandPosition;
            impactHandPosition.x += baseTopCenter.x - impactHandBounds.center.x;
            impactHandPosition.z += baseTopCenter.z - impactHandBounds.center.z;
            impactHandPosition.y += baseTopCenter.y - impactHandBounds.min.y;

            // Start high enough that the actual scaled hand geometry enters the frame.
            float estimatedRise = Mathf.Clamp(
                Mathf.Max(
                    impactHandBounds.size.y * 0.72f,
                    Mathf.Max(baseBounds.size.x, baseBounds.size.z) * 0.82f),
                13f,
                38f);
            // The rise is the larger of 72% of the tilted hand's height and 82% of the base's
            // wider side, clamped to 13–38. Example: a 20-unit-tall hand over a 12-wide base gives
            // max(14.4, 9.84) = 14.4 units above the impact pose.
            Vector3 startHandPosition = impactHandPosition + Vector3.up * estimatedRise;

            // The hand is posed at each end of its path in turn and measured, so the framed volume
            // covers the base, the starting hand and the impact hand.
            _hand.position = startHandPosition;
            _hand.localRotation = originalHandLocalRotation;
            Bounds startHandBounds = CalculateBounds(_hand.gameObject, startHandPosition);

            // Impact bounds are measured again at the final position, since the earlier
            // measurement was taken before the offset was applied.
            _hand.position = impactHandPosition;
            _hand.localRotation = impactHandRotation;
            impactHandBounds = CalculateBounds(_hand.gameObject, impactHandPosition);

            Bounds sequenceBounds = baseBounds;
            sequenceBounds.Encapsulate(startHandBounds);
            sequenceBounds.Encapsulate(impactHandBounds);

            // Leave the hand at its starting pose for the first animated frame.
            _hand.position = startHandPosition;
            _hand.localRotation = originalHandLocalRotation;

            Vector3 currentCameraPosition = _camera.transform.position;
            Quaternion currentCameraRotation = _camera.transform.rotation;
            CalculateCinematicCameraPose(
                sequenceBounds,
                baseBounds,
                currentCameraPosition,
                out Vector3 targetCameraPosition,
                out Quaternion targetCameraRotation);

            // The far clip covers the distance to the sequence centre plus the full bounds
            // diagonal and 20 units of slack; it is only raised, never lowered.
            float requiredFarClip = Vector3.Distance(targetCameraPosition, sequenceBounds.center)
                + sequenceBounds.extents.magnitude * 2f + 20f;
            if (_camera.farClipPlane < requiredFarClip)
                _camera.farClipPlane = requiredFarClip;

            float elapsed = 0f;
            // Each frame advances by unscaled delta, and the last iteration clamps progress to 1,
            // so the hand reaches its end pose before the loop exits.
            while (elapsed < StrikeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float handProgress = Mathf.Clamp01(elapsed / StrikeDuration);

                // Slow start, then decisive acceleration into the base.
                float move = handProgress * handProgress * handProgress;
                // Cubic ease-in: halfway through the 3 seconds the hand has covered only 12.5% of
                // the drop, while its tilt, eased by smoothstep, is already half done.
                _hand.position = Vector3.LerpUnclamped(startHandPosition, impactHandPosition, move);
                _hand.localRotation = Quaternion.SlerpUnclamped(
                    originalHandLocalRotation, impactHandRotation, SmoothStep01(handProgress));

                // Move before contact, not during the impact shake; otherwise the camera chases the hand.
                float cameraT = Mathf.Clamp01(elapsed / CameraMoveDuration);
                // The camera reaches its target pose after 1.15 seconds and stays there for the
                // rest of the strike.
                cameraT = SmoothStep01(cameraT);
                _camera.transform.position = Vector3.Lerp(currentCameraPosition, targetCameraPosition, cameraT);
                _camera.transform.rotation = Quaternion.Slerp(currentCameraRotation, targetCameraRotation, cameraT);

                yield return null;
            }

            // Pin the exact impact pose before the shake begins.
            _hand.position = impactHandPosition;
            _hand.localRotation = impactHandRotation;

            // The clip is null when no audio service or library is available.
            AudioClip impactClip = audio != null && audio.Library != null ? audio.Library.SiegeImpact : null;
            audio?.PlayUi(impactClip, 1f);

            // Since the strike outlasts the camera move, this is the target pose computed above.
            _cameraBasePosition = _camera.transform.position;
            _cameraBaseRotation = _camera.transform.rotation;

            elapsed = 0f;
            while (elapsed < ImpactShakeDuration)
            {
                elapsed += Time.unscaledDeltaTime;
                float progress = Mathf.Clamp01(elapsed / ImpactShakeDuration);
                // Decay falls linearly from 1 to 0 over the shake, scaling both jitters down.
                float decay = 1f - progress;
                // Multiplying by 36 makes the sampled noise change quickly from frame to frame.
                // Each axis uses a different fixed second coordinate, so the axes move
                // independently.
                float noiseTime = Time.unscaledTime * 36f;

                // Perlin noise lies roughly in 0..1, and subtracting 0.5 centres it, so each
                // offset swings both ways around the base pose.
                Vector3 jitter = new Vector3(
                    Mathf.PerlinNoise(noiseTime, 0.13f) - 0.5f,
                    Mathf.PerlinNoise(0.37f, noiseTime) - 0.5f,
                    Mathf.PerlinNoise(noiseTime, 0.79f) - 0.5f)
                    * (CameraShakePosition * 2f * decay);

                Vector3 angularJitter = new Vector3(
                    Mathf.PerlinNoise(noiseTime, 1.17f) - 0.5f,
                    Mathf.PerlinNoise(1.73f, noiseTime) - 0.5f,
                    Mathf.PerlinNoise(noiseTime, 2.31f) - 0.5f)
                    * (CameraShakeRotation * 2f * decay);

                _camera.transform.position = _cameraBasePosition + jitter;
                _camera.transform.rotation = _cameraBaseRotation * Quaternion.Euler(angularJitter);

                yield return null;
            }

            // Restore the unshaken pose so no residual offset remains.
            _camera.transform.SetPositionAndRotation(_cameraBasePosition, _cameraBaseRotation);

            // Leave the final contact frame visible before the lose popup appears.
            yield return new WaitForSecondsRealtime(ResultDelay);
        }

        /// <summary>
        /// Scales the hand so its largest world-space dimension reaches 1.55 times the base's wider
        /// horizontal side, within 18–42 units. Example: a 12-wide base asks for 18.6, so a hand
        /// measuring 300 across gets a correction of 0.062. With no enabled renderers, the 4-unit
        /// fallback box is measured instead, so the scale still changes.
        /// </summary>
        private void NormalizeHandScale(Bounds targetBounds, Vector3 originalLocalScale)
        {
            Bounds handBounds = CalculateBounds(_hand.gameObject, _hand.position);
            float visibleSpan = Mathf.Max(handBounds.size.x, handBounds.size.y, handBounds.size.z);
            float desiredSpan = Mathf.Clamp(
                Mathf.Max(targetBounds.size.x, targetBounds.size.z) * DesiredHandToBaseRatio,
                MinHandWorldSpan,
                MaxHandWorldSpan);

            // Avoids dividing by a zero or broken span, for instance when only degenerate renderers
            // are found.
            if (visibleSpan <= 0.001f || float.IsNaN(visibleSpan) || float.IsInfinity(visibleSpan))
                return;

            // An early return above leaves the scale untouched; otherwise the clamped ratio
            // multiplies the original scale passed in.
            float correction = Mathf.Clamp(desiredSpan / visibleSpan, MinScaleCorrection, MaxScaleCorrection);
            _hand.localScale = originalLocalScale * correction;

            // Measured again only for the log, to report the resulting span.
            Bounds scaledBounds = CalculateBounds(_hand.gameObject, _hand.position);
            Debug.Log("[TorvoRa] Defeat hand scale normalized: visible span "
                + visibleSpan.ToString("0.##") + " -> "
                + Mathf.Max(scaledBounds.size.x, scaledBounds.size.y, scaledBounds.size.z).ToString("0.##")
                + "; RUK local scale " + _hand.localScale + ".", _hand);
        }

        /// <summary>
        /// Places the camera on the horizontal side of the base it is already on, raised above it.
        /// The distance is the one at which a sphere around the sequence bounds fits the narrower
        /// field of view.
        /// </summary>
        private void CalculateCinematicCameraPose(
            Bounds sequenceBounds,
            Bounds targetBounds,
            Vector3 currentCameraPosition,
            out Vector3 position,
            out Quaternion rotation)
        {
            // Flatten the offset to the horizontal plane. A camera within 0.1 units horizontally
            // of the base centre has no usable direction, so a fixed diagonal is used instead.
            Vector3 horizontalSide = currentCameraPosition - targetBounds.center;
            horizontalSide.y = 0f;
            if (horizontalSide.sqrMagnitude < 0.01f)
                horizontalSide = new Vector3(-0.75f, 0f, -0.65f);
            horizontalSide.Normalize();

            // Adding 0.68 up to a horizontal unit vector tilts the view about 34 degrees above
            // horizontal.
            Vector3 viewDirection = (horizontalSide + Vector3.up * 0.68f).normalized;
            Vector3 center = sequenceBounds.center;

            // Half the vertical field of view in radians, with the FOV clamped to 20–100 degrees.
            float halfVertical = Mathf.Deg2Rad
                * Mathf.Clamp(_camera.fieldOfView, 20f, 100f) * 0.5f;
            // The horizontal half-angle follows from the vertical one and the aspect ratio, taken
            // as at least 0.5; the smaller of the two limits the framing.
            float halfHorizontal = Mathf.Atan(Mathf.Tan(halfVertical)
                * Mathf.Max(0.5f, _camera.aspect));
            float halfFrame = Mathf.Max(0.12f, Mathf.Min(halfVertical, halfHorizontal));

            // Fitting a sphere of radius r into half-angle a needs distance r / sin(a). Example:
            // FOV 60 at 16:9 gives a 30-degree limit, so radius 20 yields 20 / 0.5 × 1.22 = 48.8,
            // inside the 24–150 clamp.
            float distance = Mathf.Max(5f, sequenceBounds.extents.magnitude)
                / Mathf.Sin(halfFrame) * CameraFrameMargin;
            distance = Mathf.Clamp(distance, 24f, 150f);
            position = center + viewDirection * distance;
            // Distance is at least 24, so the look vector is never zero.
            rotation = Quaternion.LookRotation(center - position, Vector3.up);
        }

        /// <summary>
        /// Smoothstep 3v² − 2v³ on a clamped input: 0, 0.5 and 1 map to themselves, with zero slope
        /// at both ends.
        /// </summary>
        private static float SmoothStep01(float value)
        {
            value = Mathf.Clamp01(value);
            return value * value * (3f - 2f * value);
        }

        /// <summary>
        /// Combines the world-space renderer bounds of the object and all its descendants, inactive
        /// ones included, skipping disabled or non-finite renderers. If none qualify, it returns a
        /// 4-unit cube at fallbackPosition.
        /// </summary>
        private static Bounds CalculateBounds(GameObject root, Vector3 fallbackPosition)
        {
            Renderer[] renderers = root != null
                ? root.GetComponentsInChildren<Renderer>(true)
                : null;

            if (renderers == null || renderers.Length == 0)
                return new Bounds(fallbackPosition, Vector3.one * 4f);

            bool initialized = false;
            Bounds combined = default;

            for (int i = 0; i < renderers.Length; i++)
            {
                Renderer renderer = renderers[i];
                if (renderer == null || !renderer.enabled)
                    continue;

                Bounds rendererBounds = renderer.bounds;
                if (!IsFinite(rendererBounds))
                    continue;

                // Seeding from the first valid bounds avoids starting from default Bounds, which
                // would pull the origin into the result.
                if (!initialized)
                {
                    combined = rendererBounds;
                    initialized = true;
                }
                else
                {
                    combined.Encapsulate(rendererBounds);
                }
            }

            return initialized ? combined : new Bounds(fallbackPosition, Vector3.one * 4f);
        }

        private static bool IsFinite(Bounds bounds) => IsFinite(bounds.center) && IsFinite(bounds.size);

        private static bool IsFinite(Vector3 value)
        {
            return !float.IsNaN(value.x) && !float.IsInfinity(value.x)
                && !float.IsNaN(value.y) && !float.IsInfinity(value.y)
                && !float.IsNaN(value.z) && !float.IsInfinity(value.z);
        }

        /// <summary>
        /// Searches only the active scene's root hierarchies, in root order; returns null when
        /// nothing matches.
        /// </summary>
        private static Transform FindSceneTransform(params string[] acceptedNames)
        {
            Scene scene = SceneManager.GetActiveScene();
            GameObject[] roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                Transform result = FindRecursive(roots[i].transform, acceptedNames);
                if (result != null)
                    return result;
            }

            return null;
        }

        private static Transform FindRecursive(Transform current, string[] acceptedNames)
        {
            for (int i = 0; i < acceptedNames.Length; i++)
            {
                // A node is checked before its children, giving pre-order depth-first results.
                if (string.Equals(current.name, acceptedNames[i], System.StringComparison.OrdinalIgnoreCase))
                    return current;
            }

            for (int i = 0; i < current.childCount; i++)
            {
                Transform result = FindRecursive(current.GetChild(i), acceptedNames);
                if (result != null)
                    return result;
            }

            return null;
        }

        /// <summary>
        /// Returns the first camera found under any root of the active scene, including inactive
        /// objects, or null.
        /// </summary>
        private static Camera FindSceneCamera()
        {
            Scene scene = SceneManager.GetActiveScene();
            GameObject[] roots = scene.GetRootGameObjects();
            for (int i = 0; i < roots.Length; i++)
            {
                Camera result = roots[i].GetComponentInChildren<Camera>(true);
                if (result != null)
                    return result;
            }

            return null;
        }
    }
}
