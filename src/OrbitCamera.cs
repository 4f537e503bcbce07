/*
 * Drives the camera's transform from two sets of pose values: the public fields hold the goal
 * pose, which input and callers set, and the private fields hold the displayed pose, which Apply
 * turns into a rotation and a position. Each frame, Update either advances a timed flight or reads
 * input into the goal and eases the displayed pose toward it. SnapTo sets both sets of values at
 * once. FlyTo also writes its destination into the goal, so manual control takes over at the end
 * of the flight without a jump.
 */
using UnityEngine;

namespace CitySim
{
    /// <summary>
    /// RTS camera: WASD moves the focus over the ground, Q/E turn, the mouse wheel zooms,
    /// middle-drag pans, right-drag orbits. Everything is smoothed. At yaw 0 the camera
    /// looks toward +Z at pitch degrees below the horizon.
    /// </summary>
    public sealed class OrbitCamera : MonoBehaviour
    {
        public Vector3  Target   = new Vector3(384f, 0f, 256f);  // centre of the map
        public float    Pitch    = 52f;    // degrees above horizontal
        public float    Yaw      = 0f;
        public float    Distance = 660f;   // start framed on the whole map
        public float    MinDistance = 60f;
        public float    MaxDistance = 1100f;
        public Vector2  Bounds   = new Vector2(3 * 256f, 2 * 256f);   // the map footprint
        public Camera   Cam;
        public bool     InputEnabled = true;   // off while fly-through overviews play

        /// <summary>
        /// _from and _toTarget are the focus points at the start and end of a flight; _target is
        /// the focus actually shown.
        /// </summary>
        private Vector3 _target, _from, _toTarget;
        /// <summary>
        /// _t is flight progress from 0 to 1 over _dur seconds; any value of 1 or more means no
        /// flight is running.
        /// </summary>
        private float _yaw, _pitch, _dist, _t = 1f, _dur = 1f;   // t==1: manual control
        private float _fromDist, _toDist, _toYaw, _fromYaw, _toPitch, _fromPitch;

        private void Start()
        {
            // Copying the goal into the displayed pose keeps the first frames from easing in from
            // zeroed values.
            _target = Target; _yaw = Yaw; _pitch = Pitch; _dist = Distance;
            Apply();
        }

        public void SnapTo(Vector3 target, float yaw, float pitch, float dist)
        {
            Target = target; Yaw = yaw; Pitch = pitch; Distance = dist;
            // Both sets are written, so the smoothing in Update has no gap left to close.
            _target = target; _yaw = yaw; _pitch = pitch; _dist = dist;
            _t = 1f;   // stop any flight
            Apply();
        }

        public void FlyTo(Vector3 target, float yaw, float pitch, float dist, float seconds)
        {
            _from = _target; _fromDist = _dist; _fromYaw = _yaw; _fromPitch = _pitch;
            _toTarget = target; _toDist = dist; _toYaw = yaw; _toPitch = pitch;
            // The 0.05 s floor keeps the division in Update finite. A request of 0 seconds becomes
            // 0.05 s, about three frames at 60 fps.
            _t = 0f; _dur = Mathf.Max(0.05f, seconds);
            // With the goal already at the destination, the exponential smoothing has nothing to
            // catch up once _t reaches 1.
            Target = target; Yaw = yaw; Pitch = pitch; Distance = dist;
        }

        public bool Flying => _t < 1f;

