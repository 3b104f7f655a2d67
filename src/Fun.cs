using System;
using Il2CppScheduleOne.DevUtilities;
using Il2CppScheduleOne.PlayerScripts;
using UnityEngine;
using ZenroLix;

namespace GameRoom
{
    // Helpers for the little games: primitive parts, glowing materials, locking the
    // look while a game screen is open, and checking whether the player is out.
    internal static class Fun
    {
        /// <summary>
        /// The collider is removed unless asked for. Position, rotation and scale are local to the
        /// parent. sharedMaterial lets parts share one material rather than each getting its own
        /// copy.
        /// </summary>
        public static GameObject Part(Transform parent, PrimitiveType type, Vector3 pos, Vector3 scale, Material m, Vector3? euler = null, bool collider = false, string name = null)
        {
            var o = GameObject.CreatePrimitive(type);
            if (!collider) UnityEngine.Object.DestroyImmediate(o.GetComponent<Collider>());
            o.transform.SetParent(parent, false);
            o.transform.localPosition = pos;
            o.transform.localRotation = Quaternion.Euler(euler ?? Vector3.zero);
            o.transform.localScale = scale;
            o.GetComponent<MeshRenderer>().sharedMaterial = m;
            if (name != null) o.name = name;
            return o;
        }

        public static Material Glow(string key, Color c)
        {
            // The last argument is the colour scaled by 2.5, so (0.4, 0.1, 0.8) gives (1.0, 0.25,
            // 2.0).
            return Models.Mat(key, c, 0f, 0.5f, c * 2.5f);
        }

        /// <summary>
        /// Call UnlockUi with the same name to undo this. Errors are swallowed, so a missing camera
        /// never breaks a game.
        /// </summary>
        public static void LockUi(string name)
        {
            try
            {
                var cam = PlayerSingleton<PlayerCamera>.Instance;
                if (cam != null) { cam.AddActiveUIElement(name); cam.SetCanLook(false); }
            }
            catch { }
        }

        public static void UnlockUi(string name)
        {
            try
            {
                var cam = PlayerSingleton<PlayerCamera>.Instance;
                if (cam != null) { cam.RemoveActiveUIElement(name); cam.SetCanLook(true); }
            }
            catch { }
        }

        // True when there is no local player or it is arrested, asleep or dead.
        public static bool PlayerOut()
        {
            // Any error reading the player counts as not out.
            try
            {
                var p = Player.Local;
                if (p == null) return true;
                if (p.IsArrested || p.IsSleeping) return true;
                var h = p.Health;
                if (h != null && !h.IsAlive) return true;
            }
            catch { }
            return false;
        }
    }

    // Holds the player camera at a game's view pose.
    internal sealed class CamRig
    {
        public bool On => _on;
        bool _on, _perFrame, _haveLast;
        float _readyAt;
        Quaternion _last;

        public void Begin(Vector3 pos, Quaternion rot, float lerp = 0.5f)
        {
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam == null) return;
            try
            {
                cam.OverrideTransform(pos, rot, lerp, false);
                _on = true;
            }
            catch { _on = false; }
            // Set is ignored until the blend finishes plus 0.05 s, so lerp 0.5 waits 0.55 s.
            _readyAt = Time.unscaledTime + lerp + 0.05f;
            _perFrame = false;
            _haveLast = false;
        }

        // Call each frame with the wanted pose.
        public void Set(Vector3 pos, Quaternion rot)
        {
            // Moving the transform directly is the default. Once per-frame overriding starts, it
            // stays on until the next Begin.
            if (!_on || Time.unscaledTime < _readyAt) return;
            var cam = PlayerSingleton<PlayerCamera>.Instance;
            if (cam == null) return;
            var t = cam.transform;
            // Only re-override every frame once something else is seen turning the camera.
            if (!_perFrame && _haveLast && Quaternion.Angle(t.rotation, _last) > 1f) _perFrame = true;
            if (_perFrame) cam.OverrideTransform(pos, rot, 0f, false);
            else { t.position = pos; t.rotation = rot; }
            _last = rot;
            _haveLast = true;
        }

        // Stops the camera override if one is on.
        public void End()
        {
            if (!_on) return;
            // _on is cleared first, so repeated End calls do nothing.
            _on = false;
            try { var cam = PlayerSingleton<PlayerCamera>.Instance; if (cam != null) cam.StopTransformOverride(0.35f, true, true); } catch { }
        }
    }

    // Seat lookup; always returns null.
    internal static class Seating
    {
        public static object SeatAt(Transform table, string name, Vector3 localSit, Vector3 localLookAt, Vector3 localAccess)
        {
            return null;
        }
    }

    // No-op stand-ins for the table games' seating calls.
    internal static class JimBonds
    {
        public static void Hold(Vector3 at, Vector3 lookAt, object seat) { }
        public static void Release() { }
    }

    internal static class CrewManager
    {
        public static void SitAt(int i, object seat) { }
        public static void StandAll() { }
    }
}
