/*
 * Orbit camera for a strategy view that circles a pivot on a flat ground plane. Each Update turns
 * keyboard, mouse and touch input into changes of the pivot, yaw and distance. ClampState then
 * limits them, and CalculateDesiredPose derives a target position and rotation. LateUpdate eases
 * the transform toward that target. Awake seeds the pivot from where the camera already looks and
 * snaps to it. Unscaled time is used throughout, so the camera still moves while time is paused.
 */
using UnityEngine;

namespace TorvoRa.NewGame
{
    [DisallowMultipleComponent]
    public sealed class StrategyCameraController : MonoBehaviour
    {
        public Vector3 PivotPosition => _pivotPosition;
        public float Distance => _distance;

        [Header("Map Bounds")]
        [SerializeField] private StrategyCameraBounds mapBounds;
        [SerializeField] private Vector2 fallbackXLimits = new(-30f, 30f);
        [SerializeField] private Vector2 fallbackZLimits = new(-22f, 22f);
        /// <summary>
        /// The pivot's Y is forced to this height after every change.
        /// </summary>
        [SerializeField] private float groundHeight;

        [Header("Keyboard — WASD + Q/E")]
        [SerializeField, Min(0.1f)] private float keyboardMoveSpeed = 14f;
        [SerializeField, Min(1f)] private float keyboardRotateSpeed = 75f;
        [SerializeField] private KeyCode rotateLeftKey = KeyCode.Q;
        [SerializeField] private KeyCode rotateRightKey = KeyCode.E;

        [Header("Mouse")]
        [SerializeField] private bool allowRightMousePan = true;
        [SerializeField] private bool allowMiddleMousePan = true;
        [SerializeField] private bool allowLeftMouseRotate;
        [SerializeField, Min(0.01f)] private float leftMouseRotateDegreesPerPixel = 0.28f;
        [SerializeField, Min(0f)] private float leftMouseRotateDragThresholdPixels = 4f;
        [SerializeField, Min(0.0001f)] private float mousePanWorldPerPixel = 0.025f;
        [SerializeField, Min(0.01f)] private float wheelZoomSpeed = 2.5f;

        [Header("Touch")]
        [SerializeField, Min(0.0001f)] private float touchPanWorldPerPixel = 0.025f;
        [SerializeField, Min(0.0001f)] private float pinchZoomSpeed = 0.025f;
        [SerializeField, Min(0.001f)] private float twistRotateSpeed = 1f;

        [Header("View")]
        [SerializeField, Range(20f, 80f)] private float pitchDegrees = 52f;
        [SerializeField] private Vector2 pitchLimits = new(35f, 70f);
        [SerializeField, Min(1f)] private float startDistance = 24f;
        [SerializeField] private Vector2 distanceLimits = new(9f, 36f);
        [SerializeField, Min(0f)] private float lookHeight = 0.5f;
        [SerializeField, Min(0.1f)] private float positionSmoothing = 14f;
        [SerializeField, Min(0.1f)] private float rotationSmoothing = 16f;
        [SerializeField] private bool initializeFromCurrentCamera = true;

        private Vector3 _pivotPosition;
        private float _yawDegrees;
        private float _distance;
        private Vector3 _desiredCameraPosition;
        private Quaternion _desiredCameraRotation;
        /// <summary>
        /// Holds -1 when no finger owns a pan, for example when the touch began over UI.
        /// </summary>
        private int _singleTouchFingerId = -1;
        private Vector3 _lastMousePosition;
        private Vector3 _leftMouseStartPosition;
        private Vector3 _lastLeftMousePosition;
        private bool _mousePanning;
        /// <summary>
        /// A press on the world becomes a rotation only after it moves past the drag threshold, so
        /// a plain click does not turn the camera.
        /// </summary>
        private bool _leftMouseRotateCandidate;
        private bool _leftMouseRotating;

        /// <summary>
        /// Snapping here means the first frame shows the computed pose instead of gliding from
        /// where the camera was placed in the scene.
        /// </summary>
        private void Awake()
        {
            InitializePose();
            ApplyImmediatePose();
        }

        /// <summary>
        /// All input handlers update the state first, then ClampState applies the limits once, and
        /// only then is the target pose built for LateUpdate.
        /// </summary>
        private void Update()
        {
            var deltaTime = Time.unscaledDeltaTime;
            HandleKeyboard(deltaTime);
            HandleMouse();
            HandleTouch();
            ClampState();
            CalculateDesiredPose();
        }