        private void Update()
        {
            if (_t < 1f)
            {
                // Unscaled time keeps flights and input moving when Time.timeScale is 0.
                _t = Mathf.Min(1f, _t + Time.unscaledDeltaTime / _dur);
                // Smoothstep eases in and out; for example, _t = 0.25 gives e = 0.0625 × 2.5 =
                // 0.15625.
                float e = _t * _t * (3f - 2f * _t);   // smoothstep
                _target = Vector3.Lerp(_from, _toTarget, e);
                _dist = Mathf.Lerp(_fromDist, _toDist, e);
                // LerpAngle takes the shorter way round, so a flight from yaw 350 to yaw 10 turns
                // 20 degrees, not 340.
                _yaw = Mathf.LerpAngle(_fromYaw, _toYaw, e);
                _pitch = Mathf.Lerp(_fromPitch, _toPitch, e);
                Apply();
                // Returning here ignores all input while a flight runs.
                return;
            }
            if (InputEnabled) HandleInput();
            // Frame-rate independent easing. At dt = 1/60, k ≈ 0.154, and about 63% of any gap
            // closes every 0.1 s whatever the frame rate.
            float k = 1f - Mathf.Exp(-10f * Time.unscaledDeltaTime);
            _target = Vector3.Lerp(_target, Target, k);
            _yaw = Mathf.LerpAngle(_yaw, Yaw, k);
            _pitch = Mathf.Lerp(_pitch, Pitch, k);
            _dist = Mathf.Lerp(_dist, Distance, k);
            Apply();
        }

        private void HandleInput()
        {
            float dt = Time.unscaledDeltaTime;
            // Directions come from the goal yaw only, so WASD moves the focus along the ground
            // whatever the pitch.
            Vector3 right = Quaternion.Euler(0, Yaw, 0) * Vector3.right;
            Vector3 fwd = Quaternion.Euler(0, Yaw, 0) * Vector3.forward;

            // WASD moves focus
            float move = Distance * 0.9f * dt;
            // The step scales with Distance, so screen speed feels constant: at 660 units the
            // focus moves 594 units per second.
            Vector3 m = Vector3.zero;
            if (Input.GetKey(KeyCode.W)) m += fwd;
            if (Input.GetKey(KeyCode.S)) m -= fwd;
            if (Input.GetKey(KeyCode.D)) m += right;
            if (Input.GetKey(KeyCode.A)) m -= right;
            Target += m * move;

            // Q and E turn the goal yaw at 60 degrees per second.
            if (Input.GetKey(KeyCode.Q)) Yaw -= 60f * dt;
            if (Input.GetKey(KeyCode.E)) Yaw += 60f * dt;

            // right mouse drag: orbit
            if (Input.GetMouseButton(1))
            {
                Yaw += Input.GetAxis("Mouse X") * 3f;
                // Pitch is held between 25 and 88 degrees, so the view never drops toward the
                // horizon or reaches straight down.
                Pitch = Mathf.Clamp(Pitch - Input.GetAxis("Mouse Y") * 2f, 25f, 88f);
            }
            // middle mouse drag (or left + ctrl): pan
            if (Input.GetMouseButton(2) || (Input.GetMouseButton(0) && Input.GetKey(KeyCode.LeftControl)))
            {
                float panK = Distance * 0.0022f;
                // Subtracting makes the ground follow the cursor. At a distance of 660, one unit
                // of mouse axis moves the focus about 4.36 units.
                Target -= (right * Input.GetAxis("Mouse X") + fwd * Input.GetAxis("Mouse Y")) * panK * 3f;
            }
            // wheel zoom (exponential)
            float scroll = Input.GetAxis("Mouse ScrollWheel");
            // The threshold ignores tiny wheel readings. The zoom is multiplicative: a scroll of
            // 0.1 scales Distance by exp(-0.32) ≈ 0.73.
            if (Mathf.Abs(scroll) > 1e-4f)
                Distance = Mathf.Clamp(Distance * Mathf.Exp(-scroll * 3.2f), MinDistance, MaxDistance);

            // The focus stays inside the map footprint, and Bounds.y limits z.
            Target.x = Mathf.Clamp(Target.x, 0f, Bounds.x);
            Target.z = Mathf.Clamp(Target.z, 0f, Bounds.y);
        }

        private void Apply()
        {
            var rot = Quaternion.Euler(_pitch, _yaw, 0f);
            transform.rotation = rot;
            // The camera sits _dist behind the focus along its view direction, which puts the
            // focus at the screen centre.
            transform.position = _target - rot * Vector3.forward * _dist;
        }
    }
}
