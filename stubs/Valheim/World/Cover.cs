// Stand-in for the game (Cover): how sheltered a point is, from rays cast against the solid
// colliders around it (layers piece, static_solid and Default): eight horizontal rays for the
// walls and one straight up for the roof.
using UnityEngine;

public static class Cover
{
    /// <summary>Walls or a roof farther than this do not shelter the point.</summary>
    public const float RayLength = 10f;

    public const int WallRays = 8;

    /// <summary>
    /// coverPercentage: the share (0..1) of the horizontal rays that hit something; underRoof: the
    /// ray straight up hits something. The rays start radius away from the point, so a thin post
    /// at the point itself does not count.
    /// </summary>
    public static void GetCoverForPoint(Vector3 startPos, out float coverPercentage, out bool underRoof, float radius = 0.5f)
    {
        int mask = LayerMask.GetMask("piece", "static_solid", "Default");
        int hits = 0;
        for (int i = 0; i < WallRays; i++)
        {
            float angle = i * 2f * Mathf.PI / WallRays;
            var dir = new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle));
            if (Physics.Raycast(startPos + dir * radius, dir, RayLength - radius, mask)) hits++;
        }
        coverPercentage = (float)hits / WallRays;
        underRoof = Physics.Raycast(startPos + Vector3.up * radius, Vector3.up, RayLength - radius, mask);
    }
}
