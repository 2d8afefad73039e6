/*
 * Computes spawn positions on the XZ plane around a centre, all at the centre's height, for
 * square, circle and triangle formations. Each shape returns exactly count positions, and an empty
 * array when count is zero. An unknown formation type also yields an empty array.
 */
using System;
using UnityEngine;

namespace Combat
{
    public static class SpawnFormation
    {
        public static Vector3[] GetPositions(FormationType type, int count, Vector3 center, float size)
        {
            switch (type)
            {
                case FormationType.Square:
                    return Square(count, center, size);

                case FormationType.Circle:
                    return Circle(count, center, size);

                case FormationType.Triangle:
                    return Triangle(count, center, size);

                default:
                    return Array.Empty<Vector3>();
            }
        }

        private static Vector3[] Square(int count, Vector3 center, float size)
        {
            Vector3[] peakForms = new Vector3[count];
            if (count == 0)
                return peakForms;
            // The grid is kept as square as possible and filled row by row: 5 units give 3 columns
            // and 2 rows, with the last row partly filled.
            int cols = Mathf.CeilToInt(Mathf.Sqrt(count));
            int rows = Mathf.CeilToInt((float)count / cols);
            // The columns span 2 × size, so size acts as a half-width. With 3 columns and size 2,
            // spacing is 2 and x runs from −2 to +2 around the centre. Rows reuse the same
            // spacing, so the depth depends on the row count.
            float spacing = count == 1 ? 0f : size * 2f / Mathf.Max(cols - 1, 1);
            float halfW = (cols - 1) * spacing * 0.5f;
            float halfH = (rows - 1) * spacing * 0.5f;
            for (int n = 0, r = 0; r < rows && n < count; r++)
                for (int l = 0; l < cols && n < count; n++, l++)
                {
                    float x = center.x - halfW + l * spacing;
                    float z = center.z - halfH + r * spacing;
                    peakForms[n] = new Vector3(x, center.y, z);
                }
            return peakForms;
        }

        private static Vector3[] Circle(int count, Vector3 center, float size)
        {
            Vector3[] peakForms = new Vector3[count];
            if (count == 0)
                return peakForms;
            // Points are spaced evenly on a circle of radius size, and the first point lies on the
            // +X side of the centre.
            float step = 360f / count;
            for (int n = 0; n < count; n++)
            {
                float angle = step * n * Mathf.Deg2Rad;
                float x = center.x + Mathf.Cos(angle) * size;
                float z = center.z + Mathf.Sin(angle) * size;
                peakForms[n] = new Vector3(x, center.y, z);
            }
            return peakForms;
        }

        private static Vector3[] Triangle(int count, Vector3 center, float size)
        {
            Vector3[] peakForms = new Vector3[count];
            if (count == 0) return peakForms;
            float spacing = size;                        // расстояние между соседями
            float vertDist = spacing * 0.866f;           // sqrt(3) * spacing / 2
            int rows = 0, used = 0;
            // Counts rows of a triangular stack where row r holds r + 1 units. For example, 4
            // units need 3 rows (capacity 1 + 2 + 3), and the last row is only partly filled.
            while (used < count) { used += rows + 1; rows++; }
            float totalH = (rows - 1) * vertDist;
            for (int n = 0, r = 0; r < rows && n < count; r++)
            {
                int countInRow = r + 1;
                float rowW = (countInRow - 1) * spacing;
                for (int c = 0; c < countInRow && n < count; n++, c++)
                {
                    float x = center.x - rowW * 0.5f + c * spacing;
                    // The block of rows is centred in depth and each row is centred in width, so
                    // the single-unit apex row sits at the lowest z.
                    float z = center.z - totalH * 0.5f + r * vertDist;
                    peakForms[n] = new Vector3(x, center.y, z);
                }
            }
            return peakForms;
        }
    }
}