        private void LateUpdate()
        {
            // The blend is 1 − e^(−k·dt), which makes the easing independent of frame rate. With
            // smoothing 14 at 60 fps, each frame closes about 21 percent of the remaining gap, and
            // a longer frame closes proportionally more.
            var positionBlend = 1f - Mathf.Exp(-positionSmoothing * Time.unscaledDeltaTime);
            var rotationBlend = 1f - Mathf.Exp(-rotationSmoothing * Time.unscaledDeltaTime);
            transform.position = Vector3.Lerp(transform.position, _desiredCameraPosition, positionBlend);
            transform.rotation = Quaternion.Slerp(transform.rotation, _desiredCameraRotation, rotationBlend);
        }

        /// <summary>
        /// Only X and Z of the position are used. A target outside the bounds is clamped to the
        /// nearest allowed pivot. Without immediate, LateUpdate glides the camera there.
        /// </summary>
        public void FocusOn(Vector3 worldPosition, bool immediate = false)
        {
            _pivotPosition = new Vector3(worldPosition.x, groundHeight, worldPosition.z);
            ClampState();
            CalculateDesiredPose();
            if (immediate)
            {
                ApplyImmediatePose();
            }
        }

        /// <summary>
        /// Only the pivot is clamped here; the target pose is rebuilt on the next Update.
        /// </summary>
        public void SetMapBounds(StrategyCameraBounds bounds)
        {
            mapBounds = bounds;
            ClampState();
        }

        private void InitializePose()
        {
            // Pitch and distance keep their serialized values unless the ground ray below hits.
            _yawDegrees = transform.eulerAngles.y;
            pitchDegrees = Mathf.Clamp(pitchDegrees, pitchLimits.x, pitchLimits.y);
            _distance = Mathf.Clamp(startDistance, distanceLimits.x, distanceLimits.y);

            if (initializeFromCurrentCamera)
            {
                var plane = new Plane(Vector3.up, new Vector3(0f, groundHeight, 0f));
                var ray = new Ray(transform.position, transform.forward);
                // A positive hit distance means the ground plane lies ahead. A level or upward
                // view misses it and falls back to the bounds centre.
                if (plane.Raycast(ray, out var enter) && enter > 0f)
                {
                    _pivotPosition = ray.GetPoint(enter);
                    _distance = Mathf.Clamp(
                        Vector3.Distance(transform.position, _pivotPosition),
                        distanceLimits.x,
                        distanceLimits.y);
                    // An Euler X of 330 reads as a tilt of 30.
                    pitchDegrees = Mathf.Clamp(AngleMagnitude(transform.eulerAngles.x), pitchLimits.x, pitchLimits.y);
                }
                else
                {
                    _pivotPosition = GetBoundsCenter();
                }
            }
            else
            {
                _pivotPosition = GetBoundsCenter();
            }

            _pivotPosition.y = groundHeight;
            ClampState();
            CalculateDesiredPose();
        }

