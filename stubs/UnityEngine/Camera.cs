/*
 * Part of the stand-in for the Unity engine: the camera. Its perspective (or orthographic)
 * projection is real for ScreenPointToRay and WorldToScreenPoint on a 1600×900 screen or its
 * target texture, with the screen origin at the bottom left. Nothing is drawn: Render only clears
 * the target texture to the background colour.
 */
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }

    [System.Flags]
    public enum DepthTextureMode { None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4 }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = .3f;
        public float farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public Color backgroundColor = new Color(49 / 255f, 77 / 255f, 121 / 255f, 5 / 255f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public int cullingMask = -1;
        public DepthTextureMode depthTextureMode;
        public bool allowHDR = true;
        public RenderTexture targetTexture;
        /// <summary>Every live camera, so Camera.main need not search the whole scene.</summary>
        static readonly System.Collections.Generic.List<Camera> cameras = new System.Collections.Generic.List<Camera>();

        static Camera() { Engine.Cleared += cameras.Clear; }

        internal override void OnAttached() { cameras.Add(this); }
        internal override void OnDestroyed() { cameras.Remove(this); }

        /// <summary>The first enabled camera tagged MainCamera on an active object.</summary>
        public static Camera main
        {
            get
            {
                foreach (var camera in cameras) if (camera.isActiveAndEnabled && camera.gameObject.tag == "MainCamera") return camera;
                return null;
            }
        }

        internal int PixelWidth { get { return targetTexture ? targetTexture.width : Screen.width; } }
        internal int PixelHeight { get { return targetTexture ? targetTexture.height : Screen.height; } }

        /// <summary>Width over height of the screen or target.</summary>
        public float aspect { get { return (float)PixelWidth / PixelHeight; } }

        /// <summary>Half the view's height at the given distance along the view direction.</summary>
        float HalfHeight(float distance) { return orthographic ? orthographicSize : distance * (float)System.Math.Tan(fieldOfView * .5f * Mathf.Deg2Rad); }

        /// <summary>Pixel x and y (from the bottom left) and z, the distance along the view direction.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var halfHeight = HalfHeight(local.z);
            var halfWidth = halfHeight * aspect;
            return new Vector3((local.x / halfWidth + 1f) * .5f * PixelWidth, (local.y / halfHeight + 1f) * .5f * PixelHeight, local.z);
        }

        /// <summary>A ray from the near plane through the pixel (x, y from the bottom left).</summary>
        public Ray ScreenPointToRay(Vector3 position)
        {
            var x = position.x / PixelWidth * 2f - 1f;
            var y = position.y / PixelHeight * 2f - 1f;
            var rotation = transform.rotation;
            if (orthographic)
            {
                var offset = new Vector3(x * orthographicSize * aspect, y * orthographicSize, nearClipPlane);
                return new Ray(transform.position + rotation * offset, rotation * Vector3.forward);
            }
            var halfHeight = HalfHeight(1f);
            var direction = new Vector3(x * halfHeight * aspect, y * halfHeight, 1f);
            return new Ray(transform.position + rotation * (direction * nearClipPlane), rotation * direction);
        }

        /// <summary>Clears the target texture to the background colour (no drawing, no effects).</summary>
        public void Render()
        {
            if (targetTexture && (clearFlags == CameraClearFlags.Skybox || clearFlags == CameraClearFlags.SolidColor)) targetTexture.Clear(backgroundColor);
        }
    }
}
