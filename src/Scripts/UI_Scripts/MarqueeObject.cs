/*
 * Marquee volume that highlights NodeBody colliders it touches and registers them with the
 * MouseOverMaster singleton, undoing both on exit; each frame it passes its world scale to its
 * shader as _Scale.
 */
using UnityEngine;

namespace NodeGraph
{
	public class MarqueeObject : MonoBehaviour
	{
		private static MouseOverMaster masterInstance;
		/// <summary>
		/// Static, so every marquee instance shares one block, and each init replaces it.
		/// </summary>
		private static MaterialPropertyBlock mpb;
		MeshRenderer mr;
		void Start()
		{
			masterInstance = MouseOverMaster.Instance;
			init();
		}
		void init()
		{
			mr = GetComponent<MeshRenderer>();
			mpb = new MaterialPropertyBlock();
		}
		void OnValidate()
		{
			init();
		}

		void Update()
		{
			mpb.SetVector("_Scale", transform.lossyScale);
			mr.SetPropertyBlock(mpb);
			mpb.Clear();
		}

		void OnTriggerEnter(Collider other)
		{
			NodeBody nb = other.GetComponent<NodeBody>();
			if (nb == null)
			{
				return;
			}
			nb.Highlight();
			masterInstance.AddToMouseObjects(nb);
		}


		void OnTriggerExit(Collider other)
		{
			NodeBody nb = other.GetComponent<NodeBody>();
			if (nb == null)
			{
				return;
			}
			nb.DeHighlight();
			masterInstance.RemoveFromMouseObjects(nb);
		}
	}
}