        private void HandleKeyboard(float deltaTime)
        {
            var movement = Vector2.zero;
            if (Input.GetKey(KeyCode.W) || Input.GetKey(KeyCode.UpArrow)) movement.y += 1f;
            if (Input.GetKey(KeyCode.S) || Input.GetKey(KeyCode.DownArrow)) movement.y -= 1f;
            if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow)) movement.x += 1f;
            if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow)) movement.x -= 1f;
            // Normalizing only lengths above 1 keeps diagonal moves as fast as straight ones, not
            // faster.
            if (movement.sqrMagnitude > 1f) movement.Normalize();

            if (movement != Vector2.zero)
            {
                // Movement follows the current yaw, so W pushes the pivot away from the camera.
                var rotation = Quaternion.Euler(0f, _yawDegrees, 0f);
                var forward = rotation * Vector3.forward;
                var right = rotation * Vector3.right;
                _pivotPosition += (right * movement.x + forward * movement.y)
                    * (keyboardMoveSpeed * deltaTime);
            }

            var rotateInput = 0f;
            if (Input.GetKey(rotateLeftKey)) rotateInput -= 1f;
            if (Input.GetKey(rotateRightKey)) rotateInput += 1f;
            // At 75 degrees per second, holding E for 2 seconds turns the view 150 degrees.
            // ClampState wraps the result.
            _yawDegrees += rotateInput * keyboardRotateSpeed * deltaTime;
        }

        private void HandleMouse()
        {
            HandleLeftMouseRotation();

            // A pan starts only when the press is not over UI. After that it continues while any
            // allowed pan button stays held.
            var panDown = allowMiddleMousePan && Input.GetMouseButtonDown(2)
                          || allowRightMousePan && Input.GetMouseButtonDown(1);
            var panHeld = allowMiddleMousePan && Input.GetMouseButton(2)
                          || allowRightMousePan && Input.GetMouseButton(1);

            if (panDown && !IsPointerOverUi())
            {
                _mousePanning = true;
                _lastMousePosition = Input.mousePosition;
            }

            if (!panHeld)
            {
                _mousePanning = false;
            }

            if (_mousePanning && panHeld)
            {
                var currentPosition = Input.mousePosition;
                var mouseDelta = currentPosition - _lastMousePosition;
                _lastMousePosition = currentPosition;
                PanFromScreenDelta(mouseDelta, mousePanWorldPerPixel);
            }

            // At the default speed, one wheel notch brings the camera 2.5 units closer. The
            // distance limits still apply afterwards.
            if (!IsPointerOverUi())
            {
                var scroll = Input.mouseScrollDelta.y;
                if (Mathf.Abs(scroll) > 0.001f)
                {
                    _distance -= scroll * wheelZoomSpeed;
                }
            }
        }

        private void HandleLeftMouseRotation()
        {
            if (!allowLeftMouseRotate)
            {
                _leftMouseRotateCandidate = false;
                _leftMouseRotating = false;
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                _leftMouseRotateCandidate = !IsPointerOverUi();
                _leftMouseRotating = false;
                _leftMouseStartPosition = Input.mousePosition;
                _lastLeftMousePosition = Input.mousePosition;
            }

            if (!Input.GetMouseButton(0))
            {
                _leftMouseRotateCandidate = false;
                _leftMouseRotating = false;
                return;
            }

            if (!_leftMouseRotateCandidate)
            {
                return;
            }

            var currentPosition = Input.mousePosition;
            if (!_leftMouseRotating)
            {
                var dragDistance = Vector2.Distance(_leftMouseStartPosition, currentPosition);
                // Below the threshold the last position follows the cursor, so movement before the
                // threshold is dropped rather than applied as a jump. At 0.28 degrees per pixel, a
                // 100 pixel drag then turns the view 28 degrees.
                if (dragDistance < leftMouseRotateDragThresholdPixels)
                {
                    _lastLeftMousePosition = currentPosition;
                    return;
                }

                _leftMouseRotating = true;
            }

            var mouseDelta = currentPosition - _lastLeftMousePosition;
            _lastLeftMousePosition = currentPosition;
            _yawDegrees += mouseDelta.x * leftMouseRotateDegreesPerPixel;
        }

        /// <summary>
        /// One finger pans; two or more fingers pinch and twist, using only the first two. Any
        /// other finger count clears the pan owner. A finger left down after the second one lifts
        /// therefore does not pan until a new touch begins.
        /// </summary>
        private void HandleTouch()
        {
            if (Input.touchCount == 0)
            {
                _singleTouchFingerId = -1;
                return;
            }

            if (Input.touchCount == 1)
            {
                var touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    _singleTouchFingerId = IsPointerOverUi(touch.fingerId) ? -1 : touch.fingerId;
                }

                if (_singleTouchFingerId == touch.fingerId && touch.phase == TouchPhase.Moved)
                {
                    PanFromScreenDelta(touch.deltaPosition, touchPanWorldPerPixel);
                }

                return;
            }

            _singleTouchFingerId = -1;
            var first = Input.GetTouch(0);
            var second = Input.GetTouch(1);
            if (IsPointerOverUi(first.fingerId) || IsPointerOverUi(second.fingerId))
            {
                return;
            }

            // Earlier positions are rebuilt from this frame's deltas, so no touch state is kept
            // between frames.
            var previousFirst = first.position - first.deltaPosition;
            var previousSecond = second.position - second.deltaPosition;
            var previousDistance = Vector2.Distance(previousFirst, previousSecond);
            var currentDistance = Vector2.Distance(first.position, second.position);
            // Spreading the fingers zooms in: going from 200 to 240 pixels apart cuts the distance
            // by 40 × 0.025 = 1.
            _distance -= (currentDistance - previousDistance) * pinchZoomSpeed;

            var previousAngle = Mathf.Atan2(previousSecond.y - previousFirst.y, previousSecond.x - previousFirst.x)
                                * Mathf.Rad2Deg;
            var currentAngle = Mathf.Atan2(second.position.y - first.position.y, second.position.x - first.position.x)
                               * Mathf.Rad2Deg;
            // DeltaAngle takes the short way across the ±180 wrap, so a small twist never reads as
            // almost a full turn.
            var angleDelta = Mathf.DeltaAngle(previousAngle, currentAngle);
            _yawDegrees += angleDelta * twistRotateSpeed;
        }

        private void PanFromScreenDelta(Vector2 delta, float scale)
        {
            // Pans cover more ground when zoomed out, with a floor of half speed. At distance 24
            // the factor is 1.2; at 9 it is 0.5.
            var zoomScale = Mathf.Max(0.5f, _distance / 20f);
            var rotation = Quaternion.Euler(0f, _yawDegrees, 0f);
            var forward = rotation * Vector3.forward;
            var right = rotation * Vector3.right;
            // The pivot moves against the drag. A 10 pixel drag to the right at scale 0.025 and
            // distance 24 moves the pivot 0.3 units left.
            _pivotPosition += (-right * delta.x - forward * delta.y) * (scale * zoomScale);
        }

        private void ClampState()
        {
            // Min and Max accept limits entered in either order.
            _distance = Mathf.Clamp(
                _distance,
                Mathf.Min(distanceLimits.x, distanceLimits.y),
                Mathf.Max(distanceLimits.x, distanceLimits.y));
            pitchDegrees = Mathf.Clamp(
                pitchDegrees,
                Mathf.Min(pitchLimits.x, pitchLimits.y),
                Mathf.Max(pitchLimits.x, pitchLimits.y));
            // Keeps yaw within 0 to 360 so continuous rotation cannot grow it without limit.
            _yawDegrees = Mathf.Repeat(_yawDegrees, 360f);

            if (mapBounds != null)
            {
                var worldBounds = mapBounds.WorldBounds;
                _pivotPosition.x = Mathf.Clamp(_pivotPosition.x, worldBounds.min.x, worldBounds.max.x);
                _pivotPosition.z = Mathf.Clamp(_pivotPosition.z, worldBounds.min.z, worldBounds.max.z);
            }
            else
            {
                _pivotPosition.x = Mathf.Clamp(
                    _pivotPosition.x,
                    Mathf.Min(fallbackXLimits.x, fallbackXLimits.y),
                    Mathf.Max(fallbackXLimits.x, fallbackXLimits.y));
                _pivotPosition.z = Mathf.Clamp(
                    _pivotPosition.z,
                    Mathf.Min(fallbackZLimits.x, fallbackZLimits.y),
                    Mathf.Max(fallbackZLimits.x, fallbackZLimits.y));
            }

            _pivotPosition.y = groundHeight;
        }

        private void CalculateDesiredPose()
        {
            var orbitRotation = Quaternion.Euler(pitchDegrees, _yawDegrees, 0f);
            // A positive pitch tilts the backward vector upward, which puts the camera behind and
            // above the pivot at exactly the orbit distance.
            var offset = orbitRotation * (Vector3.back * _distance);
            _desiredCameraPosition = _pivotPosition + offset;
            var lookTarget = _pivotPosition + Vector3.up * lookHeight;
            _desiredCameraRotation = Quaternion.LookRotation(lookTarget - _desiredCameraPosition, Vector3.up);
        }

        private void ApplyImmediatePose()
        {
            CalculateDesiredPose();
            transform.SetPositionAndRotation(_desiredCameraPosition, _desiredCameraRotation);
        }

        private Vector3 GetBoundsCenter()
        {
            if (mapBounds != null)
            {
                var bounds = mapBounds.WorldBounds;
                return new Vector3(bounds.center.x, groundHeight, bounds.center.z);
            }

            // Midpoint of the fallback ranges; with the default limits this is the origin at
            // ground height.
            return new Vector3(
                (fallbackXLimits.x + fallbackXLimits.y) * 0.5f,
                groundHeight,
                (fallbackZLimits.x + fallbackZLimits.y) * 0.5f);
        }

        private static float AngleMagnitude(float angle)
        {
            angle = Mathf.Repeat(angle, 360f);
            if (angle > 180f) angle -= 360f;
            return Mathf.Abs(angle);
        }

        /// <summary>
        /// With no EventSystem, nothing counts as UI and no input is blocked. The default -1 checks
        /// the mouse pointer.
        /// </summary>
        private static bool IsPointerOverUi(int pointerId = -1)
        {
            if (UnityEngine.EventSystems.EventSystem.current == null) return false;
            return pointerId < 0
                ? UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject()
                : UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject(pointerId);
        }

        /// <summary>
        /// Always draws the pivot, and draws the fallback rectangle only when no bounds object is
        /// set.
        /// </summary>
        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawWireSphere(_pivotPosition, 0.5f);

            if (mapBounds == null)
            {
                var min = new Vector3(
                    Mathf.Min(fallbackXLimits.x, fallbackXLimits.y),
                    groundHeight,
                    Mathf.Min(fallbackZLimits.x, fallbackZLimits.y));
                var max = new Vector3(
                    Mathf.Max(fallbackXLimits.x, fallbackXLimits.y),
                    groundHeight,
                    Mathf.Max(fallbackZLimits.x, fallbackZLimits.y));
                Gizmos.DrawWireCube((min + max) * 0.5f, new Vector3(max.x - min.x, 0.2f, max.z - min.z));
            }
        }
    }
}
