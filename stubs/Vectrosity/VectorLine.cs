// Stand-in for the Vectrosity line-drawing library: a VectorLine keeps its points and whether it
// was drawn, which the host reads; nothing is rendered.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public enum LineType { Continuous }

    public enum Joins { None }

    public class VectorLine
    {
        public static Camera camera3D { get; private set; }
        public static Camera canvasCamera { get; private set; }

        public string name;
        public List<Vector3> points3;
        public Material material;
        public float lineWidth;
        public LineType lineType;
        public Joins joins;

        /// <summary>True after Draw3D/Draw3DAuto; with no points nothing is shown.</summary>
        public bool drawn { get; private set; }
        /// <summary>True after Draw3DAuto (the library redraws such a line every frame).</summary>
        public bool autoDraw { get; private set; }

        public VectorLine(string name, Vector3[] points, Material material, float width, LineType lineType, Joins joins)
        {
            this.name = name;
            points3 = points == null ? new List<Vector3>() : new List<Vector3>(points);
            this.material = material;
            lineWidth = width;
            this.lineType = lineType;
            this.joins = joins;
        }

        /// <summary>Sets the number of points: extra points are dropped, new ones are zero.</summary>
        public void Resize(int newCount)
        {
            if (newCount < 0) newCount = 0;
            if (points3.Count > newCount)
                points3.RemoveRange(newCount, points3.Count - newCount);
            while (points3.Count < newCount)
                points3.Add(Vector3.zero);
        }

        public void Draw3D()
        {
            drawn = true;
        }

        public void Draw3DAuto()
        {
            drawn = true;
            autoDraw = true;
        }

        public static void SetCamera3D(Camera camera)
        {
            camera3D = camera;
        }

        public static void SetCanvasCamera(Camera camera)
        {
            canvasCamera = camera;
        }
    }
}
