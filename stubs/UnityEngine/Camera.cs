// Stand-in for the Unity engine: Camera, real perspective maths at Screen.width x Screen.height; it renders nothing.
namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2 }

    public class Camera : Behaviour
    {
        public float fieldOfView { get; set; } = 60;

        public float nearClipPlane { get; set; } = .3f;

        public float farClipPlane { get; set; } = 1000;

        /// <summary>
        /// aspect is fixed to the screen's width over height and cannot be set here, while Unity
        /// lets scripts set it and otherwise follows the camera's viewport or target texture.
        /// </summary>
        public float aspect { get { return (float)Screen.width / Screen.height; } }

        public Color backgroundColor { get; set; }

        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

        public int cullingMask { get; set; } = -1;

        public RenderTexture targetTexture { get; set; }

        // The enabled camera tagged MainCamera on an active object.
        public static Camera main
        {
            get
            {
                foreach (var c in FindObjectsByType<Camera>(FindObjectsSortMode.None))
                    if (c.enabled && c.gameObject.tag == "MainCamera") return c;
                return null;
            }
        }

        /// <summary>
        /// Render does nothing here, unlike Unity, which renders the camera's view into its target.
        /// </summary>
        public void Render() { }

        float TanHalf { get { return Mathf.Tan(fieldOfView * .5f * Mathf.Deg2Rad); } }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float tan = TanHalf;
            return new Vector3((local.x / (local.z * tan * aspect) + 1) * .5f, (local.y / (local.z * tan) + 1) * .5f, local.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            float tan = TanHalf;
            var local = new Vector3((position.x * 2 - 1) * tan * aspect, (position.y * 2 - 1) * tan, 1);
            var rotation = transform.rotation;
            return new Ray(transform.position + rotation * (local * nearClipPlane), (rotation * local).normalized);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, position.z));
        }
    }
}
