using System.Collections.Generic;
using UnityEngine;

namespace Trails
{
	// Tyre marks: while a trail is active, a strip of points is laid on the ground behind the emitter, as wide as
	// the wheel across the emitter's up axis. An ended trail fades out over decayTime and is removed.
	public class TrailEmitter : MonoBehaviour
	{
		public float width = 0.25f;
		// How far the emitter moves before the strip takes a new point; in between its end follows the emitter.
		public float roughness = 0.5f;
		// The strip fades in towards the emitter instead of ending hard under the wheel.
		public bool softSourceEnd;
		public Material material;
		public float decayTime = 3f;

		class Trail
		{
			public GameObject obj;
			public Mesh mesh;
			public List<Vector3> points = new List<Vector3>();
			public List<Vector3> sides = new List<Vector3>();
			/// <summary>
			/// Negative while the trail is live. EndTrail sets it to Time.time, which starts the
			/// fade.
			/// </summary>
			public float endTime = -1f;
		}

		Trail current;
		List<Trail> trails = new List<Trail>();

		public bool Active
		{
			get { return current != null; }
		}

		public void NewTrail()
		{
			// Any previous trail is ended first so it fades out instead of being dropped.
			EndTrail();

			current = new Trail();
			current.obj = new GameObject("Trail_Mesh");
			current.mesh = new Mesh();
			current.obj.AddComponent<MeshFilter>().mesh = current.mesh;
			current.obj.AddComponent<MeshRenderer>().sharedMaterial = material;

			// a fixed start and the end that follows the emitter
			AddPoint(current);
			AddPoint(current);
			trails.Add(current);
		}

		public void EndTrail()
		{
			if (current == null) return;

			current.endTime = Time.time;
			current = null;
		}

		void AddPoint(Trail trail)
		{
			trail.points.Add(transform.position);
			trail.sides.Add(transform.up * (width * 0.5f));
		}

		void LateUpdate()
		{
			if (current != null)
			{
				int last = current.points.Count - 1;
				current.points[last] = transform.position;
				current.sides[last] = transform.up * (width * 0.5f);
				// last - 1 always exists because NewTrail starts with two points.
				if ((current.points[last] - current.points[last - 1]).magnitude >= roughness)
				{
					AddPoint(current);
				}
			}

			// Iterates backwards so RemoveAt does not skip an entry.
			for (int i = trails.Count - 1; i >= 0; i--)
			{
				Trail trail = trails[i];
				float alpha = 1f;
				if (trail.endTime >= 0f)
				{
					// Linear fade. With decayTime 3, alpha is 0.5 at 1.5 s after ending.
					alpha = 1f - (Time.time - trail.endTime) / decayTime;
					if (alpha <= 0f)
					{
						Destroy(trail.obj);
						Destroy(trail.mesh);
						trails.RemoveAt(i);
						continue;
					}
				}
				Build(trail, alpha, trail == current && softSourceEnd);
			}
		}

		void Build(Trail trail, float alpha, bool softEnd)
		{
			int count = trail.points.Count;
			// Two vertices per point, one on each side. Each segment takes two triangles (6
			// indices). UV v is the distance along the trail, so the texture repeats along its
			// length.
			Vector3[] vertices = new Vector3[count * 2];
			Color[] colors = new Color[count * 2];
			Vector2[] uv = new Vector2[count * 2];
			int[] indices = new int[(count - 1) * 6];

			float length = 0f;
			for (int i = 0; i < count; i++)
			{
				if (i > 0) length += (trail.points[i] - trail.points[i - 1]).magnitude;

				vertices[i * 2] = trail.points[i] - trail.sides[i];
				vertices[i * 2 + 1] = trail.points[i] + trail.sides[i];

				Color c = new Color(1f, 1f, 1f, (softEnd && i == count - 1) ? 0f : alpha);
				colors[i * 2] = colors[i * 2 + 1] = c;

				uv[i * 2] = new Vector2(0f, length);
				uv[i * 2 + 1] = new Vector2(1f, length);
			}

			for (int i = 0; i < count - 1; i++)
			{
				int v = i * 2;
				int t = i * 6;
				indices[t] = v;
				indices[t + 1] = v + 1;
				indices[t + 2] = v + 2;
				indices[t + 3] = v + 1;
				indices[t + 4] = v + 3;
				indices[t + 5] = v + 2;
			}

			trail.mesh.vertices = vertices;
			trail.mesh.colors = colors;
			trail.mesh.uv = uv;
			trail.mesh.SetIndices(indices, MeshTopology.Triangles, 0);
			trail.mesh.RecalculateBounds();
		}

		/// <summary>
		/// Trail objects are not children of the emitter, so they are destroyed explicitly.
		/// </summary>
		void OnDestroy()
		{
			foreach (Trail trail in trails)
			{
				Destroy(trail.obj);
				Destroy(trail.mesh);
			}
			trails.Clear();
			current = null;
		}
	}
}
