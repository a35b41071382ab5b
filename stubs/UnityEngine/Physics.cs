// Stand-in for the Unity engine (which can't be had here): plain box physics. A character's box is
// radius wide on x and z around its transform and height tall from its feet.
using System;
using System.Linq;

namespace UnityEngine
{
    public static class Physics
    {
        public static Vector3 gravity = new Vector3(0.0f, -9.81f, 0.0f);
    }

    /// <summary>A box at the transform: center and size, rotation and scale ignored.</summary>
    public class BoxCollider : Component
    {
        public Vector3 center;
        public Vector3 size = new Vector3(1.0f, 1.0f, 1.0f);

        internal Vector3 min { get { return transform.position + (center - size * 0.5f); } }
        internal Vector3 max { get { return transform.position + (center + size * 0.5f); } }
    }

    public class CharacterController : Component
    {
        public float radius = 0.5f;
        public float height = 2.0f;

        /// <summary>Moves one axis at a time, stopping at the face of any active box outside its own object.</summary>
        public void Move(Vector3 motion)
        {
            BoxCollider[] Boxes = Object.FindObjectsOfType<BoxCollider>().Where(Box => Box.gameObject != gameObject).ToArray();
            var MinOffset = new Vector3(-radius, 0.0f, -radius);
            var MaxOffset = new Vector3(radius, height, radius);
            Vector3 Position = transform.position;
            for (int Axis = 0; Axis < 3; ++Axis)
            {
                if (motion[Axis] == 0.0f) continue;
                Vector3 Min = Position + MinOffset, Max = Position + MaxOffset;
                float Target = Position[Axis] + motion[Axis];
                foreach (BoxCollider Box in Boxes)
                {
                    Vector3 BoxMin = Box.min, BoxMax = Box.max;
                    if (Enumerable.Range(0, 3).Any(Other => (Other != Axis) && ((Max[Other] <= BoxMin[Other]) || (Min[Other] >= BoxMax[Other])))) continue;
                    // Only a box ahead stops the move; one already overlapped lets it out.
                    if ((motion[Axis] > 0.0f) && (BoxMin[Axis] >= Max[Axis] - 1e-4f)) Target = Math.Min(Target, BoxMin[Axis] - MaxOffset[Axis]);
                    if ((motion[Axis] < 0.0f) && (BoxMax[Axis] <= Min[Axis] + 1e-4f)) Target = Math.Max(Target, BoxMax[Axis] - MinOffset[Axis]);
                }
                Position[Axis] = Target;
            }
            transform.position = Position;
        }
    }
}
