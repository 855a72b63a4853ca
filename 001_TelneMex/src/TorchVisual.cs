/*
 * Keeps a torch flame on a survivor's grip, or on a structure when person is zero or less, and
 * shows the flame only while that torch is lit.
 */
using UnityEngine;

namespace TelneMex
{
    [DefaultExecutionOrder(1000)]
    public class TorchVisual : MonoBehaviour
    {
        public ExplorerApp app; public int person; public int structure; GameObject flame; float phase;
        void Start()
        {
            var prefab = Resources.Load<GameObject>("Torches/TorchFlame");
            // Carried flames sit 0.55 up and structure flames 1.65; with no prefab loaded, flame
            // stays null and LateUpdate exits early.
            if (prefab != null) { flame = Instantiate(prefab, transform); flame.transform.localPosition = Vector3.up * (person > 0 ? .55f : 1.65f); }
        }
        void LateUpdate()
        {
            if (app?.survivors == null || flame == null) return;
            bool lit;
            if (person > 0)
            {
                var p = app.survivors.Find(person);
                if (p == null) return;
                gameObject.SetActive(p.hasTorch && !p.dead);
                var actor = app.survivorView.Actor(person);
                var animator = actor?.GetComponentInChildren<SurvivorActionAnimator>();
                // Without an animator the torch floats 1.1 above the survivor's position.
                transform.position = animator != null ? animator.TorchGrip : p.position + Vector3.up * 1.1f;
                transform.rotation = Quaternion.identity;
                lit = p.torchLit;
            }
            else { var s = app.survivors.Structure(structure); lit = s != null && s.lit && !s.destroyed; }
            flame.SetActive(lit);
            if (app.ecologyRunning && !app.paused) phase += Time.unscaledDeltaTime;
            // The flicker phase advances only while the simulation runs unpaused, and it scales
            // the flame's height between 0.7 and 1.0.
            flame.transform.localScale = new Vector3(1, .85f + .15f * Mathf.Sin(phase * 11), 1);
        }
    }
}
